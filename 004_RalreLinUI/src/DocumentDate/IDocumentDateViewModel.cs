/*
 * Contract for a date view model: a settable DateTime, three getters returning the document date
 * as a DateTime, as text and as a tip string, and two save commands.
 */
using RalreLin.UI.Utils;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace RalreLin.UI.DocumentDate
{
    public interface IDocumentDateViewModel : IViewModelBase, IDataErrorInfo
    {
        DateTime SelectedDate { get; set; }

        DateTime GetDocumentDate();
        string GetDocumentDateAsText();
        string GetDocumentDateTip();

        ICommand SaveSelectedDateCommand { get; }
        ICommand SaveActualDateCommand { get; }
    }
}
