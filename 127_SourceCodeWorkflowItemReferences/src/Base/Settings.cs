using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.Workflow.ItemReferences.Base
{
	/// <summary>
	/// The settings element of an item reference; each item type reads its own elements from it.
	/// </summary>
	public class Settings
	{
		private readonly XElement _element;

		public Settings(XElement element)
		{
			_element = element;
		}

		public IEnumerable<XElement> Elements
		{
			get { return _element.Elements(); }
		}

		/// <summary>
		/// The settings element as XML text.
		/// </summary>
		public string GetXml()
		{
			return _element.ToString();
		}
	}
}
