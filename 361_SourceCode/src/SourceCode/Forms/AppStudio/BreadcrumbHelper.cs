/*
 * Turns categories into breadcrumb data. getCategoryHierarchy walks parent links up from a leaf
 * and returns the chain root-first. Each WriteCategoryItemXML overload writes one self-contained
 * Category element, so callers wrap the items in their own enclosing element.
 */
#region Using Directives

using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.Xml;

#endregion Using Directives

namespace SourceCode.Forms.AppStudio
{
	public class BreadcrumbHelper
	{
		#region Static Methods

		/// <summary>
		/// Collects the category and its ancestors, excluding the root; e.g. root &gt; A &gt; B
		/// with B gives [A, B], while a null or root category gives an empty list.
		/// </summary>
		public static List<Category> getCategoryHierarchy(Category category)
		{
			var hierarchy = new List<Category>();

			while(category != null && !category.IsRoot)
			{
				// A non-root category with no parent breaks the chain, so an empty list is
				// returned rather than a partial path.
				if(category.ParentCategory == null)
				{
					return new List<Category>();
				}

				hierarchy.Add(category);
				category = category.ParentCategory;
			}

			// Items were gathered leaf-first; reversing puts them in root-to-leaf breadcrumb
			// order.
			hierarchy.Reverse();

			return hierarchy;
		}

		public static void WriteCategoryItemXML(XmlWriter writer, Category cat, List<string> SystemCategories)
		{
			writer.WriteStartElement("Category");

			writer.WriteAttributeString("ID", cat.Id.ToString());
			// System status comes from matching the system name against the caller's list; an
			// empty list marks every category non-system.
			writer.WriteAttributeString("IsSystem", SystemCategories.Contains(cat.Name).ToString().ToLowerInvariant());
			writer.WriteAttributeString("HasChildren", ((cat.ChildCategoryIds.Count > 0) || (cat.DataList.Count > 0)).ToString().ToLowerInvariant());
			writer.WriteElementString("Name", cat.Metadata.DisplayName);
			writer.WriteElementString("SystemName", cat.Name);
			writer.WriteElementString("Description", cat.Metadata.Description);
			writer.WriteEndElement();
		}

		public static void WriteCategoryItemXML(XmlWriter writer, CategoryHelper.Category cat)
		{
			writer.WriteStartElement("Category");

			writer.WriteAttributeString("ID", cat.Id.ToString());
			// Here both flags arrive precomputed, and Name fills both Name and SystemName.
			writer.WriteAttributeString("IsSystem", cat.IsSystemCategory.ToString().ToLowerInvariant());
			writer.WriteAttributeString("HasChildren", cat.HasChildren.ToString().ToLowerInvariant());
			writer.WriteElementString("Name", cat.Name);
			writer.WriteElementString("SystemName", cat.Name);
			writer.WriteElementString("Description", cat.Description);

			writer.WriteEndElement();
		}

		#endregion Static Methods
	}
}
