/*
 * Exception with only a parameterless constructor, so it carries no custom message.
 */
using System;

namespace RalreLin.Word.Exceptions
{
    public class InvalidWordOperationException : Exception
    {
        public InvalidWordOperationException() : base() { }
    }
}
