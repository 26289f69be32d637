/*
 * Finds editorial-unit references in the text that precedes each signature in a Word range, and
 * turns them into DocumentLink objects and LinkPart text ranges. Find copies the range into an
 * Open XML document, flattens it to one string and notes the selection markers. For each signature
 * in order, it then cuts a window of up to 250 characters ending at the signature, runs the units
 * regex over it, and converts the regex groups into links. A final pass with no signature searches
 * the window ending at the end of the content. The current window, the base link being filled, the
 * per-signature counter and the previous parts are instance fields shared by all these steps, and
 * the results are published only when Find completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.Logging;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Utils;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.Links
{
    public class LinksFinder : ILinksFinder, IRalreLinSublogic
    {
        private static readonly log4net.ILog Logger = Common.Logging.Logger.GetLoggerInstance(typeof(LinksFinder));
        /// <summary>
        /// Maximum number of characters before a signature that are searched for units.
        /// </summary>
        private const int NumberOfCharacterToLookUp = 250;
        /// <summary>
        /// Matches whitespace followed by "i", an optionally spaced "oraz", a leading comma, or
        /// leading whitespace. The one-second timeout makes a slow match throw
        /// RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex RemoveConjuctionRegex = new Regex(@"\s+i\s*|\s*oraz\s*|^\s*,\s*|^\s+", RegexOptions.Compiled, TimeSpan.FromSeconds(1));
        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;
        private readonly TextBuilder _textBuilder;
        private readonly Regex _unitsRegex;
        private readonly string[] _unitsRegexGroups;

        private List<DocumentLink> _documentLinks;
        private List<LinkPart> _linkParts;
        private WordProcessingDocumentWrapper _openXmlDocument;
        private string _documentContent;
        private LinkPart _previousSignatureLinkPart;
        private LinkPart _previousLinkPart;
        private int _currentDocumentPartStartPosition;
        private string _currentDocumentPart;
        private DocumentLink _baseDocumentLink;
        /// <summary>
        /// Counts the links found for the current signature. It is reset per signature, supplies
        /// each new link's Index, and is what UnitsFound tests.
        /// </summary>
        private int _linksCounter;
        /// <summary>
        /// Positions of the first and last selection marker in the content, or -1 for both when
        /// there is no marker.
        /// </summary>
        private Tuple<int, int> _selectionRange;

        public List<DocumentLink> DocumentLinks { get; private set; }

        public List<LinkPart> LinkParts { get; private set; }

        public LinksFinder(IWordProcessingDocumentFactory wordProcessingDocumentFactory)
        {
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
            _unitsRegex = new Common.LinkUnits.LinkUnits().CreateRegex();
            // GetGroupNames returns the names in group-number order, so _unitsRegexGroups[i] is
            // the name of match group i. That name is what gets passed to SetProperty.
            _unitsRegexGroups = _unitsRegex.GetGroupNames();
            _textBuilder = new TextBuilder();
        }

        /// <summary>
        /// Find links for signatures list
        /// </summary>
        public void Find(Range range, List<LinkPart> signatureParts)
        {
            ClearPreviousData();

            // Positions are resolved inside this block because text ranges are built from the
            // TextBuilder's text instances for this copy.
            using (CreateOpenXmlDocument(range))
            {
                CreateStringContentFromOpenXmlDocument();

                SetSelectionRange();

                // Each window starts no earlier than the end of the previous parts. A signature
                // placed before those parts therefore gets an empty window, so positions only work
                // out for signatures in ascending order.
                for (int i = 0; i < signatureParts.Count; i++)
                {
                    LinkPart signaturePart = signatureParts[i];

                    // Restarting the counter makes link indexes count from 0 within each
                    // signature.
                    ResetFoundLinksCounter();

                    MoveToNextDocumentPart(signaturePart);

                    CreateLinksAndPartsForSignature(signaturePart);

                    if (!UnitsFound())
                    {
                        signatureParts.RemoveAt(i--);
                    }
                }

                ResetFoundLinksCounter();

                // With no signature, units in the window ending at the end of the content become
                // links without a signature.
                MoveToNextDocumentPart(null);

                CreateLinksAndPartsForSignature(null);
                UnitsFound();
            }

            // The properties keep the previous call's lists until this point.
            SetResults();
        }

        private void ClearPreviousData()
        {
            _currentDocumentPart = _documentContent = null;
            _previousLinkPart = _previousSignatureLinkPart = null;
            _currentDocumentPartStartPosition = 0;

            _linkParts = new List<LinkPart>();
            _documentLinks = new List<DocumentLink>();

            ResetFoundLinksCounter();
        }

        private void SetResults()
        {
            DocumentLinks = _documentLinks;
            LinkParts = _linkParts;
        }

        private WordProcessingDocumentWrapper CreateOpenXmlDocument(Range range)
        {
            _openXmlDocument = _wordProcessingDocumentFactory.CreateDocument(range, false, true);
            return _openXmlDocument;
        }

        private void CreateStringContentFromOpenXmlDocument()
        {
            _documentContent = _textBuilder.GetDocumentContent(_openXmlDocument);
        }

        private void SetSelectionRange()
        {
            // A single marker yields equal bounds, so only that exact position counts as selected.
            int startFindLinksInSelection = _documentContent.IndexOf(LinksLogic.MarkSelectionSymbol, StringComparison.Ordinal);
            int endFindLinksInSelection = _documentContent.LastIndexOf(LinksLogic.MarkSelectionSymbol, StringComparison.Ordinal);
            _selectionRange = new Tuple<int, int>(startFindLinksInSelection, endFindLinksInSelection);
        }

        private void CreateLinksAndPartsForSignature(LinkPart signaturePart)
        {
            // Signatures flagged IsJudgment skip the regex search and always get exactly one link.
            if (signaturePart != null && signaturePart.Signature.IsJudgment)
            {
                CreateLinkAndPartForOrzeczenieOrAktPrawaMiejscowegoSignaturePart(signaturePart);
                return;
            }

            CreateLinksAndPartsForSignaturePart(signaturePart);
        }
        /// <summary>
        /// For some special signature there is no point in looking for links, we can assume that there will be one link for that signature.
        /// </summary>
        private void CreateLinkAndPartForOrzeczenieOrAktPrawaMiejscowegoSignaturePart(LinkPart signaturePart)
        {
            // The link carries the signature but no unit values and no LinkPart of its own. The
            // signature part is retyped as DocumentReference and saved as both previous parts, so
            // the next window starts after it.
            DocumentLink documentLink = new DocumentLink
            {
                Type = DocumentLinkType.EditorialUnit,
                Signature = signaturePart.Signature
            };

            signaturePart.Type = Enums.LinkPartType.DocumentReference;

            _documentLinks.Add(documentLink);
            SavePreviousParts(signaturePart, signaturePart);
            IncrementFoundLinksCounter();
        }

        private void CreateLinksAndPartsForSignaturePart(LinkPart signaturePart)
        {
            MatchCollection matches = _unitsRegex.Matches(_currentDocumentPart);
            // A single base link with one new Id is shared by every match in this window, so unit
            // values carry over from one match to the next unless they are cleared.
            CreateBaseDocumentLink();

            foreach (Match match in matches)
            {
                if (match.Length == 0)
                {
                    continue;
                }
                // Clears the match's first participating group and every later group, while
                // earlier groups keep values from previous matches. For example, if an earlier
                // match set groups 2 and 3 and this match starts at group 3, group 2's value
                // stays.
                RemoveBaseLinkUnitsLowerThanInMatch(match);
                SetBaseLinkSignature(signaturePart);
                if (signaturePart != null && signaturePart.Signature is LinkActSignature actSignature)
                {
                    _baseDocumentLink.Nro = actSignature.SynonymNro; // fill synonym number if it is an Act
                }
                CreateDocumentLinksAndLinkPartsForMatch(match);
            }

            // A signature with no units still gets one link. Otherwise the last accumulated link
            // part becomes the lower bound for the next window; that part may belong to an earlier
            // signature, or be null.
            if (signaturePart != null && !UnitsFound()) //if no units are found for signature, add it as a sole link
            {
                CreateLinkAndPartForOrzeczenieOrAktPrawaMiejscowegoSignaturePart(signaturePart);
            }
            else
                SavePreviousParts(signaturePart, _linkParts.LastOrDefault());
        }

        private void CreateBaseDocumentLink()
        {
            _baseDocumentLink = new DocumentLink {Id = Guid.NewGuid()};
        }

        private void RemoveBaseLinkUnitsLowerThanInMatch(Match match)
        {
            GroupCollection groupCollection = match.Groups;
            int firstGroupIndex = GetFirstGroupIndex(groupCollection);

            for (int i = firstGroupIndex; i < groupCollection.Count; i++)
            {
                _baseDocumentLink.SetProperty(_unitsRegexGroups[i], null);
            }
        }

        private void SetBaseLinkSignature(LinkPart signaturePart)
        {
            _baseDocumentLink.Signature = signaturePart?.Signature;
        }

        private void CreateDocumentLinksAndLinkPartsForMatch(Match match)
        {
            List<LinkPart> linkParts = new List<LinkPart>();
            List<DocumentLink> documentLinks = new List<DocumentLink>();

            int lastGroupIndex = GetLastGroupIndex(match.Groups);

            // Converts the window-relative match index into a position in _documentContent by
            // adding the window start and the superscript signs counted in the content before the
            // window.
            string documentContent = _documentContent.SubstringIgnoreSups(0, _currentDocumentPartStartPosition);
            int startPosition = match.Groups[0].Index + _currentDocumentPartStartPosition +
                                TextBuilder.NumberOfSuperscriptSigns(documentContent);

            // Group 0 is the whole match, so reading starts at group 1. The loop stops once the
            // running start position leaves the selection.
            for (int i = 1; i < match.Groups.Count; i++)
            {
                Group group = match.Groups[i];
                string groupName = _unitsRegexGroups[i];

                if (!IsInSelection(startPosition))
                {
                    break;
                }

                if (group.Length > 0)
                {
                    CaptureCollection groupCaptures = group.Captures;

                    // A group captured several times yields one sibling link per capture. A single
                    // capture is written into the base link, and later groups refine it.
                    if (groupCaptures.Count > 1)
                    {
                        SplitGroupIntoSiblingLinks(groupName, groupCaptures, ref startPosition, linkParts, documentLinks);
                    }
                    else
                    {
                        PopulateGroupValueToBaseLink(groupName, group.Value);
                    }

                    // if group index is the last group match, we should copy base link with all values set and start
                    // the process of finding new links over again
                    if (i == lastGroupIndex || Regex.IsMatch(group.Value, Common.LinkUnits.LinkUnits.HyphenSign, RegexOptions.None, TimeSpan.FromSeconds(1)))
                    {
                        DocumentLink documentLink = _baseDocumentLink.Clone();
                        documentLink.Index = _linksCounter;

                        AddLinksToLists(documentLink, groupCaptures[groupCaptures.Count - 1], ref startPosition, linkParts, documentLinks);
                        IncrementFoundLinksCounter();
                        break;
                    }
                }
            }

            // The match's links are committed only if the final position is still inside the
            // selection; otherwise the whole match is dropped.
            if (!IsInSelection(startPosition))
            {
                return;
            }

            Logger.DebugFormat("Found {0} links for signature {1}: {2}.", linkParts.Count,
                linkParts.Select(l => l.Signature).FirstOrDefault(),
                string.Join(", ", linkParts
                    .Select(s => s.Links?.ToString() + " from " + s.RawValue + " in range "
                    + s.TextRange.StartTextPosition + "-" + s.TextRange.EndTextPostion)));

            _documentLinks.AddRange(documentLinks);
            _linkParts.AddRange(linkParts);
        }

        private void SplitGroupIntoSiblingLinks(string groupName, CaptureCollection captures, ref int startPosition, List<LinkPart> linkParts, List<DocumentLink> documentLinks)
        {
            // Every capture except the last becomes its own clone of the base link. The last
            // capture stays in the base link so later groups and the final clone build on it.
            for (int j = 0; j < captures.Count - 1; j++)
            {
                DocumentLink documentLink = _baseDocumentLink.Clone();
                documentLink.Index = _linksCounter;
                documentLink.SetProperty(groupName, captures[j].Value);

                AddLinksToLists(documentLink, captures[j], ref startPosition, linkParts, documentLinks);
                IncrementFoundLinksCounter();
            }
            _baseDocumentLink.SetProperty(groupName, captures[captures.Count - 1].Value);
        }

        private void PopulateGroupValueToBaseLink(string groupName, string groupValue)
        {
            _baseDocumentLink.SetProperty(groupName, groupValue);
        }

        private void AddLinksToLists(DocumentLink link, Capture capture, ref int startPosition, List<LinkPart> linkParts, List<DocumentLink> documentLinks)
        {
            documentLinks.Add(link);
            linkParts.Add(CreateLinkPart(capture, ref startPosition, link));
        }

        public LinkPart CreateLinkPart(Capture capture, ref int startPosition, DocumentLink documentLink)
        {
            // The end position is the length of the content before the window, plus the window
            // text before the capture, plus the capture's length. Superscript signs are then
            // subtracted from both ends.
            string documentContent = _documentContent.SubstringIgnoreSups(0, _currentDocumentPartStartPosition);
            string documentContentTillPartStart = documentContent + _currentDocumentPart.Substring(0, capture.Index);
            int endPosition = documentContentTillPartStart.Length + capture.Length;

            int linkPartStartPosition = startPosition - TextBuilder.NumberOfSuperscriptSigns(_documentContent.Substring(0, startPosition));
            int linkPartEndPosition = endPosition - TextBuilder.NumberOfSuperscriptSigns(capture.Value) - TextBuilder.NumberOfSuperscriptSigns(documentContentTillPartStart);

            GetCorrectStartPosition(ref linkPartStartPosition, linkPartEndPosition);

            DocumentTextRange textRange = DocumentTextRange.CreateFromTexts(_textBuilder.TextInstances, linkPartStartPosition, linkPartEndPosition);
            LinkPart linkPart = new LinkPart
            {
                Guid = documentLink.Signature?.Id ?? documentLink.Id,
                Type = Enums.LinkPartType.EditorialUnit,
                TextRange = textRange,
                Signature = null,
                Links = new List<DocumentLink> {documentLink},
                Index = _linksCounter,
                RawValue = capture.Value,
            };

            // The next part begins where this one ended, so separators between captures land at
            // the start of the next part, where GetCorrectStartPosition trims them.
            startPosition = endPosition;
            return linkPart;
        }

        private void GetCorrectStartPosition(ref int startPosition, int endPosition)
        {
            // For example, a raw value of ", 7" matches ", ", so the start moves forward 2
            // characters. Without a match the start is unchanged.
            string rawValue = _documentContent.SubstringIgnoreSups(startPosition, endPosition - startPosition);
            Match match = RemoveConjuctionRegex.Match(rawValue);
            if (match.Success)
            {
                startPosition = startPosition + match.Value.Length;
            }
        }
        private void IncrementFoundLinksCounter()
        {
            _linksCounter++;
        }

        private void ResetFoundLinksCounter()
        {
            _linksCounter = 0;
        }

        private bool UnitsFound()
        {
            return _linksCounter > 0;
        }

        private void SavePreviousParts(LinkPart signaturePart, LinkPart linkPart)
        {
            _previousSignatureLinkPart = signaturePart;
            _previousLinkPart = linkPart;
        }

        private void MoveToNextDocumentPart(LinkPart signaturePart)
        {
            int startPositionOfSignature = signaturePart?.TextRange.StartTextPosition ?? _documentContent.Length;
            SetCurrentDocumentPartStartPosition(startPositionOfSignature);

            SetCurrentDocumentPartContent(startPositionOfSignature);
        }

        private void SetCurrentDocumentPartStartPosition(int startPositionOfSignature)
        {
            // For example, a signature at 1000 gives a window start of 750. If the later-ending
            // previous part ends at 900, the window starts at 900 instead, so already used text is
            // not searched again. A signature at 100 with no previous parts gives -150, which is
            // clamped to 0.
            if (_previousSignatureLinkPart != null && _previousLinkPart != null)
            {
                LinkPart positionReferenceLink = _previousLinkPart;
                if (_previousSignatureLinkPart.TextRange.EndTextPostion > _previousLinkPart.TextRange.EndTextPostion)
                {
                    positionReferenceLink = _previousSignatureLinkPart;
                }
                int lastLookUpPosition = positionReferenceLink.TextRange.EndTextPostion;

                if (startPositionOfSignature - NumberOfCharacterToLookUp < lastLookUpPosition)
                {
                    _currentDocumentPartStartPosition = lastLookUpPosition;
                }
                else
                {
                    _currentDocumentPartStartPosition = startPositionOfSignature - NumberOfCharacterToLookUp;
                }
            }
            else
            {
                _currentDocumentPartStartPosition = startPositionOfSignature - NumberOfCharacterToLookUp;
            }

            if (_currentDocumentPartStartPosition < 0)
            {
                _currentDocumentPartStartPosition = 0;
            }
        }

        private void SetCurrentDocumentPartContent(int startPositionOfSignature)
        {
            int currentDocumentPartLength = startPositionOfSignature - _currentDocumentPartStartPosition;

            // The length is capped against the content with both marker strings removed. A length
            // of zero or less produces an empty window; for example, start 750 with the signature
            // at 1000 gives 250 characters.
            string cleanDocumentContent = _documentContent.Replace(@"<{X", string.Empty).Replace(@"X}>", string.Empty);
            if (currentDocumentPartLength > cleanDocumentContent.Length - _currentDocumentPartStartPosition)
                currentDocumentPartLength = cleanDocumentContent.Length - _currentDocumentPartStartPosition;

            _currentDocumentPart = currentDocumentPartLength > 0 ?
                _documentContent.SubstringIgnoreSups(_currentDocumentPartStartPosition, currentDocumentPartLength) : string.Empty;
        }

        private static int GetFirstGroupIndex(GroupCollection groupCollection)
        {
            // Returns 0 when no numbered group took part in the match.
            for (int i = 1; i < groupCollection.Count; i++)
            {
                if (groupCollection[i].Length > 0)
                {
                    return i;
                }
            }
            return 0;
        }

        private static int GetLastGroupIndex(GroupCollection groupCollection)
        {
            for (int i = groupCollection.Count - 1; i > 0; i--)
            {
                if (groupCollection[i].Length > 0)
                {
                    return i;
                }
            }
            return 0;
        }

        private bool IsInSelection(int startPos)
        {
            // Without a marker every position counts; otherwise both bounds are inclusive.
            return _selectionRange.Item1 < 0 ||
                   _selectionRange.Item1 <= startPos &&
                    startPos <= _selectionRange.Item2;
        }
    }
}
