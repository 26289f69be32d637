/*
 * Finds runs whose own run style is the style with a given display name, matching by that style's
 * id; an unknown name gives an empty list.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;

namespace RalreLin.Word.Utils
{
	public class XmlStyles
	{
		private readonly Document _document;

		public XmlStyles(Document document)
		{
			_document = document;
		}

		public IEnumerable<Run> GetRunsByStyleName(string styleName)
		{
			var style = _document
				.MainDocumentPart.StyleDefinitionsPart.Styles
				.Descendants<Style>()
				.FirstOrDefault(x => x.StyleName.Val.InnerText.Equals(styleName));

			if (style == null)
				return new List<Run>();

			string styleId = style.StyleId;

			var runs = _document.Body.Descendants<Run>();

			// Lazy: the filter runs each time the result is enumerated.
			return runs
				.Where(x => x.RunProperties?.RunStyle != null
							&& x.RunProperties.RunStyle.Val.InnerText.Equals(styleId));
		}
	}
}
