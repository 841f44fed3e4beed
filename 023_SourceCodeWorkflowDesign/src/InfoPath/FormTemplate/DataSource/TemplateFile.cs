/*
 * Loads template.xml from a folder into an XmlDocument, builds a namespace manager from its root
 * element, and mirrors the mso-infoPathSolution processing instruction as a small XML document
 * whose attributes stand for the instruction's parameters. Parameter edits go through that mirror,
 * and UpdateInfoPathSolutionPi then rewrites the instruction text from it, so each edit must be
 * followed by that call. Static helpers add or remove data-source elements under a given parent.
 * ItemAdding handlers on a solution's adapter and object collections declare web-service
 * namespaces on the root element. Update writes the document back to the same file.
 */
using System;
using System.IO;
using System.Xml;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.PublicObjects.EventArgs;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
	public class TemplateFile : IDisposable
	{
		const string _templateXmlFile = "template.xml";

		private FileInfo _file;
		private XmlDocument _xml;
		private XmlNamespaceManager _namespaces;
		private XmlQualifiedName _mainDataSourceRoot;
		/// <summary>
		/// Overwritten by the constructor; passed on when general web-service namespaces are added.
		/// </summary>
		private SolutionFormatVersions _formatVersion = SolutionFormatVersions.Unknown;

		/// <summary>
		/// The live instruction node inside _xml; its Value is the text that gets saved.
		/// </summary>
		private XmlProcessingInstruction _infoPathSolutionPi;
		/// <summary>
		/// Editable copy of the instruction's parameters; it only reaches _xml when
		/// UpdateInfoPathSolutionPi runs.
		/// </summary>
		private XmlDocument _infoPathSolutionPiXml;

		private Solution _solution;

		private bool _isDisposed;

		public TemplateFile(string folderPath, SolutionFormatVersions formatVersion)
		{
			_formatVersion = formatVersion;

			_file = new FileInfo(Path.Combine(folderPath, _templateXmlFile));
			_xml = Utilities.LoadXmlFile(_file.FullName);

			_namespaces = Utilities.GetElementNamespaces(_xml.DocumentElement);
			// Uses the element's full Name, which includes any prefix, together with its namespace
			// URI.
			_mainDataSourceRoot = new XmlQualifiedName(_xml.DocumentElement.Name, _xml.DocumentElement.NamespaceURI);

			// Must run before the mirror is built, because GetInfoPathSolutionPiXml reads this
			// node; a template without the instruction makes that next call throw.
			_infoPathSolutionPi = GetInfoPathSolutionPi();
			_infoPathSolutionPiXml = GetInfoPathSolutionPiXml();
		}

		internal XmlDocument Xml
		{
			get
			{
				return _xml;
			}
		}

		internal XmlNamespaceManager Namespaces
		{
			get
			{
				return _namespaces;
			}
		}

		internal XmlQualifiedName MainDataSourceRoot
		{
			get
			{
				return _mainDataSourceRoot;
			}
		}

		#region Event Handlers
		private void dataAdapters_ItemAdding(object sender, CollectionEventArgs e)
		{
			if (e.Item is WebServiceAdapter)
			{
				Utilities.AddSpecificWsAdapterNss(e.Item as WebServiceAdapter, _xml.DocumentElement, _namespaces);
			}
		}

		private void dataObjects_ItemAdding(object sender, CollectionEventArgs e)
		{
			if ((e.Item as DataObject).Adapter is WebServiceAdapter)
			{
				// General web-service namespaces are added before the ones specific to the
				// object's adapter.
				Utilities.AddGeneralWsAdapterNss(_xml.DocumentElement, _namespaces, _formatVersion);
				Utilities.AddSpecificWsAdapterNss((e.Item as DataObject).Adapter as WebServiceAdapter, _xml.DocumentElement, _namespaces);
			}
		}
		#endregion
		
		/// <summary>
		/// Detaches from the previous solution's collections first, so rebinding does not leave
		/// handlers on both or run them twice.
		/// </summary>
		internal void AddEventHandlers(Solution solution)
		{
			if (_solution != null)
			{
				DetachEventHandlers(_solution.GetDataAdapters());
				DetachEventHandlers(_solution.GetDataObjects());
			}

			_solution = solution;

			AddEventHandlers(_solution.GetDataAdapters());
			AddEventHandlers(_solution.GetDataObjects());
		}

		internal void Update()
		{
			Utilities.SaveXmlFile(_xml, _file.FullName, false);
		}


		/// <summary>
		/// True when the XPath selects any node, resolving prefixes through the template's
		/// namespaces; a malformed expression throws rather than returning false.
		/// </summary>
		internal bool IsValidPath(string xpath)
		{
			return (_xml.SelectSingleNode(xpath, _namespaces) != null);
		}



		private XmlProcessingInstruction GetInfoPathSolutionPi()
		{
			// Selects a processing-instruction child of the document node with this target.
			string xpath = "processing-instruction(\"mso-infoPathSolution\")";

			return _xml.SelectSingleNode(xpath) as XmlProcessingInstruction;
		}

		private XmlDocument GetInfoPathSolutionPiXml()
		{
			XmlDocument xml = new XmlDocument();
			// Wraps the instruction's name="value" text as attributes of an empty element, so the
			// XmlAttribute API can read and edit them.
			xml.LoadXml(string.Format("<{0} {1} />", _infoPathSolutionPi.LocalName, _infoPathSolutionPi.Value));

			return xml;
		}

		private void UpdateInfoPathSolutionPi()
		{
			var attString = string.Empty;
			foreach (XmlAttribute attribute in _infoPathSolutionPiXml.DocumentElement.Attributes)
			{
				// Each attribute becomes name="value" plus a space, so two attributes a=1 and b=2
				// build a="1" b="2" once the trailing space is trimmed.
				attString = string.Format("{0}{1}=\"{2}\" ", attString, attribute.LocalName, attribute.Value);
			}

			_infoPathSolutionPi.Value = attString.TrimEnd(' ');
		}

		private XmlAttribute GetInfoPathSolutionPiParameter(string name)
		{
			return _infoPathSolutionPiXml.DocumentElement.Attributes[name];
		}

		private bool HasInfoPathSolutionPiParameter(string name)
		{
			return (GetInfoPathSolutionPiParameter(name) != null);
		}

		private XmlAttribute AddInfoPathSolutionPiParameter(string name, string value)
		{
			// Append places the new parameter last, so it is written last in the instruction.
			var att = _infoPathSolutionPiXml.DocumentElement.Attributes.Append(_infoPathSolutionPiXml.CreateAttribute(name));
			att.Value = value;
			return att;
		}

		internal void SetSolutionVersion(Version version)
		{
			GetInfoPathSolutionPiParameter("solutionVersion").Value = version.ToString(4);
			UpdateInfoPathSolutionPi();
		}

		internal void AddHref()
		{
			XmlAttribute att = GetInfoPathSolutionPiParameter("href");
			if (att == null)
			{
				// Points a missing href at the manifest.
				att = AddInfoPathSolutionPiParameter("href", "manifest");
			}
			else
			{
				// ensure the href is pointing to the manifest
				att.Value = "manifest";
			}

			UpdateInfoPathSolutionPi();
		}

		internal void RemoveHref()
		{
			XmlAttribute att = GetInfoPathSolutionPiParameter("href");
			if (att != null)
			{
				// Deletes the attribute from the mirror; the rewrite below drops it from the
				// instruction.
				att.CreateNavigator().DeleteSelf();
			}

			UpdateInfoPathSolutionPi();
		}

		/// <summary>
		/// Returns the document text with href and name set just for the snapshot, then restores
		/// the mirror and the instruction. With both arguments null or empty, the text comes back
		/// unchanged.
		/// </summary>
		internal string GetTemplateAsString(string href, string name)
		{
			var oldName = "";

			if (string.IsNullOrEmpty(href)
				&& string.IsNullOrEmpty(name))
			{
				return _xml.OuterXml;
			}

			// add the href attribute
			XmlAttribute hrefAtt = GetInfoPathSolutionPiParameter("href");
			bool hrefExists = (hrefAtt != null);
			if (hrefExists)
			{
				hrefAtt.Value = href;
			}
			else
			{
				hrefAtt = AddInfoPathSolutionPiParameter("href", href);
			}

			UpdateInfoPathSolutionPi();
			
			// add the name attribute
			XmlAttribute nameAtt = GetInfoPathSolutionPiParameter("name");
			bool nameExists = (nameAtt != null);
			// Only a null name skips this step; an empty string is still written.
			if (name != null)
			{
				if (nameExists)
				{
					oldName = nameAtt.Value;
					nameAtt.Value = name;
				}
				else
				{
					nameAtt = AddInfoPathSolutionPiParameter("name", name);
				}
			}

			// save the results for returning to the caller
			UpdateInfoPathSolutionPi();
			// The snapshot is taken while the temporary values are in the instruction.
			var pi2 = _xml.OuterXml;

			// remove or revert the pi parameters
			if (hrefExists)
			{
				// An href that already existed is set back to manifest, whatever its earlier value
				// was.
				hrefAtt.Value = "manifest";
			}
			else
			{
				// An href added only for the snapshot is removed again.
				hrefAtt.CreateNavigator().DeleteSelf();
			}

			if (name != null)
			{
				if (nameExists)
				{
					nameAtt.Value = oldName;
				}
				else
				{
					nameAtt.CreateNavigator().DeleteSelf();
				}
			}

			// Rewrites the instruction so it matches the restored mirror.
			UpdateInfoPathSolutionPi();

			// return the pi
			return pi2;
		}

		internal void SetName(string urn)
		{
			// Assumes the name parameter already exists.
			GetInfoPathSolutionPiParameter("name").Value = urn;
			UpdateInfoPathSolutionPi();
		}

		private void AddEventHandlers(DataAdapterCollection adapters)
		{
			adapters.ItemAdding += new EventHandler<CollectionEventArgs>(dataAdapters_ItemAdding);
		}

		private void AddEventHandlers(DataObjectCollection objects)
		{
			objects.ItemAdding += new EventHandler<CollectionEventArgs>(dataObjects_ItemAdding);
		}

		private void DetachEventHandlers(DataAdapterCollection adapters)
		{
			adapters.ItemAdding -= new EventHandler<CollectionEventArgs>(dataAdapters_ItemAdding);
		}

		private void DetachEventHandlers(DataObjectCollection objects)
		{
			objects.ItemAdding -= new EventHandler<CollectionEventArgs>(dataObjects_ItemAdding);
		}



		/// <summary>
		/// Finds or creates the group element under parent, using the editable namespace's prefix
		/// and URI. A new element goes after the node that the insertAfterName XPath selects
		/// relative to parent, or last when that node is absent. Child elements are then added
		/// below it.
		/// </summary>
		internal static void AddElements(DataSourceGroup groupField, XmlElement parent, XmlNamespaceManager nsm, XmlQualifiedName editableNamespace, string insertAfterName)
		{
			// find the target group element
			var groupElement = Utilities.GetXmlElement(parent, nsm, editableNamespace, groupField.Name);
			if (groupElement == null)
			{
				groupElement = parent.OwnerDocument.CreateElement(editableNamespace.Name, groupField.Name, editableNamespace.Namespace);

				// insert the element after the required element
				if (!string.IsNullOrEmpty(insertAfterName)
					&& parent.SelectSingleNode(insertAfterName, nsm) != null)
				{
					parent.InsertAfter(groupElement, parent.SelectSingleNode(insertAfterName, nsm));
				}
				else
				{
					parent.AppendChild(groupElement);
				}
			}

			// Passing a DataSourceGroup selects the group overload below.
			AddChildElements(groupField, nsm, editableNamespace, groupElement);
		}

		/// <summary>
		/// Existing child elements are reused, so repeating the call does not duplicate them.
		/// </summary>
		private static void AddChildElements(DataSourceGroup groupField, XmlNamespaceManager nsm, XmlQualifiedName editableNamespace, XmlElement groupElement)
		{
			// add the required child elements
			foreach (IDataSourceElement field in groupField.Items)
			{
				XmlElement field1 = Utilities.GetXmlElement(groupElement, nsm, editableNamespace, field.Name);
				if (field1 == null)
				{
					field1 = groupElement.OwnerDocument.CreateElement(editableNamespace.Name, field.Name, editableNamespace.Namespace);
					groupElement.AppendChild(field1);
				}

				// field is typed as IDataSourceElement, so this recursion uses the interface
				// overload.
				if (field.HasChildren)
				{
					// add the grandchild elements
					AddChildElements(field, nsm, editableNamespace, field1);
				}

				if (field is DataSourceElement)
				{
					var content = (field as DataSourceElement).GetValueAsString();
					// Only non-empty values are written, so an empty value leaves existing text in
					// place.
					if (!string.IsNullOrEmpty(content))
					{
						field1.InnerText = content;
					}
				}
			}
		}

		private static void AddChildElements(IDataSourceElement element, XmlNamespaceManager nsm, XmlQualifiedName editableNamespace, XmlElement groupElement)
		{
			// Leaf elements have nothing to add.
			if (!element.HasChildren)
			{
				return;
			}

			// add the required child elements
			foreach (IDataSourceElement field in element.Items)
			{
				// find the field element
				XmlElement field1 = Utilities.GetXmlElement(groupElement, nsm, editableNamespace, field.Name);
				if (field1 == null)
				{
					field1 = groupElement.OwnerDocument.CreateElement(editableNamespace.Name, field.Name, editableNamespace.Namespace);
					groupElement.AppendChild(field1);
				}

				// A child group is handled by one of these branches only, into its own element.
				if (field is DataSourceGroup)
				{
					// add a group so that child elements will be added to it via recursion
					AddChildElements(field as DataSourceGroup, nsm, editableNamespace, field1);
				}
				else if (field.HasChildren)
				{
					// add the grandchild elements
					AddChildElements(field, nsm, editableNamespace, field1);
				}

				if (field is DataSourceElement)
				{
					var content = (field as DataSourceElement).GetValueAsString();
					if (!string.IsNullOrEmpty(content))
					{
						field1.InnerText = content;
					}
				}
			}
		}



		/// <summary>
		/// With onlyItems false the whole group element is deleted; with true only the direct item
		/// elements are deleted and the group element stays.
		/// </summary>
		internal static void RemoveElements(DataSourceGroup groupField, XmlElement parent, XmlNamespaceManager nsm, XmlQualifiedName editableNamespace, bool onlyItems)
		{
			XmlElement groupElement = Utilities.GetXmlElement(parent, nsm, editableNamespace, groupField.Name);
			if (groupElement == null)
			{
				return;
			}

			if (!onlyItems)
			{
				// remove the entire collection
				groupElement.CreateNavigator().DeleteSelf();
				return;
			}

			// we are only including a small part i.e. the items
			foreach (DataSourceElement field in groupField.Items)
			{
				XmlElement field1 = Utilities.GetXmlElement(groupElement, nsm, editableNamespace, field.Name);
				if (field1 != null)
				{
					field1.CreateNavigator().DeleteSelf();
				}
			}
		}

		#region Disposable Design Pattern

		~TemplateFile()
		{
			Dispose(false);
			_isDisposed = true;
		}

		public void Dispose()
		{
			// Repeated calls return here, so cleanup runs at most once through this path.
			if (_isDisposed)
			{
				return;
			}

			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Only drops references; it neither saves the document nor detaches the collection
		/// handlers.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_file = null;
			_infoPathSolutionPi = null;
			_infoPathSolutionPiXml = null;
			_mainDataSourceRoot = null;
			_namespaces = null;
			_solution = null;
			_xml = null;
		}

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
	}
}
