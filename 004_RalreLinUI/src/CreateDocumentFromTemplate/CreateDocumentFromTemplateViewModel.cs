/*
 * Builds one list item per TemplateType enum value and narrows the visible list by a
 * case-insensitive substring of the description whenever FilterText changes. Next and previous
 * commands move the selection through the visible list without wrapping. Confirming opens the
 * chosen template through the template logic, closes this window, focuses the new document and
 * records the template as recent. It then sends a message asking for the fill-template view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Castle.Core.Internal;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Extensions;
using RalreLin.UI.FillTemplate;
using RalreLin.UI.Messages;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;
using RalreLin.Word.Templates;

namespace RalreLin.UI.CreateDocumentFromTemplate
{
    public class CreateDocumentFromTemplateViewModel : ViewModelBase, ICreateDocumentFromTemplateViewModel
    {
        private readonly ITemplateLogic _templateLogic;
        private readonly IRalreLinDocument _document;
        /// <summary>
        /// Full unfiltered list, built once in the constructor. Templates is cleared and refilled
        /// from it on every filter change.
        /// </summary>
        private readonly List<TemplatesViewListItem> _allTemplates;
        private string _filterText;
        private TemplatesViewListItem _selectedTemplate;

        public string FilterText
        {
            get => _filterText;
            set
            {
                _filterText = value;
                // The list is rebuilt before the change notification, so bindings that react to
                // FilterText already see the filtered Templates.
                FiltrateTemplatesList();
                RaisePropertyChanged(() => FilterText);
            }
        }

        public TemplatesViewListItem SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged(() => SelectedTemplate);
            }
        }

        public ObservableCollection<TemplatesViewListItem> Templates { get; set; }
        public RelayCommand<TemplateType> ConfirmTemplateCommand { get; private set; }
        public RelayCommand SelectNextTemplateCommand { get; private set; }
        public RelayCommand SelectPreviousTemplateCommand { get; private set; }

        public CreateDocumentFromTemplateViewModel(IRalreLinDocument document, ITemplateLogic templateLogic)
        {
            _document = document;
            _templateLogic = templateLogic;
            _allTemplates = new List<TemplatesViewListItem>();
            Templates = new ObservableCollection<TemplatesViewListItem>();
            SelectNextTemplateCommand = new RelayCommand(SelectNextTemplate);
            SelectPreviousTemplateCommand = new RelayCommand(SelectPreviousTemplate);
            // _allTemplates must be filled before FiltrateTemplatesList copies it. _filterText is
            // still null at that point, so the first filter pass shows every template.
            LoadListViewTemplates();
            SetRelayCommands();
            FiltrateTemplatesList();
        }

        /// <summary>
        /// The selected list item wins over the command parameter, which is used only when nothing
        /// is selected. Index holds the enum's integer value, so casting it back yields the same
        /// TemplateType that built the item.
        /// </summary>
        public void OpenTemplate(TemplateType templateType)
        {
            TemplateType templateToOpen;
            if (SelectedTemplate != null)
                templateToOpen = (TemplateType) SelectedTemplate.Index;
            else
                templateToOpen = templateType;

            // The order matters: the file is loaded, this window closes, and then the newest
            // document is focused. The template is recorded as recent only if loading did not
            // throw.
            _templateLogic.LoadDocumentFile(templateToOpen);
            RaiseRequestClose();
            _document.FocusNewestDocument();

            new RecentTemplates().Add(templateToOpen);
        }

        private void SetRelayCommands()
        {
            // CanExecute ignores the parameter and depends only on whether a template is selected.
            ConfirmTemplateCommand =
                new RelayCommand<TemplateType>(ConfirmTemplate, t => SelectedTemplate != null);
        }

        private void ConfirmTemplate(TemplateType templateType)
        {
            OpenTemplate(templateType);
            // The fill-template view is requested only after the document has been opened and
            // focused.
            OpenFillTemplateView();
        }

        private void LoadListViewTemplates()
        {
            _allTemplates.Clear();
            foreach (TemplateType type in Enum.GetValues(typeof(TemplateType)))
            {
                var description = type.GetDescription();
                var listItem = new TemplatesViewListItem
                {
                    Description = description,
                    TemplateType = type,
                    Index = (int) type
                };
                _allTemplates.Add(listItem);
            }
        }

        private void FiltrateTemplatesList()
        {
            Templates.Clear();
            var filteredTemplates = new List<TemplatesViewListItem>();
            // Both sides are lowercased, so the filter "LET" matches a description such as "Cover
            // letter". A null or empty filter shows every template.
            filteredTemplates.AddRange(_filterText.IsNullOrEmpty()
                ? _allTemplates
                : _allTemplates.Where(template => template.Description.ToLower().Contains(_filterText.ToLower())));
            foreach (var template in filteredTemplates) Templates.Add(template);
        }

        private void OpenFillTemplateView()
        {
            Messenger.Default.Send(new OpenWindowMessage { ViewType = typeof(FillTemplateView) });
        }

        /// <summary>
        /// When nothing is selected, the first visible item is selected. With three items and index
        /// 2 selected, the next index 3 exceeds Count-1 = 2, so the selection stays put. If the
        /// selected item was filtered out, IndexOf gives -1 and +1 gives 0, so the first item is
        /// selected.
        /// </summary>
        private void SelectNextTemplate()
        {
            if (_selectedTemplate == null)
            {
                if (Templates.Count > 0)
                {
                    SelectedTemplate = Templates[0];
                }
            }
            else
            {
                var index = Templates.IndexOf(_selectedTemplate) + 1;
                if (index <= Templates.Count-1)
                {
                    SelectedTemplate = Templates[index];
                }
            }
        }

        /// <summary>
        /// At index 0 the computed -1 fails the check, so the selection stays. If the selected item
        /// was filtered out, -1 - 1 = -2 and nothing changes.
        /// </summary>
        private void SelectPreviousTemplate()
        {
            if (_selectedTemplate == null)
            {
                if (Templates.Count > 0)
                {
                    SelectedTemplate = Templates[0];
                }
            }
            else
            {
                var index = Templates.IndexOf(_selectedTemplate) - 1;
                if (index >= 0)
                {
                    SelectedTemplate = Templates[index];
                }
            }
        }
    }

    /// <summary>
    /// One row of the template list. Index equals the integer value of TemplateType, and
    /// OpenTemplate relies on that to cast it back.
    /// </summary>
    public class TemplatesViewListItem
    {
        public TemplateType TemplateType { get; set; }
        public string Description { get; set; }
        public int Index { get; set; }
    }
}
