/*
 * For Word versions below 15, reads the IsAutosaveEvent property from the late-bound WordBasic
 * object and reports UpdateOfficeForAutosaveCheck when it cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using RalreLin.UI.Properties;
using NetOffice;
using NetOffice.WordApi;

namespace RalreLin.Addin.RuntimeChecks
{
    class UpdateOfficeForAutosaveRuntimeCheck : IRuntimeCheck
    {
        private readonly Application _application;

        public UpdateOfficeForAutosaveRuntimeCheck(Application application)
        {
            _application = application;
        }

        public List<RuntimeError> Check()
        {
            var errors = new List<RuntimeError>();

            float wordVersion;
            // Unlike UnsupportedWordVersionRuntimeCheck, an unparsable version yields no error
            // here.
            if (!float.TryParse(_application.Version, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out wordVersion))
            {
                return errors;
            }

            // Versions 15 and above skip the probe: "14.0" is probed, "15.0" is not.
            if (wordVersion >= 15)
            {
                return errors;
            }

            object wordBasic = null;

            try
            {
                // The property value is discarded; only whether it can be read at all matters.
                wordBasic = Core.Default.Invoker.PropertyGet(_application, "WordBasic", null);
                wordBasic.GetType().InvokeMember("IsAutosaveEvent", BindingFlags.GetProperty, null, wordBasic, null);
            }
            catch (Exception)
            {
                // Any exception from either call produces the error, including a missing property.
                errors.Add(new RuntimeError(RuntimeErrorCode.UpdateOfficeForAutosaveCheck, Resources.RuntimeError_UpdateOfficeForAutosaveCheck));
            }
            finally
            {
                // The WordBasic COM reference is released whether or not the probe succeeded.
                if (wordBasic != null)
                {
                    Marshal.ReleaseComObject(wordBasic);
                }
            }
            return errors;
        }
    }
}
