/*
 * Converts Category and CategoryData objects to and from two wire formats: XML strings and
 * ArchiveX byte buffers. The readers parse XML with LINQ to XML into categories, data lists,
 * delete keys or update requests. The writers build either attribute-style or element-style XML
 * with XmlWriter. The ArchiveX writers produce either a list of records each marked by a 1 byte
 * and ended by a 0 byte, or a CRC-headed block whose sections the caller can skip when its CRC
 * already matches. The class keeps no state, and two static helpers give several writers the same
 * per-category layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Serialization;

namespace SourceCode.Categories.Runtime.Serialization
{
	class LegacyTranslator
	{
		/// <summary>
		/// Runs lazily as an iterator, so parsing happens on first enumeration. Each category
		/// element under the root yields one Category per parentcategory child, or a single
		/// Category when it has none. Missing id or flags become 0 and a missing name becomes null.
		/// For example, category 4 with parents 3 and 7 yields two objects with Id 4 and
		/// ParentCategory.Id 3 and 7.
		/// </summary>
		public IEnumerable<Category> CreateCategoryFromXml(string categoryXml)
		{
			var xDoc = XDocument.Parse(categoryXml);

			foreach (var e in xDoc.Root.Elements("category"))
			{
				var cid = (int?)e.Attribute("id") ?? 0;
				var name = (string)e.Attribute("name");
				var flags = (int?)e.Attribute("flags") ?? 0;

				// There can be 0 or more parent categories, so we have to duplicate the remainder of the data for each and return that multiple times.
				var displayName = (string)e.Elements("metadata").Elements("display").Elements("displayname").FirstOrDefault();
				// An empty displayname becomes null, so an empty value and a missing one look the
				// same; description keeps an empty string.
				if (displayName == string.Empty)
					displayName = null;
				var description = (string)e.Elements("metadata").Elements("display").Elements("description").FirstOrDefault();

				// Records whether any parent was seen, so a category without parents is still
				// yielded once.
				var anyParentCategories = false;

				foreach (var pe in e.Elements("parentcategories").Elements("parentcategory"))
				{
					// The id attribute is required here: the explicit int conversion of a missing
					// attribute throws, mid-enumeration, after earlier items have already been
					// yielded.
					var pid = (int)pe.Attribute("id");
					anyParentCategories = true;

					yield return new Category
					{
						Id = cid,
						Name = name,
						DisplayName = displayName,
						Description = description,
						CategoryFlags = flags,
						ParentCategory = new Category
						{
							Id = pid,
						},
					};
				}

				if (!anyParentCategories)
				{
					yield return new Category
					{
						Id = cid,
						Name = name,
						DisplayName = displayName,
						Description = description,
						CategoryFlags = flags,
					};
				}
			}
		}

		/// <summary>
		/// Writes the attribute form: id, name, flags, guid, objectrights and path as attributes,
		/// display text under metadata/display, and a parentcategories element that is always
		/// present, even when empty.
		/// </summary>
		public string CreateCategoryToXml(IEnumerable<Category> categories)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true }))
			{
				xw.WriteStartElement("categories");

				foreach (var cat in categories)
				{
					xw.WriteStartElement("category");

					// XmlConvert formats numbers and GUIDs culture-invariantly, so the output does
					// not change with the server locale.
					xw.WriteAttributeString("id", XmlConvert.ToString(cat.Id));
					xw.WriteAttributeString("name", cat.Name);
					xw.WriteAttributeString("flags", XmlConvert.ToString(cat.CategoryFlags));
					xw.WriteAttributeString("guid", XmlConvert.ToString(cat.Guid));
					xw.WriteAttributeString("objectrights", XmlConvert.ToString(cat.ObjectRights));
					xw.WriteAttributeString("path", cat.Path ?? string.Empty);

					xw.WriteStartElement("metadata");
					xw.WriteStartElement("display");
					xw.WriteElementString("displayname", cat.DisplayName);
					xw.WriteElementString("description", cat.Description);
					xw.WriteEndElement();
					xw.WriteEndElement();
					xw.WriteStartElement("parentcategories");
					// A Category carries at most one parent, so a category split into several
					// objects by CreateCategoryFromXml comes back as several category elements.
					if (cat.ParentCategory != null)
					{
						xw.WriteStartElement("parentcategory");
						xw.WriteAttributeString("id", XmlConvert.ToString(cat.ParentCategory.Id));
						xw.WriteEndElement();
					}
					xw.WriteEndElement();

					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				// The StringWriter is read while the XmlWriter is still open, so buffered output
				// must be flushed first or it would be missing from the result.
				xw.Flush();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Each record starts with a 1 byte and the list ends with a single 0 byte, so a reader can
		/// loop while the marker is 1. The order of the fields below is the record layout, so
		/// reordering them changes the format.
		/// </summary>
		public byte[] GetCategoriesToArchiveX(IEnumerable<Category> categories)
		{
			var archive = new ArchiveX();

			foreach (var cat in categories)
			{
				archive.AddByte((byte)1);
				archive.AddInt32(cat.Id);
				// A parent id of 0 stands for no parent.
				archive.AddInt32(cat.ParentCategory != null ? cat.ParentCategory.Id : 0);
				archive.AddString(cat.Name ?? string.Empty);
				// The display name falls back to Name and then to an empty string, so a record
				// never carries a null display name.
				archive.AddString(cat.DisplayName ?? cat.Name ?? string.Empty);
				archive.AddString(cat.Description ?? string.Empty);
				archive.AddInt32(cat.CategoryFlags);
				archive.AddGuid(cat.Guid);
				archive.AddInt64(cat.ObjectRights);
				archive.AddString(cat.Path);
			}
			archive.AddByte((byte)0);
			archive.Update();
			return archive.Buffer;
		}

		/// <summary>
		/// Builds a header of four Int32 slots: category CRC, category count, data CRC and data
		/// count. Each slot starts as 0 and is patched later through SetInt32. Each section is
		/// serialized into its own ArchiveX so a CRC can be taken over its bytes alone. A section
		/// is appended only when the caller's CRC is 0 or differs from the new one. Otherwise its
		/// count stays 0 and no bytes follow, but the new CRC is still in the header. For example,
		/// passing categoriesCrc equal to the computed CRC returns that CRC, a count of 0 and no
		/// category bytes.
		/// </summary>
		public byte[] GetCategoriesAndDataToArchiveX(IEnumerable<Category> categories, IEnumerable<CategoryData> categoryData, int categoriesCrc, int dataCrc)
		{
			var categoryLength = 0;
			var dataLength = 0;
			int completeCategoryCrc = 0;
			int completeCatagoryCrcLocation = 0;
			int catagoryLengthLocation = 0;
			int completeDataCrc = 0;
			int completeDataCrcLocation = 0;
			int dataLengthLocation = 0;
			SourceCode.Serialization.ArchiveX categoriesarchive = null;
			SourceCode.Serialization.ArchiveX categoriesdataarchive = null;
			var archive = new ArchiveX();
			// Position is read before each placeholder write, so the saved offset points at that
			// slot for the later SetInt32.
			completeCatagoryCrcLocation = archive.Position;
			archive.AddInt32(0);
			catagoryLengthLocation = archive.Position;
			archive.AddInt32(0);
			completeDataCrcLocation = archive.Position;
			archive.AddInt32(0);
			dataLengthLocation = archive.Position;
			archive.AddInt32(0);

			if (categories != null)
			{
				categoriesarchive = new ArchiveX();

				foreach (var cat in categories)
				{
					// These normalizations change the caller's Category objects and take place
					// before hashing, so they affect the CRC. A DisplayName equal to Name,
					// ignoring case, is dropped: Name "Sales" with DisplayName "SALES" leaves
					// DisplayName null.
					if (cat.Name == null)
					{
						cat.Name = string.Empty;
					}
					if (cat.DisplayName != null && cat.DisplayName.Equals(cat.Name, StringComparison.OrdinalIgnoreCase))
						cat.DisplayName = null;

					// Unlike GetCategoriesToArchiveX, records here carry no marker byte, so a
					// reader depends on the count in the header.
					categoriesarchive.AddInt32(cat.Id);
					categoriesarchive.AddInt32(cat.ParentCategory != null ? cat.ParentCategory.Id : 0);
					categoriesarchive.AddString(cat.Name);
					categoriesarchive.AddString(cat.DisplayName);
					categoriesarchive.AddString(cat.Description);
					categoriesarchive.AddInt32(cat.CategoryFlags);
					categoriesarchive.AddGuid(cat.Guid);
					categoriesarchive.AddInt64(cat.ObjectRights);
					categoriesarchive.AddString(cat.Path);
					categoryLength++;
				}
				categoriesarchive.Update();
				// The CRC covers only this section's buffer, not the header, so it stays
				// comparable across calls.
				completeCategoryCrc = Crc32.GetCrc32(categoriesarchive.Buffer);
				archive.SetInt32(completeCatagoryCrcLocation, completeCategoryCrc);
			}

			if (categoryData != null)
			{
				categoriesdataarchive = new ArchiveX();

				foreach (var catdat in categoryData)
				{
					// A missing Category is written as id 0.
					categoriesdataarchive.AddInt32(catdat.Category != null ? catdat.Category.Id : 0);
					categoriesdataarchive.AddString(catdat.Data);
					categoriesdataarchive.AddString(catdat.Name);
					categoriesdataarchive.AddString(catdat.CategoryPath);
					categoriesdataarchive.AddGuid(catdat.Guid);
					categoriesdataarchive.AddInt64(catdat.ObjectRights);
					// DataType must match a member name of the client's CategoryServer.dataType, or
					// Enum.Parse throws and no archive is returned.
					categoriesdataarchive.AddInt32((int)Enum.Parse(typeof(Client.CategoryServer.dataType), catdat.DataType));
					dataLength++;
				}
				categoriesdataarchive.Update();
				completeDataCrc = Crc32.GetCrc32(categoriesdataarchive.Buffer);
				archive.SetInt32(completeDataCrcLocation, completeDataCrc);
			}

			if (categoriesarchive != null)
			{
				// The categories section is appended before the data section, so a reader must
				// take the category bytes first and then the data bytes, sizing each by its header
				// count.
				if (categoriesCrc == 0 || categoriesCrc != completeCategoryCrc)
				{
					archive.SetInt32(catagoryLengthLocation, categoryLength);
					archive.AddByteArray(categoriesarchive.Buffer);
				}
			}

			if (categoriesdataarchive != null)
			{
				if (dataCrc == 0 || dataCrc != completeDataCrc)
				{
					archive.SetInt32(dataLengthLocation, dataLength);
					archive.AddByteArray(categoriesdataarchive.Buffer);
				}
			}
			archive.Update();
			return archive.Buffer;
		}

		[Obsolete("Use GetCategoriesToArchiveX for better performance")]
		public string GetCategoriesToXml(IEnumerable<Category> categories)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true }))
			{
				xw.WriteStartElement("categories");

				foreach (var cat in categories)
				{
					xw.WriteStartElement("category");

					xw.WriteElementString("id", XmlConvert.ToString(cat.Id));
					xw.WriteElementString("name", cat.Name ?? string.Empty);
					xw.WriteElementString("displayname", cat.DisplayName ?? cat.Name ?? string.Empty);
					xw.WriteElementString("description", cat.Description ?? "");
					xw.WriteElementString("flags", XmlConvert.ToString(cat.CategoryFlags));
					xw.WriteElementString("guid", XmlConvert.ToString(cat.Guid));
					xw.WriteElementString("objectrights", XmlConvert.ToString(cat.ObjectRights));
					xw.WriteElementString("path", cat.Path ?? string.Empty);

					xw.WriteStartElement("parentcategories");
					if (cat.ParentCategory != null)
					{
						xw.WriteStartElement("parentcategory");
						xw.WriteAttributeString("id", XmlConvert.ToString(cat.ParentCategory.Id));
						xw.WriteEndElement();
					}
					xw.WriteEndElement();

					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				xw.Flush();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Uses the same marker scheme as GetCategoriesToArchiveX: a 1 byte before each record and
		/// a 0 byte at the end. Here DataType goes out as its string, whereas the combined archive
		/// writes it as an enum value.
		/// </summary>
		public byte[] GetCategoryDataToArchiveX(IEnumerable<CategoryData> categoryData)
		{
			var archive = new ArchiveX();

			foreach (var cat in categoryData)
			{
				archive.AddByte((byte)1);
				archive.AddInt32(cat.Category != null ? cat.Category.Id : 0);
				// Data is converted with the invariant culture, so a numeric value is formatted
				// the same on every server.
				archive.AddString(Convert.ToString(cat.Data, CultureInfo.InvariantCulture));
				archive.AddString(cat.Name);
				archive.AddString(cat.CategoryPath);
				archive.AddGuid(cat.Guid);
				archive.AddInt64(cat.ObjectRights);
				archive.AddString(cat.DataType);
			}
			archive.AddByte((byte)0);
			archive.Update();
			return archive.Buffer;
		}

		[Obsolete("Use GetCategoryDataToArchiveX for better performance")]
		public string GetCategoryDataToXml(IEnumerable<CategoryData> categoryData)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true }))
			{
				xw.WriteStartElement("categorydatalist");

				foreach (var cat in categoryData)
				{
					xw.WriteStartElement("categorydata");

					xw.WriteElementString("id", XmlConvert.ToString(cat.Id));
					xw.WriteElementString("data", Convert.ToString(cat.Data, CultureInfo.InvariantCulture));
					if (cat.Category != null)
					{
						xw.WriteElementString("categoryid", XmlConvert.ToString(cat.Category.Id));
					}
					xw.WriteElementString("datatype", cat.DataType);
					xw.WriteElementString("objectname", cat.Name);
					xw.WriteElementString("categorypath", cat.CategoryPath ?? string.Empty);
					xw.WriteElementString("guid", XmlConvert.ToString(cat.Guid));
					xw.WriteElementString("objectrights", XmlConvert.ToString(cat.ObjectRights));
					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				xw.Flush();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Reads the datalist that the client's CategoryDataCollection.ToXml writes: one
		/// categorydata element per item.
		/// </summary>
		internal CategoryDataCollection CreateCategoryDataFromXml(string collXml)
		{
			// Elements on the document only match the root, so a root other than datalist yields
			// an empty collection. Only path, data, name and type are read; missing child elements
			// become null and the other fields keep their defaults.
			var coll = new CategoryDataCollection();
			foreach (var e in XDocument.Parse(collXml).Elements("datalist").Elements("categorydata"))
			{
				coll.Add(new CategoryData
				{
					CategoryPath = (string)e.Element("categorypath"),
					Data = (string)e.Element("data"),
					Name = (string)e.Element("objectname"),
					DataType = (string)e.Element("datatype"),
				});
			}
			return coll;
		}

		/// <summary>
		/// Yields (id, name) pairs lazily from category elements under a categories root. The id
		/// attribute must be present or the conversion throws, while name may be null.
		/// </summary>
		internal IEnumerable<Tuple<int, string>> DeleteCategoryFromXml(string categoryXml)
		{
			var xDoc = XDocument.Parse(categoryXml);

			foreach (var e in xDoc.Elements("categories").Elements("category"))
				yield return Tuple.Create((int)e.Attribute("id"), (string)e.Attribute("name"));
		}

		/// <summary>
		/// Uses the attribute layout, with the parent wrapper element written as ParentCategories.
		/// </summary>
		internal string GetCategoryChildrenToXml(IEnumerable<Category> categories)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true }))
			{
				xw.WriteStartElement("categories");
				WriteCategoryAttributes(categories, xw, camelParentCategory: true);
				xw.WriteEndElement();

				xw.Flush();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Gives the same per-category attribute layout as CreateCategoryToXml. Only the casing of
		/// the parent wrapper changes, through camelParentCategory.
		/// </summary>
		static void WriteCategoryAttributes(IEnumerable<Category> categories, XmlWriter xw, bool camelParentCategory)
		{
			foreach (var child in categories)
			{
				xw.WriteStartElement("category");

				xw.WriteAttributeString("id", XmlConvert.ToString(child.Id));
				xw.WriteAttributeString("name", child.Name);
				xw.WriteAttributeString("flags", XmlConvert.ToString(child.CategoryFlags));
				xw.WriteAttributeString("guid", XmlConvert.ToString(child.Guid));
				xw.WriteAttributeString("objectrights", XmlConvert.ToString(child.ObjectRights));
				xw.WriteAttributeString("path", child.Path ?? string.Empty);

				xw.WriteStartElement("metadata");
				xw.WriteStartElement("display");
				xw.WriteElementString("displayname", child.DisplayName);
				xw.WriteElementString("description", child.Description);
				xw.WriteEndElement();
				xw.WriteEndElement();

				if (camelParentCategory)
					xw.WriteStartElement("ParentCategories");
				else
					xw.WriteStartElement("parentcategories");

				if (child.ParentCategory != null)
				{
					xw.WriteStartElement("parentcategory");
					xw.WriteAttributeString("id", XmlConvert.ToString(child.ParentCategory.Id));
					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				xw.WriteEndElement();
			}
		}

		/// <summary>
		/// Gives the element-per-field layout of GetCategoriesToXml, with the same switch for the
		/// casing of the parent wrapper.
		/// </summary>
		static void WriteCategoryElements(IEnumerable<Category> categories, XmlWriter xw, bool camelParentCategory)
		{
			foreach (var child in categories)
			{
				xw.WriteStartElement("category");

				xw.WriteElementString("id", XmlConvert.ToString(child.Id));
				xw.WriteElementString("name", child.Name ?? string.Empty);
				xw.WriteElementString("displayname", child.DisplayName ?? child.Name ?? string.Empty);
				xw.WriteElementString("description", child.Description ?? string.Empty);
				xw.WriteElementString("flags", XmlConvert.ToString(child.CategoryFlags));
				xw.WriteElementString("guid", XmlConvert.ToString(child.Guid));
				xw.WriteElementString("objectrights", XmlConvert.ToString(child.ObjectRights));
				xw.WriteElementString("path", child.Path ?? string.Empty);

				if (camelParentCategory)
					xw.WriteStartElement("ParentCategories");
				else
					xw.WriteStartElement("parentcategories");

				if (child.ParentCategory != null)
				{
					xw.WriteStartElement("parentcategory");
					xw.WriteAttributeString("id", XmlConvert.ToString(child.ParentCategory.Id));
					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				xw.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes into the caller's document, appending a categories element to its root, so the
		/// document is changed as a side effect. The returned string is the whole document without
		/// formatting.
		/// </summary>
		internal string GetObjectsByCategoryRootToXml(XDocument document, IEnumerable<Category> categories, IEnumerable<CategoryData> datas)
		{
			using (var xw = document.Root.CreateWriter())
			{
				xw.WriteStartElement("categories");

				WriteCategoryAttributes(categories, xw, camelParentCategory: false);

				// The objects element opens before categories is closed, so it ends up as the last
				// child of categories.
				xw.WriteStartElement("objects");

				foreach (var data in datas)
				{
					xw.WriteStartElement("object");

					// The dataId attribute carries the Data value, not the item's Id.
					xw.WriteAttributeString("dataId", Convert.ToString(data.Data, CultureInfo.InvariantCulture));
					xw.WriteAttributeString("objectname", data.Name);
					xw.WriteAttributeString("categorypath", data.CategoryPath ?? string.Empty);
					xw.WriteAttributeString("datatype", data.DataType);

					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				xw.WriteEndElement();

				xw.Flush();
			}

			return document.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Each record carries a 1 byte, then category id, data, name, path and type, and the list
		/// ends with a 0 byte.
		/// </summary>
		internal byte[] GetObjectsByCategoryIdToArchiveX(IEnumerable<Category> categories, IEnumerable<CategoryData> datas)
		{
			var archive = new ArchiveX();

			foreach (var d in datas)
			{
				archive.AddByte((byte)1);
				archive.AddInt32(d.Category != null ? d.Category.Id : 0);
				archive.AddString(Convert.ToString(d.Data, CultureInfo.InvariantCulture));
				archive.AddString(d.Name);
				archive.AddString(d.CategoryPath);
				archive.AddString(d.DataType);
			}
			archive.AddByte((byte)0);
			archive.Update();
			return archive.Buffer;
		}

		[Obsolete("Use GetCategoriesToArchiveX for better performance")]
		internal string GetObjectsByCategoryIdToXml(IEnumerable<Category> categories, IEnumerable<CategoryData> datas)
		{
			using (StringWriter sw = new StringWriter())
			using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true }))
			{
				xw.WriteStartElement("categories");

				WriteCategoryAttributes(categories, xw, camelParentCategory: false);

				xw.WriteStartElement("objects");

				foreach (var d in datas)
				{
					xw.WriteStartElement("object");

					xw.WriteAttributeString("dataId", Convert.ToString(d.Data, CultureInfo.InvariantCulture));
					xw.WriteAttributeString("objectname", d.Name);
					xw.WriteAttributeString("categorypath", d.CategoryPath ?? string.Empty);
					xw.WriteAttributeString("datatype", d.DataType);

					xw.WriteEndElement();
				}

				xw.WriteEndElement();

				xw.WriteEndElement();

				xw.Flush();

				return sw.ToString();
			}
		}

		/// <summary>
		/// Lazily yields one update request per category element under a categories root, each tied
		/// to systemId. The id attribute is required. Flags, guid and rights are not read, so they
		/// keep their defaults.
		/// </summary>
		internal IEnumerable<Category> UpdateCategory_FromXml(int systemId, string categoryXml)
		{
			var xml = XDocument.Parse(categoryXml);

			foreach (var node in xml.Elements("categories").Elements("category"))
			{
				var category = new Category
				{
					Name = (string)node.Attribute("name"),
					Id = (int)node.Attribute("id"),
					DisplayName = (string)node.Elements("metadata").Elements("display").Elements("displayname").FirstOrDefault(),
					Description = (string)node.Elements("metadata").Elements("display").Elements("description").FirstOrDefault(),
					CategorySystem = new CategorySystem
					{
						Id = systemId,
					},
				};

				// Takes only the first parentcategory id. The nullable conversion of a missing
				// attribute gives null, so a category without a parent keeps ParentCategory null;
				// id="5" gives 5.
				var parentId = (int?)node
					.Elements("parentcategories")
					.Elements("parentcategory")
					.Attributes("id")
					.FirstOrDefault();

				if (parentId.HasValue)
				{
					category.ParentCategory = new Category
					{
						Id = parentId.Value,
					};
				}

				yield return category;
			}
		}
	}
}
