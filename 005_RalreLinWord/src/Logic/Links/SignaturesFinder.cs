using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetOffice.WordApi;
using RalreLin.Common.Links;
using RalreLin.Word.Enums;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Properties;
using RalreLin.Word.Utils;

namespace RalreLin.Word.Logic.Links
{
    /// <summary>
    /// Finds the signatures cited in a range: acts by their publication in Dziennik Ustaw or
    /// Monitor Polski, judgments by case signature or by the place they were published. Each
    /// becomes a Signature link part; results are replaced on every Find call and read from
    /// LinksParts, in document order.
    /// </summary>
    public class SignaturesFinder : ISignaturesFinder, IRalreLinSublogic
    {
        /// <summary>
        /// "Dz. U. z 2020 r. poz. 1740", "Dz.U. z 1964 r. Nr 16, poz. 93", "M. P. 2019 poz. 12".
        /// </summary>
        private static readonly Regex ActRegex = new Regex(
            @"(?<Publisher>Dz\.\s?U\.|M\.\s?P\.)\s*(?:z\s*)?(?<Year>\d{4})\s*(?:r\.)?\s*,?\s*(?:[Nn]r\s*(?<Number>\d+)\s*,?\s*)?poz\.\s*(?<Position>\d+)",
            RegexOptions.Compiled, TimeSpan.FromSeconds(1));

        /// <summary>
        /// The Lex API's own form: "Dz.U.2020.1740", "Dz.U.1964.16.93".
        /// </summary>
        private static readonly Regex ApiActRegex = new Regex(
            @"(?<Publisher>Dz\.U\.|M\.P\.)(?<Year>\d{4})\.(?:(?<Number>\d+)\.)?(?<Position>\d+)",
            RegexOptions.Compiled, TimeSpan.FromSeconds(1));

        /// <summary>
        /// "I CSK 1/20", "III CZP 45/19", "K 1/20": optional division, repertory, number/year.
        /// </summary>
        private static readonly Regex JudgmentRegex = new Regex(
            @"(?<![\w/])(?<CaseSignature>(?:[IVX]{1,4}\s+)?[A-Z][A-Za-z]{0,4}\s+\d{1,5}/\d{2}(?:\d{2})?)(?![\w/])",
            RegexOptions.Compiled, TimeSpan.FromSeconds(1));

        /// <summary>
        /// "OSNC 2005, nr 1, poz. 5": a judgment by the reports it was published in.
        /// </summary>
        private static readonly Regex PublicationPlaceRegex = new Regex(
            @"(?<PublisherName>OSN[A-Za-z]*|OSP|ONSA[A-Za-z]*|OTK(?:-A)?)\s+(?<Year>\d{4})\s*,\s*(?:[Nn]r\s*(?<Issue>\d+)\s*,\s*)?poz\.\s*(?<Position>\d+)",
            RegexOptions.Compiled, TimeSpan.FromSeconds(1));

        private static readonly Regex Whitespace = new Regex(@"\s", RegexOptions.Compiled, TimeSpan.FromSeconds(1));

        private readonly IWordProcessingDocumentFactory _wordProcessingDocumentFactory;

        public event Action<string> ProgressInfoChanged;

        public SignaturesFinder(IWordProcessingDocumentFactory wordProcessingDocumentFactory)
        {
            _wordProcessingDocumentFactory = wordProcessingDocumentFactory;
        }

        public List<LinkPart> LinksParts { get; private set; }

        /// <summary>
        /// With isSelectionRange only the text between the selection markers is searched.
        /// Positions are those of the text the TextBuilder makes, without superscript markers, as
        /// the LinksFinder and the ContentControlBuilder count them.
        /// </summary>
        public void Find(Range range, bool isSelectionRange = false)
        {
            ProgressInfoChanged?.Invoke(Resources.SignaturesFinder_LoadingDocument);

            var textBuilder = new TextBuilder();
            string content;
            using (var document = _wordProcessingDocumentFactory.CreateDocument(range, false, true))
            {
                content = textBuilder.GetDocumentContent(document);
            }

            content = content.Replace("<{X", string.Empty).Replace("X}>", string.Empty);

            ProgressInfoChanged?.Invoke(Resources.SignaturesFinder_SearchingForSignatures);

            var from = 0;
            var to = content.Length;
            if (isSelectionRange)
            {
                from = Math.Max(0, content.IndexOf(LinksLogic.MarkSelectionSymbol, StringComparison.Ordinal));
                to = Math.Max(from, content.LastIndexOf(LinksLogic.MarkSelectionSymbol, StringComparison.Ordinal));
            }

            var matches = new List<Tuple<Match, Regex, Func<LinkSignature>>>();
            matches.AddRange(Matches(ActRegex, content, () => new LinkActSignature()));
            matches.AddRange(Matches(ApiActRegex, content, () => new LinkActSignature()));
            matches.AddRange(Matches(PublicationPlaceRegex, content, () => new LinkJudgmentSignature()));
            matches.AddRange(Matches(JudgmentRegex, content, () => new LinkJudgmentSignature()));

            var parts = new List<LinkPart>();
            var end = 0;
            // Earlier matches win; a match overlapping one already taken is dropped.
            foreach (var found in matches.Where(m => m.Item1.Index >= from && m.Item1.Index + m.Item1.Length <= to)
                         .OrderBy(m => m.Item1.Index))
            {
                var match = found.Item1;
                if (match.Index < end)
                {
                    continue;
                }

                end = match.Index + match.Length;
                parts.Add(CreateLinkPart(found.Item3(), found.Item2, match, textBuilder.TextInstances));
            }

            LinksParts = parts;
        }

        private static IEnumerable<Tuple<Match, Regex, Func<LinkSignature>>> Matches(Regex regex, string content,
            Func<LinkSignature> createSignature)
        {
            return regex.Matches(content).Cast<Match>()
                .Select(m => Tuple.Create(m, regex, createSignature));
        }

        private static LinkPart CreateLinkPart(LinkSignature signature, Regex regex, Match match, List<DocumentText> textInstances)
        {
            signature.SetPropertiesFromRegexp(regex, match);
            // The Lex API writes the journal without spaces: "Dz.U.", "M.P.".
            if (signature is LinkActSignature actSignature)
            {
                actSignature.Publisher = Whitespace.Replace(actSignature.Publisher, string.Empty);
            }

            return new LinkPart
            {
                Type = LinkPartType.Signature,
                TextRange = DocumentTextRange.CreateFromTexts(textInstances, match.Index, match.Index + match.Length),
                Guid = signature.Id,
                Signature = signature,
                Match = match,
                RawValue = match.Value
            };
        }
    }
}
