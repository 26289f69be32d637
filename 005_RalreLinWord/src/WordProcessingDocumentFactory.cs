using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;
using RalreLin.Word.Utils;

namespace RalreLin.Word
{
    /// <summary>
    /// Opens Word ranges and documents as OpenXml packages. While a SingleWordProcessingDocumentScope
    /// is open every call returns the scope's document, so finders and builders work on one tree.
    /// The package of the last whole document is kept: opening that document again while its
    /// WordOpenXML is unchanged returns the same tree, so elements found through one wrapper can be
    /// changed through the next.
    /// </summary>
    public class WordProcessingDocumentFactory : IWordProcessingDocumentFactory
    {
        private readonly IApplication _application;

        private Document _keptDocument;
        private string _keptXml;
        private WordprocessingDocument _keptPackage;

        public WordProcessingDocumentFactory(IApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// trimRange leaves a closing paragraph mark out of the range, so that writing the package
        /// back does not add a paragraph.
        /// </summary>
        public WordProcessingDocumentWrapper CreateDocument(Range range, bool readOnly = false, bool trimRange = true)
        {
            if (SingleWordProcessingDocumentScope.ActiveDocument != null)
            {
                return SingleWordProcessingDocumentScope.ActiveDocument;
            }

            if (trimRange && range.End > range.Start && range.Text.EndsWith("\r"))
            {
                range = range.Document.Range(range.Start, range.End - 1);
            }

            var package = Open(range.WordOpenXML);
            return new WordProcessingDocumentWrapper(package, range, readOnly, w => w.WordProcessingDocument.Dispose());
        }

        public WordProcessingDocumentWrapper CreateDocument(Document document, bool readOnly = false)
        {
            if (SingleWordProcessingDocumentScope.ActiveDocument != null)
            {
                return SingleWordProcessingDocumentScope.ActiveDocument;
            }

            var xml = document.WordOpenXML;
            if (!document.Equals(_keptDocument) || xml != _keptXml)
            {
                _keptPackage = Open(xml);
                _keptDocument = document;
                _keptXml = xml;
            }

            return new WordProcessingDocumentWrapper(_keptPackage, document.Content, readOnly, Release);
        }

        /// <summary>
        /// The kept package takes the document's XML as written back; a package no longer kept
        /// (another document was opened meanwhile) is closed.
        /// </summary>
        private void Release(WordProcessingDocumentWrapper wrapper)
        {
            if (wrapper.WordProcessingDocument == _keptPackage)
            {
                _keptXml = _keptDocument.WordOpenXML;
            }
            else
            {
                wrapper.WordProcessingDocument.Dispose();
            }
        }

        /// <summary>
        /// Reads a flat OPC package (pkg:package) into an editable package in memory. The SDK's own
        /// reader takes every relationship target for an absolute URI, and so fails on a hyperlink
        /// to a relative path, the form attachment links have in a saved document.
        /// </summary>
        private static WordprocessingDocument Open(string flatOpc)
        {
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";
            var parts = XDocument.Parse(flatOpc).Root.Elements(pkg + "part").ToList();
            var stream = new MemoryStream();

            using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
            {
                foreach (var part in parts.Where(p => !IsRelationships(p)))
                {
                    var packagePart = package.CreatePart(new Uri((string)part.Attribute(pkg + "name"), UriKind.Relative),
                        (string)part.Attribute(pkg + "contentType"), CompressionOption.Normal);
                    using (var partStream = packagePart.GetStream())
                    {
                        Write(part, pkg, partStream);
                    }
                }

                // "/word/_rels/document.xml.rels" holds the relationships of "/word/document.xml",
                // "/_rels/.rels" those of the package.
                foreach (var part in parts.Where(IsRelationships))
                {
                    var name = ((string)part.Attribute(pkg + "name")).Replace("_rels/", string.Empty);
                    var source = name == "/.rels" ? null : package.GetPart(new Uri(name.Substring(0, name.Length - ".rels".Length), UriKind.Relative));
                    foreach (var relationship in part.Descendants(rel + "Relationship"))
                    {
                        var mode = (string)relationship.Attribute("TargetMode") == "External" ? TargetMode.External : TargetMode.Internal;
                        var address = (string)relationship.Attribute("Target");
                        // A path from the root ("/word/...") stays relative: Mono reads it
                        // as a file URI otherwise.
                        var target = new Uri(address, mode == TargetMode.Internal || address.StartsWith("/") ? UriKind.Relative : UriKind.RelativeOrAbsolute);
                        var type = (string)relationship.Attribute("Type");
                        var id = (string)relationship.Attribute("Id");
                        if (source == null)
                        {
                            package.CreateRelationship(target, mode, type, id);
                        }
                        else
                        {
                            source.CreateRelationship(target, mode, type, id);
                        }
                    }
                }
            }

            stream.Position = 0;
            return WordprocessingDocument.Open(stream, true);
        }

        private static bool IsRelationships(XElement part)
        {
            return ((string)part.Attribute(XName.Get("name", "http://schemas.microsoft.com/office/2006/xmlPackage"))).EndsWith(".rels");
        }

        private static void Write(XElement part, XNamespace pkg, Stream stream)
        {
            var binary = part.Element(pkg + "binaryData");
            if (binary != null)
            {
                var bytes = Convert.FromBase64String(binary.Value);
                stream.Write(bytes, 0, bytes.Length);
                return;
            }

            using (var writer = XmlWriter.Create(stream))
            {
                part.Element(pkg + "xmlData").Elements().First().WriteTo(writer);
            }
        }
    }
}
