/*
 * Validates a source URL the same way as names, returning a message for blank, duplicate or
 * non-absolute values and null otherwise.
 */
namespace RalreLin.UI.AddressSourceDetails
{
  using RalreLin.Common.Properties;
  using RalreLin.Services.Contracts;
  using RalreLin.UI.Properties;
  using Resources = RalreLin.UI.Properties.Resources;
  using RalreLin.UI.Utils;
  using System;
  using System.Linq;

  internal class UrlValidator<T> : IValidator<T, string> where T : class
  {
    #region Methods

    public string Validate(T obj, string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return Resources.AddressSourceDetailsView_Error_UrlRequired;
      }

      value = value.Trim();

      ApiDefinition editedSource = null;
      var addressSourceDetailsViewModel = obj as AddressSourceDetailsViewModel;

      if (addressSourceDetailsViewModel != null)
      {
        editedSource = addressSourceDetailsViewModel.AddressSource;
      }

      // The edited definition is excluded, so saving an unchanged URL passes; other definitions
      // match ignoring case.
      if (Settings.Default.AddressApiDefinitions.Any(d => d != editedSource && string.Compare(d.Url, value, StringComparison.CurrentCultureIgnoreCase) == 0))
      {
        return Resources.AddressSourceDetailsView_Error_UrlAlreadyUsed;
      }

      // Checked after the duplicate test, so a relative value such as "addresses/search" is only
      // rejected here when no stored URL equals it.
      if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
      {
        return Resources.AddressSourceDetailsView_Error_InvalidUrl;
      }

      return null;
    }

    #endregion Methods
  }
}
