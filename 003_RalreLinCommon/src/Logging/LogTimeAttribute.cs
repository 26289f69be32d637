/*
 * Marker attribute that TimeLogger looks for to decide whether to time a method.
 */
using System;
using Castle.DynamicProxy;
using Castle.Core.Internal;

namespace RalreLin.Common.Logging
{
    [AttributeUsage(AttributeTargets.Method)]
    public class LogTimeAttribute : Attribute
    {
        
    }
}
