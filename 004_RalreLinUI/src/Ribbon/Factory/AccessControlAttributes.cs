/*
 * Declares two attributes that can be placed only on methods: one records a required Privilege,
 * the other carries no data.
 */
using System;

using RalreLin.Common.Authentication;

namespace RalreLin.UI.Ribbon.Factory
{
    [AttributeUsage(AttributeTargets.Method)]
    class AuthorizedAttribute : Attribute
    {
        /// <summary>
        /// Set only through the constructor, so it cannot be changed after construction.
        /// </summary>
        public Privilege Privilege { get; private set; }
        public AuthorizedAttribute(Privilege privilege) => Privilege = privilege;
    }

    [AttributeUsage(AttributeTargets.Method)]
    class UnauthenticatedAttribute : Attribute
    {
        public UnauthenticatedAttribute() { }
    }
}
