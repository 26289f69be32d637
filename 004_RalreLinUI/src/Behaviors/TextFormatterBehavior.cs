/*
 * Renders a TextBlock from a string with simple inline tags: <b> for bold, <red> for bold red,
 * <sup> for small raised text, and <validity-…> tags coloured by object validity status. Text
 * outside tags becomes plain runs. Regex.Split with a capturing pattern returns each whole tag
 * element followed by its inner text, and the loop consumes them as a pair. Every regex call has a
 * one-second timeout.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;

namespace RalreLin.UI.Behaviors
{
    internal class TextFormatterBehavior : Microsoft.Xaml.Behaviors.Behavior<TextBlock>
    {
        /// <summary>
        /// Group 1 is the whole element and group 2 its content; Split puts both into the result
        /// after each split point. For example, "a &lt;b&gt;x&lt;/b&gt; c" splits into "a ",
        /// "&lt;b&gt;x&lt;/b&gt;", "x", " c". The lazy quantifiers end an element at the first
        /// closing tag, and "." does not cross line breaks.
        /// </summary>
        private const string TagRegex = @"(<.*?>(.*?)<\/.*?>)";
        private const string BoldTagRegex = @"<b>(.*?)<\/b>";
        private const string RedTagRegex = @"<red>(.*?)<\/red>";
        private const string SupTagRegex = @"<sup>(.*?)<\/sup>";
        /// <summary>
        /// Accepts any tag name starting with "validity-"; the rest of the tag decides the colour
        /// in GetColorForValidityTag.
        /// </summary>
        private const string ValidityTagRegex = @"<validity-.+>(.*?)<\/validity-.+>";


        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextFormatterBehavior), 
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnTextChanged, OnCoerceText));

        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        #endregion


        private static object OnCoerceText(DependencyObject o, object basevalue)
        {
            return ((TextFormatterBehavior)o).OnCoerceText(basevalue);
        }

        protected virtual object OnCoerceText(object newValue)
        {
            return newValue;
        }

        private static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is TextFormatterBehavior b)
            {
                b.OnTextChanged((string)e.OldValue, (string)e.NewValue);
            }
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            UpdateInternalText(newValue);
        }

        private void UpdateInternalText(string formattedString)
        {
            // Null leaves the current inlines in place, while an empty string clears them and adds
            // one empty run.
            if (AssociatedObject == null || formattedString == null)
            {
                return;
            }

            var split = Regex.Split(formattedString, TagRegex, RegexOptions.None, TimeSpan.FromSeconds(1));

            AssociatedObject.Inlines.Clear();

            for (var i = 0; i < split.Length; i++)
            {
                var match = split[i];

                // A piece that matches TagRegex again is a whole element; the entry after it is
                // its inner text, so i skips past that entry.
                if (Regex.Match(match, TagRegex, RegexOptions.None, TimeSpan.FromSeconds(1)).Success)
                {
                    var wrappedText = split[i + 1];
                    i++;

                    // Checked in the order b, red, sup, validity; an element matching none of
                    // them, such as <i>x</i>, adds nothing, so its text is not shown.
                    if (Regex.Match(match, BoldTagRegex, RegexOptions.None, TimeSpan.FromSeconds(1)).Success)
                    {
                        AssociatedObject.Inlines.Add(new Bold(new Run(wrappedText)));
                    }
                    else if (Regex.Match(match, RedTagRegex, RegexOptions.None, TimeSpan.FromSeconds(1)).Success)
                    {
                        Bold redTextElement = new Bold(new Run(wrappedText))
                        {
                            Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0))
                        };
                        AssociatedObject.Inlines.Add(redTextElement);
                    }
                    else if (Regex.Match(match, SupTagRegex, RegexOptions.None, TimeSpan.FromSeconds(1)).Success)
                    {
                        Run supTextElement = new Run(wrappedText)
                        {
                            BaselineAlignment = BaselineAlignment.Top,
                            FontSize = 8
                        };
                        AssociatedObject.Inlines.Add(supTextElement);
                    }
                    else if (Regex.Match(match, ValidityTagRegex, RegexOptions.None, TimeSpan.FromSeconds(1)).Success)
                    {
                        var color = GetColorForValidityTag(match);
                        Run validityTextElement = new Run(wrappedText)
                        {
                            Foreground = new SolidColorBrush(color)
                        };
                        AssociatedObject.Inlines.Add(validityTextElement);
                    }
                }
                else
                {
                    // Plain text between elements; InlineCollection.Add(string) wraps it in a Run.
                    AssociatedObject.Inlines.Add(match);
                }
            }
        }

        /// <summary>
        /// Returns the colour of the first ObjectValidityType whose HTML tag text occurs in the
        /// element, parsed from its colour string by ColorConverter. It returns black when no
        /// status matches. Enum order decides the result if one status's tag text is contained in
        /// another's.
        /// </summary>
        private Color GetColorForValidityTag(string tag)
        {
            foreach (ObjectValidityType status in Enum.GetValues(typeof(ObjectValidityType)))
            {
                if (tag.Contains(status.GetThesisValidityHtmlTag()))
                {
                    return (Color)ColorConverter.ConvertFromString(status.GetColorRGB());
                }
            }
            return Color.FromRgb(0, 0, 0);
        }

        protected override void OnAttached()
        {
            // Renders Text set before the behavior was attached, since OnTextChanged returns early
            // while AssociatedObject is null.
            UpdateInternalText(Text);
        }
    }
}
