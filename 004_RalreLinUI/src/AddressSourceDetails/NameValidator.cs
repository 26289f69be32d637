/*
 * Validates a source name: returns an error message text when it is blank or already used by
 * another stored definition, and null when it is acceptable.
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

  internal class NameValidator<T> : IValidator<T, string> where T : class
  {
    #region Methods

    public string Validate(T obj, string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return Resources.AddressSourceDetailsView_Error_NameRequired;
      }

      value = value.Trim();

      ApiDefinition editedSource = null;
      var addressSourceDetailsViewModel = obj as AddressSourceDetailsViewModel;

      if (addressSourceDetailsViewModel != null)
      {
        editedSource = addressSourceDetailsViewModel.AddressSource;
      }

      // Comparison ignores case under the current culture and skips the definition being edited,
      // so keeping a source's own name passes; for example an existing "Office" rejects " office "
      // after trimming.
      if (Settings.Default.AddressApiDefinitions.Any(d => d != editedSource && string.Compare(d.Name, value, StringComparison.CurrentCultureIgnoreCase) == 0))
      {
        return Resources.AddressSourceDetailsView_Error_NameAlreadyUsed;
      }

      return null;
    }

    #endregion Methods
  }
}
