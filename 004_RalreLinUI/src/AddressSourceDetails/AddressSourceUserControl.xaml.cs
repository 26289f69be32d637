/*
 * Code-behind for the address source user control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
#region Using directives

using System.Windows.Controls;

#endregion

namespace RalreLin.UI.AddressSourceDetails
{
    /// <summary>
    /// Interaction logic for AddressSourceUserControl.xaml
    /// </summary>
    public partial class AddressSourceUserControl : UserControl
    {
        public AddressSourceUserControl()
        {
            InitializeComponent();
        }
    }
}
