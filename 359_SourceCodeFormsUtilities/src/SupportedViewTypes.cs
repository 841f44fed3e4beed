using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using SourceCode.Forms.Authoring;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// This class allows us to convert the list of supported ViewTypes to XML
	/// </summary>
	public static class SupportedViewTypes
	{
		private static readonly object _lockObject;

		static SupportedViewTypes()
		{
			_lockObject = new object();
		}

		/// <summary>
		/// Form, List and Workflow are the only supported types; the list is built once, under the
		/// lock.
		/// </summary>
		private static List<ViewType> _viewTypes;
		private static List<ViewType> ViewTypes
		{
			get
			{
				lock (_lockObject)
				{
					if (_viewTypes == null)
					{
						_viewTypes = new List<ViewType>();
						_viewTypes.Add(ViewType.Form);
						_viewTypes.Add(ViewType.List);
						_viewTypes.Add(ViewType.Workflow);
					}
					return _viewTypes;
				}
			}
		}

		/// <summary>
		/// Converts the supported view types to XML
		/// </summary>
		/// <returns>XML with the list of supported ViewTypes</returns>
		/// <remarks>These supported types are available in the ViewType enumeration
		/// in the Authoring component</remarks>
		public static string ToXml()
		{
			var builder = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
			{
				writer.WriteStartElement("ViewTypes");
				foreach (ViewType viewType in ViewTypes)
				{
					writer.WriteStartElement("ViewType");
					writer.WriteAttributeString("Name", viewType.ToString());
					// The display text key is "Text" followed by the view type name, for example
					// "TextList"; DisplayName is written only when text is found.
					string displayText = SR.GetString(new StringBuilder("Text").Append(viewType).ToString());
					if (displayText != null)
					{
						writer.WriteStartElement("DisplayName");
						writer.WriteCData(displayText);
						writer.WriteEndElement(); // DisplayName
					}
					writer.WriteEndElement(); // ViewType
				}
				writer.WriteEndElement();
			}
			return builder.ToString();
		}

		/// <summary>
		/// Checks against the same list that ToXml writes out.
		/// </summary>
		internal static bool IsSupported(this ViewType viewType)
		{
			return ViewTypes.Contains(viewType);
		}
	}
}
