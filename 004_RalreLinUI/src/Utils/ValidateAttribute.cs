/*
 * Attaches a Type, kept in ValidatorType, to a property; properties are its only allowed target.
 */
using System;

namespace RalreLin.UI.Utils
{
    [AttributeUsage(AttributeTargets.Property)]
    class ValidateAttribute : Attribute
    {
        public Type ValidatorType { get; private set; }

        public ValidateAttribute(Type validatorType)
        {
            ValidatorType = validatorType;
        }
    }
}
