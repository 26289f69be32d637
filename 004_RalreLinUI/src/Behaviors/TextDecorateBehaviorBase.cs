/*
 * Rebuilds a TextBlock's inlines from Text so that every case-insensitive occurrence of
 * SelectedText is wrapped in the inline a subclass returns from GetDecorated; the rest stays plain
 * runs. A change to either property, or attaching, reruns UpdateInternalText with the current
 * SelectedText.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RalreLin.UI.Behaviors
{
    internal abstract class TextDecorateBehaviorBase : Microsoft.Xaml.Behaviors.Behavior<TextBlock>
    {
        public static readonly DependencyProperty SelectedTextProperty =
            DependencyProperty.Register("SelectedText", typeof(string), typeof(TextDecorateBehaviorBase),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnSelectedTextChanged, OnCoerceSelectedText));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextDecorateBehaviorBase),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnTextChanged, OnCoerceText));


        protected TextDecorateBehaviorBase()
        {
        }

        /// <summary>
        /// Called once per match with the matched substring in its original casing; the returned
        /// inline is added as is.
        /// </summary>
        protected abstract Inline GetDecorated(string text);

        #region Properties

        public string SelectedText
        {
            get { return (string)GetValue(SelectedTextProperty); }
            set { SetValue(SelectedTextProperty, value); }
        }

        #endregion

        #region SelectedText virtual properties.

        private static object OnCoerceSelectedText(DependencyObject o, object basevalue)
        {
            return ((TextDecorateBehaviorBase)o).OnCoerceSelectedText(basevalue);
        }

        protected virtual object OnCoerceSelectedText(object newValue)
        {
            return newValue;
        }

        private static void OnSelectedTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is TextDecorateBehaviorBase b)
            {
                b.OnSelectedTextChanged((string)e.OldValue, (string)e.NewValue);
            }
        }

        protected virtual void OnSelectedTextChanged(string oldValue, string newValue)
        {
            UpdateInternalText(newValue);
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static object OnCoerceText(DependencyObject o, object basevalue)
        {
            return ((TextDecorateBehaviorBase)o).OnCoerceText(basevalue);
        }

        protected virtual object OnCoerceText(object newValue)
        {
            return newValue;
        }

        private static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is TextDecorateBehaviorBase b)
            {
                b.OnTextChanged((string)e.OldValue, (string)e.NewValue);
            }
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            UpdateInternalText(SelectedText);
        }

        #endregion

        /// <summary>
        /// Does nothing before attachment; OnAttached runs it once AssociatedObject is set.
        /// </summary>
        protected void UpdateInternalText(string boldedText)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            var text = Text;
            // Matching uses lower-cased copies, while the pieces shown are cut from the original
            // text, so the displayed casing is kept. Indexes found in the lower-cased copy are
            // applied to the original.
            var lowercaseText = text?.ToLower();
            var lowercaseToBoldSubstring = boldedText?.ToLower();
            int current = 0;

            // Cleared before the empty checks, so empty or whitespace Text leaves the block with
            // no inlines.
            AssociatedObject.Inlines.Clear();

            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // With no search text, the whole text is one plain run.
            if (string.IsNullOrWhiteSpace(boldedText))
            {
                AssociatedObject.Inlines.Add(new Run(text));
                return;
            }

            // Example: Text "Civil code, CODE" with "code" gives a plain run "Civil ", a decorated
            // "code", a plain ", " and a decorated "CODE", after which current is 16, the length,
            // and the loop ends.
            while (current < text.Length)
            {
                var indexOfToBold = lowercaseText.IndexOf(lowercaseToBoldSubstring, current);

                if (indexOfToBold == -1)
                {
                    // The tail after the last match, if there is one, becomes a plain run.
                    if (current != lowercaseText.Length)
                    {
                        AssociatedObject.Inlines.Add(new Run(text.Substring(current)));
                    }

                    return;
                }

                if (current != indexOfToBold)
                {
                    AssociatedObject.Inlines.Add(new Run(text.Substring(current, indexOfToBold - current)));
                }

                // The length of the search text is used for the piece, so it has the same span in
                // the original text as the match.
                AssociatedObject.Inlines.Add(GetDecorated(text.Substring(indexOfToBold, boldedText.Length)));

                // Searching resumes after the match, so occurrences never overlap: "aaa" with "aa"
                // decorates the first two letters and leaves "a" plain.
                current = indexOfToBold + boldedText.Length;
            }
        }

        /// <summary>
        /// Builds the inlines for values set before the behavior was attached.
        /// </summary>
        protected override void OnAttached()
        {
            UpdateInternalText(SelectedText);
        }
    }
}
