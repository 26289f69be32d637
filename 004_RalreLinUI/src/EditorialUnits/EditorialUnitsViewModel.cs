/*
 * Lets the user pick an editorial unit from a short recent list or from the full list filtered by
 * name, then inserts it through the autonumbering logic. Both lists share one selection model, and
 * the recent selection takes precedence: insertion uses SelectedRecentEditorialUnit when set,
 * otherwise SelectedEditorialUnit. The next and previous commands walk through the recent list and
 * then continue into the full list. The recent list is static, holds at most three units with the
 * newest first, and outlives each view model instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.Helpers;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word;
using RalreLin.Word.Exceptions;
using RalreLin.Word.Logic;
using RalreLin.Word.Utils;

namespace RalreLin.UI.EditorialUnits
{
    public class EditorialUnitsViewModel : ViewModelBase, IEditorialUnitsViewModel
    {
        private readonly IAutonumberingLogic _autonumberingLogic;
        private readonly IRalreLinDocument _document;
        private readonly List<Common.EditorialUnits.EditorialUnit> _allUnits;

        /// <summary>
        /// Static, so every instance of this view model reads and updates the same recent list.
        /// </summary>
        private static readonly List<Common.EditorialUnits.EditorialUnit> RecentUnits = new List<Common.EditorialUnits.EditorialUnit>();
        private Common.EditorialUnits.EditorialUnit _selectedRecentEditorialUnit;
        private Common.EditorialUnits.EditorialUnit _selectedEditorialUnit;
        private string _filterText;

        /// <summary>
        /// Exposes the shared List itself. A plain List raises no collection-change notifications.
        /// </summary>
        public List<Common.EditorialUnits.EditorialUnit> RecentEditorialUnits => RecentUnits;
        public Common.EditorialUnits.EditorialUnit SelectedRecentEditorialUnit
        {
            get => _selectedRecentEditorialUnit;
            set
            {
                _selectedRecentEditorialUnit = value;
                RaisePropertyChanged(() => SelectedRecentEditorialUnit);
            }
        }
        public ObservableCollection<Common.EditorialUnits.EditorialUnit> EditorialUnits { get; private set; }
        public Common.EditorialUnits.EditorialUnit SelectedEditorialUnit
        {
            get => _selectedEditorialUnit;
            set
            {
                _selectedEditorialUnit = value;
                RaisePropertyChanged(() => SelectedEditorialUnit);
            }
        }
        /// <summary>
        /// The value must not be null, because LoadListViewEditorialUnits calls ToLower on it.
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            set
            {
                _filterText = value;
                LoadListViewEditorialUnits(_filterText);
                RaisePropertyChanged(() => FilterText);
            }
        }

        public RelayCommand InsertEditorialUnitCommand { get; private set; }
        public RelayCommand SelectPreviousEditorialUnitCommand { get; private set; }
        public RelayCommand SelectNextEditorialUnitCommand { get; private set; }

        public EditorialUnitsViewModel(
            IAutonumberingLogic autonumberingLogic,
            IRalreLinDocument document)
        {
            _autonumberingLogic = autonumberingLogic;
            _document = document;

            _allUnits = new Common.EditorialUnits.EditorialUnits().GetElements();
            EditorialUnits = new ObservableCollection<Common.EditorialUnits.EditorialUnit>(_allUnits);


            // Clears and refills EditorialUnits with every unit. The filter is blank, so no unit
            // is auto-selected.
            LoadListViewEditorialUnits(string.Empty);

            SetRelayCommands();
        }

        private void SetRelayCommands()
        {
            SelectNextEditorialUnitCommand = new RelayCommand(SelectNextItem);
            SelectPreviousEditorialUnitCommand = new RelayCommand(SelectPreviousItem);
            InsertEditorialUnitCommand = new RelayCommand(InsertEditorialUnit, CanExecuteInsertEditorialUnitCommand);
        }

        private bool CanExecuteInsertEditorialUnitCommand()
        {
            return SelectedEditorialUnit != null || SelectedRecentEditorialUnit != null;
        }

        /// <summary>
        /// Matches case-insensitively on Name, and a blank or whitespace-only filter shows every
        /// unit. A non-blank filter with matches selects the first match, for example "art" selects
        /// the first unit whose name contains "art". This does not clear
        /// SelectedRecentEditorialUnit, which still takes precedence on insert.
        /// </summary>
        private void LoadListViewEditorialUnits(string filter)
        {
            EditorialUnits.Clear();
            var lowerFilter = filter.ToLower();
            foreach (var item in _allUnits)
            {
                if (String.IsNullOrWhiteSpace(filter) || item.Name.ToLower().Contains(lowerFilter))
                {
                    EditorialUnits.Add(item);
                }
            }

            if (!String.IsNullOrWhiteSpace(filter) && EditorialUnits.Count > 0)
            {
                SelectedEditorialUnit = EditorialUnits.First();
            }
        }

        private void SelectFirstEditorialUnit()
        {
            // Uses IsNullOrEmpty, so a filter of only spaces counts as set here and the selection
            // starts in the full list.
            if (String.IsNullOrEmpty(FilterText) && RecentEditorialUnits.Count > 0)
            {
                SelectedRecentEditorialUnit = RecentEditorialUnits[0];
            }
            else if (EditorialUnits.Count > 0)
            {
                SelectedEditorialUnit = EditorialUnits[0];
            }
        }

        private void SelectNextItem()
        {
            // Select first item if none is selected
            if (SelectedRecentEditorialUnit == null && SelectedEditorialUnit == null)
            {
                SelectFirstEditorialUnit();
                return;
            }

            // IndexOf gives -1 when no recent unit is selected, so the first branch below needs
            // the explicit null check.
            var index = RecentEditorialUnits.IndexOf(SelectedRecentEditorialUnit);

            // With recent [A, B] and A selected, index 0 is less than 1, so B is selected. With B
            // selected, control falls through to the full list.
            if (SelectedRecentEditorialUnit != null && index < RecentEditorialUnits.Count - 1)
            {
                SelectedRecentEditorialUnit = RecentEditorialUnits[index + 1];
            }
            else if (SelectedEditorialUnit == null && EditorialUnits.Count > 0)
            {
                // The recent selection is cleared when moving into the full list, so insertion
                // then uses the full-list unit.
                SelectedRecentEditorialUnit = null;
                SelectedEditorialUnit = EditorialUnits[0];
            }
            else
            {
                // At the last unit the selection stays. A unit filtered out of the list gives -1 +
                // 1 = 0, so the first unit is selected.
                index = EditorialUnits.IndexOf(SelectedEditorialUnit);
                if (index < EditorialUnits.Count - 1)
                {
                    SelectedEditorialUnit = EditorialUnits[index + 1];
                }
            }
        }

        private void SelectPreviousItem()
        {
            // Select first item if none is selected
            if (SelectedRecentEditorialUnit == null && SelectedEditorialUnit == null)
            {
                SelectFirstEditorialUnit();
                return;
            }

            var index = RecentEditorialUnits.IndexOf(SelectedRecentEditorialUnit);
            
            // The first recent unit is the top of the combined sequence, so moving up from it does
            // nothing.
            if (index == 0)
            {
                return;
            }

            if (SelectedRecentEditorialUnit != null && index > 0)
            {
                SelectedRecentEditorialUnit = RecentEditorialUnits[index - 1];
            }
            else
            {
                // Moving up past the first full-list unit, or from a unit no longer in the list
                // (index -1), jumps to the last recent unit and clears the full-list selection.
                // With no recent units, nothing changes.
                index = EditorialUnits.IndexOf(SelectedEditorialUnit);
                if (index > 0)
                {
                    SelectedEditorialUnit = EditorialUnits[index - 1];
                }
                else
                {
                    if (RecentEditorialUnits.Count == 0)
                    {
                        return;
                    }

                    SelectedRecentEditorialUnit = RecentEditorialUnits.Last();
                    SelectedEditorialUnit = null;
                }
            }
        }

        /// <summary>
        /// Move-to-front with a cap of three. Recent [A, B, C] plus D becomes [D, A, B, C] and is
        /// trimmed to [D, A, B]. Re-inserting B into [A, B, C] removes it first and gives [B, A,
        /// C], so no duplicates appear.
        /// </summary>
        private void UpdateRecentEditorialUnits(Common.EditorialUnits.EditorialUnit currentUnit)
        {
            if (RecentEditorialUnits.Contains(currentUnit))
            {
                RecentEditorialUnits.Remove(currentUnit);
            }
            RecentEditorialUnits.Insert(0, currentUnit);
            if (RecentEditorialUnits.Count > 3)
            {
                RecentEditorialUnits.RemoveRange(3, RecentEditorialUnits.Count - 3);
            }
        }

        private void InsertEditorialUnit()
        {
            try
            {
                // The command's CanExecute ensures at least one selection exists before this runs.
                var currentUnit = SelectedRecentEditorialUnit ?? SelectedEditorialUnit;
                // The using block disposes the scope even when the insert throws.
                using (new SuspendedEventsScope(_document))
                {
                    _autonumberingLogic.InsertEditorialUnit(currentUnit);
                }
                // The recent list is updated and the window closed only after a successful insert.
                // Each caught exception leaves both unchanged.
                UpdateRecentEditorialUnits(currentUnit);
                RaiseRequestClose();
            }
            catch (InvalidWordOperationException e)
            {
                ExceptionHandler.HandleInvalidWordOperationException(e);
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException and InvalidDataException both show the same "cannot
                // insert here" error box.
                Messenger.Default.Send(new ShowMessageBoxMessage { Message = Properties.Resources.RibbonEditorialUnit_Error_CannotInsertHere, Icon = System.Windows.MessageBoxImage.Error });
            }
            catch (InvalidDataException)
            {
                Messenger.Default.Send(new ShowMessageBoxMessage { Message = Properties.Resources.RibbonEditorialUnit_Error_CannotInsertHere, Icon = System.Windows.MessageBoxImage.Error });
            }
        }
    }
}
