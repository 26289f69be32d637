/*
 * Attribute allowed only on fields, carrying an RGB string.
 */
using System;

namespace RalreLin.Common.Links;

[AttributeUsage(AttributeTargets.Field)]
public class ColorAttribute : Attribute
{
    public string RGB { get; set; }
}
