/*
 * Reacts to the deletion of link content controls by removing the matching document links, then
 * telling the user which links went. Removal happens at once in the before-delete handler. The
 * warning is shown at once only when the selection is inside a content control. Otherwise the
 * behaviour enters a collecting state: further deletions pile into _removedLinks, and one combined
 * warning appears on the next window selection change. That selection change also arms a one-shot
 * RemoveInvalidLinks for the change after it. The flag and the list are shared by these handlers
 * and are reset once a warning is processed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.UI.Messages;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.TaskPanes.Links;
using RalreLin.Word;
using RalreLin.Word.Enums;
using RalreLin.Word.Extensions;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Links;
using RalreLin.Word.Utils;
using NetOffice.WordApi;
using Keys = RalreLin.Word.Keys;

namespace RalreLin.Addin.Behaviours
{
    class RemoveDocumentLinkAfterContentControlDeletedBehavior : Behaviour
    {
        /// <summary>
        /// True from the first deferred deletion until DisplayWarningAndRefreshTaskpane runs. While
        /// it is true, further deletions only add to _removedLinks and do not subscribe to the
        /// selection event again.
        /// </summary>
        private bool _collectingRemovedLinks;

        private readonly IApplication _application;
        private readonly IRalreLinDocument _document;
        private readonly ITaskPanesManager _taskPanes;
        private readonly ILinksRemovalLogic _linksRemovalLogic;
        private readonly IHyperlinkLogic _hyperlinkLogic;
        private readonly ILinksStyleLogic _linksStyleLogic;
        /// <summary>
        /// Removed links waiting for the warning, newest batch first. For example, removing A and B
        /// and then C gives [C, A, B].
        /// </summary>
        private readonly List<DocumentLink> _removedLinks;

        public RemoveDocumentLinkAfterContentControlDeletedBehavior(
            IApplication application, 
            IRalreLinDocument document, 
            ITaskPanesManager taskPanes, 
            ILinksRemovalLogic linksRemovalLogic, 
            IHyperlinkLogic hyperlinkLogic, 
            ILinksStyleLogic linksStyleLogic)
        {
            _document = document;
            _taskPanes = taskPanes;
            _linksRemovalLogic = linksRemovalLogic;
            _application = application;
            _hyperlinkLogic = hyperlinkLogic;
            _linksStyleLogic = linksStyleLogic;
            _removedLinks = new List<DocumentLink>();
        }

        public override Priority Priority => Priority.High;

        public override void Execute()
        {
            _document.ContentControlBeforeDelete += new BehaviourEventHandler<Document, ContentControl>((document, control) =>
            {
                using (new SuspendedEventsScope(_document))
                {
                    LogExecution("ContentControlBeforeDelete");
                    // Controls without a parsable tag, or whose tag type is not Links, belong to
                    // other behaviours and are left alone.
                    if (!TagData.TryParse(control.Tag, out var tagData) || tagData.Type != ContentControlType.Links)
                    {
                        return;
                    }

                    // Broken links are dropped before the lookup, so the containment check and the
                    // removal below work on the remaining links only.
                    _document.CurrentDocument.RemoveBrokenLinks();
                    if (!_document.CurrentDocument.LinksContainsControl(control))
                    {
                        return;
                    }

                    RemoveLinksForContentControl(control, tagData);

                    using (var selection = _application.Selection)
                    {
                        // With the cursor inside a content control the warning is shown now.
                        // Otherwise it waits for the next selection change;
                        // BlockNextContentControlEntered is called, and further deletions are
                        // collected in the meantime.
                        if (!_collectingRemovedLinks)
                        {
                            if (selection.InContentControl())
                            {
                                DisplayWarningAndRefreshTaskpane();
                            }
                            else
                            {
                                _document.BlockNextContentControlEntered();
                                _collectingRemovedLinks = true;
                                _application.Word.WindowSelectionChangeEvent += DisplayWarningOnSelectionChange;
                            }
                        }
                    }

                    // The ribbon is refreshed after every link removal, even while the warning is
                    // still pending.
                    Messenger.Default.Send(new RefreshRibbonMessage());
                }
            }, Logger, _document, true).Handler;
        }

        /// <summary>
        /// Reloads the links task pane view model so that its list reflects the links just removed.
        /// </summary>
        private void RefreshLinksCountInTaskPane(Document doc)
        {
            var viewModel = _taskPanes.GetViewModel<LinksTaskPaneViewModel>(null);
            viewModel.ReloadData();
        }

        /// <summary>
        /// Hides every links pane in the document's active window once the view model holds no
        /// links; otherwise the panes stay visible.
        /// </summary>
        private void HideTaskPaneIfNoLinks(Document activeDocument)
        {
            var viewModel = _taskPanes.GetViewModel<LinksTaskPaneViewModel>(null);

            if (viewModel.Links.Count == 0)
            {
                _taskPanes.HideAll<LinksTaskPaneViewModel>(activeDocument.ActiveWindow);
            }
        }

        /// <summary>
        /// A control whose LinkPartType is EditorialUnit removes its single link. Any other value
        /// is treated as a signature control and removes every link tied to it.
        /// </summary>
        private void RemoveLinksForContentControl(ContentControl control, TagData tagData)
        {
            if (tagData[Keys.TagDataKeys.LinkPartType] == LinkPartType.EditorialUnit.GetDescription())
            {
                RemoveLinkForEditorialUnit(control, tagData);
            }
            else
            {
                RemoveLinksForSignature(control, tagData);
            }
        }

        /// <summary>
        /// Removes every link whose signature carries the control's Uid. Each link loses its style
        /// and hyperlink, and an outgoing link also has its own content control disposed. The pane
        /// view model is updated when links are loaded, and finally the link is taken off the
        /// document's list.
        /// </summary>
        private void RemoveLinksForSignature(ContentControl control, TagData tagData)
        {
            var toRemove = GetLinkBySignatureTagUid(tagData[Keys.TagDataKeys.Uid]);
            var removed = new List<DocumentLink>();
            foreach (var linkToRemove in toRemove)
            {
                _linksStyleLogic.RemoveLinkStyle(linkToRemove);
                _hyperlinkLogic.RemoveHyperlink(linkToRemove);
                if (linkToRemove.Type == DocumentLinkType.Outgoing)
                {
                    linkToRemove.ContentControl.Dispose();
                }

                if (_document.CurrentDocument.LinksLoaded)
                {
                    var linksViewModel = _taskPanes.GetViewModel<LinksTaskPaneViewModel>(null);
                    linksViewModel.RemoveLink(linkToRemove, false);
                }

                _document.CurrentDocument.RemoveLink(linkToRemove);
                removed.Add(linkToRemove);
            }

            // The whole batch goes in front of earlier removals while keeping its own internal
            // order.
            _removedLinks.InsertRange(0, removed);
        }

        /// <summary>
        /// Matches on the Uid in the tag of each link's signature control; GetLinkByTagUid below
        /// does the same using the link's own control.
        /// </summary>
        private List<DocumentLink> GetLinkBySignatureTagUid(string uid)
        {
            return _document.CurrentDocument.Links.Where((link) =>
            {
                TagData.TryParse(link.Signature.ContentControl.Tag, out var data);
                return data[Keys.TagDataKeys.Uid] == uid;
            }).ToList();
        }

        private List<DocumentLink> GetLinkByTagUid(string uid)
        {
            return _document.CurrentDocument.Links.Where((link) =>
            {
                TagData.TryParse(link.ContentControl.Tag, out var data);
                return data[Keys.TagDataKeys.Uid] == uid;
            }).ToList();
        }

        /// <summary>
        /// Handles only the first link whose own control carries the Uid; with no match, nothing
        /// happens. When LastLink reports it as the last link, the signature control is disposed
        /// too, provided a signature exists.
        /// </summary>
        private void RemoveLinkForEditorialUnit(ContentControl control, TagData tagData)
        {
            var link = GetLinkByTagUid(tagData[Keys.TagDataKeys.Uid]).FirstOrDefault();
            if (link != null)
            {
                if (_document.CurrentDocument.LastLink(link))
                {
                    link.Signature?.ContentControl.Dispose();
                }

                _linksStyleLogic.RemoveLinkStyle(link);
                _hyperlinkLogic.RemoveHyperlink(link);
                // Queued at the front of the list for the pending warning.
                _removedLinks.Insert(0, link);
                if (_document.CurrentDocument.LinksLoaded)
                {
                    var linksViewModel = _taskPanes.GetViewModel<LinksTaskPaneViewModel>(null);
                    linksViewModel.RemoveLink(link, false);
                }
                _document.CurrentDocument.RemoveLink(link);
            }
        }

        /// <summary>
        /// Runs once, on the first selection change after a deferred deletion. It shows the
        /// warning, unsubscribes itself, and subscribes RemoveInvalidLinks for the next selection
        /// change.
        /// </summary>
        private void DisplayWarningOnSelectionChange(Selection selection)
        {
            LogExecution("DisplayWarningOnSelectionChange");
            DisplayWarningAndRefreshTaskpane();
            _application.Word.WindowSelectionChangeEvent -= DisplayWarningOnSelectionChange;
            _application.Word.WindowSelectionChangeEvent += RemoveInvalidLinks;
        }

        /// <summary>
        /// Builds and sends the warning for the collected links, then clears the collecting state;
        /// every path through the method sets _collectingRemovedLinks back to false.
        /// </summary>
        private void DisplayWarningAndRefreshTaskpane()
        {
            LogExecution("DisplayWarning");

            // Nothing was collected: the batch ends here all the same.
            if (_removedLinks.Count == 0)
            {
                _collectingRemovedLinks = false;
                return;
            }

            // Links flagged Incorrect are left out of the warning. If that leaves none, only the
            // undo stack is cleared.
            _removedLinks.RemoveAll(x => x.Incorrect);

            if (_removedLinks.Count == 0)
            {
                _document.UndoClear();
                _collectingRemovedLinks = false;
                return;
            }

            if (_document.CurrentDocument.LinksLoaded)
            {
                RefreshLinksCountInTaskPane(_document.CurrentDocument.Document);
                HideTaskPaneIfNoLinks(_document.CurrentDocument.Document);
            }

            var warningText = new StringBuilder();

            // Groups links by the signature's string form and keeps the first signature Name found
            // for each key. For example, L1 and L2 under X plus L3 under Y give two groups, X:
            // [L1, L2] and Y: [L3].
            var linksSignatures = new Dictionary<string, string>();
            var distinctLinks = new Dictionary<string, List<DocumentLink>>();
            foreach (var removedLink in _removedLinks)
            {
                var signature = removedLink.Signature.ToString();
                if (!distinctLinks.ContainsKey(signature))
                {
                    distinctLinks.Add(signature, new List<DocumentLink>());
                    linksSignatures.Add(signature, removedLink.Signature.Name);
                }

                distinctLinks[signature].Add(removedLink);
            }

            warningText.AppendLine(Properties.Resources.RemoveDocumentLinkAfterContentControlDeletedBehavior_RemovedLinkWaring);
            foreach (var path in distinctLinks.Keys)
            {
                // A group that holds any Annexation link gets the single document-reference line.
                // Other groups list their links, joined with commas, under a heading of name and
                // path.
                if (distinctLinks[path].Any(link => link.Type == DocumentLinkType.Annexation))
                {
                    warningText.AppendFormat(Properties.Resources.RemoveDocumentLinkAfterContentControlDeletedBehavior_RemovedDocumentReference,
                        linksSignatures[path] + " (" + path + ")");
                }
                else
                {
                    warningText.AppendLine(linksSignatures[path] + " (" + path + "):");
                    warningText.AppendLine(string.Join(", ", distinctLinks[path]));
                }

                warningText.AppendLine();
            }

            var message = new ShowMessageBoxMessage
            {
                Icon = MessageBoxImage.Asterisk,
                Message = warningText.ToString()
            };

            // The undo stack is cleared and the state reset before the message goes out, so the
            // next deletion starts a fresh batch.
            _document.UndoClear();
            _removedLinks.Clear();
            _collectingRemovedLinks = false;
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// One-shot handler for the selection change after the warning. It runs the link-removal
        /// logic on each Links-tagged control in the new selection, then unsubscribes itself.
        /// </summary>
        private void RemoveInvalidLinks(Selection selection)
        {
            LogExecution("RemoveInvalidLinks");

            using (new SuspendedEventsScope(_document))
            {
                using (var controls = selection.ContentControls)
                {
                    // Copied to a list first, so the loop does not walk the live COM collection
                    // while the removal logic runs.
                    foreach (var control in controls.ToList())
                    {
                        if (!TagData.TryParse(control.Tag, out var tagData) || tagData.Type != ContentControlType.Links)
                        {
                            continue;
                        }

                        _linksRemovalLogic.RemoveInvalidLinks(control);
                    }
                }
            }

            _application.Word.WindowSelectionChangeEvent -= RemoveInvalidLinks;
        }
    }
}
