using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic
{
    /// <summary>
    /// Keeps one value of type T, serialized with XmlSerializer, in a custom XML part of the
    /// document. The document variable named by the key holds the part's id, so the value travels
    /// with the saved file.
    /// </summary>
    public class CustomXmlWrapper<T> where T : new()
    {
        private readonly Document _document;
        private readonly string _key;

        public CustomXmlWrapper(Document document, string key)
        {
            _document = document;
            _key = key;
        }

        /// <summary>
        /// Returns the part with its value read back.
        /// </summary>
        public CustomXMLPart GetPart(out T value)
        {
            var part = GetPart();
            using (var reader = new StringReader(part.XML))
            {
                value = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }

            return part;
        }

        /// <summary>
        /// A document without the part, or whose variable names a part that is gone, gets a new
        /// part holding a new T.
        /// </summary>
        public CustomXMLPart GetPart()
        {
            var variable = _document.Variables.FirstOrDefault(v => v.Name == _key);
            var part = variable == null ? null : _document.CustomXMLParts.SelectByID(variable.Value);

            return part ?? AddPart(new T());
        }

        /// <summary>
        /// Replaces the part by a new one holding value; the variable then names the new part.
        /// </summary>
        public void OverridePart(CustomXMLPart part, T value)
        {
            part.Delete();
            AddPart(value);
        }

        private CustomXMLPart AddPart(T value)
        {
            string xml;
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                xml = writer.ToString();
            }

            var part = _document.CustomXMLParts.Add(xml);
            var variable = _document.Variables.FirstOrDefault(v => v.Name == _key);
            if (variable == null)
            {
                _document.Variables.Add(_key, part.Id);
            }
            else
            {
                variable.Value = part.Id;
            }

            return part;
        }
    }
}
