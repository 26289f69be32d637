/*
 * Backs the link-open error dialog. SetMessageArgument stores the link text and notifies bindings,
 * and CanShowView is true only once a link is set. The copy command places the link on the
 * clipboard before asking the view to close.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalreLin.UI.Helpers;

namespace RalreLin.UI.LinkOpenError
{
    public class LinkOpenErrorViewModel : ViewModelBase, ILinkOpenErrorViewModel
    {
        public string Hyperlink
        {
            get; private set;
        }

        public RelayCommand CopyLinkToClipboardCommand { get; private set; }

        public override bool CanShowView
        {
            get { return Hyperlink != null; }
        }

        public LinkOpenErrorViewModel()
        {
            CopyLinkToClipboardCommand = new RelayCommand(CopyLinkToClipboardAndClose);
        }

        public override void SetMessageArgument(object argument)
        {
            // A non-string argument becomes null here.
            Hyperlink = argument as string;
            RaisePropertyChanged(() => Hyperlink);
        }

        private void CopyLinkToClipboardAndClose()
        {
            Clipboard.SetText(Hyperlink);
            RaiseRequestClose();
        }
    }
}
