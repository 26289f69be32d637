/*
 * Steps through the document's linguistic errors one at a time. The full list is loaded once at
 * construction, and an index marks the current entry. Each command records a decision and moves
 * the index to the next non-null entry; the three decisions are correct, ignore once and ignore
 * all. Ignore-all tells the logic to ignore the word and also nulls later entries with the same
 * incorrect value, so they are skipped. When no entries remain, the corrections and ignore-once
 * items go to UpdateDocument in a single call and the view asks to close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.Services;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Data;

namespace RalreLin.UI.LinguisticErrors
{
    public class LinguisticErrorsViewModel : ViewModelBase, ILinguisticErrorsViewModel
    {
        /// <summary>
        /// Maximum length of each context string, including the "..." marker: 97 characters of text
        /// plus three dots.
        /// </summary>
        private const int ContextCharacters = 100;
        private List<LinguisticError> _allErrors;
        private LinguisticError _selectedError;
        private int _selectedErrorIndex;
        private readonly ILinguisticErrorsLogic _linguisticErrorsLogic;
        private readonly IStatisticsService _statisticsService;

        /// <summary>
        /// The setter raises change notifications for every property derived from the current
        /// error, so bindings refresh together.
        /// </summary>
        private LinguisticError SelectedError
        {
            get => _selectedError;
            set
            {
                _selectedError = value;
                RaisePropertyChanged(() => SelectedError);
                RaisePropertyChanged(() => SelectedErrorPhrase);
                RaisePropertyChanged(() => SelectedErrorSuggestion);
                RaisePropertyChanged(() => SelectedErrorContextBefore);
                RaisePropertyChanged(() => SelectedErrorContextAfter);
                RaisePropertyChanged(() => SelectedErrorNumber);
            }
        }

        public string SelectedErrorPhrase => _selectedError?.ErrorPhrase;

        public string SelectedErrorSuggestion => _selectedError?.Suggestion;

        public string SelectedErrorContextBefore
        {
            get
            {
                if (_selectedError == null)
                {
                    return null;
                }

                // Keeps only the last two non-empty lines before the error. Splitting drops a
                // trailing newline, so it is restored next.
                var lines = _selectedError.ContextBefore.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Count() > 2)
                {
                    lines = new[] { lines[lines.Length - 2], lines[lines.Length - 1] };
                }
                var result = string.Join("\n", lines);
                if (_selectedError.ContextBefore.EndsWith("\n"))
                {
                    result += "\n";
                }

                // Keeps the last 97 characters. For example, length 150 gives offset 50, so the
                // substring runs from 53 to 150; with "..." the result is 100 characters.
                if (result.Length >= ContextCharacters)
                {
                    var offsetFromLeft = result.Length - ContextCharacters;
                    return $"...{result.Substring(3 + offsetFromLeft, 97)}";
                }

                // The leading "..." is added even when nothing is cut.
                return $"...{result}";
            }
        }

        public string SelectedErrorContextAfter
        {
            get
            {
                if (_selectedError == null)
                {
                    return null;
                }

                var lines = _selectedError.ContextAfter.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Count() > 2)
                {
                    // Keeps only the first two non-empty lines after the error, then restores a
                    // leading newline lost in the split.
                    lines = new[] { lines[0], lines[1] };
                }
                var result = string.Join("\n", lines);
                if (_selectedError.ContextAfter.StartsWith("\n"))
                {
                    result = "\n" + result;
                }

                // Keeps the first 97 characters. For example, a 150-character result becomes 97
                // characters plus "...", 100 in total.
                if (result.Length >= ContextCharacters)
                {
                    return $"{result.Substring(0, 97)}...";
                }

                return $"{result}...";
            }
        }

        /// <summary>
        /// One-based for display: index 0 shows as 1.
        /// </summary>
        public int SelectedErrorNumber => _selectedErrorIndex + 1;

        /// <summary>
        /// Ignored entries are set to null rather than removed, so this count stays the number
        /// found at load.
        /// </summary>
        public int ErrorsCount => _allErrors.Count;

        public List<LinguisticError> LinguisticErrorsToCorrect { get; private set; }

        public List<LinguisticError> LinguisticErrorsToIgnoreOnce { get; private set; }

        public RelayCommand CorrectErrorCommand { get; private set; }

        public RelayCommand IgnoreAllErrorOccurencesCommand { get; private set; }

        public RelayCommand IgnoreErrorOnceCommand { get; private set; }

        /// <summary>
        /// The list is filled by LoadData in the constructor, so the view is shown only when at
        /// least one error was found.
        /// </summary>
        public override bool CanShowView => _allErrors.Count != 0;

        public LinguisticErrorsViewModel(ILinguisticErrorsLogic linguisticErrorsLogic, IStatisticsService statisticsService)
        {
            _linguisticErrorsLogic = linguisticErrorsLogic;
            _statisticsService = statisticsService;
            LinguisticErrorsToCorrect = new List<LinguisticError>();
            LinguisticErrorsToIgnoreOnce = new List<LinguisticError>();
            CorrectErrorCommand = new RelayCommand(CorrectSingleError);
            IgnoreAllErrorOccurencesCommand = new RelayCommand(IgnoreAllErrorOccurences);
            IgnoreErrorOnceCommand = new RelayCommand(IgnoreErrorOnce);
            // Runs last, after the lists and commands exist, because it sets SelectedError and may
            // send a message.
            LoadData();
        }

        public void AddErrorToCorrect(LinguisticError linguisticError)
        {
            LinguisticErrorsToCorrect.Add(linguisticError);
        }

        public void AddErrorToIgnoreOnce(LinguisticError linguisticError)
        {
            LinguisticErrorsToIgnoreOnce.Add(linguisticError);
        }

        private void CorrectSingleError()
        {
            _statisticsService.ActionMade("InneSprawdzBledy", "Popraw");
            // The current entry is never null here, because GoToNextError only stops on non-null
            // entries and LoadData starts at the first item.
            AddErrorToCorrect(_allErrors[_selectedErrorIndex]);
            if (!GoToNextError())
            {
                ApplyCorrectionAndQuit();
            }
        }

        private void IgnoreAllErrorOccurences()
        {
            _statisticsService.ActionMade("InneSprawdzBledy", "Ignoruj wszystkie");
            var selectedError = _selectedError;
            _linguisticErrorsLogic.IgnoreLinguisticError(selectedError.DictionaryWord);
            // Scanning starts at the current index, so the current entry is nulled too, and
            // earlier, already-handled entries stay untouched. For example, [a, b, a, c] at index
            // 0 becomes [null, b, null, c], and the next stop is b at index 1.
            for (var i = _selectedErrorIndex; i < _allErrors.Count; i++)
            {
                if (_allErrors[i] != null && _allErrors[i].DictionaryWord.IncorrectValue ==
                    selectedError.DictionaryWord.IncorrectValue)
                {
                    _allErrors[i] = null;
                }
            }

            if (!GoToNextError())
            {
                ApplyCorrectionAndQuit();
            }
        }

        private void IgnoreErrorOnce()
        {
            _statisticsService.ActionMade("InneSprawdzBledy", "Ignoruj raz");
            AddErrorToIgnoreOnce(_allErrors[_selectedErrorIndex]);
            if (!GoToNextError())
            {
                ApplyCorrectionAndQuit();
            }
        }

        /// <summary>
        /// Advances past null entries and returns true at the next remaining error. Returning false
        /// means none are left; the index is then at the last position and SelectedError keeps its
        /// old value.
        /// </summary>
        private bool GoToNextError()
        {
            while (_selectedErrorIndex + 1 < _allErrors.Count)
            {
                _selectedErrorIndex++;
                var error = _allErrors[_selectedErrorIndex];
                if (error == null)
                {
                    continue;
                }

                SelectedError = error;
                return true;
            }

            return false;
        }

        private void ApplyCorrectionAndQuit()
        {
            // The document is changed only here, once, after every error has been decided.
            _linguisticErrorsLogic.UpdateDocument(LinguisticErrorsToCorrect, LinguisticErrorsToIgnoreOnce);
            RaiseRequestClose(new EventArgs());
        }

        private void LoadData()
        {
            // With no errors, a statistics entry and an information box are sent. SelectedError
            // then stays null, so the context properties return null.
            _allErrors = _linguisticErrorsLogic.FindLinguisticErrors();
            if (_allErrors.Count == 0)
            {
                _statisticsService.ActionMade("InneSprawdzBledy", Resources.LinguisticErrorsView_DocumentHasNoLinguisticErrors);
                var message = new ShowMessageBoxMessage
                {
                    Buttons = System.Windows.MessageBoxButton.OK,
                    Icon = System.Windows.MessageBoxImage.Asterisk,
                    Message = Resources.LinguisticErrorsView_DocumentHasNoLinguisticErrors
                };
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message);
            }
            else
            {
                _selectedErrorIndex = 0;
                SelectedError = _allErrors.First();
            }
        }
    }
}
