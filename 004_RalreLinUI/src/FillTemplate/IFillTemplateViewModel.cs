/*
 * Contract for a view model holding ContentControl items from the Word logic layer in an
 * observable collection, with one command that fills the template.
 */
using RalreLin.UI.Utils;
using RalreLin.Word.Logic.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace RalreLin.UI.FillTemplate
{
    public interface IFillTemplateViewModel : IViewModelBase, IDataErrorInfo
    {
        ICommand FillTemplateCommand { get; }
        ObservableCollection<ContentControl> FormFields { get; }
    }
}
