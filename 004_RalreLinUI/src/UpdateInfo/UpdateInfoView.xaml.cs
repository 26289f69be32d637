/*
 * Code-behind for the update-information view. Unlike the link and document views, it also passes
 * the Autofac component context to ViewBase. After building its XAML content, it calls
 * RegisterOpenWindowMessage with false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autofac;
using RalreLin.Common;
using RalreLin.Common.Authentication;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Templates;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using Version = System.Version;

namespace RalreLin.UI.UpdateInfo
{
    /// <summary>
    /// Interaction logic for UpdateInfoView.xaml
    /// </summary>
    public partial class UpdateInfoView : ViewBase
    {
        public UpdateInfoView(
            IComponentContext componentContext,
            IApplication application,
            IRalreLinWindow window,
            IUpdateInfoViewModel viewModel) : 
            base(componentContext, application, window, viewModel)
        {
            InitializeComponent();
            RegisterOpenWindowMessage(false);
        }
    }
}
