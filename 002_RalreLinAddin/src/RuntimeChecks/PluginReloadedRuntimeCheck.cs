/*
 * Reports a PluginReloaded error whenever the add-in connected in any mode other than Word
 * start-up, for example after Word was already running.
 */
using NetOffice.Tools;
using System.Collections.Generic;
using RalreLin.UI.Properties;

namespace RalreLin.Addin.RuntimeChecks
{
     class PluginReloadedRuntimeCheck: IRuntimeCheck
    {
        public List<RuntimeError> Check()
        {
            var result = new List<RuntimeError>();

            if (Addin.ConnectionMode != ext_ConnectMode.ext_cm_Startup)
                result.Add(new RuntimeError(RuntimeErrorCode.PluginReloaded, Resources.RuntimeError_PluginReloaded));

            return result;
        }
    }
}
