/*
 * Contract for a view model over EditorialUnit items. It exposes a List of recent units and an
 * ObservableCollection of units, each with a read-only selected item, plus a read-only filter
 * string and three RelayCommands. Only getters are declared, so code holding this interface cannot
 * set the selection or the filter.
 */
using GalaSoft.MvvmLight.Command;
using RalreLin.Common.EditorialUnits;
using RalreLin.UI.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RalreLin.UI.EditorialUnits
{
    public interface IEditorialUnitsViewModel : IViewModelBase, IDataErrorInfo
    {
        List<EditorialUnit> RecentEditorialUnits { get; }

        EditorialUnit SelectedRecentEditorialUnit { get; }

        /// <summary>
        /// ObservableCollection raises change notifications, so a bound list follows added or
        /// removed units without being rebound.
        /// </summary>
        ObservableCollection<EditorialUnit> EditorialUnits { get; }

        EditorialUnit SelectedEditorialUnit { get; }

        string FilterText { get; }

        RelayCommand InsertEditorialUnitCommand { get; }
        RelayCommand SelectPreviousEditorialUnitCommand { get; }
        RelayCommand SelectNextEditorialUnitCommand { get; }
    }
}
