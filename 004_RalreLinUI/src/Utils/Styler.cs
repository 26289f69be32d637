/*
 * Builds a pack URI to Resources/Styles/<styleName>.xaml inside this assembly and merges that
 * dictionary into the control's resources. It then applies the Style stored under the same key.
 */
using System;
using System.IO.Packaging;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace RalreLin.UI.Utils
{
    class Styler
    {
        private const string StylePathFormat = 
            "pack://application:,,,/{0};component/Resources/Styles/{1}.xaml";

        public void ApplyGlobalStyle(
            Control control, 
            string styleName)
        {
            var path = string.Format(
                StylePathFormat,
                Assembly.GetExecutingAssembly().GetName().Name,
                styleName);
            var dict = new ResourceDictionary()
            {
                Source = new Uri(
                    path, 
                    UriKind.RelativeOrAbsolute)
            };
            control.Resources.MergedDictionaries.Add(dict);
            // If no Style sits under styleName, the as cast yields null and the control's Style is
            // cleared.
            control.Style = control.Resources[styleName] as Style;
        }
    }
}
