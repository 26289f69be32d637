/*
 * Contract for a view model that steps through linguistic errors. It exposes the current error's
 * phrase, suggestion and surrounding context, and its number within ErrorsCount. Three commands
 * cover correcting, ignoring once and ignoring every occurrence. Two read-only LinguisticError
 * lists sit beside two Add methods that each take a single error.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Utils;
using RalreLin.Word.Logic.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace RalreLin.UI.LinguisticErrors
{
    public interface ILinguisticErrorsViewModel : IViewModelBase, IDataErrorInfo
    {
        string SelectedErrorPhrase { get; }
        string SelectedErrorSuggestion { get; }
        string SelectedErrorContextBefore { get; }
        string SelectedErrorContextAfter { get; }
        int SelectedErrorNumber { get; }
        int ErrorsCount { get; }
        RelayCommand CorrectErrorCommand { get; }
        RelayCommand IgnoreAllErrorOccurencesCommand { get; }
        RelayCommand IgnoreErrorOnceCommand { get; }
        List<LinguisticError> LinguisticErrorsToCorrect { get; }
        List<LinguisticError> LinguisticErrorsToIgnoreOnce { get; }

        /// <summary>
        /// The list properties have no setters, so these methods are the interface's only way to
        /// add an error.
        /// </summary>
        void AddErrorToCorrect(LinguisticError linguisticError);

        void AddErrorToIgnoreOnce(LinguisticError linguisticError);
    }
}
