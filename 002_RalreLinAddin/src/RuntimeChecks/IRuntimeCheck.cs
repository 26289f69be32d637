using System.Collections.Generic;

namespace RalreLin.Addin.RuntimeChecks
{
	/// <summary>
	/// Interface defining a logic for checking run-time errors.
	/// </summary>
	internal interface IRuntimeCheck
	{
		/// <summary>
		/// Does a specific check.
		/// </summary>
		/// <returns>List of run-time errors.</returns>
		List<RuntimeError> Check();
	}

	/// <summary>
	/// Startup errors use small codes from 1 and shutdown warnings start at 1000, so the two groups
	/// never share a value.
	/// </summary>
	internal enum RuntimeErrorCode
	{
		#region Startup check errors

		/// <summary>
		/// Unsupported Word version.
		/// </summary>
		UnsupportedWordVersion = 1,

		/// <summary>
		/// Plugin has been reloaded.
		/// </summary>
		PluginReloaded = 2,

		/// <summary>
		/// Invalid configuration.
		/// </summary>
		InvalidConfiguration = 3,

		#endregion // Startup check errors

		#region Shutdown check warnings

		/// <summary>
		/// Update your MS Office.
		/// </summary>
		UpdateOfficeForAutosaveCheck = 1000,

		/// <summary>
		/// LL is active.
		/// </summary>
		LexLegislatorActive = 1001,
		#endregion // Shutdown check warnings
	}
}
