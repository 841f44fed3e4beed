#region Using Directives

using SourceCode.Categories.Client;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;

#endregion Using Directives

namespace SourceCode.Forms.AppStudio
{
	public class FileDetailsPage : BasePage
	{
		protected string _name = String.Empty;
		protected string _displayName = String.Empty;
		protected string _description = String.Empty;
		protected string _breadcrumbXML = String.Empty;
		protected string _imageURL = String.Empty;

		public string SetDetailsImageURL()
		{
			return _imageURL;
		}

		/// <summary>
		/// Display name falls back to the name when empty. These values are HTML-encoded; the image
		/// URL and breadcrumb XML are returned unencoded.
		/// </summary>
		public string SetHTMLEncodedDetailsDisplayName()
		{
			return HttpUtility.HtmlEncode(String.IsNullOrEmpty(_displayName) ? _name : _displayName);
		}

		public string SetHTMLEncodedDetailsName()
		{
			return HttpUtility.HtmlEncode(_name);
		}

		public string SetHTMLEncodedDetailsDescription()
		{
			return HttpUtility.HtmlEncode(_description);
		}

		public string SetBreadCrumbXML()
		{
			return _breadcrumbXML;
		}

		/// <summary>
		/// Without an object name the selectedObject element is left out.
		/// </summary>
		protected string getBreadcrumbXml(int categoryId, FormsManager mgr)
		{
			return this.getBreadcrumbXml(categoryId, mgr, String.Empty, String.Empty, String.Empty);
		}

		/// <summary>
		/// Builds the breadcrumb xml so that it can be consumed by the breadcrumb user control.
		/// </summary>
		/// <param name="categoryId">The id of the deepest category that is to be returned in the hierarchy</param>
		/// <param name="mgr">authenticated <see cref="FormsManager"/></param>
		/// <param name="objectType">Type of the object the breadcrumbs is being built for.</param>
		/// <param name="objectName">Name of the object the breadcrumbs is being built for.</param>
		/// <param name="objectDisplayName">DisplayName of the object the breadcrumbs is being built for.</param>
		protected string getBreadcrumbXml(int categoryId, FormsManager mgr, string objectType, string objectName, string objectDisplayName)
		{
			var categoryManager = new CategoryServer { Connection = mgr.Connection }.GetCategoryManager(1, false);
			var leafCategory = categoryManager.Categories.GetCategoryById(categoryId);
			// An unknown id or broken parent chain gives an empty list, so breadcrumbcategories is
			// written with no children.
			var categories = BreadcrumbHelper.getCategoryHierarchy(leafCategory);
			var str = new StringBuilder();

			// Produces
			// <all><sectionname/><selectedObject/>?<breadcrumbcategories>Category...</breadcrumbcategories></all>.
			using(System.Xml.XmlWriter writer = XmlHelper.CreateXmlWriter(str))
			{
				writer.WriteStartElement("all");
				writer.WriteElementString("sectionname", Resources.AppStudio.AllObjectsNodeTextItemsPlural);

				var name = String.IsNullOrEmpty(objectDisplayName) ? objectName : objectDisplayName;
				// selectedObject is written only for a non-empty objectName; its DisplayName falls
				// back to that name.
				if(!String.IsNullOrEmpty(objectName))
				{
					writer.WriteStartElement("selectedObject");
					writer.WriteAttributeString("Type", objectType);
					writer.WriteAttributeString("Name", objectName);
					writer.WriteAttributeString("DisplayName", name);
					writer.WriteEndElement();
				}

				writer.WriteStartElement("breadcrumbcategories");

				foreach(var cat in categories)
				{
					// An empty system list means every category here is written with
					// IsSystem="false".
					BreadcrumbHelper.WriteCategoryItemXML(writer, cat, new List<string>());
				}

				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			return str.ToString();
		}
	}
}
