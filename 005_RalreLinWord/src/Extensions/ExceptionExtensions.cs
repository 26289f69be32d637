/*
 * Classifies exceptions from Word's COM interop by HRESULT. Each IsCom predicate checks one error
 * code through IsComWithErrorCode, which looks at the innermost exception first.
 * IsComExceptionIrrelevant groups three of these checks.
 */
using System;
using System.Runtime.InteropServices;

namespace RalreLin.Word.Extensions
{
    public static class ExceptionExtensions
    {
        public static Exception GetMostInnerException(this Exception ex)
        {
            if (ex.InnerException == null)
            {
                return ex;
            }

            // Walks the InnerException chain and stops on the last link, so A wrapping B wrapping
            // C returns C.
            while ((ex = ex.InnerException) != null)
            {
                if (ex.InnerException == null)
                {
                    break;
                }
            }

            return ex;
        }

        public static bool IsComObjectDeleted(this Exception exception)
        {
            return IsComWithErrorCode(exception, 0x800A16C1u);
        }

        public static bool IsComExceptionIrrelevant(this Exception exception)
        {
            // True for any of the command-failed, protected or locked codes.
            return exception.IsComCommandFailed() ||
                   exception.IsComObjectProtected() ||
                   exception.IsComObjectLocked();
        }

        public static bool IsComObjectProtected(this Exception exception)
        {
            return IsComWithErrorCode(exception, 0x800A17ECu);
        }

        public static bool IsComCommandFailed(this Exception exception)
        {
            return IsComWithErrorCode(exception, 0x800A1066u);
        }

        public static bool IsComObjectLocked(this Exception exception)
        {
            return IsComWithErrorCode(exception, 0x800A11FDu);
        }

        public static bool IsComXmlProblem(this Exception exception)
        {
            return IsComWithErrorCode(exception, 0x800A1801u);
        }

        public static bool IsComPaneRestriction(this Exception exception)
        {
            return IsComWithErrorCode(exception, 0x80004005u);
        }

        private static bool IsComWithErrorCode(Exception exception, uint code)
        {
            Exception actual = exception.GetMostInnerException();
            COMException comException;
            // If the innermost exception is not a COMException, the outer exception itself is
            // tried before giving up with false.
            if (actual is COMException casted)
            {
                comException = casted;
            }
            else
            {
                comException = exception as COMException;
                if (comException == null)
                {
                    return false;
                }
            }

            // ErrorCode is a signed int. The unsigned HRESULT is cast unchecked, so codes with the
            // high bit set compare as the same bit pattern.
            return comException.ErrorCode == (int)code;
        }
    }

}
