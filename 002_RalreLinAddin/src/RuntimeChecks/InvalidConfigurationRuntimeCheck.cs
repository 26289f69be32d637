/*
 * Detects a configuration file that cannot be parsed, deletes it and reports an
 * InvalidConfiguration error that names the file.
 */
using RalreLin.Common.Properties;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using RalreLin.UI.Properties;

namespace RalreLin.Addin.RuntimeChecks
{
    class InvalidConfigurationRuntimeCheck : IRuntimeCheck
    {
        public List<RuntimeError> Check()
        {
            var errors = new List<RuntimeError>();

            bool hasErrors = false;
            string configurationFile = string.Empty;

            try
            {
                // Reading any setting forces the configuration to load, and that load is where a
                // broken file throws.
                var apiUrl = Settings.Default.LexApiUrl;
            }
            catch (ConfigurationErrorsException exception)
            {
                // Unwraps one level so that the reported file name is the one the inner error
                // points at.
                if (exception.InnerException is ConfigurationErrorsException)
                {
                    exception = exception.InnerException as ConfigurationErrorsException;
                }
                configurationFile = exception.Filename;
                hasErrors = true;
            }

            if (!hasErrors)
            {
                return errors;
            }

            try
            {
                // Any failure to delete, including a null file name, is swallowed; the error is
                // reported either way.
                File.Delete(configurationFile);
            }
            catch { }

            errors.Add(new RuntimeError(RuntimeErrorCode.InvalidConfiguration, string.Format(UI.Properties.Resources.RuntimeError_InvalidConfiguration, configurationFile)));

            return errors;
        }
    }
}
