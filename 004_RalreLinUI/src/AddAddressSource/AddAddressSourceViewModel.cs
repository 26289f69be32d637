/*
 * Lets a user add an address API source, either from a JSON definition file (Simple mode) or from
 * a typed name and URL (Advanced mode). AddSource routes by Mode: the simple path checks the file
 * path, loads the file into Name, Url and IsAuthRequired, then continues into the advanced path.
 * The advanced path validates name and URL, checks the API status on a background task, and on
 * success appends the definition to the saved settings and switches to Result mode. IsInProgress
 * is set when an attempt starts and gates the commands, while Close and Reset cancel the latest
 * check's token.
 */
#region Using directives

using RalreLin.Common.Helpers;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using RalreLin.Services.Contracts;
using RalreLin.UI.AddressSourceDetails;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using Resources = RalreLin.UI.Properties.Resources;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
#endregion


namespace RalreLin.UI.AddAddressSource
{
    public class AddAddressSourceViewModel : ViewModelBase, IAddAddressSourceViewModel
    {
        #region Properties

        private readonly IAddressApiService _addressApiService;
        /// <summary>
        /// Holds the dispatcher of the thread that builds the view model; ShowErrorMessage and the
        /// end of AddAdvancedSource route UI work through it from the background task.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Null until the first connection check; each advanced attempt replaces it with a new
        /// source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private ViewMode _mode;
        /// <summary>
        /// Stored as a ViewMode but exposed as an int; the setter casts any int to ViewMode, and C#
        /// does not check that the value is a defined member.
        /// </summary>
        public int Mode
        {
            get { return (int)_mode; }
            set
            {
                _mode = (ViewMode)value;
                RaisePropertyChanged(() => Mode);
            }
        }

        private string _definitionFilePath;
        public string DefinitionFilePath
        {
            get { return _definitionFilePath; }
            set
            {
                _definitionFilePath = value;
                RaisePropertyChanged(() => DefinitionFilePath);
            }
        }
        
        private bool _isInProgress;
        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                _isInProgress = value;
                RaisePropertyChanged(() => IsInProgress);
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        private bool _isAuthRequired;
        public bool IsAuthRequired
        {
            get { return _isAuthRequired; }
            set
            {
                _isAuthRequired = value;
                RaisePropertyChanged(() => IsAuthRequired);
            }
        }

        #endregion

        #region Commands

        public RelayCommand SelectDefinitionFilePathCommand { get; private set; }

        public RelayCommand EnableAdvancedModeCommand { get; private set; }

        public RelayCommand AddSourceCommand { get; private set; }

        public RelayCommand ResetCommand { get; private set; }

        #endregion


