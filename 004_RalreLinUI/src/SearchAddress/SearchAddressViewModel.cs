/*
 * Drives the address search dialog. It copies the address API definitions from application
 * settings into a list of data sources, builds an entry filter from either one phrase or several
 * per-field phrases, and runs the search on a background task through the address API service.
 * When the selected source requires authentication, the call goes through the authenticated
 * invoker. Results come back through the dispatcher captured at construction, and the chosen entry
 * is formatted and inserted through the basic logic. One cancellation token source, shared by
 * SearchAddress, SearchApi and Close, lets a newer search or a closed dialog discard a search that
 * is still running.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Services;
using RalreLin.Services.Contracts;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.UI.Utils;
using RalreLin.Word.Exceptions;
using RalreLin.Word.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace RalreLin.UI.SearchAddress
{
    public class SearchAddressViewModel : ViewModelBase, ISearchAddressViewModel
    {
        private readonly IBasicLogic _basicLogic;
        private readonly IAddressApiService _addressApiService;
        private readonly IAuthenticatedInvoker _authenticatedInvoker;
        /// <summary>
        /// Null until the first search. Each search replaces it, and Close cancels the current one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isSearchingInProgress;
        /// <summary>
        /// Null before the first search and while a search is running, because SearchAddress clears
        /// it first.
        /// </summary>
        private List<Entry> _adresses;
        private Entry _selectedAddress;
        private bool _isUsingAdvancedMode;

        /// <summary>
        /// Set to true on the calling thread when a search starts. It is set back to false only
        /// through the dispatcher, on success or failure.
        /// </summary>
        public bool IsSearchingInProgress
        {
            get => _isSearchingInProgress;

            private set
            {
                _isSearchingInProgress = value;
                RaisePropertyChanged(() => IsSearchingInProgress);
            }
        }

        public List<Entry> Addresses
        {
            get => _adresses;
            private set
            {
                _adresses = value;
                RaisePropertyChanged(() => Addresses);
            }
        }

        /// <summary>
        /// A new list is built from settings on each reload. It is empty, never null, after the
        /// first reload.
        /// </summary>
        public List<ApiDefinition> DataSources { get; private set; }
        /// <summary>
        /// Has no change notification of its own, so ReloadSources raises it explicitly.
        /// SearchAddress reads its AuthRequired, and ReloadSources sets it to the first source
        /// whenever any source exists.
        /// </summary>
        public ApiDefinition SelectedDataSource { get; set; }

        /// <summary>
        /// Both derived properties are computed from this entry, so they are re-raised with it. The
        /// insert command can execute only while this is non-null.
        /// </summary>
        public Entry SelectedAddress
        {
            get => _selectedAddress;
            set
            {
                _selectedAddress = value;
                RaisePropertyChanged(() => SelectedAddress);
                RaisePropertyChanged(() => FullSelectedAddress);
                RaisePropertyChanged(() => SelectedAddressPhoneNumber);
            }
        }

        public bool IsUsingAdvancedMode
        {
            get => _isUsingAdvancedMode;

            private set
            {
                _isUsingAdvancedMode = value;
                RaisePropertyChanged(() => IsUsingAdvancedMode);
            }
        }

        /// <summary>
        /// Example: street "Main", number "5", flat "2", postal code "10", town "X" gives "Main
        /// 5/2, 10 X". A blank flat number drops the slash and gives "Main 5, 10 X".
        /// </summary>
        public string FullSelectedAddress => _selectedAddress == null ? null :
            $"{_selectedAddress.Address.Street} {_selectedAddress.Address.Number}{(!string.IsNullOrWhiteSpace(_selectedAddress.Address.FlatNumber) ? "/" + _selectedAddress.Address.FlatNumber : string.Empty)}, {_selectedAddress.Address.PostalCode} {_selectedAddress.Address.Town}";

        /// <summary>
        /// Null when there is no selection or no numbers. Otherwise the numbers are joined, so two
        /// numbers "1" and "2" give "1, 2".
        /// </summary>
        public string SelectedAddressPhoneNumber => (_selectedAddress == null || _selectedAddress.PhoneNumbers == null || _selectedAddress.PhoneNumbers.Count == 0) ? null : string.Join(", ", _selectedAddress.PhoneNumbers);

        public string SimpleSearchPhrase { get; set; }

        /// <summary>
        /// Used only in advanced mode. AdvancedSearch skips any of these phrases that is blank or
        /// whitespace.
        /// </summary>
        public string NameSearchPhrase { get; set; }

        public string FirstNameSearchPhrase { get; set; }

        public string LastNameSearchPhrase { get; set; }

        public string CitySearchPhrase { get; set; }
        public RelayCommand InsertAddressCommand { get; private set; }
        public RelayCommand ToggleSearchModeCommand { get; private set; }
        public RelayCommand SearchAddressCommand { get; private set; }
        public RelayCommand ShowSettingsCommand { get; private set; }
        /// <summary>
        /// With no definitions configured, this opens the add-source window, reloads sources and
        /// checks again. The view can therefore still open if a source was added there; otherwise
        /// it reports false.
        /// </summary>
        public override bool CanShowView
        {
            get
            {
                var check = new Func<bool>(() => Common.Properties.Settings.Default.AddressApiDefinitions != null && Common.Properties.Settings.Default.AddressApiDefinitions.Count > 0);
                if (!check())
                {
                    Messenger.Default.Send(new OpenWindowMessage { ViewType = typeof(AddAddressSource.AddAddressSourceView) });
                    ReloadSources();
                }

                return check();
            }
        }

        /// <summary>
        /// Dispatcher of the thread that constructs the view model. The background search updates
        /// bound properties only through it.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public SearchAddressViewModel(IBasicLogic basicLogic, IAddressApiService addressApiService, IAuthenticatedInvoker authenticatedInvoker)
        {
            _basicLogic = basicLogic;
            _addressApiService = addressApiService;
            _authenticatedInvoker = authenticatedInvoker;

            // Insert needs a selected address. Search is gated by CanDoSearch.
            InsertAddressCommand = new RelayCommand(() => InsertAddress(), () => SelectedAddress != null);
            ToggleSearchModeCommand = new RelayCommand(() => ToggleSearchMode());
            SearchAddressCommand = new RelayCommand(() => SearchAddress(), () => CanDoSearch());
            ShowSettingsCommand = new RelayCommand(() => ShowSettings());

            // Loads sources at construction, so DataSources and SelectedDataSource are set from
            // the start.
            ReloadSources();
        }

        /// <summary>
        /// Cancelling makes a running search throw at its next token check, so its results and busy
        /// flag are never assigned.
        /// </summary>
        public override void Close()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private void InsertAddress()
        {
            // Example: name "Ann" with the address above gives "Ann, Main 5/2, 10 X".
            var text = _selectedAddress.Name + ", " + FullSelectedAddress;

            try
            {
                _basicLogic.InsertText(text);
                // The dialog closes only after a successful insert. If the insert raises a Word
                // operation error, it is reported and the dialog stays open.
                RaiseRequestClose();
            }
            catch (InvalidWordOperationException e)
            {
                ExceptionHandler.HandleInvalidWordOperationException(e);
            }
        }

        private void ToggleSearchMode()
        {
            IsUsingAdvancedMode = !_isUsingAdvancedMode;
        }

        /// <summary>
        /// Clears old results first so a failed search leaves the list empty. A new token source
        /// replaces the previous one on every search, and the previous search is cancelled.
        /// </summary>
        private void SearchAddress()
        {
            Addresses = null;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            // With authentication required, the invoker wraps the start of the search here.
            // SearchApi then wraps the service call in it again on the background thread.
            if (SelectedDataSource.AuthRequired)
            {
                _authenticatedInvoker.Invoke(() => SelectSearchMethod());
            }
            else
            {
                SelectSearchMethod();
            }
        }

        private void SelectSearchMethod()
        {
            if (IsUsingAdvancedMode)
            {
                AdvancedSearch();
            }
            else
            {
                SimpleSearch();
            }
        }

        private void SimpleSearch()
        {
            // Simple mode sets only Text and leaves Fields unset.
            var filter = new EntryFilter()
            {
                Text = SimpleSearchPhrase
            };

            SearchApi(filter);
        }

        private void AdvancedSearch()
        {
            // Each non-blank phrase adds one "contains" filter, with its field name passed as
            // written. Example: name "Ann" and city "X" give two filters, on "name" and
            // "address.town". If every phrase is blank, the list stays empty.
            var filter = new EntryFilter()
            {
                Fields = new List<EntryFieldFilter>()
            };
            if (!String.IsNullOrWhiteSpace(NameSearchPhrase))
            {
                filter.Fields.Add(new EntryFieldFilter()
                {
                    Field = "name",
                    Contains = NameSearchPhrase
                });
            }
            if (!String.IsNullOrWhiteSpace(FirstNameSearchPhrase))
            {
                filter.Fields.Add(new EntryFieldFilter()
                {
                    Field = "firstName",
                    Contains = FirstNameSearchPhrase
                });
            }
            if (!String.IsNullOrWhiteSpace(LastNameSearchPhrase))
            {
                filter.Fields.Add(new EntryFieldFilter()
                {
                    Field = "lastName",
                    Contains = LastNameSearchPhrase
                });
            }
            if (!String.IsNullOrWhiteSpace(CitySearchPhrase))
            {
                filter.Fields.Add(new EntryFieldFilter()
                {
                    Field = "address.town",
                    Contains = CitySearchPhrase
                });
            }
            SearchApi(filter);
        }

        private void SearchApi(EntryFilter filter)
        {
            // Set before the task starts, so the busy state shows right away.
            IsSearchingInProgress = true;
            // The token is passed to StartNew as well as checked inside, so a search cancelled
            // before starting never runs. It is this search's own token, not that of a later one.
            var token = _cancellationTokenSource.Token;
            Task.Factory.StartNew(() =>
            {
                List<Entry> entries = null;
                // Set only after the service call returns. Inside the invoker it is set within the
                // wrapped action, so it stays false if that action never completes.
                bool success = false;

                try
                {
                    Action getEntries = () =>
                    {
                        entries = _addressApiService.Search(SelectedDataSource, filter);
                    };

                    if (SelectedDataSource.AuthRequired)
                    {
                        _authenticatedInvoker.Invoke(() =>
                        {
                            getEntries();
                            success = true;
                        });
                    }
                    else
                    {
                        getEntries();
                        success = true;
                    }
                }
                catch (Exception ex)
                {
                    // For a cancelled search this throws with the same token the task was started
                    // with, so the task ends as cancelled and no error is shown.
                    token.ThrowIfCancellationRequested();
                    var apiException = ex as ApiException;

                    // Invoke is synchronous: the busy flag is cleared and the error is reported
                    // with the resource message before the task goes on.
                    _dispatcher.Invoke(() =>
                    {
                        IsSearchingInProgress = false;
                        ExceptionHandler.HandleException(apiException ?? ex, Logger, true,
                            Resources.SearchAddressViewModel_Error_Exception);
                    });
                }

                // Results and the busy flag of a cancelled search are discarded rather than
                // assigned to a closed view or over those of a newer search.
                token.ThrowIfCancellationRequested();
                // This branch covers both the failure path and an invoker that returned without
                // running the call to completion.
                if (!success)
                {
                    _dispatcher.Invoke(() => IsSearchingInProgress = false);
                }
                else
                {
                    _dispatcher.Invoke(() =>
                    {
                        // Results are assigned before the busy flag clears, so the list is in
                        // place when the view leaves its busy state.
                        Addresses = entries;
                        IsSearchingInProgress = false;
                    });
                }
            }, token);
        }

        /// <summary>
        /// No sources means no search, in either mode.
        /// </summary>
        private bool CanDoSearch()
        {
            if (DataSources == null || DataSources.Count == 0)
            {
                return false;
            }

            if (_isUsingAdvancedMode)
            {
                // True when any of the four phrases is non-empty. A whitespace-only phrase counts
                // here, but AdvancedSearch skips it, which can leave the filter with no fields.
                return !(string.IsNullOrEmpty(NameSearchPhrase) && string.IsNullOrEmpty(FirstNameSearchPhrase) &&
                        string.IsNullOrEmpty(LastNameSearchPhrase)) || !String.IsNullOrEmpty(CitySearchPhrase);
            }
            // Simple mode needs a non-empty phrase.
            return !string.IsNullOrEmpty(SimpleSearchPhrase);
        }

        #region sources managment

        /// <summary>
        /// Opens the address sources window, then reloads so that any changes to the definitions
        /// show in the source list.
        /// </summary>
        private void ShowSettings()
        {
            Messenger.Default.Send(new OpenWindowMessage { ViewType = typeof(AddressSources.AddressSourcesView) });
            ReloadSources();
        }

        private void ReloadSources()
        {
            // A missing definition list is replaced by an empty one and saved, so the later reads
            // here and in CanShowView never see null.
            if (Common.Properties.Settings.Default.AddressApiDefinitions == null)
            {
                Common.Properties.Settings.Default.AddressApiDefinitions = new List<ApiDefinition>();
                Common.Properties.Settings.Default.Save();
            }

            // Builds a fresh list from the settings list.
            DataSources = Common.Properties.Settings.Default.AddressApiDefinitions.Select(d => d).ToList();
            RaisePropertyChanged(() => DataSources);

            // The previous selection is matched by Name in the reloaded list. If that source is
            // gone, the first source is chosen, or null when the list is empty. Example: "A"
            // selected and a reloaded list [B, A] gives A, while [B] alone gives B. Bindings
            // receive an interim null notification before the restored selection.
            if (SelectedDataSource != null)
            {
                string selectedSourceName = SelectedDataSource.Name;
                SelectedDataSource = null;
                RaisePropertyChanged(() => SelectedDataSource);

                SelectedDataSource = DataSources.FirstOrDefault(s => s.Name == selectedSourceName)
                    ?? DataSources.FirstOrDefault();
            }
            else
            {
                SelectedDataSource = DataSources.FirstOrDefault();
            }

            RaisePropertyChanged(() => SelectedDataSource);
        }

        #endregion
    }
}
