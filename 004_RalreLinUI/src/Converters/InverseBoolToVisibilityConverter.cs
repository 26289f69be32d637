/*
 * Converts a bool binding value to Visibility, with true collapsing the element and false showing
 * it. ConvertBack maps the other way. A ConverterParameter of Collapsed inverts both directions,
 * whether it is given as a Visibility or as a case-insensitive name. A null parameter, or any
 * other Visibility such as Hidden, leaves the mapping as it is.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RalreLin.UI.Converters
{
    internal class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-bool value throws here rather than
            // falling back to a default.
            bool boolVisibility = (bool)value;

            if (IsVisibilityInverted(parameter))
                boolVisibility = !boolVisibility;

            return boolVisibility ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both count as true here. Without a parameter, Hidden therefore
            // converts back to true, the same as Collapsed.
            bool boolVisibility = (Visibility)value != Visibility.Visible;

            if (IsVisibilityInverted(parameter))
                boolVisibility = !boolVisibility;

            return boolVisibility;
        }

        private static Visibility GetVisibilityMode(object parameter)
        {
            Visibility sourceVisibilityMode = Visibility.Visible;

            if (parameter != null)
            {
                if (parameter is Visibility)
                {
                    sourceVisibilityMode = (Visibility)parameter;
                }
                else
                {
                    try
                    {
                        sourceVisibilityMode = (Visibility)Enum.Parse(typeof(Visibility), parameter.ToString(), true);
                    }
                    catch (FormatException formatException)
                    {
                        throw new FormatException("Invalid Visibility specified as the ConverterParameter.  Use Visible or Collapsed.", formatException);
                    }
                }
            }

            return sourceVisibilityMode;
        }

        private static bool IsVisibilityInverted(object parameter)
        {
            // Only Collapsed inverts. For example, a parameter of "collapsed" inverts, while
            // "Hidden" or no parameter does not.
            return (GetVisibilityMode(parameter) == Visibility.Collapsed);
        }
    }
}