        public AddAddressSourceViewModel(IAddressApiService addressApiService)
        {
            _addressApiService = addressApiService;
            _dispatcher = Dispatcher.CurrentDispatcher;

            // Ensures the list exists so SaveSource can call Add on it without a null check.
            Settings.Default.AddressApiDefinitions = Settings.Default.AddressApiDefinitions ?? new List<ApiDefinition>();

            // Selecting a file and switching to Advanced are blocked during a check, and adding is
            // also blocked in Result mode. Reset has no condition, so it stays available to cancel
            // a running check.
            SelectDefinitionFilePathCommand = new RelayCommand(SelectDefinitionFilePath, () => { return !IsInProgress; });
            EnableAdvancedModeCommand = new RelayCommand(() => ChangeMode(ViewMode.Advanced), () => { return !IsInProgress; });
            AddSourceCommand = new RelayCommand(AddSource, () => { return Mode != (int)ViewMode.Result && !IsInProgress; });
            ResetCommand = new RelayCommand(Reset);

            SetDefaultValues();
        }
        /// <summary>
        /// Only stops the task from saving or changing mode afterwards; the token is checked after
        /// GetStatus returns, so a status call already under way still runs to the end.
        /// </summary>
        public override void Close()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel(); 
            }
        }

        #region Methods

        private void SelectDefinitionFilePath()
        {
            var settings = Settings.Default;
            // Only the extension of the configured filename becomes DefaultExt. The filter uses
            // the full name, so for a filename of "sources.json" it reads
            // "Description(sources.json)|sources.json" and matches only files with exactly that
            // name.
            var extension = Path.GetExtension(settings.AddressApiDefinitionFilename);
            var message = new OpenDialogMessage
            {
                DialogType = typeof(OpenFileDialog),
                InitialDirectory = string.IsNullOrEmpty(DefinitionFilePath) ? Environment.GetFolderPath(Environment.SpecialFolder.MyComputer) : DefinitionFilePath,
                WindowTitle = Resources.AddAddressSource_InstallDirOfKPorKN,
                DefaultExt = extension,
                Filter = string.Format("{0}({1})|{1}", Resources.AddAddressSource_FileDialogFilterFileDescription, settings.AddressApiDefinitionFilename)
            };

            Messenger.Default.Send(message);
            // A null SelectedFilename keeps the previously chosen path.
            DefinitionFilePath = message.SelectedFilename ?? DefinitionFilePath;
        }

        /// <summary>
        /// Puts the view back into Simple mode with empty input; clearing IsInProgress lets the
        /// guarded commands run again.
        /// </summary>
        private void SetDefaultValues()
        {
            ChangeMode(ViewMode.Simple);
            DefinitionFilePath = string.Empty;
            Name = Url = null;
            IsAuthRequired = false;
            IsInProgress = false;
        }

        private void ChangeMode(ViewMode mode)
        {
            Mode = (int)mode;
        }

        private void ShowErrorMessage(string errorMsg)
        {
            // Uses Invoke so it can be called from the background task as well as from the UI
            // thread.
            _dispatcher.Invoke(() => { Messenger.Default.Send(new ShowMessageBoxMessage { Icon = MessageBoxImage.Stop, Title = Resources.ErrorOccurred, Message = errorMsg }); });
        }

        private void AddSource()
        {
            // Set before branching; each failure path below clears it again.
            IsInProgress = true;

            if (Mode == (int) ViewMode.Simple)
                AddSimpleSource();
            else if (Mode == (int) ViewMode.Advanced)
                AddAdvancedSource();
        }

        private void AddSimpleSource()
        {
            var errorMsg = ValidateSimpleMode();
            if (errorMsg != null)
            {
                IsInProgress = false;
                ShowErrorMessage(errorMsg);
                return;
            }

            // Every exception from opening, reading or deserializing the file gives the same
            // message. An empty file deserializes to null, so reading its Name throws and also
            // ends up here.
            try
            {
                LoadSourceDefinitionFile();
            }
            catch (Exception)
            {
                IsInProgress = false;
                ShowErrorMessage(Resources.AddAddressSource_LoadJsonException);
                return;
            }

            // Values taken from the file go through the same validation and connection check as
            // values typed in Advanced mode.
            AddAdvancedSource();
        }

        /// <summary>
        /// Returns the first error found, or null when the path is non-blank and the file exists.
        /// </summary>
        private string ValidateSimpleMode()
        {
            if (string.IsNullOrWhiteSpace(DefinitionFilePath))
                return Resources.AddAddressSource_DirectoryPathRequired;
            if (!File.Exists(DefinitionFilePath))
                return Resources.AddAddressSource_ConfigurationDoesNotExist;

            return null;
        }

        private void LoadSourceDefinitionFile()
        {
            using (var fileStream = new FileStream(DefinitionFilePath, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(fileStream))
            {
                var apiDefinition = JsonConvert.DeserializeObject<ApiDefinition>(reader.ReadToEnd(), JsonSettings.CreateNonPublicJsonSettings());
                Name = apiDefinition.Name;
                Url = apiDefinition.Url;
                IsAuthRequired = apiDefinition.AuthRequired;
            }
        }

        private void AddAdvancedSource()
        {
            // Reads the backing fields directly. Both validators always run, so both messages can
            // be shown, URL first. With only a name error, Join returns that one message without a
            // separator.
            var nameError = new NameValidator<AddAddressSourceViewModel>().Validate(this, _name);
            var urlError = new UrlValidator<AddAddressSourceViewModel>().Validate(this, _url);

            if (nameError != null || urlError != null)
            {
                IsInProgress = false;
                ShowErrorMessage(string.Join(Environment.NewLine, new[] {urlError, nameError}.Where(e => e != null)));
                return;
            }

            // A new source for each attempt; Close and Reset cancel only this one.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            // The lambda holds the local source, so it checks its own token even if a later
            // attempt has replaced the field. The token passed to StartNew only stops the task if
            // it is cancelled before the task starts.
            Task.Factory.StartNew(() =>
            {
                var isConnectionValid = CheckConnectionWithApi();

                // A cancelled attempt ends here, before any UI state is touched, so no source is
                // saved and the mode stays as it is.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Runs on the UI thread. On success it saves and then enters Result mode, which
                // disables AddSourceCommand.
                _dispatcher.Invoke(() =>
                {
                    IsInProgress = false;
                    if (isConnectionValid)
                    {
                        SaveSource();
                        ChangeMode(ViewMode.Result);
                    }
                    else
                    {
                        ShowErrorMessage(Resources.AddressSourceDetailsView_Error_Connection);
                    }
                });
            },
            _cancellationTokenSource.Token);
        }

        private void Reset()
        {
            // A check still running must not save the cleared fields or switch to Result mode.
            _cancellationTokenSource?.Cancel();
            SetDefaultValues();
            ChangeMode(ViewMode.Simple);
        }

        /// <summary>
        /// Any exception from GetStatus counts as a failed connection and is logged; the call's
        /// result is not used. The URL is trimmed only for this call.
        /// </summary>
        private bool CheckConnectionWithApi()
        {
            try
            {
                _addressApiService.GetStatus(_url.Trim());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            return true;
        }

        private void SaveSource()
        {
            // Appends the untrimmed name and URL, with no check for an entry that already exists;
            // Save then persists all settings.
            Settings.Default.AddressApiDefinitions.Add(new ApiDefinition
            {
                AuthRequired = _isAuthRequired,
                Url = _url,
                Name = _name
            });

            Settings.Default.Save();
        }
        #endregion
    }
}
