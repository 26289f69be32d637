/*
 * Flags Word versions older than the integer value of WordVersion.Word2007. The version string is
 * parsed with the invariant culture, so "16.0" reads as 16. A string that does not parse at all is
 * also reported as unsupported.
 */
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalreLin.UI.Properties;
using RalreLin.Word;

namespace RalreLin.Addin.RuntimeChecks
{
    class UnsupportedWordVersionRuntimeCheck : IRuntimeCheck
    {
        private readonly Application _application;

        public UnsupportedWordVersionRuntimeCheck(Application application)
        {
            _application = application;
        }

        public List<RuntimeError> Check()
        {
            var errors = new List<RuntimeError>();

            float wordVersion;

            if (!float.TryParse(_application.Version, NumberStyles.Any, CultureInfo.InvariantCulture, out wordVersion) || wordVersion < (int)WordVersion.Word2007)
            {
                // The message shows the required minimum as a whole number.
                errors.Add(new RuntimeError(RuntimeErrorCode.UnsupportedWordVersion, string.Format(Resources.RuntimeError_UnsupportedWordVersion, (int)WordVersion.Word2007)));
            }

            return errors;
        }
    }
}
