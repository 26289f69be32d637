/*
 * Stores two dates in variables of the active Word document: the document date as dd.MM.yyyy and
 * the link-changes update date as yyyy-MM-dd. Setters create a variable when it is missing and
 * otherwise overwrite it, while getters fall back to empty, null or today's date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalreLin.Word.Keys;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    public class DateLogic : IDateLogic, IRalreLinLogic
    {
        #region Constants

        public const string DateFormat = "dd.MM.yyyy";

        #endregion

        #region Fields

        private readonly IApplication _wordApplication;

        #endregion

        public DateLogic(IApplication wordApplication)
        {
            _wordApplication = wordApplication;
        }

        #region Methods

        #region Public methods

        /// <summary>
        /// Returns an empty string when there is no active document, the variable is absent or its
        /// value is empty. SingleOrDefault throws if two variables share the name.
        /// </summary>
        public string GetDocumentDateAsText()
        {
            using (var document = _wordApplication.Document)
            {
                if (document == null)
                {
                    return string.Empty;
                }

                var variable = document.Variables.SingleOrDefault(v => v.Name == VariableKeys.DocumentDate);
                return variable == null || string.IsNullOrEmpty(variable.Value) ? string.Empty : variable.Value;

            }
        }

        /// <summary>
        /// Accepts the stored format, the current UI culture's short date pattern, yyyy-MM-dd and
        /// dd-MM-yyyy; text matching none of them throws FormatException.
        /// </summary>
        public DateTime? GetDocumentDate()
        {
            string dateText = GetDocumentDateAsText();
            if (string.IsNullOrWhiteSpace(dateText)) return null;
            var formats = new List<String>
                {DateFormat, CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern, "yyyy-MM-dd", "dd-MM-yyyy"};
            return DateTime.ParseExact(dateText, formats.ToArray(),
                CultureInfo.CurrentCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// Null stores an empty string, which GetDocumentDate reads back as null.
        /// </summary>
        public void SetDocumentDate(DateTime? date)
        {
            string dateText = date.HasValue ? date.Value.ToString(DateFormat) : string.Empty;
            using(var document = _wordApplication.Document)
            {
                var variable = document.Variables.SingleOrDefault(v => v.Name == VariableKeys.DocumentDate);

                if (variable == null)
                {
                    document.Variables.Add(VariableKeys.DocumentDate, dateText);
                }
                else
                {
                    variable.Value = dateText;
                }
            }
        }

        /// <summary>
        /// Falls back to today's date when the variable is unset or empty; a stored value is parsed
        /// with the current culture's rules.
        /// </summary>
        public DateTime GetLinkChangesUpdateDate()
        {
            using (var document = _wordApplication.Document)
            {
                var variable = document.Variables.SingleOrDefault(v => v.Name == VariableKeys.LinkChangesUpdateDate);
                return variable == null || string.IsNullOrEmpty(variable.Value) ? DateTime.Now.Date : DateTime.Parse(variable.Value);
            }
        }

        public void SetLinkChangesUpdateDate(DateTime date)
        {
            using (var document = _wordApplication.Document)
            {
                var formattedDate = date.ToString("yyyy-MM-dd");
                var variable = document.Variables.SingleOrDefault(v => v.Name == VariableKeys.LinkChangesUpdateDate);

                if (variable == null)
                {
                    document.Variables.Add(VariableKeys.LinkChangesUpdateDate, formattedDate);
                }
                else
                {
                    variable.Value = formattedDate;
                }
            }
        }

        #endregion

        #endregion
    }
}
