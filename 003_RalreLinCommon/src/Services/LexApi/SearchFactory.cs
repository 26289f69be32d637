/*
 * Static builders of the Search bodies sent to documents/search, one for each kind of lookup. Each
 * sets only the fields its search needs and leaves the rest null. A given date goes into
 * PointInTime as yyyy-MM-dd. Paged searches turn a page number into From by multiplying it by
 * their page size.
 */
using System;
using System.Collections.Generic;
using RalreLin.Common.Links;
using RalreLin.Common.Services.LexApi.Rest.Documents;

namespace RalreLin.Common.Services.LexApi
{
    public static class SearchFactory
    {
        /// <summary>
        /// Page size of bibliography searches; LexApiService pages by it.
        /// </summary>
        public const int BibliographyPageSize = 45;

        /// <summary>
        /// Page size of thesis searches; CreateForThesis pages by it.
        /// </summary>
        public const int ThesisPageSize = 10;

        /// <summary>
        /// The document of a link: by its nro when the link has one, otherwise by its signature.
        /// </summary>
        public static Search CreateForUpdate(Link link, DateTime? pointInTime)
        {
            var search = new Search { PointInTime = FormatDate(pointInTime) };

            // A non-empty nro wins. The signature and its type are sent only when the nro is null
            // or empty, and both stay null if the link has no signature either.
            if (!string.IsNullOrEmpty(link.Nro))
            {
                search.Nros = new List<string> { link.Nro };
            }
            else
            {
                search.Signature = link.Signature?.ToString();
                search.SignatureType = link.Signature?.Type.ToString();
            }

            return search;
        }

        public static Search CreateForSearchByPublicationPlace(int publisherNr, string year, string issue, string position, DateTime? pointInTime)
        {
            return new Search
            {
                PublicationPlace = new PublicationPlace { PublisherNr = publisherNr, Year = year, Issue = issue, Position = position },
                PointInTime = FormatDate(pointInTime)
            };
        }

        public static Search CreateForAuthors()
        {
            // Size 0 asks for no results, so only the authors facet of bibliography documents
            // comes back.
            return new Search
            {
                DocumentMainTypes = new List<string> { DocumentMainType.Bibliography },
                Facets = new List<string> { "authors" },
                Size = 0
            };
        }

        public static Search CreateForPublicationPlaces()
        {
            // Like CreateForAuthors, but for the publication places facet, with no document type
            // filter.
            return new Search
            {
                Facets = new List<string> { "editionPlaceStructured" },
                Size = 0
            };
        }

        /// <summary>
        /// With authors, the entries of those authors; otherwise the entries whose title matches
        /// filter. Page is counted from 0.
        /// </summary>
        public static Search CreateForBibliography(string filter, List<string> authors, int page)
        {
            // Any authors list, even an empty one, drops the text filter. Example: page 2 gives
            // From 90 and Size 45.
            return new Search
            {
                Query = authors == null ? filter : null,
                AuthorNrs = authors,
                DocumentMainTypes = new List<string> { DocumentMainType.Bibliography },
                From = page * BibliographyPageSize,
                Size = BibliographyPageSize
            };
        }

        public static Search CreateForContent(string nro, DateTime? pointInTime, long version)
        {
            // Asks for one version of one document, and only its content field.
            return new Search
            {
                Nros = new List<string> { nro },
                Version = version,
                PointInTime = FormatDate(pointInTime),
                Fields = new List<string> { "content" }
            };
        }

        /// <summary>
        /// One page of the theses of a judgment; page is counted from 0.
        /// </summary>
        public static Search CreateForThesis(string nro, DateTime? pointInTime, int page)
        {
            // Example: page 1 gives From 10 and Size 10.
            return new Search
            {
                ThesisOfNro = nro,
                PointInTime = FormatDate(pointInTime),
                Fields = new List<string> { "content", "objectValidity" },
                From = page * ThesisPageSize,
                Size = ThesisPageSize
            };
        }

        public static Search CreateForSignature(string nro, DateTime? pointInTime)
        {
            return new Search
            {
                Nros = new List<string> { nro },
                PointInTime = FormatDate(pointInTime),
                Fields = new List<string> { "signature", "jurisprudenceSignature" }
            };
        }

        private static string FormatDate(DateTime? date)
        {
            // A null date stays null, so no PointInTime is sent.
            return date?.ToString("yyyy-MM-dd");
        }
    }
}
