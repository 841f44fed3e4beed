using System.Xml;
using System;
using System.IO;
using _Files = SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using _DataConnections = SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using _Views = SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using System.Collections.Generic;
using _Options = SourceCode.Workflow.Design.InfoPath.FormTemplate.Options;
using _Rules = SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;
using Core = SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using System.Threading;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest
{
	/// <summary>
	/// Representation of the manifest.xsf file
	/// </summary>
	public class ManifestFile : Core.IManifestFile, IDisposable
	{
		#region Members

		#region Private Variables

		const string _manifestFile = "manifest.xsf";
		FileInfo _file;
		XmlDocument _xml;
		XmlQualifiedName _xsfNamespace = new XmlQualifiedName("xsf", "http://schemas.microsoft.com/office/infopath/2003/solutionDefinition");
		XmlQualifiedName _xsf2Namespace = new XmlQualifiedName("xsf2", "http://schemas.microsoft.com/office/infopath/2006/solutionDefinition/extensions");
		XmlQualifiedName _xsf3Namespace = new XmlQualifiedName("xsf3", "http://schemas.microsoft.com/office/infopath/2009/solutionDefinition/extensions");
		XmlNamespaceManager _namespaces;
		XmlQualifiedName _editableNamespace = XmlQualifiedName.Empty;
		XmlAttribute _trustSetting;
		XmlAttribute _trustLevel;
		XmlAttribute _solutionVersion;
		XmlAttribute _name;
		XmlAttribute _requireFullTrust;
		XmlElement _packageFiles;
		XmlElement _viewsElement;
		XmlAttribute _initialDocumentCaption;
		XmlElement _documentSchemas;
		XmlElement _solutionDefinition;
		XmlElement _solutionDefinitionExtentions;
		XmlAttribute _runtimeCompatibility;
		XmlElement _server;
		XmlElement _toolbar;
		XmlElement _offline;
		XmlElement _onLoad;
		XmlElement _submit;
		XmlElement _dataAdapters;
		XmlElement _dataObjects;
		XmlElement _ruleSetsElement;
		XmlElement _solutionPropertiesExtension;
		XmlElement _solutionDefDataConnections;
		XmlElement _taskPane;
		XmlElement _solutionDefinitionXsf3;
		XmlElement _baseUrl;
		Dictionary<string, string> _schemaFileNames;
		SolutionFormatVersions _formatVersion;
		ProductVersions _productVersion;
		bool _is2007AndHigher;
		bool _is2010AndHigher;
		DataConnections.DataAdapterCollection _adapters;
		DataConnections.DataObjectCollection _obj;
		Options.ToolbarCommandCollection _commands;
		Rules.RuleSetCollection _ruleSets;
		Rules.RuleCollection _rules;
		const string _defaultRuleSetName = "ruleSet_";
		bool _isDisposed;

		#endregion

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ManifestFile"/> class.
		/// </summary>
		/// <param name="folderPath">The folder path.</param>
		public ManifestFile(string folderPath)
		{
			Initialize(folderPath);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the local file path of the manifest.
		/// </summary>
		/// <value>The local file path.</value>
		public string LocalFilePath
		{
			get
			{
				if (_file == null)
				{
					return string.Empty;
				}

				return _file.FullName;
			}
		}

		/// <summary>
		/// Gets the format version of the solution.
		/// </summary>
		/// <value>The solution format version.</value>
		public SolutionFormatVersions FormatVersion
		{
			get { return _formatVersion; }
		}

		/// <summary>
		/// Gets the product version of the solution.
		/// </summary>
		/// <value>The product version.</value>
		public ProductVersions ProductVersion
		{
			get { return _productVersion; }
		}

		/// <summary>
		/// Gets or sets the initial document caption. This is shown as the root node name when a new instance of the form template is created, as an alternative name..
		/// </summary>
		/// <value>The initial document caption.</value>
		public string InitialDocumentCaption
		{
			get { return _initialDocumentCaption.Value; }
			set { SetInitialDocumentCaption(value); }
		}

		/// <summary>
		/// Gets or sets the URN which is a combination of the form template name and the document version, separated by an underscore.
		/// </summary>
		/// <value>The URN.</value>
		public string Urn
		{
			get
			{
				if (_name == null)
				{
					return string.Empty;
				}
				return _name.Value;
			}
			set { SetDocumentName(value); }
		}

		/// <summary>
		/// Gets the fully editable namespace of the solution. This namespace is used by the browser when rendering the form.
		/// </summary>
		/// <value>The fully editable namespace.</value>
		public XmlQualifiedName EditableNamespace
		{
			get { return _editableNamespace; }
		}

		/// <summary>
		/// Gets the dictionary which contains the schema targetnamespace and filename of the solution.
		/// </summary>
		/// <value>Dictionary of schema targetnamespace and filename</value>
		public Dictionary<string, string> SchemaFileNames
		{
			get { return _schemaFileNames; }

		}

		/// <summary>
		/// Gets the name of the default view when the form template is opened.
		/// </summary>
		/// <value>The name of the default view.</value>
		public string DefaultView
		{
			get
			{
				return _viewsElement.Attributes["default"].Value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the solution can be rendered in the browser.
		/// </summary>
		/// <value><c>true</c> if this instance is web enabled; otherwise, <c>false</c>.</value>
		public bool IsWebEnabled
		{
			get { return IsWebCompatible(); }
			set { SetCompatibility(value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether queries are cached when in offline mode.
		/// </summary>
		/// <value><c>true</c> if queries are cached; otherwise, <c>false</c>.</value>
		public bool CacheQueries
		{
			get { return MustCacheQueries(); }
			set { SetCacheQueries(value); }
		}

		/// <summary>
		/// Gets or sets the type of trust the solution requires in order to be published..
		/// </summary>
		/// <value>The type of the trust.</value>
		public TrustLevels TrustLevel
		{
			get { return GetTrustLevel(); }
			set { SetTrustLevel(value); }

		}

		/// <summary>
		/// Gets or sets a value indicating whether a certificate is automatically created and signed with when publishing the solution.
		/// </summary>
		/// <value><c>true</c> if auto; otherwise, <c>false</c>.</value>
		public bool AutoTrustSetting
		{
			get { return GetTrustSetting(); }
			set { SetTrustSetting(value); }
		}

		/// <summary>
		/// Gets or sets the solution version.
		/// </summary>
		/// <value>The solution version</value>
		public Version SolutionVersion
		{
			set
			{
				string solutionVersion = value.ToString(4);

				if (_solutionVersion.Value.Contains(","))
				{
					solutionVersion = solutionVersion.Replace('.', ',');
				}

				_solutionVersion.Value = solutionVersion;
			}
			get
			{
				string version = _solutionVersion.Value;
				// in building environments, this value returns "2,0,0,0" but it should be "2.0.0.0"
				// do this to avoid a Version format exception
				if (version.Contains(","))
				{
					version = version.Replace(',', '.');
				}
				return new Version(version);
			}
		}

		/// <summary>
		/// Gets the the type of submit the solution is configured with.
		/// </summary>
		/// <value>SingleSubmit or RuledBasedSubmit</value>
		public SubmitTypes SubmitType
		{
			get { return GetSubmitType(); }
		}

		/// <summary>
		/// Gets or sets a valuing indicating whether the submit option is enabled on the InfoPath form.
		/// </summary>
		/// <value><c>true</c> if [disable submit menu item]; otherwise, <c>false</c>.</value>
		public bool DisableSubmitMenuItem
		{
			get { return GetDisableSubmitMenuItem(); }
			set { SetDisableSubmitMenuItem(value); }
		}

		/// <summary>
		/// Gets or sets the submit caption which is shown in the InfoPath forms submit menu.
		/// </summary>
		/// <value>The submit caption.</value>
		public string SubmitCaption
		{
			get { return GetSubmitCaption(); }
			set { SetSubmitCaption(value); }
		}

		/// <summary>
		/// Gets or sets a value indicating what form action is taken after a successful submit.
		/// </summary>
		/// <value>The on after submit option.</value>
		public AfterSubmitOptions OnAfterSubmit
		{
			get { return GetOnAfterSubmit(); }
			set { SetOnAfterSubmit(value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether a status dialog is shown after a successful submit.
		/// </summary>
		/// <value><c>true</c> if [show submit status dialog]; otherwise, <c>false</c>.</value>
		public bool ShowSubmitStatusDialog
		{
			get { return GetShowSubmitStatusDialog(); }
			set { SetShowSubmitStatucDialog(value); }
		}

		/// <summary>
		/// Gets the task pane caption.
		/// </summary>
		/// <value>The task pane caption.</value>
		public string TaskPaneCaption
		{
			get
			{
				if (_taskPane == null) return string.Empty;
				return _taskPane.Attributes["caption"].Value;
			}
		}

		/// <summary>
		/// Gets the task pane reference.
		/// </summary>
		/// <value>The task pane reference.</value>
		public string TaskPaneReference
		{
			get
			{
				if (_taskPane == null) return string.Empty;
				return _taskPane.Attributes["href"].Value;
			}
		}

		/// <summary>
		/// Gets or sets the publishing URL of the solution.
		/// </summary>
		/// <value>The publishing URL.</value>
		public string PublishUrl
		{
			get { return GetPublishUrl(); }
			set { SetPublishUrl(value); }
		}

		/// <summary>
		/// Gets or sets the relative URL base of the solution.
		/// </summary>
		/// <value>The relative URL base.</value>
		public string RelativeUrlBase
		{
			get { return GetRelativeUrlBase(); }
			set { SetRelativeUrlBase(value); }
		}

		/// <summary>
		/// Gets a value indicating whether published browser form can support the solution
		/// </summary>
		/// <value>
		/// 	<c>true</c> if published browser form can support the solution; otherwise, <c>false</c>.
		/// </value>
		public bool IsPublishedBrowserEnabled(XsnLocation solutionLocation)
		{
			// A publish URL, a missing extension element or a network location all mean no browser
			// form. Only an explicit browserEnable="yes" on the branch that matches the location
			// type counts.
			if (!String.IsNullOrEmpty(this.PublishUrl) || _solutionPropertiesExtension == null || solutionLocation is NetworkLocation)
			{
				return false;
			}

			XmlAttribute extensionAttribute = null;

			if (solutionLocation is SPFormLibraryLocation)
			{
				extensionAttribute = _solutionPropertiesExtension.SelectSingleNode(string.Format("{0}:wss/@browserEnable", _xsf2Namespace.Name), _namespaces) as XmlAttribute;
			}
			else if (solutionLocation is SPContentTypeLocation)
			{
				extensionAttribute = _solutionPropertiesExtension.SelectSingleNode(string.Format("{0}:contentTypeTemplate/@browserEnable", _xsf2Namespace.Name), _namespaces) as XmlAttribute;
			}

			if (extensionAttribute != null && extensionAttribute.Value.CompareTo("yes") == 0)
			{
				return true;
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Called when a package file has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the packageFiles</remarks>
		/// <param name="sender">The package files</param>
		/// <param name="e">Event arguments</param>
		private void packageFiles_ItemAdding(object sender, CollectionEventArgs e)
		{
			_packageFiles.AppendChild(CreateElement(e.Item as _Files.File));

			AddEventHandlers(e.Item as _Files.File);
		}

		/// <summary>
		/// Called when a package file has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the Remove method of the packageFiles</remarks>
		/// <param name="sender">The package files</param>
		/// <param name="e">Event arguments</param>
		private void packageFiles_ItemRemoving(object sender, CollectionEventArgs e)
		{
			GetElement(e.Item as _Files.File).CreateNavigator().DeleteSelf();
		}

		/// <summary>
		/// Called when a package file property value has been changed
		/// </summary>
		/// <remarks>Always called from the Value setter of the package file property</remarks>
		/// <param name="sender">The package file property</param>
		/// <param name="e">Event arguments</param>
		private void fileProperty_PropertyChanging(object sender, PropertyEventArgs e)
		{
			//make sure the root node has initialized
			if (((sender as _Files.FileProperty).Parent == null) || ((sender as _Files.FileProperty).Parent.Parent == null))
			{
				return;
			}

			UpdateElement(sender as _Files.FileProperty, e);
		}

		/// <summary>
		/// Called when a data adapter has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the dataAdapters</remarks>
		/// <param name="sender">The data adapters</param>
		/// <param name="e">Event arguments</param>
		private void dataAdapters_ItemAdding(object sender, CollectionEventArgs e)
		{
			if (e.Item is _DataConnections.WebServiceAdapter)
			{
				// The namespace declarations for a web service adapter are added to the root
				// before its element is built. The second qualified name returned is kept as the
				// adapter's namespace.
				XmlQualifiedName[] nss = Utilities.AddSpecificWsAdapterNss(e.Item as _DataConnections.WebServiceAdapter, _xml.DocumentElement, _namespaces);
				(e.Item as _DataConnections.WebServiceAdapter).Namespace = nss.GetValue(1) as XmlQualifiedName;
			}

			if (_dataAdapters == null)
			{
				_dataAdapters = AddDataAdaptersElement();
			}

			_dataAdapters.AppendChild(CreateElement(e.Item as _DataConnections.DataAdapter));

			AddEventHandlers(e.Item as _DataConnections.DataAdapter);
		}

		/// <summary>
		/// Called when a data adapter has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the Remove method of the dataAdapters</remarks>
		/// <param name="sender">The data adapters</param>
		/// <param name="e">Event arguments</param>
		private void dataAdapters_ItemRemoving(object sender, CollectionEventArgs e)
		{
			GetElement(e.Item as _DataConnections.DataAdapter).CreateNavigator().DeleteSelf();

			//remove the dataAdapters element if no adapters exist
			if (!(_dataAdapters.HasChildNodes) || !(_dataAdapters.FirstChild is XmlElement))
			{
				_dataAdapters.CreateNavigator().DeleteSelf();
				_dataAdapters = null;
			}
		}

		/// <summary>
		/// Called when a data adapter property value has been changed
		/// </summary>
		/// <remarks>Always called from the Value setter of the data adapters property (name/wsdlUrl, etc)</remarks>
		/// <param name="sender">The data adapter</param>
		/// <param name="e">Event arguments</param>
		private void dataAdapter_PropertyChanging(object sender, PropertyEventArgs e)
		{
			if (sender is _DataConnections.WebServiceAdapter)
			{
				UpdateElement(sender as _DataConnections.WebServiceAdapter, e);
			}
			else if (sender is _DataConnections.SubmitToHostAdapter)
			{
				UpdateElement(sender as _DataConnections.SubmitToHostAdapter, e);
			}
			else if (sender is _DataConnections.XmlFileAdapter)
			{
				UpdateElement(sender as _DataConnections.XmlFileAdapter, e);
			}
		}

		/// <summary>
		/// Called when a web service adapter operation property value has been changed
		/// </summary>
		/// <remarks>Always called from the Value setter of the web service adapter operation properties (name/soapAction, etc)</remarks>
		/// <param name="sender">The web service operation</param>
		/// <param name="e">Event arguments</param>
		private void webServiceOperation_PropertyChanging(object sender, PropertyEventArgs e)
		{
			//make sure the root node has initialized
			if ((sender as _DataConnections.WebServiceOperation).Parent.Parent == null || ((sender as _DataConnections.WebServiceOperation).Parent.Parent is _DataConnections.DataObject && (sender as _DataConnections.WebServiceOperation).Parent.Parent.Parent == null))
			{
				return;
			}

			UpdateElement(sender as _DataConnections.WebServiceOperation, e);
		}

		/// <summary>
		/// Called when the webservice adapter has been converted from a WebServiceAdapter to a K2WebServiceAdapter
		/// </summary>
		/// <remarks>Always called from the Convert method of the webservice adapter</remarks>
		/// <param name="sender">The webservice adapter</param>
		/// <param name="e">Event arguments</param>
		private void webServiceAdapter_ConnectionConverting(object sender, EventArgs e)
		{
			ConvertWebServiceAdapter(sender as _DataConnections.WebServiceAdapter);
		}

		/// <summary>
		/// Called when the webservice adapter has been reverted from a K2WebServiceAdapter to a WebServiceAdapter
		/// </summary>
		/// <remarks>Always called from the Revert method of the webservice adapter</remarks>
		/// <param name="sender">The webservice adapter</param>
		/// <param name="e">Event arguments</param>
		private void webServiceAdapter_ConnectionReverting(object sender, EventArgs e)
		{
			RevertWebServiceAdapter(sender as _DataConnections.WebServiceAdapter);
		}

		/// <summary>
		/// Called when a data object has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the dataObjects</remarks>
		/// <param name="sender">The data objects</param>
		/// <param name="e">Event arguments</param>
		private void dataObjects_ItemAdding(object sender, CollectionEventArgs e)
		{
			if ((e.Item as _DataConnections.DataObject).Adapter is _DataConnections.WebServiceAdapter)
			{
				// Data object adapters also need the general web service namespaces, which the
				// root adapter path does not add.
				Utilities.AddGeneralWsAdapterNss(_xml.DocumentElement, _namespaces, _formatVersion);
				XmlQualifiedName[] nss = Utilities.AddSpecificWsAdapterNss((e.Item as _DataConnections.DataObject).Adapter as _DataConnections.WebServiceAdapter, _xml.DocumentElement, _namespaces);
				((e.Item as _DataConnections.DataObject).Adapter as _DataConnections.WebServiceAdapter).Namespace = nss.GetValue(1) as XmlQualifiedName;
			}

			if (_dataObjects == null)
			{
				_dataObjects = AddDataObjectsElement();
			}

			_dataObjects.AppendChild(CreateElement(e.Item as _DataConnections.DataObject));

			AddEventHandlers(e.Item as _DataConnections.DataObject);
		}

		/// <summary>
		/// Called when a data object has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the Remove method of the dataObjects</remarks>
		/// <param name="sender">The data objects</param>
		/// <param name="e">Event arguments</param>
		private void dataObjects_ItemRemoving(object sender, CollectionEventArgs e)
		{
			GetElement(e.Item as _DataConnections.DataObject).CreateNavigator().DeleteSelf();

			//remove the dataObjects element if no objects exist
			if (!(_dataObjects.HasChildNodes) || !(_dataObjects.FirstChild is XmlElement))
			{
				_dataObjects.CreateNavigator().DeleteSelf();
				_dataObjects = null;
			}
		}

		/// <summary>
		/// Called when a data object property value has been changed
		/// </summary>
		/// <remarks>Always called from the Value setter of the data object properties (name, etc)</remarks>
		/// <param name="sender">The data object</param>
		/// <param name="e">Event arguments</param>
		private void dataObject_PropertyChanging(object sender, PropertyEventArgs e)
		{
			//make sure the root node has initialized
			if ((sender as _DataConnections.DataObject).Parent == null)
			{
				return;
			}

			UpdateElement(sender as _DataConnections.DataObject, e);
		}

		/// <summary>
		/// Called when a toolbar command has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the commands</remarks>
		/// <param name="sender">The commands</param>
		/// <param name="e">Event arguments/param>
		private void toolbarCommands_ItemAdding(object sender, CollectionEventArgs e)
		{
			string xpath = string.Format("{0}:commands", _xsf2Namespace.Name);
			XmlElement commands = _toolbar.SelectSingleNode(xpath, _namespaces) as XmlElement;
			commands.AppendChild(CreateToolbarCommand((e.Item as _Options.ToolbarCommand).Action));
		}

		/// <summary>
		/// Called when a toolbar command has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the Remove method of the commands</remarks>
		/// <param name="sender">The commands</param>
		/// <param name="e">Event arguments/param>
		private void toolbarCommands_ItemRemoving(object sender, CollectionEventArgs e)
		{
			GetToolbarCommand((e.Item as _Options.ToolbarCommand).Action).CreateNavigator().DeleteSelf();
		}

		/// <summary>
		/// Called when a submit option is updated
		/// </summary>
		/// <remarks>Always called from the submit option setter</remarks>
		/// <param name="sender">The submit options</param>
		/// <param name="e">Event arguments</param>
		private void submitOptions_PropertyChanging(object sender, PropertyEventArgs e)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Called when a rule set has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the rulesets</remarks>
		/// <param name="sender">The rulesets</param>
		/// <param name="e">Event arguments</param>
		private void ruleSets_ItemAdding(object sender, CollectionEventArgs e)
		{
			if (_ruleSetsElement == null)
			{
				_ruleSetsElement = AddRuleSetsElement();
			}

			_ruleSetsElement.AppendChild(CreateElement(e.Item as _Rules.RuleSet));

			AddEventHandlers((e.Item as _Rules.RuleSet).Rules, true);
		}

		/// <summary>
		/// Called when a rule set has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the Remove method of the rulesets</remarks>
		/// <param name="sender">The rulesets</param>
		/// <param name="e">Event arguments</param>
		private void ruleSets_ItemRemoving(object sender, CollectionEventArgs e)
		{
			GetElement(e.Item as _Rules.RuleSet).CreateNavigator().DeleteSelf();
			// A removed rule set is also unhooked from every DOM event handler and every
			// ruleSetAction that refers to it, so no dangling reference stays in the manifest.
			foreach (XmlElement ruleSetAction in GetRuleSetEventHandlersElements(e.Item as _Rules.RuleSet))
			{
				ruleSetAction.CreateNavigator().DeleteSelf();
			}
			foreach (XmlElement ruleSetAction in GetRuleSetActionElements(e.Item as _Rules.RuleSet))
			{
				ruleSetAction.CreateNavigator().DeleteSelf();
			}
		}

		/// <summary>
		/// Called when a rule has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the rules collection</remarks>
		/// <param name="sender">The rules</param>
		/// <param name="e">Event arguments</param>
		private void rules_ItemAdding(object sender, CollectionEventArgs e)
		{
			// Rules not yet attached to a rule set have no element to append into.
			if ((e.Item as _Rules.Rule).Parent == null)
			{
				return;
			}

			GetElement((e.Item as _Rules.Rule).Parent).AppendChild(CreateElement(e.Item as _Rules.Rule));

			AddEventHandlers((e.Item as _Rules.Rule), true);
		}

		/// <summary>
		/// Called when a rule has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the remove method of the rules collection</remarks>
		/// <param name="sender">The rules</param>
		/// <param name="e">Event arguments</param>
		private void rules_ItemRemoving(object sender, CollectionEventArgs e)
		{
			// e.Parent carries the rule set being left. When it is null, the rule was not in a
			// stored set.
			if (e.Parent == null)
			{
				return;
			}

			// Removal looks up the element by caption within the set, so captions must be unique
			// inside a set.
			GetElement((e.Item as _Rules.Rule).Name, e.Parent as _Rules.RuleSet).CreateNavigator().DeleteSelf();
		}

		/// <summary>
		/// Called when a rule has been inserted into the collection
		/// </summary>
		/// <param name="sender">The rules</param>
		/// <param name="e">Event arguments</param>
		private void rules_ItemInserting(object sender, CollectionEventArgs e)
		{
			if ((e.Item as _Rules.Rule).Parent == null)
			{
				return;
			}

			XmlElement parent = GetElement((e.Item as _Rules.Rule).Parent);
			// ChildNodes[e.Index] is null when the index is past the last child, and InsertBefore
			// with null appends. This index lines up with the collection only if the rule element
			// holds no non-element nodes.
			XmlElement before = (parent.ChildNodes[e.Index] as XmlElement);

			parent.InsertBefore(CreateElement(e.Item as _Rules.Rule), before);

			AddEventHandlers((e.Item as _Rules.Rule), true);
		}

		/// <summary>
		/// Called when a rule action has been added to the collection
		/// </summary>
		/// <remarks>Always called from the Add method of the rule actions collection</remarks>
		/// <param name="sender">The rule actions collection</param>
		/// <param name="e">Event arguments</param>
		private void ruleActions_ItemAdding(object sender, CollectionEventArgs e)
		{
			//ruleaction.parent is the rule and the rule.parent is the ruleset which is where we need the interface
			if (((e.Item as _Rules.RuleAction).Parent == null) || ((e.Item as _Rules.RuleAction).Parent.Parent == null))
			{
				return;
			}

			GetElement((e.Item as _Rules.RuleAction).Parent).AppendChild(CreateElement(e.Item as _Rules.RuleAction));

			AddEventHandlers(e.Item as _Rules.RuleAction);
		}

		/// <summary>
		/// Called when a rule action has been removed from the collection
		/// </summary>
		/// <remarks>Always called from the Remove method of the rule actions collection</remarks>
		/// <param name="sender">The rule actions collection</param>
		/// <param name="e">Event arguments</param>
		private void ruleActions_ItemRemoving(object sender, CollectionEventArgs e)
		{
			//e.Parent will always be null when called from a xsl deserialization
			//no need to remove an element that doesn't exist yet
			if ((e.Parent == null) || ((e.Parent as _Rules.Rule).Parent == null))
			{
				return;
			}

			XmlElement ruleAction = GetElement(e.Item as _Rules.RuleAction);
			//can be null if not on the specific file
			if (ruleAction == null)
			{
				return;
			}
			ruleAction.CreateNavigator().DeleteSelf();
		}

		/// <summary>
		/// Called when a rule action has been inserted into the collection
		/// </summary>
		/// <param name="sender">The rules</param>
		/// <param name="e">Event arguments</param>
		private void ruleActions_ItemInserting(object sender, CollectionEventArgs e)
		{
			//ruleaction.parent is the rule and the rule.parent is the ruleset which is where we need the interface
			if (((e.Item as _Rules.RuleAction).Parent == null) || ((e.Item as _Rules.RuleAction).Parent.Parent == null))
			{
				return;
			}

			XmlElement parent = GetElement((e.Item as _Rules.RuleAction).Parent);
			// Same rule as for rules: an index past the end appends, and non-element children such
			// as whitespace shift the position.
			XmlElement before = (parent.ChildNodes[e.Index] as XmlElement);

			parent.InsertBefore(CreateElement(e.Item as _Rules.RuleAction), before);

			AddEventHandlers(e.Item as _Rules.RuleAction);
		}

		/// <summary>
		/// Called when a rule property value has been changed
		/// </summary>
		/// <remarks>Always called from the Value setter of the rule properties (caption, condition, etc)</remarks>
		/// <param name="sender">The rule</param>
		/// <param name="e">Event arguments</param>
		private void rule_PropertyChanging(object sender, PropertyEventArgs e)
		{
			if ((sender as _Rules.Rule).Parent == null)
			{
				return;
			}
			UpdateElement(sender as _Rules.Rule, e);
		}

		/// <summary>
		/// Called when a rule action property value has been changed
		/// </summary>
		/// <remarks>Always called from the Value setter of the rule action properties (targetField, expression, etc)</remarks>
		/// <param name="sender">The rule action</param>
		/// <param name="e">Event arguments</param>
		private void ruleAction_PropertyChanging(object sender, PropertyEventArgs e)
		{
			if (sender is _Rules.AssignmentAction)
			{
				UpdateElement(sender as _Rules.AssignmentAction, e);
			}
			else if (sender is _Rules.SwitchViewAction)
			{
				UpdateElement(sender as _Rules.SwitchViewAction, e);
			}
			else if (sender is _Rules.QueryAction)
			{
				UpdateElement(sender as _Rules.QueryAction, e);
			}
			else if (sender is _Rules.SubmitAction)
			{
				this.UpdateElement(sender as _Rules.SubmitAction, e);
			}
		}

		/// <summary>
		/// Initializes the private members
		/// </summary>
		/// <param name="folderPath">The folder path.</param>
		private void Initialize(string folderPath)
		{
			_file = new FileInfo(Path.Combine(folderPath, _manifestFile));
			_xml = Utilities.LoadXmlFile(_file.FullName);
			_namespaces = Utilities.GetElementNamespaces(_xml.DocumentElement);
			_initialDocumentCaption = GetInitialDocumentCaption();
			_name = GetDocumentName();
			_formatVersion = GetFormatVersionAsEnum();
			_productVersion = GetProductVersionAsEnum();
			// Later steps test these two flags, so they must be set right after the format version
			// is read. Every format from InfoPath 2007 on also passes the 2007 test, so a 2010
			// template reads both the 2007 and the 2010 elements.
			_is2007AndHigher = _formatVersion.CompareTo(SolutionFormatVersions.InfoPath2007) >= 0;
			_is2010AndHigher = _formatVersion.CompareTo(SolutionFormatVersions.InfoPath2010) >= 0;

			// No preprocessing required
			_packageFiles = GetPackageFilesElement();

			// No preprocessing required
			_viewsElement = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "views");

			// No preprocessing required
			_dataAdapters = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "dataAdapters");

			// No preprocessing required
			_dataObjects = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "dataObjects");

			// No preprocessing required
			_ruleSetsElement = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "ruleSets");

			if (_is2007AndHigher)
			{
				// No preprocessing required
				_solutionDefinition = GetSolutionDefinition();

				// No preprocessing required
				_runtimeCompatibility = GetRuntimeCompatibility();

				// Must be done in this specific order, because if server is null AddBrowserElements will call CreateToolbar which will be added AFTER _toolbar has been read
				_server = GetServer();

				_toolbar = GetToolbar();

				// Ensure that the Server element and Toolbar element always exists

				// No preprocessing required
				this.AddBrowserElements();
				_offline = GetOffline();

				// No preprocessing required
				_solutionDefDataConnections = Utilities.GetXmlElement(_solutionDefinition, _namespaces, _xsf2Namespace, "dataConnections");

				// No preprocessing required
				_solutionPropertiesExtension = Utilities.GetXmlElement(_solutionDefinition, _namespaces, _xsf2Namespace, "solutionPropertiesExtension");
			}

			if (_is2010AndHigher)
			{
				// No preprocessing required
				UpdateRelativeDataSourceUrls();

				// No preprocessing required
				UpdateRelativeDataAdapterUrls();

				// No preprocessing required
				_solutionDefinitionExtentions = GetSolutionDefinitionExtentions();

				// No preprocessing required
				_solutionDefinitionXsf3 = Utilities.GetXmlElement(_solutionDefinitionExtentions, _namespaces, _xsf3Namespace, "solutionDefinition");
				if (_solutionDefinitionXsf3 != null)
				{
					// No preprocessing required
					_baseUrl = Utilities.GetXmlElement(_solutionDefinitionXsf3, _namespaces, _xsf3Namespace, "baseUrl");
				}
			}

			// No preprocessing required
			_trustSetting = GetTrustSettingAttribute();

			// No preprocessing required
			_trustLevel = GetTrustLevelAttribute();

			// No preprocessing required
			_requireFullTrust = GetRequireFullTrustAttribute();

			// No preprocessing required
			_solutionVersion = GetSolutionVersion();

			// No preprocessing required
			_onLoad = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "onLoad");

			// No preprocessing required
			_submit = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "submit");

			//No PreProcessing required
			_taskPane = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "taskpane");

			// No preprocessing required
			_editableNamespace = GetEditableNamespace();

			// No preprocessing required
			_documentSchemas = Utilities.GetXmlElement(_xml.DocumentElement, _namespaces, _xsfNamespace, "documentSchemas");

			// No preprocessing required
			_schemaFileNames = GetSchemaFileNames();
		}

		/// <summary>
		/// Save the file
		/// </summary>
		public void Update()
		{
			Utilities.SaveXmlFile(_xml, _file.FullName, false);
		}

		/// <summary>
		/// Gets the initial document caption attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> of the initialDocumentCaption.</returns>
		private XmlAttribute GetInitialDocumentCaption()
		{
			string xpath = string.Format("{0}:fileNew/{0}:initialXmlDocument/@caption", _xsfNamespace.Name);

			return _xml.DocumentElement.SelectSingleNode(xpath, _namespaces) as XmlAttribute;
		}

		/// <summary>
		/// Sets the initial document caption.
		/// </summary>
		/// <param name="name">The name.</param>
		private void SetInitialDocumentCaption(string name)
		{
			// An empty caption is ignored, so the document never ends up with a blank caption. The
			// same applies to the URN below.
			if ((_initialDocumentCaption == null) || (string.IsNullOrEmpty(name)))
			{
				return;
			}
			_initialDocumentCaption.Value = name;
		}

		/// <summary>
		/// Gets the URN attribute
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> of the URN.</returns>
		private XmlAttribute GetDocumentName()
		{
			return _xml.DocumentElement.Attributes["name"];
		}

		/// <summary>
		/// Sets the document name.
		/// </summary>
		/// <param name="urn">The URN.</param>
		private void SetDocumentName(string urn)
		{
			if ((_name == null) || (string.IsNullOrEmpty(urn)))
			{
				return;
			}
			_name.Value = urn;
		}

		/// <summary>
		/// Gets the format version of the form template
		/// </summary>
		/// <returns>An enumeration value of the known 2003 or 2007 format version</returns>
		/// <exception cref="ArgumentException">The version number is not recognized.</exception>
		/// <exception cref="ArgumentException">The version number does not have valid format</exception>
		private SolutionFormatVersions GetFormatVersionAsEnum()
		{
			Version formatVersionNumber = new Version(GetSolutionFormatVersionValue());
			Version v10 = new Version("1.0");
			Version v11 = new Version("1.100.0.0");
			Version v20 = new Version("2.0");
			Version v30 = new Version("3.0");

			bool withinInfoPath2003Version = ((formatVersionNumber.CompareTo(v10) >= 0) && (formatVersionNumber.CompareTo(v11) < 0));
			bool withinInfoPath2003SP1Version = ((formatVersionNumber.CompareTo(v11) >= 0) && (formatVersionNumber.CompareTo(v20) < 0));
			bool withinInfoPath2007Version = ((formatVersionNumber.CompareTo(v20) >= 0) && (formatVersionNumber.CompareTo(v30) < 0));
			bool withinInfoPath2010Version = (formatVersionNumber.CompareTo(v30) >= 0);

			if (withinInfoPath2003Version)
			{
				return SolutionFormatVersions.InfoPath2003;
			}
			else if (withinInfoPath2003SP1Version)
			{
				return SolutionFormatVersions.InfoPath2003SP1;
			}
			else if (withinInfoPath2007Version)
			{
				return SolutionFormatVersions.InfoPath2007;
			}
			else if (withinInfoPath2010Version)
			{
				return SolutionFormatVersions.InfoPath2010;
			}

			return SolutionFormatVersions.InfoPath2003;
		}

		private string GetSolutionFormatVersionValue()
		{
			string version = string.Empty;

			// The root element must have solutionFormatVersion. Commas are turned into dots so
			// that Version can parse the value.
			version = _xml.DocumentElement.Attributes["solutionFormatVersion"].Value;

			// in building environments, this value returns "2,0,0,0" but it should be "2.0.0.0"
			// do this to avoid a Version format exception
			if (version.Contains(","))
			{
				version = version.Replace(',', '.');
			}

			return version;
		}

		/// <summary>
		/// Gets the product version.
		/// </summary>
		/// <returns>The form template product version</returns>
		/// <exception cref="ArgumentException">The version number is not recognized.</exception>
		/// <exception cref="ArgumentException">The version number does not have valid format</exception>
		private ProductVersions GetProductVersionAsEnum()
		{
			Version productVersionNumber = new Version(GetProductVersionValue());
			Version v11 = new Version("11.0");
			Version v12 = new Version("12.0");

			// Versions from 11.0 up to but not including 12.0 map to Office11. Everything from
			// 12.0 up maps to Office12, and values below 11.0 default to Office11.
			bool withinInfoPath2003Version = (productVersionNumber.CompareTo(v11) >= 0 && productVersionNumber.CompareTo(v12) < 0);
			bool withinOffice2007Version = (productVersionNumber.CompareTo(v12) >= 0);

			if (withinInfoPath2003Version)
			{
				return ProductVersions.Office11;
			}
			else if (withinOffice2007Version)
			{
				return ProductVersions.Office12;
			}

			return ProductVersions.Office11;
		}

		private string GetProductVersionValue()
		{
			string version = string.Empty;

			version = _xml.DocumentElement.Attributes["productVersion"].Value;

			// in building environments, this value returns "2,0,0,0" but it should be "2.0.0.0"
			// do this to avoid a Version format exception
			if (version.Contains(","))
			{
				version = version.Replace(',', '.');
			}

			return version;
		}

		/// <summary>
		/// Gets the packages files element.
		/// </summary>
		/// <returns><see cref="XmlElement"/> of the local file path.</returns>
		private XmlElement GetPackageFilesElement()
		{

			string xpath = string.Format("{0}:package/{0}:files", _xsfNamespace.Name);

			return _xml.DocumentElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		#region Package Files

		/// <summary>
		/// Gets the package files.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns></returns>
		public _Files.FileCollection GetPackageFiles(Solution parent)
		{
			_Files.FileCollection files = new _Files.FileCollection(parent);

			//loop through all the file nodes under the xsf:files node
			foreach (XmlNode node in _packageFiles.ChildNodes)
			{
				_Files.File file = null;
				//determine the file type and create a new file
				if (IsResourceFile(node))
				{
					file = new _Files.ResourceFile(node.Attributes["name"].Value);
				}
				else if (IsInputSourceFile(node))
				{
					file = new _Files.InputSourceFile(node.Attributes["name"].Value);
				}
				else if (IsViewFile(node))
				{
					file = new _Files.ViewFile(node.Attributes["name"].Value);
				}
				else
				{
					file = new _Files.File(node.Attributes["name"].Value);
				}

				files.Add(file);
				if (node.FirstChild != null)
				{
					SetFileProperties(node.FirstChild, file);
				}
			}
			// Handlers are attached after loading, so the Adds above do not write duplicate
			// elements into the document.
			AddEventHandlers(files, true); //whenever a new node is called (collection.add), create the corresponding element
			return files;
		}

		/// <summary>
		/// Determines whether the file node defines a resource file
		/// </summary>
		/// <param name="file">The file.</param>
		/// <returns>
		/// 	<see langword="true"/> if the file node defines a resource file; otherwise, <see langword="false"/>.
		/// </returns>
		private bool IsResourceFile(XmlNode file)
		{
			string xpath = string.Format("{0}:fileProperties/{0}:property[@name='fileType'][@value='resource']", _xsfNamespace.Name);

			return (file.SelectSingleNode(xpath, _namespaces) != null);
		}

		/// <summary>
		/// Determines whether the file node defines an input
		/// </summary>
		/// <param name="file">The file.</param>
		/// <returns>
		/// 	<see langword="true"/> if the file node defines an input file; otherwise, <see langword="false"/>.
		/// </returns>
		private bool IsInputSourceFile(XmlNode file)
		{
			string xpath = string.Format("//{0}:input[@source='{1}']", _xsfNamespace.Name, file.Attributes["name"].Value);

			return (file.SelectSingleNode(xpath, _namespaces) != null);
		}

		/// <summary>
		/// Determines whether the file node defines a view
		/// </summary>
		/// <param name="file">The file.</param>
		/// <returns>
		/// 	<see langword="true"/> if the file node defines a view file; otherwise, <see langword="false"/>.
		/// </returns>
		private bool IsViewFile(XmlNode file)
		{
			string xpath = string.Format("//{0}:view/{0}:mainpane[@transform='{1}']", _xsfNamespace.Name, file.Attributes["name"].Value);

			return (file.SelectSingleNode(xpath, _namespaces) != null);
		}

		/// <summary>
		/// Sets the file properties.
		/// </summary>
		/// <param name="propertiesElement">The properties element.</param>
		/// <param name="packageFile">The package file.</param>
		private void SetFileProperties(XmlNode propertiesElement, _Files.File packageFile)
		{
			//loop through all file property nodes
			foreach (XmlNode node in propertiesElement.ChildNodes)
			{
				_Files.FileProperty property = new _Files.FileProperty(node.Attributes["name"].Value, node.Attributes["value"].Value);

				packageFile.Properties.Add(property);
			}
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="packageFile">The package file.</param>
		/// <returns><see cref="XmlElement"/> of the packagefile element</returns>
		private XmlElement GetElement(_Files.File packageFile)
		{
			string xpath = string.Format("{0}:file[@name='{1}']", _xsfNamespace.Name, packageFile.Name);

			return _packageFiles.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <returns><see cref="XmlElement"/> of the file property element</returns>
		private XmlElement GetElement(_Files.FileProperty property)
		{
			string xpath = string.Format("{0}:file[@name='{1}']/{0}:fileProperties/{0}:property[@name='{2}']", _xsfNamespace.Name, property.Parent.Name, property.Name);

			return _packageFiles.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_Files.FileProperty property, PropertyEventArgs e)
		{
			if (e.PropertyName.CompareTo("Value") == 0)
			{
				GetElement(property).Attributes["value"].Value = (string)e.NewValue;
			}
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="packageFile">The package file.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Files.File packageFile)
		{
			XmlElement fileElement = _xml.CreateElement(_xsfNamespace.Name, "file", _xsfNamespace.Namespace);

			fileElement.Attributes.Append(_xml.CreateAttribute("name"));
			fileElement.Attributes["name"].Value = packageFile.Name;

			if (packageFile.Properties.Count < 1)
			{
				return fileElement;
			}

			XmlElement propertiesElement = fileElement.AppendChild(_xml.CreateElement(_xsfNamespace.Name, "fileProperties", _xsfNamespace.Namespace)) as XmlElement;

			foreach (_Files.FileProperty property in packageFile.Properties)
			{
				propertiesElement.AppendChild(CreateFileProperty(property));
			}

			return fileElement;
		}

		/// <summary>
		/// Creates the file property.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateFileProperty(_Files.FileProperty property)
		{
			XmlElement propertyElement = _xml.CreateElement(_xsfNamespace.Name, "property", _xsfNamespace.Namespace);

			propertyElement.Attributes.Append(_xml.CreateAttribute("name"));
			propertyElement.Attributes["name"].Value = property.Name;

			propertyElement.Attributes.Append(_xml.CreateAttribute("type"));
			propertyElement.Attributes["type"].Value = "string";

			propertyElement.Attributes.Append(_xml.CreateAttribute("value"));
			propertyElement.Attributes["value"].Value = property.Value;

			return propertyElement;
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="packageFiles">The package files.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_Files.FileCollection packageFiles, bool deep)
		{
			packageFiles.ItemAdding += new EventHandler<CollectionEventArgs>(packageFiles_ItemAdding);
			packageFiles.ItemRemoving += new EventHandler<CollectionEventArgs>(packageFiles_ItemRemoving);
			if (!deep)
			{
				return;
			}

			foreach (_Files.File file in packageFiles)
			{
				AddEventHandlers(file);
			}
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="packageFile">The package file.</param>
		private void AddEventHandlers(_Files.File packageFile)
		{
			foreach (_Files.FileProperty property in packageFile.Properties)
			{
				property.PropertyChanging += new EventHandler<PropertyEventArgs>(fileProperty_PropertyChanging);
			}
		}

		#endregion

		#region Views

		/// <summary>
		/// Gets the views.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="_Views.ViewCollection"/></returns>
		public _Views.ViewCollection GetViews(Solution parent)
		{
			_Views.ViewCollection views = new _Views.ViewCollection(parent);

			foreach (XmlNode node in _viewsElement.ChildNodes)
			{
				string name = node.Attributes["name"].Value;
				string caption = string.Empty;
				if (node.Attributes["caption"] != null)
				{
					caption = node.Attributes["caption"].Value;
				}
				string xpath = string.Format("{0}:mainpane[@transform]", _xsfNamespace.Name);
				string transform = node.SelectSingleNode(xpath, _namespaces).Attributes["transform"].Value;
				// Each view's mainpane transform must name a package file that is a ViewFile. That
				// file is loaded while the views are read.
				_Views.View view = new _Views.View(name, caption, parent.GetPackageFiles()[transform] as _Files.ViewFile);
				parent.GetPackageFiles()[transform].Load();

				views.Add(view);
			}

			return views;
		}

		/// <summary>
		/// Gets the default view.
		/// </summary>
		/// <param name="views">The views.</param>
		/// <returns><see cref="_Views.View"/></returns>
		public _Views.View GetDefaultView(_Views.ViewCollection views)
		{
			// Both the default view getter and the default view setter require a default attribute
			// on views.
			return views[_viewsElement.Attributes["default"].Value];
		}

		/// <summary>
		/// Sets the default view.
		/// </summary>
		/// <param name="view">The view.</param>
		public void SetDefaultView(_Views.View view)
		{
			_viewsElement.Attributes["default"].Value = view.Name;
		}

		#endregion

		#region Data Connections

		#region Adapters

		/// <summary>
		/// Gets the data adapters.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="_DataConnections.DataAdapterCollection"/></returns>
		public _DataConnections.DataAdapterCollection GetDataAdapters(Solution parent)
		{
			_DataConnections.DataAdapterCollection adapters = new _DataConnections.DataAdapterCollection(parent);

			if (_dataAdapters == null)
			{
				AddEventHandlers(adapters, true);

				return adapters;
			}

			//loop through all the data adapter nodes
			foreach (XmlNode node in _dataAdapters.ChildNodes)
			{
				//root data adapters are submit only
				adapters.Add(GetDataAdapter(node, AdapterOptions.SubmitData, parent.GetPackageFiles()));
			}
			// Loading happens before the handlers are attached for the same reason. Each loaded
			// adapter is added without creating a new element.
			AddEventHandlers(adapters, true);

			return adapters;
		}

		/// <summary>
		/// Gets the data adapter.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="option">The option.</param>
		/// <param name="packageFiles">The package files.</param>
		/// <returns><see cref="_DataConnections.DataAdapter"/></returns>
		private _DataConnections.DataAdapter GetDataAdapter(XmlNode node, AdapterOptions option, _Files.FileCollection packageFiles)
		{
			if (node.LocalName.CompareTo("submitToHostAdapter") == 0)
			{
				return GetSubmitToHostAdapter(node);
			}
			else if (node.LocalName.CompareTo("webServiceAdapter") == 0)
			{
				return GetWebServiceAdapter(node, packageFiles);
			}
			else if (node.LocalName.CompareTo("xmlFileAdapter") == 0)
			{
				return GetXmlFileAdapter(node, packageFiles);
			}
			else if (node.LocalName.CompareTo("useQueryAdapter") == 0)
			{
				return GetUseQueryAdapter(node, packageFiles);
			}

			return GetOtherAdapter(node, AdapterOptions.SubmitData);
		}

		/// <summary>
		/// Gets the submit to host adapter.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns><see cref="_DataConnections.SubmitToHostAdapter"/></returns>
		private _DataConnections.SubmitToHostAdapter GetSubmitToHostAdapter(XmlNode node)
		{
			return new _DataConnections.SubmitToHostAdapter(node.Attributes["name"].Value);
		}

		/// <summary>
		/// Gets the web service adapter.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="packageFiles">The package files.</param>
		/// <returns><see cref="_DataConnections.WebServiceAdapter"/></returns>
		private _DataConnections.WebServiceAdapter GetWebServiceAdapter(XmlNode node, _Files.FileCollection packageFiles)
		{
			AdapterOptions option = AdapterOptions.SubmitData;
			// submitAllowed must be present on a web service adapter. "no" makes it a query
			// adapter, and any other value is treated as submit.
			if (node.Attributes["submitAllowed"].Value.CompareTo("no") == 0)
			{
				option = AdapterOptions.ReceiveData;
			}

			//Added this check to capture adapters which are only connected at Operation level.
			string name = ((node.Attributes["name"] != null) ? node.Attributes["name"].Value : node.FirstChild.Attributes["name"].Value);
			string url = node.Attributes["wsdlUrl"].Value;
			XmlNode operationElement = node.FirstChild;
			string soapAction = operationElement.Attributes["soapAction"].Value;
			XmlNode inputElement = operationElement.FirstChild;
			string sourceUrl = inputElement.Attributes["source"].Value;
			// When soapAction is empty, one is built from the InfoPath web service namespace and
			// the adapter name.
			if (string.IsNullOrEmpty(soapAction))
			{
				soapAction = String.Format("{0}/{1}", Common.InfoPathWebServiceNamespaceUri, name);
			}
			_DataConnections.WebServiceAdapter adapter = new _DataConnections.WebServiceAdapter(name, option, url, soapAction, packageFiles[sourceUrl] as _Files.InputSourceFile);
			if (option == AdapterOptions.SubmitData)
			{
				// A submit adapter's input must contain a partFragment with match and replaceWith.
				// sendAsString is optional and defaults to false.
				XmlNode partFragment = inputElement.FirstChild;
				string match = partFragment.Attributes["match"].Value;
				string replaceWith = partFragment.Attributes["replaceWith"].Value;
				bool asString = ((partFragment.Attributes["sendAsString"] != null) && partFragment.Attributes["sendAsString"].Value.CompareTo("yes") == 0);

				adapter.Operation.SubmitInputParamPath = match;
				adapter.Operation.SubmitInputValuePath = replaceWith;
				adapter.Operation.SubmitInputAsString = asString;
			}
			//see if its a CALRELIO WebServiceAdapter
			XmlElement k2extension = GetExtensionElement(adapter);
			// An extension element is only looked up for converted adapters, and it must contain a
			// connectoid with siteCollection, source and connectionLinkType.
			if (k2extension != null)
			{
				XmlElement connectoid = Utilities.GetXmlElement(k2extension, _namespaces, _xsf2Namespace, "connectoid");
				string dataConnectionUri = Utilities.CombineWebPaths(connectoid.Attributes["siteCollection"].Value, connectoid.Attributes["source"].Value);
				string filePath = connectoid.Attributes["siteCollection"].Value;
				DataConnectionLinkType linkType = (DataConnectionLinkType)Enum.Parse(typeof(DataConnectionLinkType), connectoid.Attributes["connectionLinkType"].Value);
				adapter.SetConvertedProperties(dataConnectionUri, filePath, linkType);
			}

			string ns = _DataConnections.WebServiceOperation.GetNamespace(adapter.Operation.SoapAction);
			string prefix = _namespaces.LookupPrefix(ns);
			adapter.Namespace = new XmlQualifiedName(prefix, ns);

			return adapter;
		}

		/// <summary>
		/// Gets the use query adapter.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="packageFiles">The package files.</param>
		/// <returns><see cref="_DataConnections.UseQueryAdapter"/></returns>
		private _DataConnections.UseQueryAdapter GetUseQueryAdapter(XmlNode node, _Files.FileCollection packageFiles)
		{
			string name = "UseQueryAdapter";

			if (node.Attributes["name"] != null)
			{
				name = node.Attributes["name"].Value;
			}

			return new _DataConnections.UseQueryAdapter(name);
		}


		/// <summary>
		/// Gets the XML file adapter.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="packageFiles">The package files.</param>
		/// <returns><see cref="_DataConnections.XmlFileAdapter"/></returns>
		private _DataConnections.XmlFileAdapter GetXmlFileAdapter(XmlNode node, _Files.FileCollection packageFiles)
		{
			// A fileUrl that names a package file binds the adapter to that resource file. Any
			// other value is kept as an external URL.
			if (packageFiles.Contains(node.Attributes["fileUrl"].Value))
			{
				return new _DataConnections.XmlFileAdapter(node.Attributes["name"].Value, packageFiles.GetResourceFiles()[node.Attributes["fileUrl"].Value]);
			}
			else
			{
				bool hasDataConnectionEntry = HasDataConnectionEntry(node.Attributes["name"].Value) ;
				return new _DataConnections.XmlFileAdapter(node.Attributes["name"].Value, node.Attributes["fileUrl"].Value, hasDataConnectionEntry);
			}
		}

		/// <summary>
		/// checks whether solution definition has data connection entry or not
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private bool HasDataConnectionEntry(string name)
		{
			if (_solutionDefDataConnections != null)
			{
				foreach (XmlNode connectionNode in _solutionDefDataConnections.ChildNodes)
				{
					if (connectionNode.Attributes["ref"] != null && connectionNode.Attributes["ref"].Value.Equals(name))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets any other data adapter.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="option">The option.</param>
		/// <returns><see cref="_DataConnections.OtherAdapter"/></returns>
		private _DataConnections.OtherAdapter GetOtherAdapter(XmlNode node, AdapterOptions option)
		{
			return new _DataConnections.OtherAdapter(node.Attributes["name"].Value, option);
		}

		#endregion

		#region Data Objects

		/// <summary>
		/// Gets the data objects.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="_DataConnections.DataObjectCollection"/></returns>
		public _DataConnections.DataObjectCollection GetDataObjects(Solution parent)
		{
			_DataConnections.DataObjectCollection objects = new _DataConnections.DataObjectCollection(parent);

			if (_dataObjects == null)
			{
				AddEventHandlers(objects, true);
				return objects;
			}

			//loop through all the daa object nodes
			foreach (XmlNode node in _dataObjects.ChildNodes)
			{
				objects.Add(GetDataObject(node, parent.GetPackageFiles()));
			}
			AddEventHandlers(objects, true);

			return objects;
		}

		/// <summary>
		/// Gets the data object.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="packageFiles">The package files.</param>
		/// <returns><see cref="_DataConnections.DataObject"/></returns>
		private _DataConnections.DataObject GetDataObject(XmlNode node, _Files.FileCollection packageFiles)
		{
			string name = node.Attributes["name"].Value;
			string mainSchemaName = node.Attributes["schema"].Value;
			bool initOnLoad = ((node.Attributes["initOnLoad"] != null) && node.Attributes["initOnLoad"].Value.CompareTo("yes") == 0); //optional attribute
			XmlNode queryElement = node.FirstChild;
			_DataConnections.DataAdapter adapter = GetDataAdapter(queryElement.FirstChild, AdapterOptions.ReceiveData, packageFiles);
			_Files.DataObjectSchemaFiles schemaFiles = GetDataObjectSchemaFiles(name, mainSchemaName, packageFiles);


			return new _DataConnections.DataObject(name, initOnLoad, schemaFiles, adapter);
		}

		/// <summary>
		/// Gets the data object schema files.
		/// </summary>
		/// <param name="dataObjectName">Name of the data object.</param>
		/// <param name="mainSchemaName">Name of the main schema.</param>
		/// <param name="packageFiles">The package files.</param>
		/// <returns><see cref="_Files.DataObjectSchemaFiles"/></returns>
		/// <exception cref="InvalidOperationException">Thrown when the files currently being added doesn't contain the main schema.</exception>
		private _Files.DataObjectSchemaFiles GetDataObjectSchemaFiles(string dataObjectName, string mainSchemaName, _Files.FileCollection packageFiles)
		{
			// This assumes a single file for a data object is the main schema and already carries
			// a rootElement property.
			List<_Files.File> fileRefs = packageFiles.GetDataObjectFiles(dataObjectName);

			//If only a single file is used to create data then there's no need to worry about main, import or in/out files
			if (fileRefs.Count == 1)
			{
				return new _Files.DataObjectSchemaFiles(fileRefs[0].Properties["rootElement"].Value, fileRefs[0], null, null);
			}

			//find the main schema
			int mainIndex = -1;
			//find the import schema
			int importIndex = -1;
			//find the input schema
			int inputIndex = -1;
			// Files are classified by their properties. The main schema is matched by name. An
			// import schema has a namespace but no rootElement. An input schema has exactly one
			// property. When several files match a category, the last one wins.
			for (int i = 0; i < fileRefs.Count; i++)
			{
				if (fileRefs[i].Name.CompareTo(mainSchemaName) == 0)
				{
					mainIndex = i;
				}
				else if (fileRefs[i].Properties.Contains("namespace") && !fileRefs[i].Properties.Contains("rootElement"))
				{
					importIndex = i;
				}
				else if (fileRefs[i].Properties.Count == 1)
				{
					inputIndex = i;
				}
			}

			//if there's a schema_x.xsd file after the main schema one, there's an import schema
			_Files.File mainSchema = fileRefs[mainIndex];
			_Files.File importSchema = null;
			_Files.File inputSchema = null;
			if (importIndex > -1)
			{
				importSchema = fileRefs[importIndex];
			}
			if (inputIndex > -1)
			{
				inputSchema = fileRefs[inputIndex];
			}
			return new _Files.DataObjectSchemaFiles(mainSchema.Properties["rootElement"].Value, mainSchema, importSchema, inputSchema);
		}

		#endregion

		#region Get Elements

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetElement(_DataConnections.DataAdapter adapter)
		{
			if (adapter is _DataConnections.DataObject)
			{
				return GetElement(adapter as _DataConnections.DataObject);
			}

			XmlElement adaptersElement = null;

			if (adapter.Parent is Solution)
			{
				adaptersElement = _dataAdapters;
			}
			else if (adapter.Parent is _DataConnections.DataObject)
			{
				adaptersElement = GetElement(adapter.Parent as _DataConnections.DataObject).FirstChild as XmlElement;
			}
			else if (adapter.Parent is _Options.SubmitOptions)
			{
				adaptersElement = _submit;
			}
			else
			{
				return null;
			}

			//the xsf part
			if (adapter is _DataConnections.SubmitToHostAdapter)
			{
				return GetSubmitToHostAdapterElement(adapter.Name, adaptersElement);
			}
			else if (adapter is _DataConnections.WebServiceAdapter)
			{
				return GetWebServiceAdapterElement(adapter.Name, adaptersElement);
			}
			else if (adapter is _DataConnections.XmlFileAdapter)
			{
				return GetXmlFileAdapterElement(adapter.Name, adaptersElement);
			}

			return null;
		}

		/// <summary>
		/// Gets the submit adapter element
		/// </summary>
		/// <param name="name">Name of the adapter.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetSubmitToHostAdapterElement(string name, XmlNode parent)
		{
			string xpath = string.Format("{0}:submitToHostAdapter[@name='{1}']", _xsfNamespace.Name, name);

			return parent.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the data service adapter element
		/// </summary>
		/// <param name="name">Name of the adapter.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetWebServiceAdapterElement(string name, XmlNode parent)
		{
			string xpath = string.Format("{0}:webServiceAdapter[@name='{1}']", _xsfNamespace.Name, name);

			return parent.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the XML file adapter element
		/// </summary>
		/// <param name="name">Name of the adapter.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetXmlFileAdapterElement(string name, XmlNode parent)
		{
			string xpath = string.Format("{0}:xmlFileAdapter[@name='{1}']", _xsfNamespace.Name, name);

			return parent.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}


		/// <summary>
		/// Gets the operation element
		/// </summary>
		/// <param name="operation">The operation.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetElement(_DataConnections.WebServiceOperation operation)
		{
			return GetElement(operation.Parent as _DataConnections.DataAdapter).FirstChild as XmlElement;
		}

		/// <summary>
		/// Gets the data object element
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetElement(_DataConnections.DataObject obj)
		{
			string xpath = string.Format("{0}:dataObject[@name='{1}']", _xsfNamespace.Name, obj.Name);

			return _dataObjects.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}


		#endregion

		#region Adding

		/// <summary>
		/// Adds the data adapters element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement AddDataAdaptersElement()
		{
			XmlElement adapters = _xml.CreateElement(_xsfNamespace.Name, "dataAdapters", _xsfNamespace.Namespace);

			return _xml.DocumentElement.AppendChild(adapters) as XmlElement;
		}

		/// <summary>
		/// Adds the data objects element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement AddDataObjectsElement()
		{
			XmlElement dataObjects = _xml.CreateElement(_xsfNamespace.Name, "dataObjects", _xsfNamespace.Namespace);

			return _xml.DocumentElement.AppendChild(dataObjects) as XmlElement;
		}

		#endregion

		#region Creating

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_DataConnections.DataAdapter adapter)
		{
			if (adapter is _DataConnections.WebServiceAdapter)
			{
				return CreateElement(adapter as _DataConnections.WebServiceAdapter);
			}
			else if (adapter is _DataConnections.SubmitToHostAdapter)
			{
				return CreateElement(adapter as _DataConnections.SubmitToHostAdapter);
			}
			else if (adapter is _DataConnections.XmlFileAdapter)
			{
				return CreateElement(adapter as _DataConnections.XmlFileAdapter);
			}

			return null;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_DataConnections.WebServiceAdapter adapter)
		{
			XmlElement wsAdapter = _xml.CreateElement(_xsfNamespace.Name, "webServiceAdapter", _xsfNamespace.Namespace);

			wsAdapter.Attributes.Append(_xml.CreateAttribute("wsdlUrl"));
			wsAdapter.Attributes["wsdlUrl"].Value = adapter.WsdlUrl;

			wsAdapter.Attributes.Append(_xml.CreateAttribute("queryAllowed"));
			wsAdapter.Attributes.Append(_xml.CreateAttribute("submitAllowed"));
			if (adapter.Option == AdapterOptions.ReceiveData)
			{
				wsAdapter.Attributes["queryAllowed"].Value = "yes";
				wsAdapter.Attributes["submitAllowed"].Value = "no";
			}
			else
			{
				//the xsf model still uses an older style where queryAllowed and submitAllowed are required
				wsAdapter.Attributes["queryAllowed"].Value = "no";
				wsAdapter.Attributes["submitAllowed"].Value = "yes";
			}

			wsAdapter.Attributes.Append(_xml.CreateAttribute("name"));
			wsAdapter.Attributes["name"].Value = adapter.Name;

			XmlElement operationElement = wsAdapter.AppendChild(_xml.CreateElement(_xsfNamespace.Name, "operation", _xsfNamespace.Namespace)) as XmlElement;

			operationElement.Attributes.Append(_xml.CreateAttribute("name"));
			operationElement.Attributes["name"].Value = adapter.Operation.Name;

			operationElement.Attributes.Append(_xml.CreateAttribute("soapAction"));
			operationElement.Attributes["soapAction"].Value = adapter.Operation.SoapAction;

			operationElement.Attributes.Append(_xml.CreateAttribute("serviceUrl"));
			operationElement.Attributes["serviceUrl"].Value = adapter.Operation.ServiceUrl;

			XmlElement inputElement = operationElement.AppendChild(_xml.CreateElement(_xsfNamespace.Name, "input", _xsfNamespace.Namespace)) as XmlElement;

			inputElement.Attributes.Append(_xml.CreateAttribute("source"));
			inputElement.Attributes["source"].Value = adapter.Operation.InputSource.Name;

			// Query adapters have no partFragment. Only submit adapters get one.
			if (adapter.Option == AdapterOptions.ReceiveData)
			{
				return wsAdapter;
			}

			XmlElement fragmentElement = inputElement.AppendChild(_xml.CreateElement(_xsfNamespace.Name, "partFragment", _xsfNamespace.Namespace)) as XmlElement;

			//submit only
			fragmentElement.Attributes.Append(_xml.CreateAttribute("match"));
			fragmentElement.Attributes["match"].Value = adapter.Operation.SubmitInputParamPath;

			fragmentElement.Attributes.Append(_xml.CreateAttribute("replaceWith"));
			fragmentElement.Attributes["replaceWith"].Value = adapter.Operation.SubmitInputValuePath;

			// Submitting as a string is refused for formats that lack the feature. On formats that
			// support it, sendAsString is always written, either "yes" or "no".
			FeatureNotSupportedException exception = Utilities.IsFeatureSupported(_formatVersion, Features.SubmitAsString);
			if (adapter.Operation.SubmitInputAsString && exception != null)
			{
				throw exception;
			}

			if (exception == null)
			{
				fragmentElement.Attributes.Append(_xml.CreateAttribute("sendAsString"));
				if (adapter.Operation.SubmitInputAsString)
				{
					fragmentElement.Attributes["sendAsString"].Value = "yes";
				}
				else
				{
					fragmentElement.Attributes["sendAsString"].Value = "no";
				}
			}

			return wsAdapter;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_DataConnections.SubmitToHostAdapter adapter)
		{
			XmlElement hostAdapter = _xml.CreateElement(_xsfNamespace.Name, "submitToHostAdapter", _xsfNamespace.Namespace);

			hostAdapter.Attributes.Append(_xml.CreateAttribute("name"));
			hostAdapter.Attributes["name"].Value = adapter.Name;

			hostAdapter.Attributes.Append(_xml.CreateAttribute("submitAllowed"));
			hostAdapter.Attributes["submitAllowed"].Value = "yes";

			return hostAdapter;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_DataConnections.XmlFileAdapter adapter)
		{
			XmlElement xmlAdapter = _xml.CreateElement(_xsfNamespace.Name, "xmlFileAdapter", _xsfNamespace.Namespace);

			xmlAdapter.Attributes.Append(_xml.CreateAttribute("fileUrl"));
			xmlAdapter.Attributes["fileUrl"].Value = adapter.GetFileUrl();

			xmlAdapter.Attributes.Append(_xml.CreateAttribute("name"));
			xmlAdapter.Attributes["name"].Value = adapter.Name;

			return xmlAdapter;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_DataConnections.DataObject obj)
		{
			XmlElement objElement = _xml.CreateElement(_xsfNamespace.Name, "dataObject", _xsfNamespace.Namespace);

			objElement.Attributes.Append(_xml.CreateAttribute("name"));
			objElement.Attributes["name"].Value = obj.Name;

			objElement.Attributes.Append(_xml.CreateAttribute("schema"));
			objElement.Attributes["schema"].Value = obj.SchemaFiles.MainSchema.Name;

			objElement.Attributes.Append(_xml.CreateAttribute("initOnLoad"));
			if (obj.InitOnLoad)
			{
				objElement.Attributes["initOnLoad"].Value = "yes";
			}
			else
			{
				objElement.Attributes["initOnLoad"].Value = "no";
			}

			XmlElement queryElement = objElement.AppendChild(_xml.CreateElement(_xsfNamespace.Name, "query", _xsfNamespace.Namespace)) as XmlElement;

			queryElement.AppendChild(CreateElement(obj.Adapter));

			return objElement;
		}

		#endregion

		#region Updating

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_DataConnections.WebServiceAdapter adapter, PropertyEventArgs e)
		{
			// An adapter that is not attached, or whose data object is not attached, has no
			// element to update.
			if ((adapter.Parent == null) || ((adapter.Parent is _DataConnections.DataObject) && (adapter.Parent.Parent == null)))
			{
				return;
			}

			XmlElement parent = GetElement((_DataConnections.DataAdapter)adapter);

			bool isName = (e.PropertyName.CompareTo("Name") == 0);
			bool isUrl = (e.PropertyName.CompareTo("WsdlUrl") == 0);

			if (isName)
			{
				parent.Attributes["name"].Value = (string)e.NewValue;

				// A data object adapter's input file stores the owning name in its dataObject
				// property, so that property is renamed along with the adapter.
				if (adapter.Parent is _DataConnections.DataObject)
				{
					GetElement(adapter.Operation.InputSource.Properties["dataObject"]).Attributes["value"].Value = (string)e.NewValue;
				}

				// Submit actions refer to an adapter by name. They are renamed here, before the
				// name changes, because the lookup uses the old adapter.Name.
				foreach (XmlNode ruleSetAction in GetSubmitActionReferences(adapter))
				{
					ruleSetAction.Attributes["adapter"].Value = (string)e.NewValue;
				}
			}
			else if (isUrl)
			{
				parent.Attributes["wsdlUrl"].Value = (string)e.NewValue;
				// serviceUrl is derived from the WSDL URL, so the two stay in step.
				GetElement(adapter.Operation).Attributes["serviceUrl"].Value = Utilities.RemoveWsdl((string)e.NewValue);
			}
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_DataConnections.SubmitToHostAdapter adapter, PropertyEventArgs e)
		{
			if (adapter.Parent == null)
			{
				return;
			}

			XmlElement parent = GetElement((_DataConnections.DataAdapter)adapter);

			bool isName = (e.PropertyName.CompareTo("Name") == 0);

			if (isName)
			{
				parent.Attributes["name"].Value = (string)e.NewValue;

				foreach (XmlNode ruleSetAction in GetSubmitActionReferences(adapter))
				{
					ruleSetAction.Attributes["adapter"].Value = (string)e.NewValue;
				}
			}
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_DataConnections.XmlFileAdapter adapter, PropertyEventArgs e)
		{
			if ((adapter.Parent == null) || (adapter.Parent.Parent == null))
			{
				return;
			}

			XmlElement parent = GetElement((_DataConnections.DataAdapter)adapter);

			bool isName = (e.PropertyName.CompareTo("Name") == 0);
			bool isUrl = (e.PropertyName.CompareTo("FileUrl") == 0);
			bool isFile = (e.PropertyName.CompareTo("File") == 0);

			if (isName)
			{
				parent.Attributes["name"].Value = (string)e.NewValue;
			}
			else if (isUrl)
			{
				parent.Attributes["fileUrl"].Value = (string)e.NewValue;
			}
			else if (isFile)
			{
				parent.Attributes["fileUrl"].Value = (e.NewValue as _Files.ResourceFile).Name;
			}
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="operation">The operation.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_DataConnections.WebServiceOperation operation, PropertyEventArgs e)
		{
			XmlElement parent = GetElement(operation);
			//the child of the input element
			XmlElement children = parent.FirstChild.FirstChild as XmlElement;

			bool isName = (e.PropertyName.CompareTo("Name") == 0);
			bool isSoapAction = (e.PropertyName.CompareTo("SoapAction") == 0);
			bool isInParamPath = (e.PropertyName.CompareTo("SubmitInputParamPath") == 0);
			bool isValuePath = (e.PropertyName.CompareTo("SubmitInputValuePath") == 0);
			bool isConvert = (e.PropertyName.CompareTo("SubmitInputAsString") == 0);

			if (isName)
			{
				parent.Attributes["name"].Value = (string)e.NewValue;
			}
			else if (isSoapAction)
			{
				parent.Attributes["soapAction"].Value = (string)e.NewValue;
			}
			else if (isInParamPath && children != null)
			{
				children.Attributes["match"].Value = (string)e.NewValue;
			}
			else if (isValuePath && children != null)
			{
				children.Attributes["replaceWith"].Value = (string)e.NewValue;
			}
			else if (isConvert && children != null)
			{
				if ((bool)e.NewValue)
				{
					children.Attributes["sendAsString"].Value = "yes";
				}
				else
				{
					children.Attributes["sendAsString"].Value = "no";
				}
			}
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_DataConnections.DataObject obj, PropertyEventArgs e)
		{
			XmlElement parent = GetElement(obj);

			bool isName = (e.PropertyName.CompareTo("Name") == 0);
			bool isInitOnLoad = (e.PropertyName.CompareTo("InitOnLoad") == 0);

			if (isName)
			{
				parent.Attributes["name"].Value = (string)e.NewValue;

				// A data object's name is repeated in every schema file's dataObject property and
				// in every query action that points at it. All of them are renamed together.
				foreach (XmlElement element in GetDataObjectSchemaFileProperties(obj.SchemaFiles))
				{
					element.Attributes["value"].Value = (string)e.NewValue;
				}

				// GetQueryActionReferences searches by obj.Name, so this has to run while that
				// property still holds the old name.
				foreach (XmlNode element in GetQueryActionReferences(obj))
				{
					element.Attributes["adapter"].Value = (string)e.NewValue;
				}
			}
			else if (isInitOnLoad)
			{
				string value = ((bool)e.NewValue == true ? "yes" : "no");

				parent.Attributes["initOnLoad"].Value = value;
			}
		}

		/// <summary>
		/// Gets the submit action references.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns></returns>
		private XmlNodeList GetSubmitActionReferences(_DataConnections.DataAdapter adapter)
		{
			string xpath = string.Format("//{0}:submitAction[@adapter='{1}']", _xsfNamespace.Name, adapter.Name);

			return _xml.DocumentElement.SelectNodes(xpath, _namespaces);
		}

		/// <summary>
		/// Gets the query action references.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		private XmlNodeList GetQueryActionReferences(_DataConnections.DataObject obj)
		{
			string xpath = string.Format("//{0}:queryAction[@adapter='{1}']", _xsfNamespace.Name, obj.Name);

			return _xml.DocumentElement.SelectNodes(xpath, _namespaces);
		}

		/// <summary>
		/// Gets the data object schema file properties.
		/// </summary>
		/// <param name="files">The files.</param>
		/// <returns><see cref="List{XmlElement}"/></returns>
		private List<XmlElement> GetDataObjectSchemaFileProperties(_Files.DataObjectSchemaFiles files)
		{
			List<XmlElement> elements = new List<XmlElement>();
			elements.Add(GetElement(files.MainSchema.Properties["dataObject"]));
			if (files.ImportSchema != null)
			{
				elements.Add(GetElement(files.ImportSchema.Properties["dataObject"]));
			}
			if (files.InputOutputParamsSchema != null)
			{
				elements.Add(GetElement(files.InputOutputParamsSchema.Properties["dataObject"]));
			}
			return elements;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="adapters">The adapters.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_DataConnections.DataAdapterCollection adapters, bool deep)
		{
			// Only one adapter collection is tracked at a time. Handlers on the previous
			// collection are detached first, so edits to an old collection no longer reach the
			// document.
			if (_adapters != null)
			{
				DetachEventHandlers();
			}

			_adapters = adapters;
			_adapters.ItemAdding += new EventHandler<CollectionEventArgs>(dataAdapters_ItemAdding);
			_adapters.ItemRemoving += new EventHandler<CollectionEventArgs>(dataAdapters_ItemRemoving);
			if (!deep)
			{
				return;
			}

			foreach (_DataConnections.DataAdapter adapter in _adapters)
			{
				AddEventHandlers(adapter);
			}
		}

		/// <summary>
		/// Detaches the event handlers.
		/// </summary>
		private void DetachEventHandlers()
		{
			if (_adapters != null)
			{
				_adapters.ItemAdding -= new EventHandler<CollectionEventArgs>(dataAdapters_ItemAdding);
				_adapters.ItemRemoving -= new EventHandler<CollectionEventArgs>(dataAdapters_ItemRemoving);

				foreach (_DataConnections.DataAdapter adapter in _adapters)
				{
					DetachEventHandlers(adapter);
				}
			}
		}

		/// <summary>
		/// Detaches the event handlers.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		private void DetachEventHandlers(_DataConnections.DataAdapter adapter)
		{
			adapter.PropertyChanging -= new EventHandler<PropertyEventArgs>(dataAdapter_PropertyChanging);

			if (adapter is _DataConnections.WebServiceAdapter)
			{
				(adapter as _DataConnections.WebServiceAdapter).Operation.PropertyChanging -= new EventHandler<PropertyEventArgs>(webServiceOperation_PropertyChanging);
				(adapter as _DataConnections.WebServiceAdapter).ConnectionConverting -= new EventHandler<EventArgs>(webServiceAdapter_ConnectionConverting);
				(adapter as _DataConnections.WebServiceAdapter).ConnectionReverting -= new EventHandler<EventArgs>(webServiceAdapter_ConnectionReverting);
			}
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		private void AddEventHandlers(_DataConnections.DataAdapter adapter)
		{
			adapter.PropertyChanging += new EventHandler<PropertyEventArgs>(dataAdapter_PropertyChanging);

			if (adapter is _DataConnections.WebServiceAdapter)
			{
				(adapter as _DataConnections.WebServiceAdapter).Operation.PropertyChanging += new EventHandler<PropertyEventArgs>(webServiceOperation_PropertyChanging);
				(adapter as _DataConnections.WebServiceAdapter).ConnectionConverting += new EventHandler<EventArgs>(webServiceAdapter_ConnectionConverting);
				(adapter as _DataConnections.WebServiceAdapter).ConnectionReverting += new EventHandler<EventArgs>(webServiceAdapter_ConnectionReverting);
			}
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_DataConnections.DataObjectCollection obj, bool deep)
		{
			// The same rule applies to data objects. A new collection replaces the tracked one,
			// and the old one's handlers are detached.
			if (_obj != null)
			{
				DetachObjEventHandlers();
			}

			_obj = obj;
			_obj.ItemAdding += new EventHandler<CollectionEventArgs>(dataObjects_ItemAdding);
			_obj.ItemRemoving += new EventHandler<CollectionEventArgs>(dataObjects_ItemRemoving);

			if (!deep)
			{
				return;
			}

			foreach (_DataConnections.DataObject o in _obj)
			{
				AddEventHandlers(o);
			}
		}

		/// <summary>
		/// Detaches the obj event handlers.
		/// </summary>
		private void DetachObjEventHandlers()
		{
			_obj.ItemAdding -= new EventHandler<CollectionEventArgs>(dataObjects_ItemAdding);
			_obj.ItemRemoving -= new EventHandler<CollectionEventArgs>(dataObjects_ItemRemoving);

			foreach (_DataConnections.DataObject o in _obj)
			{
				DetachObjEventHandlers(o);
			}
		}

		/// <summary>
		/// Detaches the obj event handlers.
		/// </summary>
		/// <param name="obj">The obj.</param>
		private void DetachObjEventHandlers(_DataConnections.DataObject obj)
		{
			obj.PropertyChanging -= new EventHandler<PropertyEventArgs>(dataObject_PropertyChanging);

			DetachEventHandlers(obj.Adapter);
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="obj">The obj.</param>
		private void AddEventHandlers(_DataConnections.DataObject obj)
		{
			obj.PropertyChanging += new EventHandler<PropertyEventArgs>(dataObject_PropertyChanging);

			AddEventHandlers(obj.Adapter);
		}

		#endregion

		#region Conversion

		/// <summary>
		/// Converts the web service adapter.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		private void ConvertWebServiceAdapter(_DataConnections.WebServiceAdapter adapter)
		{
			if (_solutionDefDataConnections == null)
			{
				_solutionDefDataConnections = AddSolutionDefDataConnectionsElement();
			}

			_solutionDefDataConnections.AppendChild(CreateExtensionElement(adapter));
		}

		/// <summary>
		/// Reverts the web service adapter.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		private void RevertWebServiceAdapter(_DataConnections.WebServiceAdapter adapter)
		{
			if (_solutionDefDataConnections == null)
			{
				return;
			}

			XmlElement element = GetExtensionElement(adapter);

			if (element != null)
			{
				element.CreateNavigator().DeleteSelf();
			}
		}

		/// <summary>
		/// Adds the solution def data connections element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement AddSolutionDefDataConnectionsElement()
		{
			return _solutionDefinition.AppendChild(_xml.CreateElement(_xsf2Namespace.Name, "dataConnections", _xsf2Namespace.Namespace)) as XmlElement;
		}

		/// <summary>
		/// Gets the extension element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns></returns>
		private XmlElement GetExtensionElement(_DataConnections.WebServiceAdapter adapter)
		{
			// Only converted adapters have an extension element, and an adapter that is not
			// converted never looks one up.
			if (!adapter.IsConverted || _solutionDefDataConnections == null)
			{
				return null;
			}

			string xpath = string.Format("{0}:webServiceAdapterExtension[@ref='{1}']", _xsf2Namespace.Name, adapter.Name);

			return _solutionDefDataConnections.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Creates the extension element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns></returns>
		private XmlElement CreateExtensionElement(_DataConnections.WebServiceAdapter adapter)
		{
			XmlElement extension = _xml.CreateElement(_xsf2Namespace.Name, "webServiceAdapterExtension", _xsf2Namespace.Namespace);

			extension.Attributes.Append(_xml.CreateAttribute("ref"));
			extension.Attributes["ref"].Value = adapter.Name;

			extension.Attributes.Append(_xml.CreateAttribute("trackDataSetChanges"));
			extension.Attributes["trackDataSetChanges"].Value = "no";

			XmlElement connectoid = extension.AppendChild(_xml.CreateElement(_xsf2Namespace.Name, "connectoid", _xsf2Namespace.Namespace)) as XmlElement;
			connectoid.Attributes.Append(_xml.CreateAttribute("connectionLinkType"));
			connectoid.Attributes["connectionLinkType"].Value = Enum.GetName(typeof(DataConnectionLinkType), adapter.LinkType);

			connectoid.Attributes.Append(_xml.CreateAttribute("siteCollection"));
			connectoid.Attributes["siteCollection"].Value = adapter.DataConnectionSource;

			connectoid.Attributes.Append(_xml.CreateAttribute("source"));
			// A leading slash is trimmed from source, because reading joins it back onto
			// siteCollection with CombineWebPaths.
			connectoid.Attributes["source"].Value = adapter.DataConnectionRelativeFilePath.TrimStart('/');

			connectoid.Attributes.Append(_xml.CreateAttribute("name"));
			connectoid.Attributes["name"].Value = adapter.DataConnectionFileName;

			return extension;
		}

		/// <summary>
		/// Rewrites SharePoint list adapter URLs that are absolute so they become relative to
		/// RelativeUrlBase. URLs that are already relative are skipped. RelativeUrlBase must be an
		/// absolute URI when at least one adapter holds an absolute siteURL, or the Uri constructor
		/// throws.
		/// </summary>
		public void MakeSPListAdapterRwPathRelavive()
		{
			foreach (XmlNode listRw in GetSharePointListAdapters())
			{
				//Get the relative url if not already relative
				Uri siteUrlUri = new Uri((string)listRw.Attributes["siteURL"].Value, UriKind.RelativeOrAbsolute);
				if (siteUrlUri.IsAbsoluteUri)
				{
					// Update the path for the form to the relative base path
					var relavtiveUri = new Uri(this.RelativeUrlBase);
					// The list URI is built from the original absolute siteURL before that
					// attribute is overwritten. Swapping these two steps would join a relative
					// site path instead.
					var listUri = new Uri(Utilities.CombineWebPaths(listRw.Attributes["siteURL"].Value, listRw.Attributes["relativeListUrl"].Value));

					listRw.Attributes["siteURL"].Value = Uri.UnescapeDataString(relavtiveUri.MakeRelativeUri(siteUrlUri).ToString());

					listRw.Attributes["relativeListUrl"].Value = Uri.UnescapeDataString(relavtiveUri.MakeRelativeUri(listUri).ToString());
                }
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Gets the editable namespace.
		/// </summary>
		/// <returns>XmlQualifiedName which contains the namespace and prefix of the fully editable area</returns>
		private XmlQualifiedName GetEditableNamespace()
		{
			XmlAttribute namespaceAttr = GetFullyEditableNamespace();
			// A missing or empty fullyEditableNamespace results in XmlQualifiedName.Empty.
			if (namespaceAttr == null || string.IsNullOrEmpty(namespaceAttr.Value))
			{
				return XmlQualifiedName.Empty;
			}

			return new XmlQualifiedName(_namespaces.LookupPrefix(namespaceAttr.Value), namespaceAttr.Value);
		}

		/// <summary>
		/// Gets the fully editable namespace.
		/// </summary>
		/// <returns>XmlAttribute value of the namespace of the fully editable area</returns>
		private XmlAttribute GetFullyEditableNamespace()
		{
			string xPath = string.Format("{0}:applicationParameters/{0}:solutionProperties/@fullyEditableNamespace", _xsfNamespace.Name);
			return (_xml.DocumentElement.SelectSingleNode(xPath, _namespaces) as XmlAttribute);
		}

		/// <summary>
		/// Gets the schema file names.
		/// </summary>
		/// <returns>Dictionary containing the schema targetNamesapce and the corresponding filename</returns>
		private Dictionary<string, string> GetSchemaFileNames()
		{
			Dictionary<string, string> schemaFiles = new Dictionary<string, string>();
			string xpath = string.Format("{0}:documentSchema[@location]", _xsfNamespace.Name);
			XmlNodeList nodes = _documentSchemas.SelectNodes(xpath, _namespaces);
			// Each location holds "namespace filename", separated by a single space. When there is
			// no space, IndexOf returns -1, Substring(0) returns the whole value as the file name,
			// and the key becomes "[null]". A second schema with the same namespace, or a second
			// one without a namespace, makes Dictionary.Add throw.
			for (int i = 0; i < nodes.Count; i++)
			{
				string location = nodes.Item(i).Attributes["location"].Value;
				int index = location.IndexOf(' ');
				string fileName = (location.Substring(index + 1));
				string ns = "[null]";
				if (index > -1)
				{
					ns = (location.Substring(0, index));
				}
				schemaFiles.Add(ns, fileName);
			}
			return schemaFiles;
		}

		/// <summary>
		/// Gets the document schema.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns></returns>
		private XmlElement GetDocumentSchema(string fileName)
		{
			// Matching is done with contains, so a file name that is part of a longer location
			// also counts as present.
			string xpath = string.Format("{0}:documentSchema[contains(@location, '{1}')]", _xsfNamespace.Name, fileName);
			return _documentSchemas.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Determines whether the specified file name has documentSchema.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>
		/// 	<see langword="true"/> if the specified file name has documentSchema; otherwise, <see langword="false"/>.
		/// </returns>
		public bool HasDocumentSchema(string fileName)
		{
			return GetDocumentSchema(fileName) != null;
		}

		/// <summary>
		/// Adds the document schema.
		/// </summary>
		/// <param name="namespaceUri">The namespace URI.</param>
		/// <param name="fileName">Name of the file.</param>
		public void AddDocumentSchema(string namespaceUri, string fileName)
		{
			if (HasDocumentSchema(fileName))
				return;

			XmlElement documentSchema = _xml.CreateElement(_xsfNamespace.Name, "documentSchema", _xsfNamespace.Namespace);
			// <xsf:documentSchema location="http://namespace fileName.xsd" />
			string location = fileName; // <= Default
			// A schema without a namespace is stored as the file name alone, which
			// GetSchemaFileNames maps to the "[null]" key.
			if (!string.IsNullOrEmpty(namespaceUri))
				location = string.Format("{0} {1}", namespaceUri, location);
			XmlAttribute locationAttr = _xml.CreateAttribute("location");
			locationAttr.Value = location;
			documentSchema.Attributes.Append(locationAttr);

			_documentSchemas.AppendChild(documentSchema);
		}

		/// <summary>
		/// Updates the relative data source urls.
		/// </summary>
		private void UpdateRelativeDataSourceUrls()
		{
			if (_dataObjects != null)
			{
				foreach (XmlNode node in _dataObjects.ChildNodes)
				{
					XmlElement queryElement = Utilities.GetXmlElement(
										node as XmlElement,
										_namespaces,
										_xsfNamespace,
										"query");

					XmlElement webServiceAdapterElement = Utilities.GetXmlElement(
										queryElement,
										_namespaces,
										_xsfNamespace,
										"webServiceAdapter");

					if (webServiceAdapterElement != null)
					{
						this.MakeWebserviceAdapterURLabsolute(webServiceAdapterElement);
					}
				}
			}
		}

		/// <summary>
		/// Updates the relative data adapter urls.
		/// </summary>
		private void UpdateRelativeDataAdapterUrls()
		{
			if (_dataAdapters != null)
			{
				foreach (XmlNode adapterNode in _dataAdapters.ChildNodes)
				{
					if (adapterNode.LocalName == "webServiceAdapter")
					{
						this.MakeWebserviceAdapterURLabsolute(adapterNode);
					}
				}
			}
		}

		/// <summary>
		/// Makes the webservice adapter URL absolute.
		/// </summary>
		/// <param name="webServiceAdapter">The web service adapter.</param>
		private void MakeWebserviceAdapterURLabsolute(XmlNode webServiceAdapter)
		{
			if (webServiceAdapter.Attributes["wsdlUrl"] != null)
			{
				XmlAttribute wsdlUrlAttribute = webServiceAdapter.Attributes["wsdlUrl"];

				if (wsdlUrlAttribute != null &&
					!string.IsNullOrEmpty(wsdlUrlAttribute.Value))
				{
					Uri wsdlUrl = new Uri(wsdlUrlAttribute.Value, UriKind.RelativeOrAbsolute);

					if (!string.IsNullOrEmpty(wsdlUrl.ToString()) &&
						!wsdlUrl.IsAbsoluteUri &&
						_xsfNamespace != null &&
						_xsf3Namespace != null)
					{
						string selectXpath = string.Format(
							"{0}:extensions/{0}:extension[@name='SolutionDefinitionExtensions']/{1}:solutionDefinition/{1}:baseUrl",
							_xsfNamespace.Name,
							_xsf3Namespace.Name);

						XmlElement baseUrlElement = _xml.DocumentElement.SelectSingleNode(selectXpath, _namespaces) as XmlElement;
						if (baseUrlElement != null)
						{
							XmlAttribute baseUrlAttribute = baseUrlElement.Attributes["relativeUrlBase"];

							if (baseUrlAttribute != null &&
								!string.IsNullOrEmpty(baseUrlAttribute.Value))
							{
								// relativeUrlBase must be an absolute URI here. Otherwise the Uri
								// constructor throws and the manifest fails to load.
								Uri relativeBaseUri = new Uri(baseUrlAttribute.Value);

								Uri newLocationUri = new Uri(relativeBaseUri, wsdlUrl);
								wsdlUrlAttribute.Value = newLocationUri.AbsoluteUri;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the solution definition.
		/// </summary>
		/// <returns></returns>
		private XmlElement GetSolutionDefinition()
		{
			string xpath = string.Format("{0}:extensions/{0}:extension[@name='SolutionDefinitionExtensions']/{1}:solutionDefinition", _xsfNamespace.Name, _xsf2Namespace.Name);

			return _xml.DocumentElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the solution definition extentions.
		/// </summary>
		/// <returns></returns>
		private XmlElement GetSolutionDefinitionExtentions()
		{
			string xpath = string.Format("{0}:extensions/{0}:extension[@name='SolutionDefinitionExtensions']", _xsfNamespace.Name);

			return _xml.DocumentElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Get all sharepoint list adapters configured in the manifest.
		/// </summary>
		/// <returns>The collection of nodes for all sharepoint list adapters. An empty list if no configured nodes were found</returns>
		private XmlNodeList GetSharePointListAdapters()
		{
			string xpath = string.Format("{0}:dataObjects/{0}:dataObject/{0}:query/{0}:sharepointListAdapterRW ", _xsfNamespace.Name);
			return _xml.DocumentElement.SelectNodes(xpath, _namespaces);
		}

		#region RuntimeCompatibility attribute

		/// <summary>
		/// Gets the compatibility attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> of the run time compatibility.</returns>
		private XmlAttribute GetRuntimeCompatibility()
		{
			return _solutionDefinition.Attributes["runtimeCompatibility"];
		}

		/// <summary>
		/// Determines whether the specified solution is web compatible.
		/// </summary>
		/// <returns>
		/// 	<see langword="true"/> if the specified solution is web compatible; otherwise, <see langword="false"/>.
		/// </returns>
		private bool IsWebCompatible()
		{
			// Web compatibility is read only from the exact value "client server". Any other value
			// means client only.
			if (_runtimeCompatibility.Value.CompareTo("client server") == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the compatibility.
		/// </summary>
		/// <param name="isWebCompatible">if set to <see langword="true"/> the solution is web compatible; otherwise, <see langword="false"/>.</param>
		private void SetCompatibility(bool isWebCompatible)
		{
			if (isWebCompatible)
			{
				// Turning browser support on also adds allowClientOnlyCode="no" when it is
				// missing, and makes sure the server and toolbar elements exist.
				_runtimeCompatibility.Value = "client server";
				if (_runtimeCompatibility.OwnerElement.Attributes["allowClientOnlyCode"] == null)
				{
					_runtimeCompatibility.OwnerElement.Attributes.Append(CreateAllowClientOnlyCode());
				}
				this.AddBrowserElements();
			}
			else
			{
				_runtimeCompatibility.Value = "client";
			}
		}

		/// <summary>
		/// Creates the allow client only code.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/></returns>
		private XmlAttribute CreateAllowClientOnlyCode()
		{
			XmlAttribute attribute = _xml.CreateAttribute("allowClientOnlyCode");
			attribute.Value = "no";

			return attribute;
		}


		#endregion

		#region Browser options

		/// <summary>
		/// Gets the server element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetServer()
		{
			string xpath = string.Format("{0}:server", _xsf2Namespace.Name);

			return _runtimeCompatibility.OwnerElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the toolbar element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetToolbar()
		{
			if (_server == null)
			{
				return null;
			}

			string xpath = string.Format("{0}:toolbar", _xsf2Namespace.Name);

			return _server.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the toolbar commands.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="Options.ToolbarCommandCollection"/></returns>
		public _Options.ToolbarCommandCollection GetToolbarCommands(_Options.BrowserOptions parent)
		{
			_Options.ToolbarCommandCollection commands = new _Options.ToolbarCommandCollection(parent);
			string xpath = string.Format("{0}:commands/{0}:command/@action", _xsf2Namespace.Name);
			XmlNodeList attributes = _toolbar.SelectNodes(xpath, _namespaces);

			if (attributes.Count < 1)
			{
				AddEventHandlers(commands, true);
				return commands;
			}

			// Only submit and close commands are recognised. Any other action is dropped from the
			// collection but kept in the document.
			foreach (XmlAttribute attr in attributes)
			{
				if (attr.Value.CompareTo(Enum.GetName(typeof(ToolbarCommandActions), ToolbarCommandActions.submit)) == 0)
				{
					commands.Add(new _Options.ToolbarCommand(ToolbarCommandActions.submit));
				}
				else if (attr.Value.CompareTo(Enum.GetName(typeof(ToolbarCommandActions), ToolbarCommandActions.close)) == 0)
				{
					commands.Add(new _Options.ToolbarCommand(ToolbarCommandActions.close));
				}
			}

			AddEventHandlers(commands, true);

			return commands;
		}

		/// <summary>
		/// Gets the toolbar command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetToolbarCommand(ToolbarCommandActions command)
		{
			string xpath = string.Format("{0}:commands/{0}:command[@action='{1}']", _xsf2Namespace.Name, Enum.GetName(typeof(ToolbarCommandActions), command));

			return _toolbar.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}


		/// <summary>
		/// Adds the browser elements.
		/// </summary>
		private void AddBrowserElements()
		{
			// When the server element is new, a toolbar is created with it. When only the toolbar
			// is missing, the toolbar is added to the existing server.
			if (_server == null)
			{
				_server = _runtimeCompatibility.OwnerElement.AppendChild(CreateServer()) as XmlElement;
                _toolbar = _server.AppendChild(CreateToolbar()) as XmlElement;
			}
			else if (_toolbar == null)
			{
				_toolbar = _server.AppendChild(CreateToolbar()) as XmlElement;
			}
		}

		/// <summary>
		/// Creates the server.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateServer()
		{
			XmlElement server = _xml.CreateElement(_xsf2Namespace.Name, "server", _xsf2Namespace.Namespace);

			XmlAttribute preActionBackPostBack = _xml.CreateAttribute("isPreSubmitPostBackEnabled"); //InfoPath 2007/2003
            preActionBackPostBack.Value = "no";

			server.Attributes.Append(preActionBackPostBack);

			XmlAttribute enableMobile = _xml.CreateAttribute("isMobileEnabled"); //InfoPath 2007/2003
			enableMobile.Value = "no";

			server.Attributes.Append(enableMobile);

			XmlAttribute locale = _xml.CreateAttribute("formLocale"); //InfoPath 2007/2003
            // The locale comes from the current thread culture, so the result depends on the
            // machine running the designer.
            locale.Value = Thread.CurrentThread.CurrentCulture.Name;

			server.Attributes.Append(locale);

			return server;
		}

		/// <summary>
		/// Creates the toolbar.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateToolbar()
		{
			XmlElement toolbar = _xml.CreateElement(_xsf2Namespace.Name, "toolbar", _xsf2Namespace.Namespace);

			XmlAttribute topEnable = _xml.CreateAttribute("enabledTop"); //InfoPath 2007/2003
			topEnable.Value = "yes";

			toolbar.Attributes.Append(topEnable);

			XmlAttribute bottomEnable = _xml.CreateAttribute("enabledBottom"); //InfoPath 2007/2003
			bottomEnable.Value = "yes";

			toolbar.Attributes.Append(bottomEnable);

			XmlElement commands = _xml.CreateElement(_xsf2Namespace.Name, "commands", _xsf2Namespace.Namespace);
			toolbar.AppendChild(commands);

			return toolbar;
		}

		/// <summary>
		/// Creates the toolbar command.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateToolbarCommand(ToolbarCommandActions command)
		{
			XmlElement commandElement = _xml.CreateElement(_xsf2Namespace.Name, "command", _xsf2Namespace.Namespace);

			commandElement.Attributes.Append(_xml.CreateAttribute("action"));
			commandElement.Attributes["action"].Value = Enum.GetName(typeof(ToolbarCommandActions), command);

			return commandElement;
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="commands">The commands.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_Options.ToolbarCommandCollection commands, bool deep)
		{
			// Only the latest toolbar command collection stays connected.
			if (_commands != null)
			{
				DetachCommandsEventHandlers();
			}

			_commands = commands;

			_commands.ItemAdding += new EventHandler<CollectionEventArgs>(toolbarCommands_ItemAdding);
			_commands.ItemRemoving += new EventHandler<CollectionEventArgs>(toolbarCommands_ItemRemoving);
		}

		/// <summary>
		/// Detaches the commands event handlers.
		/// </summary>
		private void DetachCommandsEventHandlers()
		{
			_commands.ItemAdding -= new EventHandler<CollectionEventArgs>(toolbarCommands_ItemAdding);
			_commands.ItemRemoving -= new EventHandler<CollectionEventArgs>(toolbarCommands_ItemRemoving);
		}

		#endregion

		#region Offline

		/// <summary>
		/// Gets the offline element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetOffline()
		{
			string xpath = string.Format("{0}:offline", _xsf2Namespace.Name);

			return _runtimeCompatibility.OwnerElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Determines whether the form template caches queries.
		/// </summary>
		/// <returns>
		/// 	<see langword="true"/> if queries are cached; otherwise, <see langword="false"/>.
		/// </returns>
		private bool MustCacheQueries()
		{
			// cacheQueries is read from the offline element, so this property only works for
			// formats where that element exists.
			if (_offline.Attributes["cacheQueries"].Value.CompareTo("yes") == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets a value indicating whether queries must be cached.
		/// </summary>
		/// <param name="mustCacheQueries">if set to <see langword="true"/> [must cache queries].</param>
		private void SetCacheQueries(bool mustCacheQueries)
		{
			if (mustCacheQueries)
			{
				_offline.Attributes["cacheQueries"].Value = "yes";
			}
			else
			{
				_offline.Attributes["cacheQueries"].Value = "no";
			}
		}

		#endregion

		#region Trust and versioning attributes

		/// <summary>
		/// Gets the trust setting attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> representing the automatic trust setting.</returns>
		private XmlAttribute GetTrustSettingAttribute()
		{
			return _xml.DocumentElement.Attributes["trustSetting"];
		}

		/// <summary>
		/// Gets the trust level attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> representing the type of trust required.</returns>
		private XmlAttribute GetTrustLevelAttribute()
		{
			return _xml.DocumentElement.Attributes["trustLevel"];
		}

		/// <summary>
		/// Gets the require full trust attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> representing whether the full trust is required.</returns>
		private XmlAttribute GetRequireFullTrustAttribute()
		{
			return _xml.DocumentElement.Attributes["requireFullTrust"];
		}

		/// <summary>
		/// Creates the trust setting attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/></returns>
		private XmlAttribute CreateTrustSettingAttribute()
		{
			XmlAttribute attr = _xml.CreateAttribute("trustSetting");
			attr.Value = "automatic";

			return attr;
		}

		/// <summary>
		/// Creates the trust level attribute.
		/// </summary>
		/// <param name="level">The level.</param>
		/// <returns><see cref="XmlAttribute"/></returns>
		private XmlAttribute CreateTrustLevelAttribute(TrustLevels level)
		{
			XmlAttribute attr = _xml.CreateAttribute("trustLevel");
			attr.Value = Enum.GetName(typeof(TrustLevels), level);

			return attr;
		}

		/// <summary>
		/// Creates the require full trust attribute.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/></returns>
		private XmlAttribute CreateRequireFullTrustAttribute()
		{
			XmlAttribute attr = _xml.CreateAttribute("requireFullTrust");
			attr.Value = "yes";

			return attr;
		}

		/// <summary>
		/// Adds a trust setting attribute.
		/// </summary>
		private void AddTrustSettingAttribute()
		{
			// The schema expects trustSetting to be the first attribute on the root. When the
			// attribute already exists, only its value is reset.
			if (_trustSetting == null)
			{
				//should be the first attribute according to the schema
				_trustSetting = _xml.DocumentElement.Attributes.InsertBefore(CreateTrustSettingAttribute(), _xml.DocumentElement.Attributes[0]);
			}
			else
			{
				_trustSetting.Value = "automatic";
			}
		}

		/// <summary>
		/// Adds a new trust level attribute to the form template.
		/// </summary>
		/// <param name="level">The level.</param>
		private void AddTrustLevelAttribute(TrustLevels level)
		{
			// trustLevel goes directly after trustSetting when that attribute exists, otherwise it
			// goes first, so the schema order of the root attributes is kept.
			if (_trustLevel == null)
			{
				//if there's a trust setting attribute, add it after
				if (_trustSetting != null)
				{
					_trustLevel = _xml.DocumentElement.Attributes.InsertAfter(CreateTrustLevelAttribute(level), _trustSetting);
				}
				else
				{
					//should be the first attribute according to the schema
					_trustLevel = _xml.DocumentElement.Attributes.InsertBefore(CreateTrustLevelAttribute(level), _xml.DocumentElement.Attributes[0]);
				}
			}
			else
			{
				_trustLevel.Value = Enum.GetName(typeof(TrustLevels), level);
			}
		}

		/// <summary>
		/// Adds a require full trust attribute.
		/// </summary>
		private void AddRequireFullTrustAttribute()
		{
			if (_requireFullTrust == null)
			{
				// requireFullTrust is placed right after the name attribute. If the root has no
				// name attribute, InsertAfter receives null as its reference node.
				_requireFullTrust = _xml.DocumentElement.Attributes.InsertAfter(CreateRequireFullTrustAttribute(), _xml.DocumentElement.Attributes["name"]);
			}
			else
			{
				_requireFullTrust.Value = "yes";
			}
		}

		/// <summary>
		/// Removes the trust setting attribute.
		/// </summary>
		private void RemoveTrustSettingAttribute()
		{
			if (_trustSetting == null)
			{
				return;
			}

			_trustSetting.CreateNavigator().DeleteSelf();
			_trustSetting = null;
		}

		/// <summary>
		/// Removes the trust level attribute.
		/// </summary>
		private void RemoveTrustLevelAttribute()
		{
			if (_trustLevel == null)
			{
				return;
			}

			_trustLevel.CreateNavigator().DeleteSelf();
			_trustLevel = null;
		}

		/// <summary>
		/// Removes the require full trust attribute.
		/// </summary>
		private void RemoveRequireFullTrustAttribute()
		{
			if (_requireFullTrust == null)
			{
				return;
			}

			_requireFullTrust.CreateNavigator().DeleteSelf();
			_requireFullTrust = null;
		}

		/// <summary>
		/// Gets the trust setting.
		/// </summary>
		/// <returns><see langword="true"/> if the automatic trust setting enabled; otherwise, <see langword="false"/></returns>
		private bool GetTrustSetting()
		{
			if ((_trustSetting != null) && (_trustSetting.Value.CompareTo("automatic") == 0))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the trust setting.
		/// </summary>
		/// <param name="auto">if set to <see langword="true"/> [auto].</param>
		private void SetTrustSetting(bool auto)
		{
			if (auto)
			{
				AddTrustSettingAttribute();
			}
			else
			{
				RemoveTrustSettingAttribute();
			}
		}

		/// <summary>
		/// Gets the trust level.
		/// </summary>
		/// <returns>The configured solution trust level</returns>
		private TrustLevels GetTrustLevel()
		{
			// requireFullTrust overrides trustLevel. When trustLevel is missing or holds a value
			// that is not a TrustLevels name, domain is returned.
			if (_requireFullTrust != null)
			{
				return TrustLevels.fullTrust;
			}
			if (_trustLevel == null)
			{
				return TrustLevels.domain;
			}
			else if (_trustLevel != null && Enum.IsDefined(typeof(TrustLevels), _trustLevel.Value))
			{
				return (TrustLevels)Enum.Parse(typeof(TrustLevels), _trustLevel.Value);
			}

			//default
			return TrustLevels.domain;
		}

		/// <summary>
		/// Sets the type of the trust.
		/// </summary>
		/// <param name="level">The level of the trust.</param>
		private void SetTrustLevel(TrustLevels level)
		{
			// automatic changes nothing. restricted and domain drop requireFullTrust so that
			// trustLevel takes effect. fullTrust removes trustSetting and trustLevel as well,
			// because GetTrustLevel ignores them while requireFullTrust is present.
			switch (level)
			{
				case TrustLevels.automatic:
					{
						break;
					}
				case TrustLevels.restricted:
				case TrustLevels.domain:
					{
						RemoveRequireFullTrustAttribute();
						AddTrustLevelAttribute(level);
						break;
					}
				case TrustLevels.fullTrust:
					{
						RemoveTrustSettingAttribute();
						RemoveTrustLevelAttribute();
						AddRequireFullTrustAttribute();
						break;
					}
			}
		}

		/// <summary>
		/// Gets the solution version.
		/// </summary>
		/// <returns><see cref="XmlAttribute"/> representing the solution version.</returns>
		private XmlAttribute GetSolutionVersion()
		{
			return _xml.DocumentElement.Attributes["solutionVersion"];
		}

		/// <summary>
		/// Increments the version number.
		/// </summary>
		/// <returns><see cref="Version"/></returns>
		public Version IncrementVersion()
		{
			Version version = this.SolutionVersion;
			Version versionIncremented = new Version(version.Major, version.Minor, version.Build, (version.Revision + 1));
			this.SolutionVersion = versionIncremented;
			return versionIncremented;
		}

		#endregion

		#region onLoad RuleSet

		/// <summary>
		/// Gets the on load rule set (which is configured in the xsf:onLoad element).
		/// </summary>
		/// <param name="ruleSets">The rule sets.</param>
		/// <returns>SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet</returns>
		public _Rules.RuleSet GetOnLoadRuleSet(_Rules.RuleSetCollection ruleSets)
		{
			if (_onLoad == null)
			{
				return null;
			}

			string xpath = string.Format("{0}:ruleSetAction[@ruleSet]", _xsfNamespace.Name);
			XmlElement ruleSetActionElement = _onLoad.SelectSingleNode(xpath, _namespaces) as XmlElement;

			// The first ruleSetAction in onLoad must carry a ruleSet attribute. Without one, this
			// lookup fails.
			return ruleSets[ruleSetActionElement.Attributes["ruleSet"].Value];
		}

		/// <summary>
		/// Adds the on load rule set.
		/// </summary>
		/// <param name="ruleSets">The rule sets.</param>
		/// <returns>SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet</returns>
		public _Rules.RuleSet AddOnLoadRuleSet(_Rules.RuleSetCollection ruleSets)
		{
			// A new onLoad element is appended on every call, without checking for one that
			// already exists.
			_onLoad = AddOnLoadElement();
			XmlElement ruleSetActionElement = _xml.CreateElement(_xsfNamespace.Name, "ruleSetAction", _xsfNamespace.Namespace);
			_onLoad.AppendChild(ruleSetActionElement);

			// The default name is "ruleSet_OnLoad". An existing set with that name is reused, and
			// GetNewName is called only when the set has to be created.
			string ruleSetName = string.Format("{0}OnLoad", _defaultRuleSetName);
			_Rules.RuleSet onLoadRuleSet = null;
			if (ruleSets.Contains(ruleSetName))
			{
				onLoadRuleSet = ruleSets[ruleSetName];
			}
			else
			{
				onLoadRuleSet = new _Rules.RuleSet(Utilities.GetNewName(ruleSetName, ruleSets));
				ruleSets.Add(onLoadRuleSet);

			}

			XmlAttribute ruleSetAttribute = _xml.CreateAttribute("ruleSet");
			ruleSetAttribute.Value = onLoadRuleSet.Name;
			ruleSetActionElement.Attributes.Append(ruleSetAttribute);

			return onLoadRuleSet;
		}

		/// <summary>
		/// Adds the onLoad element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement AddOnLoadElement()
		{
			XmlElement onLoad = _xml.CreateElement(_xsfNamespace.Name, "onLoad", _xsfNamespace.Namespace);

			return _xml.DocumentElement.AppendChild(onLoad) as XmlElement;
		}

		#endregion

		#region submit

		/// <summary>
		/// Gets the type of submit configured on the form
		/// </summary>
		/// <returns>Either SingleSubmit or RuleBasedSubmit</returns>
		private SubmitTypes GetSubmitType()
		{
			// Only the first child of submit decides the type. Any element name containing
			// "adapter" means a single destination, ruleSetAction means rules, and anything else
			// counts as code.
			if ((_submit == null) || (!_submit.HasChildNodes))
			{
				return SubmitTypes.NotConfigured;
			}
			else if (_submit.FirstChild.LocalName.ToLower().Contains("adapter"))
			{
				return SubmitTypes.SingleDestination;
			}
			else if (_submit.FirstChild.LocalName.CompareTo("ruleSetAction") == 0)
			{
				return SubmitTypes.Rules;
			}
			else
			{
				return SubmitTypes.Code;
			}
		}

		/// <summary>
		/// Gets the single submit adapter (which is configured in the xsf:submit element).
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns>SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataAdapter</returns>
		public _DataConnections.DataAdapter GetSingleSubmitAdapter(_Options.SubmitOptions parent)
		{
			if (SubmitType != SubmitTypes.SingleDestination)
			{
				return null;
			}
			_DataConnections.DataAdapter adapter = GetDataAdapter(_submit.FirstChild, AdapterOptions.SubmitData, parent.Parent.Parent.GetPackageFiles());
			adapter.SetParent(parent);
			AddEventHandlers(adapter);

			return adapter;
		}

		/// <summary>
		/// Gets the submit rule set (which is configured in the xsf:submit element).
		/// </summary>
		/// <param name="ruleSets">The rule sets.</param>
		/// <returns>SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet</returns>
		public _Rules.RuleSet GetSubmitRuleSet(_Rules.RuleSetCollection ruleSets)
		{
			if (GetSubmitType() != SubmitTypes.Rules)
			{
				return null;
			}

			XmlNode ruleSet = _submit.FirstChild;

			return ruleSets[ruleSet.Attributes["ruleSet"].Value];
		}

		/// <summary>
		/// Configures the submit option with a single dataconnection
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		public void ConfigureSubmit(_DataConnections.DataAdapter adapter)
		{
			// The current submit adapter must be moved back to the root adapters before the new
			// one is moved in. Otherwise ResetSubmit would delete the new adapter's copy along
			// with the old one.
			ResetSubmit();
			MoveAdapterToSubmit(adapter);
		}

		/// <summary>
		/// Resets the submit by removing the element's children
		/// </summary>
		private void ResetSubmit()
		{
			if (_submit == null)
			{
				_submit = AddSubmitElement();
			}

			//Remove the submit adapter that is being replaced
			if (SubmitType == SubmitTypes.SingleDestination)
			{
				// A single-destination adapter is kept as a root adapter, so it is not lost when
				// the submit type changes.
				MoveCurrentSubmitAdapter();
			}

			if ((_submit.FirstChild != null) && (_submit.FirstChild is XmlElement))
			{
				// Children are removed in reverse order, so deleting one does not shift the
				// indexes that are still to be visited.
				for (int i = _submit.ChildNodes.Count - 1; i >= 0; i--)
				{
					// Only rule set actions and adapter elements are removed. Any other children
					// of submit are kept.
					if ((_submit.ChildNodes[i].LocalName.Equals("ruleSetAction", StringComparison.InvariantCultureIgnoreCase)) ||
						(_submit.ChildNodes[i].LocalName.Contains("Adapter")))
					{
						_submit.ChildNodes[i].CreateNavigator().DeleteSelf();
					}
				}
			}
		}

		/// <summary>
		/// Moves the current submit adapter to the root adapter list
		/// </summary>
		private void MoveCurrentSubmitAdapter()
		{
			if (!_submit.HasChildNodes)
			{
				return;
			}

			// The adapter is cloned and appended before the original is deleted, so the node is
			// never detached and lost.
			XmlNode adapterNode = _submit.FirstChild.Clone();

			if (_dataAdapters == null)
			{
				_dataAdapters = AddDataAdaptersElement();
			}
			_dataAdapters.AppendChild(adapterNode);

			_submit.FirstChild.CreateNavigator().DeleteSelf();
		}

		/// <summary>
		/// Moves an existing root data adapter to the submit element
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		private void MoveAdapterToSubmit(_DataConnections.DataAdapter adapter)
		{
			// The adapter is cloned into submit and the root copy is then deleted, so each adapter
			// appears in only one place. adapterNode must have been found among the root adapters,
			// and _dataAdapters must exist.
			XmlElement adapterNode = GetElement(adapter);
			_submit.AppendChild(adapterNode.Clone());
			adapterNode.CreateNavigator().DeleteSelf();

			//remove the dataAdapters element if no adapters exist
			if (!(_dataAdapters.HasChildNodes) || !(_dataAdapters.FirstChild is XmlElement))
			{
				_dataAdapters.CreateNavigator().DeleteSelf();
				_dataAdapters = null;
			}
		}

		/// <summary>
		/// Configures the submit option with a rule set
		/// </summary>
		/// <param name="set">The rule set.</param>
		public void ConfigureSubmit(_Rules.RuleSet set)
		{
			ResetSubmit();
			XmlElement ruleSetAction = _submit.AppendChild(_xml.CreateElement(_xsfNamespace.Name, "ruleSetAction", _xsfNamespace.Namespace)) as XmlElement;
			ruleSetAction.Attributes.Append(_xml.CreateAttribute("ruleSet"));
			ruleSetAction.Attributes["ruleSet"].Value = set.Name;
		}

		///<summary>
		///</summary>
		///<param name="ruleSets"></param>
		///<returns></returns>
		public _Rules.RuleSet AddSubmitRuleSet(_Rules.RuleSetCollection ruleSets)
		{
			// The same naming rule gives "ruleSet_Submit" for the submit rule set.
			string ruleSetName = string.Format("{0}Submit", _defaultRuleSetName);
			_Rules.RuleSet submitRuleSet = null;
			if (ruleSets.Contains(ruleSetName))
			{
				submitRuleSet = ruleSets[ruleSetName];
			}
			else
			{
				submitRuleSet = new _Rules.RuleSet(Utilities.GetNewName(ruleSetName, ruleSets));
				ruleSets.Add(submitRuleSet);
			}

			return submitRuleSet;
		}

		/// <summary>
		/// Adds the submit element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement AddSubmitElement()
		{
			// A new submit element starts with keepOpen, no status dialog and the menu item
			// disabled.
			XmlElement submit = _xml.CreateElement(_xsfNamespace.Name, "submit", _xsfNamespace.Namespace);

			submit.Attributes.Append(_xml.CreateAttribute("onAfterSubmit"));
			submit.Attributes["onAfterSubmit"].Value = "keepOpen";

			submit.Attributes.Append(_xml.CreateAttribute("showStatusDialog"));
			submit.Attributes["showStatusDialog"].Value = "no";

			submit.Attributes.Append(_xml.CreateAttribute("disableMenuItem"));
			submit.Attributes["disableMenuItem"].Value = "yes";

			return _xml.DocumentElement.AppendChild(submit) as XmlElement;
		}


		/// <summary>
		/// Gets the submit caption which is shown in the forms submit menu.
		/// </summary>
		/// <returns>Value of the submit caption</returns>
		private string GetSubmitCaption()
		{
			if ((_submit == null) || (_submit.Attributes["caption"] == null))
			{
				return string.Empty;
			}

			return _submit.Attributes["caption"].Value;
		}

		/// <summary>
		/// Sets the submit caption.
		/// </summary>
		/// <param name="value">The value.</param>
		private void SetSubmitCaption(string value)
		{
			if (_submit == null)
			{
				return;
			}

			if (_submit.Attributes["caption"] == null)
			{
				_submit.Attributes.Append(_xml.CreateAttribute("caption"));
			}

			_submit.Attributes["caption"].Value = value;
		}

		/// <summary>
		/// Gets a value indicating whether to disable submit menu item in form.
		/// </summary>
		/// <value><c>true</c> to disable; otherwise, <c>false</c>.</value>
		private bool GetDisableSubmitMenuItem()
		{
			if ((_submit == null) || (_submit.Attributes["disableMenuItem"] == null))
			{
				// A missing submit element or a missing attribute reads as disabled, which matches
				// the default written by AddSubmitElement.
				return true;
			}

			if (_submit.Attributes["disableMenuItem"].Value.CompareTo("yes") == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the disable submit menu item.
		/// </summary>
		/// <param name="value">if set to <see langword="true"/> [value].</param>
		private void SetDisableSubmitMenuItem(bool value)
		{
			if (_submit == null)
			{
				return;
			}

			if (_submit.Attributes["disableMenuItem"] == null)
			{
				_submit.Attributes.Append(_xml.CreateAttribute("disableMenuItem"));
			}

			if (value)
			{
				_submit.Attributes["disableMenuItem"].Value = "yes";
			}
			else
			{
				_submit.Attributes["disableMenuItem"].Value = "no";
			}
		}

		/// <summary>
		/// Gets the on after submit option which dictates what action the form takes after a successful submit.
		/// </summary>
		/// <returns>Either close, keepOpen or openNew.</returns>
		private AfterSubmitOptions GetOnAfterSubmit()
		{
			if ((_submit == null) || (_submit.Attributes["onAfterSubmit"] == null))
			{
				// -1 is the sentinel for "not configured", and the setter ignores it.
				return (AfterSubmitOptions)(-1);
			}

			if (_submit.Attributes["onAfterSubmit"].Value.CompareTo("close") == 0)
			{
				return AfterSubmitOptions.close;
			}
			else if (_submit.Attributes["onAfterSubmit"].Value.CompareTo("keepOpen") == 0)
			{
				return AfterSubmitOptions.keepOpen;
			}
			else
			{
				// Any value other than close or keepOpen is read as openNew.
				return AfterSubmitOptions.openNew;
			}
		}

		/// <summary>
		/// Sets the on after submit option.
		/// </summary>
		/// <param name="value">The value.</param>
		private void SetOnAfterSubmit(AfterSubmitOptions value)
		{
			if ((_submit == null) || (value == (AfterSubmitOptions)(-1)))
			{
				return;
			}

			if (_submit.Attributes["onAfterSubmit"] == null)
			{
				_submit.Attributes.Append(_xml.CreateAttribute("onAfterSubmit"));
			}

			_submit.Attributes["onAfterSubmit"].Value = Enum.GetName(typeof(AfterSubmitOptions), value);
		}

		/// <summary>
		/// Gets a value indicating whether a submit status dialog is showed after a successful submit.
		/// </summary>
		/// <value><c>true</c> if show; otherwise, <c>false</c>.</value>
		private bool GetShowSubmitStatusDialog()
		{
			if ((_submit == null) || (_submit.Attributes["showStatusDialog"] == null))
			{
				return false;
			}
			if (_submit.Attributes["showStatusDialog"].Value.CompareTo("yes") == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets a value indicating whether to show a submit status dialog.
		/// </summary>
		/// <value><c>true</c> if set; otherwise, <c>false</c>.</value>
		private void SetShowSubmitStatucDialog(bool value)
		{
			if (_submit == null)
			{
				return;
			}

			if (_submit.Attributes["showStatusDialog"] == null)
			{
				_submit.Attributes.Append(_xml.CreateAttribute("showStatusDialog"));
			}

			if (value)
			{
				_submit.Attributes["showStatusDialog"].Value = "yes";
			}
			else
			{
				_submit.Attributes["showStatusDialog"].Value = "no";
			}
		}

		#endregion

		#region taskPane

		/// <summary>
		/// Sets the name and URL for the task pane.
		/// </summary>
		/// <param name="name">The task pane caption.</param>
		/// <param name="href">The task pane reference.</param>
		public void SetTaskPane(string name, string href)
		{
			if (_taskPane == null)
			{
				_taskPane = _xml.CreateElement(_xsfNamespace.Name, "taskpane", _xsfNamespace.Namespace);
				_taskPane.Attributes.Append(_xml.CreateAttribute("caption"));
				_taskPane.Attributes.Append(_xml.CreateAttribute("href"));
				_xml.DocumentElement.AppendChild(_taskPane);
			}
			_taskPane.Attributes["caption"].Value = name;
			_taskPane.Attributes["href"].Value = href;
		}

		/// <summary>
		/// Deletes the task pane element on the form.
		/// </summary>
		public void DeleteTaskPane()
		{
			if (_taskPane == null)
			{
				return;
			}

			_taskPane.CreateNavigator().DeleteSelf();
			_taskPane = null;
		}

		#endregion

		#region Rulesets

		/// <summary>
		/// Gets all the rule sets used on the form
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns></returns>
		public _Rules.RuleSetCollection GetRuleSets(Solution parent)
		{
			_Rules.RuleSetCollection ruleSets = new _Rules.RuleSetCollection(parent);

			if (_ruleSetsElement == null)
			{
				AddEventHandlers(ruleSets, true);
				return ruleSets;
			}

			foreach (XmlNode ruleSet in _ruleSetsElement.ChildNodes)
			{
				_Rules.RuleSet set = new _Rules.RuleSet(ruleSet.Attributes["name"].Value);
				ruleSets.Add(set);

				SetRules(ruleSet, set);
			}

			AddEventHandlers(ruleSets, true);

			return ruleSets;
		}

		/// <summary>
		/// Sets the rules for the rule set
		/// </summary>
		/// <param name="setElement">The set element.</param>
		/// <param name="set">The rule set.</param>
		private void SetRules(XmlNode setElement, _Rules.RuleSet set)
		{
			foreach (XmlNode rule in setElement.ChildNodes)
			{
				string caption = rule.Attributes["caption"].Value;
				string condition = string.Empty;
				bool isRuleEnabled = false;
				if (rule.Attributes["condition"] != null)
				{
					condition = rule.Attributes["condition"].Value;
				}
				if (rule.Attributes["isEnabled"] != null)
				{
					if (rule.Attributes["isEnabled"].Value.CompareTo("yes") == 0)
					{
						isRuleEnabled = true;
					}
				}
				_Rules.Rule formRule = new _Rules.Rule(caption, condition, isRuleEnabled);

				set.Rules.Add(formRule);

				SetRuleActions(rule, formRule);
			}
		}

		/// <summary>
		/// Sets the rule actions
		/// </summary>
		/// <param name="ruleElement">The rule element.</param>
		/// <param name="rule">The rule.</param>
		private void SetRuleActions(XmlNode ruleElement, _Rules.Rule rule)
		{
			foreach (XmlNode node in ruleElement.ChildNodes)
			{
				if (node.LocalName.CompareTo("assignmentAction") == 0)
				{
					rule.Actions.Add(GetAssignmentAction(node));
				}
				else if (node.LocalName.CompareTo("switchViewAction") == 0)
				{
					// Switch view, query and submit actions resolve their targets through the
					// solution, so the rule must already be attached to a set inside a solution.
					rule.Actions.Add(GetSwitchViewAction(node, rule.Parent.Parent.GetViews()));
				}
				else if (node.LocalName.CompareTo("queryAction") == 0)
				{
					rule.Actions.Add(GetQueryAction(node, rule.Parent.Parent.GetDataObjects()));
				}
				else if (node.LocalName.CompareTo("submitAction") == 0)
				{
					rule.Actions.Add(GetSubmitAction(node, rule.Parent.Parent.GetDataAdapters()));
				}
				else
				{
					rule.Actions.Add(GetOtherAction());
				}
			}
		}

		/// <summary>
		/// Gets the assignment action.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns><see cref="_Rules.AssignmentAction"/></returns>
		private _Rules.AssignmentAction GetAssignmentAction(XmlNode node)
		{
			return new _Rules.AssignmentAction(node.Attributes["targetField"].Value, node.Attributes["expression"].Value);
		}

		/// <summary>
		/// Gets the switch view action.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="views">The views.</param>
		/// <returns><see cref="_Rules.SwitchViewAction"/></returns>
		private _Rules.SwitchViewAction GetSwitchViewAction(XmlNode node, _Views.ViewCollection views)
		{
			return new _Rules.SwitchViewAction(views[node.Attributes["view"].Value]);
		}

		/// <summary>
		/// Gets the query action.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="dataObjects">The data objects.</param>
		/// <returns><see cref="_Rules.QueryAction"/></returns>
		private _Rules.QueryAction GetQueryAction(XmlNode node, _DataConnections.DataObjectCollection dataObjects)
		{
			return _Rules.QueryAction.GetQueryAction(node, dataObjects);
		}

		/// <summary>
		/// Gets the submit action.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="dataAdapters">The data adapters.</param>
		/// <returns><see cref="_Rules.SubmitAction"/></returns>
		private _Rules.SubmitAction GetSubmitAction(XmlNode node, _DataConnections.DataAdapterCollection dataAdapters)
		{
			// The submit adapter is looked up among the root adapters by name.
			return new _Rules.SubmitAction(dataAdapters[node.Attributes["adapter"].Value]);
		}

		/// <summary>
		/// Gets the other action.
		/// </summary>
		/// <returns><see cref="_Rules.OtherAction"/></returns>
		private _Rules.OtherAction GetOtherAction()
		{
			return new _Rules.OtherAction();
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="set">The set.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetElement(_Rules.RuleSet set)
		{
			string xpath = string.Format("{0}:ruleSet[@name='{1}']", _xsfNamespace.Name, set.Name);

			return _ruleSetsElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the rule set elements which use the ruleset
		/// </summary>
		/// <param name="set">The set.</param>
		/// <returns></returns>
		private XmlNodeList GetRuleSetEventHandlersElements(_Rules.RuleSet set)
		{
			string xpath = string.Format("//{0}:domEventHandler/{0}:ruleSetAction[@ruleSet='{1}']/parent::{0}:domEventHandler", _xsfNamespace.Name, set.Name);

			return _xml.SelectNodes(xpath, _namespaces);
		}

		/// <summary>
		/// Gets the rule set action elements which use the ruleset
		/// </summary>
		/// <param name="set">The set.</param>
		/// <returns></returns>
		private XmlNodeList GetRuleSetActionElements(_Rules.RuleSet set)
		{
			string xpath = string.Format("//{0}:ruleSetAction[@ruleSet='{1}']", _xsfNamespace.Name, set.Name);

			return _xml.SelectNodes(xpath, _namespaces);
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetElement(_Rules.Rule rule)
		{
			return GetElement(rule.Name, rule.Parent);
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="ruleCaption">The rule caption.</param>
		/// <param name="parent">The parent of the rule.</param>
		/// <returns></returns>
		private XmlElement GetElement(string ruleCaption, _Rules.RuleSet parent)
		{
			string xpath = string.Format("{0}:ruleSet[@name='{1}']/{0}:rule[@caption={2}]", _xsfNamespace.Name, parent.Name, ToXPathLiteral(ruleCaption));

			return _ruleSetsElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Builds an XPath string literal for the given text.
		/// </summary>
		/// <param name="value">The text.</param>
		/// <returns>The XPath literal expression.</returns>
		private static string ToXPathLiteral(string value)
		{
			if (value == null)
			{
				value = string.Empty;
			}
			if (!value.Contains("'"))
			{
				return "'" + value + "'";
			}
			if (!value.Contains("\""))
			{
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetElement(_Rules.RuleAction action)
		{
			if (action is _Rules.AssignmentAction)
			{
				return GetAssignmentActionElement((action as _Rules.AssignmentAction).TargetField, (action as _Rules.AssignmentAction).Expression, action.Parent);
			}
			else if (action is _Rules.SwitchViewAction)
			{
				return GetSwitchViewActionElement((action as _Rules.SwitchViewAction).View, action.Parent);
			}
			else if (action is _Rules.QueryAction)
			{
				return GetQueryActionElement((action as _Rules.QueryAction).Adapter, action.Parent);
			}
			else if (action is _Rules.SubmitAction)
			{
				return GetSubmitActionElement((action as _Rules.SubmitAction).Adapter, action.Parent);
			}

			return null;
		}

		/// <summary>
		/// Gets the assignment action element.
		/// </summary>
		/// <param name="targetField">The target field.</param>
		/// <param name="expression">The expression.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetAssignmentActionElement(string targetField, string expression, _Rules.Rule parent)
		{
			XmlElement ruleElement = GetElement(parent);

			string xpath = string.Format("{0}:assignmentAction[@targetField='{1}'][@expression='{2}']", _xsfNamespace.Name, targetField, expression);

			return ruleElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the switch view action element.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetSwitchViewActionElement(_Views.View view, _Rules.Rule parent)
		{
			XmlElement ruleElement = GetElement(parent);

			string xpath = string.Format("{0}:switchViewAction[@view='{1}']", _xsfNamespace.Name, view.Name);

			return ruleElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the query action element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetQueryActionElement(_DataConnections.DataAdapter adapter, _Rules.Rule parent)
		{
			XmlElement ruleElement = GetElement(parent);

			string xpath = string.Format("{0}:queryAction[@adapter='{1}']", _xsfNamespace.Name, adapter.Name);

			return ruleElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Gets the submit action element.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="parent">The parent.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement GetSubmitActionElement(_DataConnections.DataAdapter adapter, _Rules.Rule parent)
		{
			XmlElement ruleElement = GetElement(parent);

			string xpath = string.Format("{0}:submitAction[@adapter='{1}']", _xsfNamespace.Name, adapter.Name);

			return ruleElement.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		#region Add

		/// <summary>
		/// Adds the rule sets element.
		/// </summary>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement AddRuleSetsElement()
		{
			XmlElement ruleSets = _xml.CreateElement(_xsfNamespace.Name, "ruleSets", _xsfNamespace.Namespace);

			return _xml.DocumentElement.AppendChild(ruleSets) as XmlElement;
		}

		#endregion

		#region Create

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="set">The set.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.RuleSet set)
		{
			XmlElement setElement = _xml.CreateElement(_xsfNamespace.Name, "ruleSet", _xsfNamespace.Namespace);

			XmlAttribute namespaceAttr = _xml.CreateAttribute("name");
			namespaceAttr.Value = set.Name;
			setElement.Attributes.Append(namespaceAttr);

			foreach (_Rules.Rule rule in set.Rules)
			{
				setElement.AppendChild(CreateElement(rule));
			}

			return setElement;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.Rule rule)
		{
			XmlElement ruleElement = _xml.CreateElement(_xsfNamespace.Name, "rule", _xsfNamespace.Namespace);

			XmlAttribute captionAttr = _xml.CreateAttribute("caption");
			captionAttr.Value = rule.Name;
			ruleElement.Attributes.Append(captionAttr);

			if (rule.IsEnabled)
			{
				XmlAttribute isEnabled = _xml.CreateAttribute("isEnabled");
				isEnabled.Value = "yes";
				ruleElement.Attributes.Append(isEnabled);
			}
			if (!string.IsNullOrEmpty(rule.Condition))
			{
				XmlAttribute conditionAttr = _xml.CreateAttribute("condition");
				conditionAttr.Value = rule.Condition;
				ruleElement.Attributes.Append(conditionAttr);
			}

			foreach (_Rules.RuleAction action in rule.Actions)
			{
				// CreateElement returns null for action kinds it does not handle, such as other
				// actions. Those are skipped. The call is made twice, so the appended element is a
				// fresh one.
				if (CreateElement(action) != null)
				{
					ruleElement.AppendChild(CreateElement(action));
				}
			}

			return ruleElement;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.RuleAction action)
		{
			if (action is _Rules.AssignmentAction)
			{
				return CreateElement(action as _Rules.AssignmentAction);
			}
			else if (action is _Rules.SwitchViewAction)
			{
				return CreateElement(action as _Rules.SwitchViewAction);
			}
			else if (action is _Rules.QueryAction)
			{
				return CreateElement(action as _Rules.QueryAction);
			}
			else if (action is _Rules.SubmitAction)
			{
				return CreateElement(action as _Rules.SubmitAction);
			}

			return null;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.AssignmentAction action)
		{
			XmlElement assignmentElement = _xml.CreateElement(_xsfNamespace.Name, "assignmentAction", _xsfNamespace.Namespace);

			XmlAttribute targetFieldAttr = _xml.CreateAttribute("targetField");
			targetFieldAttr.Value = action.TargetField;
			assignmentElement.Attributes.Append(targetFieldAttr);

			XmlAttribute expressionAttr = _xml.CreateAttribute("expression");
			expressionAttr.Value = action.Expression;
			assignmentElement.Attributes.Append(expressionAttr);

			return assignmentElement;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.SwitchViewAction action)
		{
			XmlElement switchViewElement = _xml.CreateElement(_xsfNamespace.Name, "switchViewAction", _xsfNamespace.Namespace);

			XmlAttribute viewAttr = _xml.CreateAttribute("view");
			viewAttr.Value = action.View.Name;
			switchViewElement.Attributes.Append(viewAttr);

			return switchViewElement;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.QueryAction action)
		{
			XmlElement queryElement = _xml.CreateElement(_xsfNamespace.Name, "queryAction", _xsfNamespace.Namespace);

			XmlAttribute adapterAttr = _xml.CreateAttribute("adapter");
			adapterAttr.Value = action.Adapter.Name;
			queryElement.Attributes.Append(adapterAttr);

			return queryElement;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns><see cref="XmlElement"/></returns>
		private XmlElement CreateElement(_Rules.SubmitAction action)
		{
			XmlElement submitElement = _xml.CreateElement(_xsfNamespace.Name, "submitAction", _xsfNamespace.Namespace);

			XmlAttribute adapterAttr = _xml.CreateAttribute("adapter");
			adapterAttr.Value = action.Adapter.Name;
			submitElement.Attributes.Append(adapterAttr);

			return submitElement;
		}

		#endregion

		#region Update

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_Rules.Rule rule, PropertyEventArgs e)
		{
			bool isCaption = (e.PropertyName.CompareTo("Caption") == 0);
			bool isCondition = (e.PropertyName.CompareTo("Condition") == 0);
			bool isEnabled = (e.PropertyName.CompareTo("IsEnabled") == 0);

			XmlElement element = null;

			if (isCaption)
			{
				// The caption is the lookup key, so the element is found by the old caption before
				// it is overwritten.
				element = GetElement((string)e.OldValue, rule.Parent);
				element.Attributes["caption"].Value = (string)e.NewValue;
				return;
			}

			if (isCondition)
			{
				if (element == null)
				{
					element = GetElement(rule);
				}

				XmlAttribute attr = element.Attributes["condition"];

				// An empty condition removes the attribute rather than storing an empty one. This
				// matches CreateElement, which leaves the attribute out.
				if (string.IsNullOrEmpty((string)e.NewValue))
				{
					if (attr != null)
					{
						attr.CreateNavigator().DeleteSelf();
					}
				}
				else
				{
					if (attr == null)
					{
						attr = _xml.CreateAttribute("condition");
						element.Attributes.Append(attr);
					}

					attr.Value = (string)e.NewValue;
				}
			}
			else if (isEnabled)
			{
				if (element == null)
				{
					element = GetElement(rule);
				}

				XmlAttribute attr = element.Attributes["isEnabled"];

				// Disabled is expressed by the attribute being absent, never by a value of "no".
				if ((bool)e.NewValue)
				{
					if (attr == null)
					{
						attr = _xml.CreateAttribute("isEnabled");
						element.Attributes.Append(attr);
					}

					attr.Value = "yes";
				}
				else
				{
					if (attr != null)
						attr.CreateNavigator().DeleteSelf();
				}
			}
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_Rules.AssignmentAction action, PropertyEventArgs e)
		{
			bool isTargetField = (e.PropertyName.CompareTo("TargetField") == 0);
			bool isExpression = (e.PropertyName.CompareTo("Expression") == 0);

			if (isTargetField)
			{
				// Assignment actions are found by target field and expression together, so the old
				// value of whichever one changed is used in the lookup.
				GetAssignmentActionElement((string)e.OldValue, action.Expression, action.Parent).Attributes["targetField"].Value = (string)e.NewValue;
			}
			else if (isExpression)
			{
				GetAssignmentActionElement(action.TargetField, (string)e.OldValue, action.Parent).Attributes["expression"].Value = (string)e.NewValue;
			}
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_Rules.SwitchViewAction action, PropertyEventArgs e)
		{
			GetSwitchViewActionElement(e.OldValue as _Views.View, (action as _Rules.SwitchViewAction).Parent).Attributes["view"].Value = (e.NewValue as _Views.View).Name;
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_Rules.QueryAction action, PropertyEventArgs e)
		{
			GetQueryActionElement(e.OldValue as _DataConnections.DataObject, (action as _Rules.QueryAction).Parent).Attributes["adapter"].Value = (e.NewValue as _DataConnections.DataObject).Name;
		}

		/// <summary>
		/// Updates the element.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="e">The <see cref="PropertyEventArgs"/> instance containing the event data.</param>
		private void UpdateElement(_Rules.SubmitAction action, PropertyEventArgs e)
		{
			GetSubmitActionElement(e.OldValue as _DataConnections.DataAdapter, action.Parent).Attributes["adapter"].Value = (e.NewValue as _DataConnections.DataAdapter).Name;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="ruleSets">The rule sets.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_Rules.RuleSetCollection ruleSets, bool deep)
		{
			// Replacing the rule set collection also detaches the handlers on every rule and
			// action below it.
			if (_ruleSets != null)
			{
				DetachRuleSetEvents();
			}

			_ruleSets = ruleSets;

			_ruleSets.ItemAdding += new EventHandler<CollectionEventArgs>(ruleSets_ItemAdding);
			_ruleSets.ItemRemoving += new EventHandler<CollectionEventArgs>(ruleSets_ItemRemoving);

			if (!deep)
			{
				return;
			}

			foreach (_Rules.RuleSet set in _ruleSets)
			{
				AddEventHandlers(set.Rules, true);
			}
		}

		/// <summary>
		/// Detaches the rule set events.
		/// </summary>
		private void DetachRuleSetEvents()
		{
			_ruleSets.ItemAdding -= new EventHandler<CollectionEventArgs>(ruleSets_ItemAdding);
			_ruleSets.ItemRemoving -= new EventHandler<CollectionEventArgs>(ruleSets_ItemRemoving);

			foreach (_Rules.RuleSet set in _ruleSets)
			{
				DetachHandlers(set.Rules, true);
			}
		}

		/// <summary>
		/// Detaches the handlers.
		/// </summary>
		/// <param name="rules">The rules.</param>
		/// <param name="p">if set to <see langword="true"/> [p].</param>
		private void DetachHandlers(_Rules.RuleCollection rules, bool p)
		{
			rules.ItemAdding -= new EventHandler<CollectionEventArgs>(rules_ItemAdding);
			rules.ItemRemoving -= new EventHandler<CollectionEventArgs>(rules_ItemRemoving);
			rules.ItemInserting -= new EventHandler<CollectionEventArgs>(rules_ItemInserting);

			foreach (_Rules.Rule rule in rules)
			{
				DetachEventHandlers(rule, true);
			}
		}

		/// <summary>
		/// Detaches the event handlers.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="p">if set to <see langword="true"/> [p].</param>
		private void DetachEventHandlers(_Rules.Rule rule, bool p)
		{
			rule.PropertyChanging -= new EventHandler<PropertyEventArgs>(rule_PropertyChanging);

			DetachEventHandlers(rule.Actions, true);
		}

		/// <summary>
		/// Detaches the event handlers.
		/// </summary>
		/// <param name="ruleActions">The rule actions.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void DetachEventHandlers(_Rules.RuleActionCollection ruleActions, bool deep)
		{
			ruleActions.ItemAdding -= new EventHandler<CollectionEventArgs>(ruleActions_ItemAdding);
			ruleActions.ItemRemoving -= new EventHandler<CollectionEventArgs>(ruleActions_ItemRemoving);
			ruleActions.ItemInserting -= new EventHandler<CollectionEventArgs>(ruleActions_ItemInserting);


			foreach (_Rules.RuleAction ruleAction in ruleActions)
			{
				DetachventHandlers(ruleAction);
			}
		}

		/// <summary>
		/// Detaches the ventHandlers.
		/// </summary>
		/// <param name="ruleAction">The rule action.</param>
		private void DetachventHandlers(_Rules.RuleAction ruleAction)
		{
			ruleAction.PropertyChanging -= new EventHandler<PropertyEventArgs>(ruleAction_PropertyChanging);
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="rules">The rules.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_Rules.RuleCollection rules, bool deep)
		{
			// _rules only keeps the last rule collection hooked, but every collection passed in
			// stays subscribed.
			_rules = rules;

			_rules.ItemAdding += new EventHandler<CollectionEventArgs>(rules_ItemAdding);
			_rules.ItemRemoving += new EventHandler<CollectionEventArgs>(rules_ItemRemoving);
			_rules.ItemInserting += new EventHandler<CollectionEventArgs>(rules_ItemInserting);

			if (!deep)
			{
				return;
			}

			foreach (_Rules.Rule rule in _rules)
			{
				AddEventHandlers(rule, true);
			}
		}

		/// <summary>
		/// Detaches the rules collection events.
		/// </summary>
		private void DetachRulesCollectionEvents()
		{
			_rules.ItemAdding -= new EventHandler<CollectionEventArgs>(rules_ItemAdding);
			_rules.ItemRemoving -= new EventHandler<CollectionEventArgs>(rules_ItemRemoving);
			_rules.ItemInserting -= new EventHandler<CollectionEventArgs>(rules_ItemInserting);

			foreach (_Rules.Rule rule in _rules)
			{
				DetachEventHandlers(rule, true);
			}
		}

		/// <summary>
		/// Detaches the rule event handlers.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="p">if set to <see langword="true"/> [p].</param>
		private void DetachRuleEventHandlers(_Rules.Rule rule, bool p)
		{
			rule.PropertyChanging -= new EventHandler<PropertyEventArgs>(rule_PropertyChanging);
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_Rules.Rule rule, bool deep)
		{
			rule.PropertyChanging += new EventHandler<PropertyEventArgs>(rule_PropertyChanging);

			if (!deep)
			{
				return;
			}

			AddEventHandlers(rule.Actions, true);
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="ruleActions">The rule actions.</param>
		/// <param name="deep">if set to <see langword="true"/> [deep].</param>
		private void AddEventHandlers(_Rules.RuleActionCollection ruleActions, bool deep)
		{
			ruleActions.ItemAdding += new EventHandler<CollectionEventArgs>(ruleActions_ItemAdding);
			ruleActions.ItemRemoving += new EventHandler<CollectionEventArgs>(ruleActions_ItemRemoving);
			ruleActions.ItemInserting += new EventHandler<CollectionEventArgs>(ruleActions_ItemInserting);

			foreach (_Rules.RuleAction ruleAction in ruleActions)
			{
				AddEventHandlers(ruleAction);
			}
		}

		/// <summary>
		/// Adds the event handlers.
		/// </summary>
		/// <param name="ruleAction">The rule action.</param>
		private void AddEventHandlers(_Rules.RuleAction ruleAction)
		{
			ruleAction.PropertyChanging += new EventHandler<PropertyEventArgs>(ruleAction_PropertyChanging);
		}

		#endregion

		#endregion Rulesets

		#region Dependency Checking

		/// <summary>
		/// Determines whether the specified rule set has dependencies.
		/// </summary>
		/// <param name="set">The set.</param>
		/// <returns>
		/// 	<see langword="true"/> if the specified set has dependencies; otherwise, <see langword="false"/>.
		/// </returns>
		public bool HasDependencies(_Rules.RuleSet set)
		{
			if (_ruleSetsElement == null)
			{
				return false;
			}

			XmlElement setElement = GetElement(set);

			if (setElement == null)
			{
				return false;
			}
			else
			{
				string xpath = string.Format("//{0}:ruleSetAction[@ruleSet='{1}']", _xsfNamespace.Name, set.Name);

				// Any ruleSetAction anywhere in the document that names the set counts as a
				// dependency.
				return (_xml.DocumentElement.SelectNodes(xpath, _namespaces).Count > 0);
			}
		}

		#endregion

		#region PublishUrl attribute

		/// <summary>
		/// Gets the value from the "publishUrl" attribute
		/// </summary>
		/// <returns>Value from the publishUrl attribute or string.Empty if the attribute does not exist</returns>
		private string GetPublishUrl()
		{
			if (_xml.DocumentElement.Attributes["publishUrl"] == null)
			{
				return string.Empty;
			}
			else
			{
				return _xml.DocumentElement.Attributes["publishUrl"].Value;
			}
		}

		/// <summary>
		/// Sets the value of the publishUrl attribute
		/// </summary>
		/// <param name="value">Value to either create or update the publishUrl attribute</param>
		/// <remarks>If value is string.Empty, the attribute is removed</remarks>
		private void SetPublishUrl(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				if (_xml.DocumentElement.Attributes["publishUrl"] != null)
				{
					_xml.DocumentElement.Attributes["publishUrl"].CreateNavigator().DeleteSelf();
				}
				return;
			}

			if (_xml.DocumentElement.Attributes["publishUrl"] == null)
			{
				// publishUrl is inserted just before solutionVersion to keep the attribute order.
				// An empty value removes the attribute.
				_xml.DocumentElement.Attributes.InsertBefore(_xml.CreateAttribute("publishUrl"), _solutionVersion);
			}
			_xml.DocumentElement.Attributes["publishUrl"].Value = value;
		}

		#endregion

		#region relativeUrlBase

		/// <summary>
		/// Gets the value from the "relativeUrlBase" attribute
		/// </summary>
		/// <returns>Value from the relativeUrlBase attribute or string.Empty if the attribute does not exist</returns>
		private string GetRelativeUrlBase()
		{
			if (_baseUrl == null)
			{
				return string.Empty;
			}

			if (_baseUrl.Attributes["relativeUrlBase"] == null)
			{
				return string.Empty;
			}

			return _baseUrl.Attributes["relativeUrlBase"].Value;
		}

		/// <summary>
		/// Sets the value of the relativeUrlBase attribute
		/// </summary>
		/// <param name="relativeUrlBase">Value to either create or update the relativeUrlBase attribute</param>
		/// <remarks>If value is string.Empty, the attribute is removed</remarks>
		private void SetRelativeUrlBase(string relativeUrlBase)
		{
			if (string.IsNullOrEmpty(relativeUrlBase))
			{
				if ((_baseUrl != null) && (_baseUrl.Attributes["relativeUrlBase"] != null))
				{
					_baseUrl.Attributes["relativeUrlBase"].CreateNavigator().DeleteSelf();
				}

				return;
			}

			// The xsf3 solution definition and the baseUrl element are created on demand. This
			// requires the extensions element found while loading a 2010 template.
			if (_solutionDefinitionXsf3 == null)
			{
				_solutionDefinitionXsf3 = _xml.CreateElement(_xsf3Namespace.Name, "solutionDefinition", _xsf3Namespace.Namespace);
				_solutionDefinitionExtentions.AppendChild(_solutionDefinitionXsf3);
			}

			// Create baseUrl
			if (_baseUrl == null)
			{
				_baseUrl = _xml.CreateElement(_xsf3Namespace.Name, "baseUrl", _xsf3Namespace.Namespace);
				_baseUrl.Attributes.Append(_xml.CreateAttribute("relativeUrlBase"));
				_solutionDefinitionXsf3.AppendChild(_baseUrl);
			}
			else if (_baseUrl.Attributes["relativeUrlBase"] == null)
			{
				_baseUrl.Attributes.Append(_xml.CreateAttribute("relativeUrlBase"));
			}

			_baseUrl.Attributes["relativeUrlBase"].Value = relativeUrlBase;
		}

		#endregion

		/// <summary>
		/// Adds the solution properties extension element.
		/// </summary>
		/// <param name="branch">The branch.</param>
		public void AddSolutionPropertiesExtension(XsnLocation branch, bool removeOtherBranches)
		{
			// With removeOtherBranches set, the whole extension is dropped first, so only the
			// given branch remains.
			if (removeOtherBranches)
			{
				RemoveAllBranches();
			}

			if (_solutionPropertiesExtension == null)
			{
				_solutionPropertiesExtension = AddSolutionPropertiesExtensionElement();
			}

			XmlElement branchElement = GetElement(branch);
			if (branchElement == null)
			{
				branchElement = CreateElement(branch);
				_solutionPropertiesExtension.AppendChild(branchElement);
			}
			else
			{
				UpdateElement(branch, branchElement);
			}

			if (_solutionPropertiesExtension.Attributes["branch"] == null)
			{
				_solutionPropertiesExtension.Attributes.Append(_xml.CreateAttribute("branch"));
			}

			// The branch attribute records the local name of the active branch element: share, wss
			// or contentTypeTemplate.
			_solutionPropertiesExtension.Attributes["branch"].Value = branchElement.LocalName;
		}

		/// <summary>
		/// Adds the solution properties extension element.
		/// </summary>
		/// <returns></returns>
		private XmlElement AddSolutionPropertiesExtensionElement()
		{
			XmlElement spExtensionElement = _solutionDefinition.AppendChild(_xml.CreateElement(_xsf2Namespace.Name, "solutionPropertiesExtension", _xsf2Namespace.Namespace)) as XmlElement;

			spExtensionElement.Attributes.Append(_xml.CreateAttribute("branch"));
			spExtensionElement.Attributes["branch"].Value = string.Empty;

			return spExtensionElement;
		}

		/// <summary>
		/// Gets the element.
		/// </summary>
		/// <param name="branch">The branch.</param>
		/// <returns><see cref="XmlElement" /></returns>
		private XmlElement GetElement(XsnLocation branch)
		{
			if (branch is NetworkLocation)
			{
				return GetElement(branch as NetworkLocation);
			}
			else if (branch is SPFormLibraryLocation)
			{
				return GetElement(branch as SPFormLibraryLocation);
			}
			else if (branch is SPContentTypeLocation)
			{
				return GetElement(branch as SPContentTypeLocation);
			}

			return null;
		}

		private XmlElement GetElement(NetworkLocation branch)
		{
			string xpath = string.Format("{0}:share", _xsf2Namespace.Name);

			return _solutionPropertiesExtension.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		private XmlElement GetElement(SPFormLibraryLocation branch)
		{
			string xpath = string.Format("{0}:wss", _xsf2Namespace.Name);

			return _solutionPropertiesExtension.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		private XmlElement GetElement(SPContentTypeLocation branch)
		{
			string xpath = string.Format("{0}:contentTypeTemplate", _xsf2Namespace.Name);

			return _solutionPropertiesExtension.SelectSingleNode(xpath, _namespaces) as XmlElement;
		}

		/// <summary>
		/// Creates the element.
		/// </summary>
		/// <param name="branch">The branch.</param>
		/// <returns><see cref="XmlElement" /></returns>
		private XmlElement CreateElement(XsnLocation branch)
		{
			if (branch is NetworkLocation)
			{
				return CreateElement(branch as NetworkLocation);
			}
			else if (branch is SPFormLibraryLocation)
			{
				return CreateElement(branch as SPFormLibraryLocation);
			}
			else if (branch is SPContentTypeLocation)
			{
				return CreateElement(branch as SPContentTypeLocation);
			}

			return null;
		}

		private XmlElement CreateElement(NetworkLocation branch)
		{
			XmlElement branchElement = _xml.CreateElement(_xsf2Namespace.Name, "share", _xsf2Namespace.Namespace);

			branchElement.Attributes.Append(_xml.CreateAttribute("formName"));
			// Only the file name without its extension is stored as the form name.
			branchElement.Attributes["formName"].Value = Path.GetFileNameWithoutExtension(branch.FileName);

			branchElement.Attributes.Append(_xml.CreateAttribute("path"));
			branchElement.Attributes["path"].Value = branch.Path;

			branchElement.Attributes.Append(_xml.CreateAttribute("accessPath"));
			branchElement.Attributes["accessPath"].Value = branch.AlternateAccessPath;

			return branchElement;
		}

		private XmlElement CreateElement(SPFormLibraryLocation branch)
		{
			XmlElement branchElement = _xml.CreateElement(_xsf2Namespace.Name, "wss", _xsf2Namespace.Namespace);

			branchElement.Attributes.Append(_xml.CreateAttribute("path"));
			branchElement.Attributes["path"].Value = branch.GetFormLibraryUrl();

			branchElement.Attributes.Append(_xml.CreateAttribute("name"));
			branchElement.Attributes["name"].Value = branch.FormLibraryTitle;

			branchElement.Attributes.Append(_xml.CreateAttribute("description"));
			branchElement.Attributes["description"].Value = string.Empty;

			branchElement.Attributes.Append(_xml.CreateAttribute("browserEnable"));
			if (branch.BrowserEnable)
			{
				branchElement.Attributes["browserEnable"].Value = "yes";
			}
			else
			{
				branchElement.Attributes["browserEnable"].Value = "no";
			}

			return branchElement;
		}

		private XmlElement CreateElement(SPContentTypeLocation branch)
		{
			XmlElement branchElement = _xml.CreateElement(_xsf2Namespace.Name, "contentTypeTemplate", _xsf2Namespace.Namespace);

			branchElement.Attributes.Append(_xml.CreateAttribute("site"));
			branchElement.Attributes["site"].Value = branch.SiteUrl;

			branchElement.Attributes.Append(_xml.CreateAttribute("path"));
			branchElement.Attributes["path"].Value = branch.Path;

			branchElement.Attributes.Append(_xml.CreateAttribute("name"));
			branchElement.Attributes["name"].Value = branch.ContentTypeName;

			branchElement.Attributes.Append(_xml.CreateAttribute("description"));
			branchElement.Attributes["description"].Value = string.Empty;

			branchElement.Attributes.Append(_xml.CreateAttribute("browserEnable"));
			if (branch.BrowserEnable)
			{
				branchElement.Attributes["browserEnable"].Value = "yes";
			}
			else
			{
				branchElement.Attributes["browserEnable"].Value = "no";
			}

			return branchElement;
		}

		private void UpdateElement(XsnLocation branch, XmlElement element)
		{
			if (branch is NetworkLocation)
			{
				UpdateElement(branch as NetworkLocation, element);
			}
			else if (branch is SPFormLibraryLocation)
			{
				UpdateElement(branch as SPFormLibraryLocation, element);
			}
			else if (branch is SPContentTypeLocation)
			{
				UpdateElement(branch as SPContentTypeLocation, element);
			}
		}

		private void UpdateElement(NetworkLocation branch, XmlElement element)
		{
			element.Attributes["formName"].Value = Path.GetFileNameWithoutExtension(branch.FileName);
			element.Attributes["path"].Value = branch.Path;
			element.Attributes["accessPath"].Value = branch.AlternateAccessPath;
		}

		private void UpdateElement(SPFormLibraryLocation branch, XmlElement element)
		{
			element.Attributes["path"].Value = branch.GetFormLibraryUrl();
			element.Attributes["name"].Value = branch.FormLibraryTitle;
			element.Attributes["description"].Value = string.Empty;
			if (branch.BrowserEnable)
			{
				element.Attributes["browserEnable"].Value = "yes";
			}
			else
			{
				element.Attributes["browserEnable"].Value = "no";
			}
		}

		private void UpdateElement(SPContentTypeLocation branch, XmlElement element)
		{
			element.Attributes["site"].Value = branch.SiteUrl;
			element.Attributes["path"].Value = branch.Path;
			element.Attributes["name"].Value = branch.ContentTypeName;
			element.Attributes["description"].Value = string.Empty;
			if (branch.BrowserEnable)
			{
				element.Attributes["browserEnable"].Value = "yes";
			}
			else
			{
				element.Attributes["browserEnable"].Value = "no";
			}
		}

		/// <summary>
		/// Removes all branches.
		/// </summary>
		public void RemoveAllBranches()
		{
			if (_solutionPropertiesExtension == null)
			{
				return;
			}

			_solutionPropertiesExtension.CreateNavigator().DeleteSelf();
			_solutionPropertiesExtension = null;
		}

		/// <summary>
		/// Cleans data connections
		/// </summary>
		public void CleanDataConnections(FormTemplateObject ftObj)
		{
			if (string.IsNullOrEmpty(ftObj.DeploymentSPSiteUrl))
				return;

			// Get the root site URL
			string siteCollectionUrlTrimmed = string.Empty;
			SPHelper helper = new SPHelper(ftObj);
			siteCollectionUrlTrimmed = helper.GetRootSiteUrl(true);

			if (_solutionDefDataConnections != null &&
				_solutionDefDataConnections.ChildNodes.Count > 0)
			{
				foreach (XmlNode node in _solutionDefDataConnections.ChildNodes)
				{
					// Only connectoids that have both source and siteCollection are touched, and
					// only when a root site URL is known.
					XmlNode connectoidNode = node.SelectSingleNode(string.Format("{0}:{1}", _xsf2Namespace.Name, "connectoid"), _namespaces);
					if (connectoidNode != null &&
						connectoidNode.Attributes["source"] != null &&
						connectoidNode.Attributes["siteCollection"] != null &&
						!string.IsNullOrEmpty(siteCollectionUrlTrimmed))
					{
						Uri uri = new Uri(connectoidNode.Attributes["siteCollection"].InnerText, UriKind.RelativeOrAbsolute);

						// Connections in the named data connection library always point at the
						// deployment root site. Other connections are changed only when their
						// siteCollection is relative, in which case it is prefixed with the root
						// site URL.
						if (connectoidNode.Attributes["source"].InnerText.Contains("CALRELIO BelbeRa Data Connections"))
						{
							connectoidNode.Attributes["siteCollection"].InnerText = siteCollectionUrlTrimmed;
						}
						else
						{
							// Update the url if it is a relative url
							if(!uri.IsAbsoluteUri)
							{
								uri = new Uri(siteCollectionUrlTrimmed + "/" + connectoidNode.Attributes["siteCollection"].InnerText);
								connectoidNode.Attributes["siteCollection"].InnerText = uri.AbsoluteUri;
							}
						}
					}
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Determines whether the specified package file has dependencies.
		/// </summary>
		/// <param name="packageFile">The package file.</param>
		/// <returns>
		/// 	<see langword="true"/> if the specified file has dependencies; otherwise, <see langword="false"/>.
		/// </returns>
		public bool HasDependencies(_Files.File packageFile)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the specified object has dependencies.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns>
		/// 	<see langword="true"/> if the specified object has dependencies; otherwise, <see langword="false"/>.
		/// </returns>
		public bool HasDependencies(_DataConnections.DataObject obj)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the specified adapter has dependencies.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <returns>
		/// 	<see langword="true"/> if the specified adapter has dependencies; otherwise, <see langword="false"/>.
		/// </returns>
		public bool HasDependencies(_DataConnections.DataAdapter adapter)
		{
			return true;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if this instance is disposed; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="ManifestFile"/> class.
		/// </summary>
		~ManifestFile()
		{
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// A repeated Dispose does nothing. The finalizer only clears references and does not
			// dispose the collections.
			if (_isDisposed)
			{
				return;
			}
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing">if set to <see langword="true"/> the Dispose function was called by the program, <see langword="false"/> if the object is being garbage collected.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Every collection tracked by the handlers is disposed, and then all cached nodes
				// are released so the document can be collected.
				if (_adapters != null)
				{
					_adapters.Dispose();
				}
				if (_obj != null)
				{
					_obj.Dispose();
				}
				if (_ruleSets != null)
				{
					_ruleSets.Dispose();
				}
				if (_rules != null)
				{
					_rules.Dispose();
				}
				if (_commands != null)
				{
					_commands.Dispose();
				}
			}
			_adapters = null;
			_file = null;
			_obj = null;
			_ruleSets = null;
			_rules = null;
			_schemaFileNames = null;
			_xml = null;
			_commands = null;

			_namespaces = null;
			_xsfNamespace = null;
			_xsf2Namespace = null;

			_trustSetting = null;
			_trustLevel = null;
			_solutionVersion = null;
			_name = null;
			_requireFullTrust = null;

			_packageFiles = null;
			_viewsElement = null;
			_initialDocumentCaption = null;
			_documentSchemas = null;

			_solutionDefinition = null;
			_solutionDefinitionExtentions = null;
			_runtimeCompatibility = null;
			_server = null;
			_toolbar = null;
			_offline = null;

			_onLoad = null;

			_submit = null;

			_dataAdapters = null;
			_dataObjects = null;

			_ruleSetsElement = null;

			_solutionPropertiesExtension = null;

			_solutionDefDataConnections = null;

			_taskPane = null;
			_editableNamespace = null;

			_solutionDefinitionXsf3 = null;
			_baseUrl = null;
		}

		#endregion
	}
}
