/*
 * Base for an extender object that sits in a workflow item tree and owns a collection of code
 * files edited through the process's IDocumentService. It works out its owning Process by walking
 * containers, and builds generated class and namespace names lazily from PropertyName, the Guid
 * and the process's extender namespace. The Tokens map exposes those names as template
 * replacements. StartRefactor and EndRefactor bracket a rename: code files are tokenized, the
 * cached names are cleared and held empty until refactoring ends, then untokenized. Metadata, code
 * files and credential fields round-trip through OnSave, OnLoad and Clone.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.IO;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.ProjectSystem;

using Microsoft.Build.Framework;
using Microsoft.Build.Evaluation;
using ProjectCollection = Microsoft.Build.Evaluation.ProjectCollection;

namespace SourceCode.Workflow.Authoring
{
	public abstract class Extender : PersistableContainerObject, IExtender, IRequireReferences, ISupportCredentials
	{
		private string _propertyName;
		private string _metaData;
		private ExtenderConfiguration _configuration;
		private CodeFileCollection _codeFiles;
		private Hashtable _tokens;

		private string _contextClassName;
		private string _contextRootNamespace;
		private string _itemRootNamespace;
		private string _itemClassName;
		/// <summary>
		/// While true, the four name getters return their cached field, null after StartRefactor,
		/// instead of generating a new name.
		/// </summary>
		private bool isRefactoring;
		/// <summary>
		/// Starts as an empty array so References never yields null before Dispose.
		/// </summary>
		private string[] _references = new string[0];

		private Guid _credentialGuid;
		private string _username;

		#region Constructor

		protected Extender()
		{
			_contextClassName = String.Empty;
			_contextRootNamespace = String.Empty;
			_itemRootNamespace = String.Empty;
			_itemClassName = String.Empty;
		}

		/// <summary>
		/// Collections are only released when disposing is true, but fields are nulled in both
		/// cases; the IsDisposed check makes a repeated call return early.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (IsDisposed)
				return;
			if (disposing) {
				if (_tokens != null)
					_tokens.Clear();
				if (_codeFiles != null)
					_codeFiles.Dispose();
				if (_configuration != null)
					_configuration.Dispose();
			}
			_references = null;
			_contextClassName = null;
			_itemClassName = null;
			_contextRootNamespace = null;
			_itemRootNamespace = null;
			_codeFiles = null;
			_metaData = null;
			_tokens = null;
			_configuration = null;
			_propertyName = null;
			base.Dispose(disposing);
		}

		#endregion

		#region Protected Properties

		protected Version BuildVersion
		{
			get { return ProjectCollection.Version; }
		}
			
		#endregion

		#region Public Properties

		/// <summary>
		/// Entries are rewritten on every read while a Process is found, so reading Tokens also
		/// triggers lazy generation of the names. Example: ContextRootNamespace "Project_X" and
		/// ContextClassName "ApproveContext_ab12…" give "$contexttype$" =
		/// "Project_X.ApproveContext_ab12…".
		/// </summary>
		public virtual Hashtable Tokens {
			get {
				if (_tokens == null)
					_tokens = new Hashtable();
				if (Process != null) {
					_tokens["$contexttype$"] = ContextRootNamespace + "." + ContextClassName;
					_tokens["$rootnamespace$"] = ItemRootNamespace;
					_tokens["$safeitemname$"] = ItemClassName;
				}
				return _tokens;
			}
		}

		protected AssemblyName ContextAssemblyName {
			get {
				return WorkflowAssemblyName;
			}
		}

		/// <summary>
		/// Returns a name only when the extender project exists under the project name without its
		/// extension and its output file is on disk; AssemblyName.GetAssemblyName reads the name
		/// from the file's metadata. Otherwise null.
		/// </summary>
		protected AssemblyName WorkflowAssemblyName {
			get {
				if (Process != null) {
					ExtenderProject extenderProject = null;
					string projectName = Path.GetFileNameWithoutExtension(ExtenderProjectName);
					if (Process.ExtenderProjects.Contains(projectName)) {
						extenderProject = Process.ExtenderProjects[projectName];
						if (File.Exists(extenderProject.OutputPath))
							return AssemblyName.GetAssemblyName(extenderProject.OutputPath);
					}
				}
				return null;
			}
		}

		#endregion

		#region Public Properties

		public CodeFileCollection CodeFiles {
			get {
				if (_codeFiles == null)
					_codeFiles = new CodeFileCollection(this);
				return _codeFiles;
			}
		}

		/// <summary>
		/// The first file flagged Primary wins; if none is flagged, the getter marks the first file
		/// Primary as a side effect. An empty collection gives null.
		/// </summary>
		public CodeFile PrimaryCodeFile {
			get {
				foreach (CodeFile codeFile in CodeFiles) {
					if (codeFile.Primary)
						return codeFile;
				}

				if (CodeFiles.Count > 0) {
					CodeFiles[0].Primary = true;
					return CodeFiles[0];
				}
				return null;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Throws MissingServiceException when there is no Process or it offers no
		/// IDocumentService; a project file that is not open is saved before its window is shown.
		/// </summary>
		public void OpenWindow()
		{
			IDocumentService documentService = null;
			if (Process != null)
				documentService = Process.GetService(typeof(IDocumentService)) as IDocumentService;
			if (documentService == null)
				throw new MissingServiceException(typeof(IDocumentService));

			if (PrimaryCodeFile != null && PrimaryCodeFile.ProjectFile != null) {
				if (!PrimaryCodeFile.ProjectFile.IsOpen)
					PrimaryCodeFile.ProjectFile.Save();
				documentService.ShowWindow(PrimaryCodeFile.ProjectFile.FullFileName, true, true);
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Recurses up through containers, prefixing each ancestor and ending every name with a
		/// dot; recursion stops at a Process after its own name is appended. A null container adds
		/// nothing, because the recursive call returns null.
		/// </summary>
		private string GetDisplayValue(K2Object item)
		{
			if (item == null)
				return null;

			StringBuilder builder = new StringBuilder();
			// don't add the Process since we want to extender to not include the process name.
			if (!(item is Process))
				builder.Append(GetDisplayValue((K2Object)item.Container));
			builder.AppendFormat("{0}.", item.Name);
			return builder.ToString();
		}

		/// <summary>
		/// Builds the text from the item's Parent, so the item's own name is not part of it.
		/// </summary>
		private string GetDisplayValue(ExecutableItem item)
		{
			if (item == null)
				return null;

			return GetDisplayValue(item.Parent);
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public void UpdateDisplayValue()
		{
			IDocumentService documentService = null;
			if (Process != null)
				documentService = Process.GetService(typeof(IDocumentService)) as IDocumentService;
			if (documentService == null)
				throw new MissingServiceException(typeof(IDocumentService));
			// The caption is the short display value, applied to the window keyed by the primary
			// code file's full file name.
			documentService.UpdateWindowCaption(PrimaryCodeFile.ProjectFile.FullFileName, GetDisplayValue());
		}

		/// <summary>
		/// Drops the trailing dot and appends the property name. Example: "P.A." with PropertyName
		/// "Code" gives "P.A [Code]". Null without a Parent.
		/// </summary>
		public string GetFullDisplayValue()
		{
			if (Parent == null)
				return null;
			string value = GetDisplayValue(Parent);
			if (!String.IsNullOrEmpty(value)) {
				value = value.Substring(0, value.Length - 1);
				value = String.Concat(value, " [", PropertyName, "]");
			}
			return value;
		}
		
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public string GetDisplayValue()
		{
			if (Parent == null)
				return null;
			string value = GetDisplayValue(Parent);
			if (!String.IsNullOrEmpty(value)) {
				// Drops the trailing dot, then keeps only the text after the last dot: "P.A."
				// becomes "P.A", then "A". With no dot, LastIndexOf gives -1, so the whole string
				// is kept.
				value = value.Substring(0, value.Length - 1);
				//Should handle nested Views and activity_policy_views
				value = value.Substring(value.LastIndexOf(".") + 1);
			}
			return value;
		}
		
		#endregion

		#region Public Properties

		/// <summary>
		/// Only set when the direct container is an ExecutableItem; it is that item's container.
		/// </summary>
		public K2Object Owner {
			get {
				if (Container is ExecutableItem)
					return Container.Container as K2Object;
				return null;
			}
		}

		public ExecutableItem Parent {
			get { return Container as ExecutableItem; }
		}

		/// <summary>
		/// Walks up containers until a Process is found; null when the chain ends first.
		/// </summary>
		public Process Process {
			get {
				PersistableObject parent = Container;
				while (parent != null && !(parent is Process)) {
					parent = parent.Container;
				}
				return parent as Process;
			}
		}

		#endregion

		#region Public Properties

		public string PropertyName {
			get { return _propertyName; }
			internal set { OnNotifyPropertyChanged("PropertyName", ref _propertyName, value); }
		}

		#endregion

		/// <summary>
		/// The document service is required only when Parent has an ExecutionLayer; otherwise, or
		/// with no primary project file, the result is false without a lookup.
		/// </summary>
		public bool IsWindowOpen
		{
			get {
				if (Parent != null && Parent.ExecutionLayer != null) {
					IDocumentService documentService = null;
					if (Process != null)
						documentService = Process.GetService(typeof(IDocumentService)) as IDocumentService;
					if (documentService == null)
						throw new MissingServiceException(typeof(IDocumentService));
					if (PrimaryCodeFile != null && PrimaryCodeFile.ProjectFile != null) {
						return documentService.IsWindowOpen(PrimaryCodeFile.ProjectFile.FullFileName);
					}
				}
				return false;
			}
		}

		public void SaveWindow()
		{
			IDocumentService documentService = null;
			if (Process != null)
				documentService = Process.GetService(typeof(IDocumentService)) as IDocumentService;
			if (documentService == null)
				throw new MissingServiceException(typeof(IDocumentService));
			if (PrimaryCodeFile != null && PrimaryCodeFile.ProjectFile != null) {
				documentService.SaveWindow(PrimaryCodeFile.ProjectFile.FullFileName);
			}
		}

		public void CloseWindow(bool saveChanges)
		{
			IDocumentService documentService = null;
			if (Process != null)
				documentService = Process.GetService(typeof(IDocumentService)) as IDocumentService;
			if (documentService == null)
				throw new MissingServiceException(typeof(IDocumentService));
			if (PrimaryCodeFile != null && PrimaryCodeFile.ProjectFile != null) {
				documentService.CloseWindow(PrimaryCodeFile.ProjectFile.FullFileName, saveChanges);
			}
		}

		/// <summary>
		/// Code files are tokenized before the cached names are cleared; the cleared names stay
		/// null until EndRefactor because isRefactoring blocks regeneration.
		/// </summary>
		internal void StartRefactor()
		{
			foreach (CodeFile codeFile in CodeFiles)
				codeFile.Tokenize();
			isRefactoring = true;
			_contextClassName = null;
			_itemRootNamespace = null;
			_itemClassName = null;
			_contextRootNamespace = null;
		}

		/// <summary>
		/// The flag is cleared before untokenizing, so any name read during Untokenize is
		/// regenerated from the current PropertyName and Guid.
		/// </summary>
		internal void EndRefactor()
		{
			isRefactoring = false;
			foreach (CodeFile codeFile in CodeFiles)
				codeFile.Untokenize();
		}

		/// <summary>
		/// Generated once, then cached. Example: PropertyName "Approve" gives "ApproveContext_"
		/// followed by the Guid as 32 hex digits without hyphens.
		/// </summary>
		public string ContextClassName {
			get {
				if (String.IsNullOrEmpty(_contextClassName) && !isRefactoring) {
					_contextClassName = String.Concat(PropertyName, "Context_", Guid.ToString("N"));
				}
				return _contextClassName;
			}
		}

		/// <summary>
		/// Needs a Process, since it reads Process.ExtenderNamespace; namespace "X" gives
		/// "Project_X".
		/// </summary>
		public string ContextRootNamespace {
			get {
				if (String.IsNullOrEmpty(_contextRootNamespace) && !isRefactoring) {
					_contextRootNamespace = String.Concat("Project_", Process.ExtenderNamespace);
				}
				return _contextRootNamespace;
			}
		}

		/// <summary>
		/// Prefixes the context namespace, so "Project_X" becomes "ExtenderProject_X".
		/// </summary>
		protected string ItemRootNamespace {
			get {
				if (String.IsNullOrEmpty(_itemRootNamespace) && !isRefactoring) {
					_itemRootNamespace = String.Concat("Extender", ContextRootNamespace);
				}
				return _itemRootNamespace;
			}
		}

		/// <summary>
		/// Same pattern as ContextClassName without "Context": "Approve_" plus the Guid's 32 hex
		/// digits.
		/// </summary>
		public string ItemClassName {
			get {
				if (String.IsNullOrEmpty(_itemClassName) && !isRefactoring) {
					_itemClassName = String.Concat(PropertyName, "_", Guid.ToString("N"));
				}
				return _itemClassName;
			}
		}

		public ExtenderConfiguration Configuration
		{
			get {
				if (_configuration == null)
					_configuration = new ExtenderConfiguration(this);
				return _configuration;
			}
		}

		/// <summary>
		/// Base state is written first; Username and CredentialGuid are saved even when unset.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			content.SetProperty("MetaData", MetaData);
			content.SetListProperty("CodeFiles", CodeFiles);
			content.SetProperty("Username", Username);
			content.SetProperty("CredentialGuid", CredentialGuid);
		}

		/// <summary>
		/// The clone's code file list is emptied first so it holds only copies, and each file is
		/// cloned so the two extenders share no CodeFile objects.
		/// </summary>
		public override T Clone<T>()
		{
			Extender clone = base.Clone<Extender>();
			clone.MetaData = this.MetaData;
			clone.CodeFiles.Clear();
			foreach (CodeFile file in CodeFiles)
				clone.CodeFiles.Add(file.Clone<CodeFile>());
			clone.CredentialGuid = this.CredentialGuid;
			clone.Username = this.Username;
			return clone as T;
		}

		/// <summary>
		/// MetaData and CodeFiles are read unconditionally; CredentialGuid and Username keep their
		/// current values when absent from the content.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			MetaData = content.GetPropertyAsString("MetaData");
			if(content.HasProperty("CredentialGuid"))
				CredentialGuid = content.GetPropertyAsGuid("CredentialGuid");
			if(content.HasProperty("Username"))
				Username = content.GetPropertyAsString("Username");
			content.GetListProperty("CodeFiles", CodeFiles);
		}

		/// <summary>
		/// Only the name "CodeFile" is recognized; any other name returns null.
		/// </summary>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			if (name == "CodeFile")
				return new CodeFile();
			return null;
		}

		/// <summary>
		/// The subclass's base name is a format string with the process's extender namespace as
		/// {0}; a Process must be present.
		/// </summary>
		public string ExtenderProjectName {
			get { return String.Format(ExtenderProjectBaseName, Process.ExtenderNamespace); }
		}

		#region Protected Properties

		protected string MetaData {
			get { return _metaData; }
			set { OnNotifyPropertyChanged("MetaData", ref _metaData, value); }
		}

		protected override IEnumerable ContainedList {
			get { return null; }
		}

		string IExtender.GetRuntimeData()
		{
			return OnGetRuntimeData();
		}

		string IExtender.Name {
			get { return Name; }
		}

		string IExtender.MetaData {
			get { return MetaData; }
			set { MetaData = value; }
		}

		/// <summary>
		/// Subclasses override this to opt out; by default the extender is compiled.
		/// </summary>
		public virtual bool RequireCompilation {
			get { return true; }
		}

		protected virtual string[] References {
			get { return _references; }
		}

		string[] IRequireReferences.References {
			get { return References; }
		}

		public abstract SupportedLanguages Language {
			get;
			set;
		}

		protected abstract string OnGetRuntimeData();

		public Guid CredentialGuid
		{
			get { return _credentialGuid; }
			set
			{
				OnNotifyPropertyChanged("CredentialGuid", ref _credentialGuid, value);
			}
		}

		public string Username
		{
			get { return _username; }
			set
			{
				OnNotifyPropertyChanged("Username", ref _username, value);
			}
		}

		protected abstract string Name
		{
			get;
		}

		public abstract string ExtenderProjectBaseName
		{
			get;
		}

		public abstract string ExtenderProjectContent
		{
			get;
		}

		public abstract string ExtenderProjectTemplate
		{
			get;
		}
		#endregion

	}
}
