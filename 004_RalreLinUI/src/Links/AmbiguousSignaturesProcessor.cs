/*
 * Resolves link signatures that match more than one document by asking the user to pick one
 * document per signature. Process runs four steps in a fixed order: it groups keys whose document
 * list has more than one entry by signature string, pre-checks entries already present in
 * currentLinks, sends a message to open AmbiguousLinksView with those signature objects, and
 * finally reads their IsChecked flags to build the result. The view's model receives the same
 * AmbiguousSignature objects, so the user's choices are written back into the instances that the
 * last step reads.
 */
using GalaSoft.MvvmLight.Messaging;
using RalreLin.Common.Links;
using RalreLin.UI.Messages;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace RalreLin.UI.Links
{
    public class AmbiguousSignaturesProcessor
    {
        /// <summary>
        /// Used to send the open-window message on the thread this dispatcher belongs to, since
        /// Process itself may run on another thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public AmbiguousSignaturesProcessor(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public List<DocumentLink> Process(Dictionary<Link, List<DocumentLink>> documentLinks, List<DocumentLink> currentLinks)
        {
            // Steps 2 to 4 all work on this one list, so the flags set while marking and in the
            // view are what the selection step sees.
            var ambiguousSignatures = GetUniqueAmbiguousSignature(documentLinks);
            MarkAmbiguousLinks(ambiguousSignatures, currentLinks);
            ShowAmbiguousLinksView(ambiguousSignatures);
            return GetSelectedDocumentLink(ambiguousSignatures, documentLinks);
        }

        private List<AmbiguousSignature> GetUniqueAmbiguousSignature(Dictionary<Link, List<DocumentLink>> documentLinks)
        {
            var ambiguousSignatures = new List<AmbiguousSignature>();
            // Keys with a null signature, or with zero or one document, never become ambiguous;
            // only the first key seen for a given signature string produces an entry.
            foreach (var link in documentLinks.Keys)
            {
                if (link.Signature == null)
                {
                    continue;
                }

                if (ambiguousSignatures.Any(x => x.Signature == link.Signature.ToString()))
                {
                    continue;
                }

                if (documentLinks[link].Count <= 1)
                {
                    continue;
                }

                // Example: a key with documents Nro 5, 7 and 9 yields one signature with three
                // unchecked entries.
                var ambiguousSignature = new AmbiguousSignature
                {
                    Signature = link.Signature.ToString(),
                    Links = documentLinks[link].Select(document => new AmbiguousDocumentLink{DocumentLink = document, IsChecked = false}).ToList()
                };
                ambiguousSignatures.Add(ambiguousSignature);
            }

            return ambiguousSignatures;
        }

        private void MarkAmbiguousLinks(List<AmbiguousSignature> ambiguousSignatures, List<DocumentLink> currentLinks)
        {

            foreach (var ambiguousSignature in ambiguousSignatures)
            {
                foreach (var ambiguousDocument in ambiguousSignature.Links)
                {
                    // Matching is by Nro; the break below stops after the first match, so at most
                    // one entry per signature is pre-checked, e.g. for Nro 5 and 7 with 7 in
                    // currentLinks only 7 is checked.
                    var markedDocumentLink = currentLinks.FirstOrDefault(x => x.Nro == ambiguousDocument.DocumentLink.Nro);
                    if (markedDocumentLink == null)
                    {
                        continue;
                    }

                    ambiguousDocument.IsChecked = true;
                    break;
                }
            }

        }

        private void ShowAmbiguousLinksView(List<AmbiguousSignature> ambiguousSignatures)
        {
            // With nothing ambiguous no window is opened.
            if (!ambiguousSignatures.Any())
            {
                return;
            }

            // Invoke blocks until the message has been sent on the dispatcher thread.
            _dispatcher.Invoke(() =>
            {
                Messenger.Default.Send(new OpenWindowMessage
                {
                    ViewType = typeof(AmbiguousLinksView),
                    Argument = ambiguousSignatures
                });
            });
        }

        private List<DocumentLink> GetSelectedDocumentLink(List<AmbiguousSignature> ambiguousSignatures, Dictionary<Link, List<DocumentLink>> documentLinks)
        {
            var selectedLinks = new List<DocumentLink>();
            foreach (var link in documentLinks.Keys)
            {
                // Keys with no documents contribute nothing to the result.
                if (!documentLinks[link].Any())
                {
                    continue;
                }

                var ambiguousSignature = ambiguousSignatures.SingleOrDefault(x => x.Signature == link.Signature?.ToString());
                // Not ambiguous, so the key's single document is taken directly.
                if (ambiguousSignature == null)
                {
                    selectedLinks.Add(documentLinks[link].Single());
                    continue;
                }
                var selectedAmbiguousLink = ambiguousSignature.Links.SingleOrDefault(x => x.IsChecked);
                // A signature the user left without a choice drops that key from the result.
                if (selectedAmbiguousLink == null)
                {
                    continue;
                }

                selectedLinks.Add(documentLinks[link].Single(x => x.Nro == selectedAmbiguousLink.DocumentLink.Nro));
            }

            return selectedLinks;
        }
    }
}
