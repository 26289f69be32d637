using System;
using System.ComponentModel;
using System.Reflection;
using RalreLin.Common.Links;

namespace RalreLin.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// The tag that marks text of this validity in previews, e.g. "validity-repealed".
        /// </summary>
        public static string GetThesisValidityHtmlTag(this ObjectValidityType validity)
        {
            return "validity-" + validity.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// The validity's colour as "#RRGGBB".
        /// </summary>
        public static string GetColorRGB(this ObjectValidityType validity)
        {
            var field = typeof(ObjectValidityType).GetField(validity.ToString());
            return field?.GetCustomAttribute<ColorAttribute>()?.RGB ?? "#000000";
        }
    }
}
