/*
 * View model for the ambiguous-links window: it receives the signature list as the message
 * argument and lists unresolved signatures first. Finish closes only when every signature has a
 * checked link, while Cancel clears all checks before closing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.Authentication;
using RalreLin.Common.Links;
using RalreLin.UI.Messages;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.UI.Properties;

namespace RalreLin.UI.Links
{
    public class AmbiguousSignaturesViewModel : ViewModelBase, IAmbiguousLinksViewModel
    {
        private readonly IAuthenticationContext _authenticationContext;
        public ObservableCollection<AmbiguousSignature> Signatures { get; private set; }

        public RelayCommand CancelAmbiguousLinksCommand { get; set; }

        public RelayCommand FinishAmbiguousLinksCommand { get; set; }

        public RelayCommand<string> ShowInLexCommand { get; set; }
        
        public AmbiguousSignaturesViewModel(IAuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
            Signatures = new ObservableCollection<AmbiguousSignature>();
            CancelAmbiguousLinksCommand = new RelayCommand(CancelChoosingAmbiguousLinks);
            FinishAmbiguousLinksCommand = new RelayCommand(FinishChoosingAmbiguousLinks);
            ShowInLexCommand = new RelayCommand<string>(ShowInLex);
        }

        public override void SetMessageArgument(object argument)
        {
            SetLinks(argument);
        }

        private void SetLinks(object argument)
        {
            // Any other argument type is ignored and leaves the current list in place.
            var ambiguousSignatures = argument as List<AmbiguousSignature>;
            if (ambiguousSignatures == null)
            {
                return;
            }

            // Replacing the collection needs the explicit change notification so bindings pick up
            // the new instance.
            Signatures = new ObservableCollection<AmbiguousSignature>(SortByUnselectedSignature(ambiguousSignatures));
            RaisePropertyChanged(() => Signatures);
        }

        private void CancelChoosingAmbiguousLinks()
        {    
            // Clearing the flags on these shared objects makes the processor treat every ambiguous
            // signature as unchosen.
            foreach (var ambiguousSignature in Signatures)
            {
                ambiguousSignature.Links.ForEach(x => x.IsChecked = false);
            }
            RaiseRequestClose();
        }

        private void FinishChoosingAmbiguousLinks()
        {
            // An empty list passes this check and closes at once.
            if (Signatures.All(x => x.Links.Any(y => y.IsChecked)))
            {
                RaiseRequestClose();
            }
            else
            {
                var showMessageBoxMessage = new ShowMessageBoxMessage
                {
                    Message = Resources.AmbiguousLinks_SelectLinkForAllSignatureError,
                    Buttons = MessageBoxButton.OK,
                    Icon = MessageBoxImage.Asterisk
                };
                Messenger.Default.Send(showMessageBoxMessage);
            }
        }

        private List<AmbiguousSignature> SortByUnselectedSignature(List<AmbiguousSignature> ambiguousSignatures)
        {
            // OrderBy on a bool puts false before true, so signatures with no checked link come
            // first.
            return ambiguousSignatures.OrderBy(x => x.Links.Any(y => y.IsChecked)).ToList();
        }

        private void ShowInLex(string url)
        {
            // The URL string is passed to the process start unchanged.
            Process.Start(new ProcessStartInfo(url));
        }
    }
}
