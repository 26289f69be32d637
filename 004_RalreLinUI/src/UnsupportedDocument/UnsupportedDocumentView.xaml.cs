/*
 * Code-behind for a WPF view that hands the application, window and unsupported-document view
 * model to ViewBase and then builds its XAML content.
 */
using RalreLin.Word;

namespace RalreLin.UI.UnsupportedDocument
{
    /// <summary>
    /// Interaction logic for UnsupportedDocumentView.xaml
    /// </summary>
    public partial class UnsupportedDocumentView : ViewBase
    {
        public UnsupportedDocumentView(
            IApplication application,
            IRalreLinWindow window,
            IUnsupportedDocumentViewModel unsupportedDocumentViewModel) : base(application, window, unsupportedDocumentViewModel)
        {
            InitializeComponent();
        }
    }
}
