/*
 * Edits an existing ApiDefinition passed in as a message argument. SetMessageArgument copies its
 * values into bindable properties, and SaveCommand, enabled through IsValid, checks the URL on a
 * background task. Only after a successful check are the trimmed values written back into that
 * same instance, the settings saved and the view asked to close.
 */
#region Using directives

using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using RalreLin.Services.Contracts;
using RalreLin.UI.Helpers;
using RalreLin.UI.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
#endregion

namespace RalreLin.UI.AddressSourceDetails
{
    public class AddressSourceDetailsViewModel : ViewModelBase, IAddressSourceDetailsViewModel
    {
        #region Properties

        private readonly IAddressApiService _addressApiService;
        /// <summary>
        /// Captured when the field is initialized, on the thread that builds the view model; the
        /// background task in Save marshals all UI work through it.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private CancellationTokenSource _cancellationTokenSource;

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
        /// <summary>
        /// Names the validator for this property; the add view model calls the same validator types
        /// directly.
        /// </summary>
        [Validate(typeof(NameValidator<AddressSourceDetailsViewModel>))]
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
        [Validate(typeof(UrlValidator<AddressSourceDetailsViewModel>))]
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

        /// <summary>
        /// The instance passed to SetMessageArgument; Save writes into it, not into a copy.
        /// </summary>
        public ApiDefinition AddressSource { get; private set; }

        #endregion

        #region Commands

        public RelayCommand SaveCommand { get; private set; }

        #endregion


        public AddressSourceDetailsViewModel(IAddressApiService addressApiService)
        {
            _addressApiService = addressApiService;

            // CanExecute comes from IsValid, so saving is possible only while IsValid reports the
            // input as valid.
            SaveCommand = new RelayCommand(Save, IsValid);
        }

        public override void SetMessageArgument(object argument)
        {
            // The argument must be an ApiDefinition; with anything else, as yields null and
            // reading Name on the next line throws.
            AddressSource = argument as ApiDefinition;

            Name = AddressSource.Name;
            Url = AddressSource.Url;
            IsAuthRequired = AddressSource.AuthRequired;
        }

        public override void Close()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        #region Methods

        /// <summary>
        /// Unlike the add view, the task reads the token through the field, not through a captured
        /// local.
        /// </summary>
        private void Save()
        {
            IsInProgress = true;

            _cancellationTokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _addressApiService.GetStatus(_url.Trim());
                }
                catch (Exception ex)
                {
                    // A failed check clears IsInProgress and reports the connection error on the
                    // UI thread, leaving AddressSource unchanged.
                    _dispatcher.Invoke(() =>
                    {
                        IsInProgress = false;
                        ExceptionHandler.HandleException(ex, Logger, true, Properties.Resources.AddressSourceDetailsView_Error_Connection);
                    });
                    return;
                }

                // Cancelling through Close after a successful check prevents both saving and
                // closing.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                _dispatcher.Invoke(() =>
                {
                    // Saves before clearing the flag and requesting close, so the settings are
                    // written before the view goes away.
                    SaveValues();
                    IsInProgress = false;
                    RaiseRequestClose();
                });
            }, 
            _cancellationTokenSource.Token);
        }

        private void SaveValues()
        {
            // Trims name and URL only at this point; the bound properties keep the text as it was
            // entered.
            AddressSource.Name = _name.Trim();
            AddressSource.Url = _url.Trim();
            AddressSource.AuthRequired = _isAuthRequired;

            Settings.Default.Save();
        }

        #endregion
    }
}
