#pragma warning disable 1591

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Core {
	
	
	/// <summary>
	/// Interface for objects with Manifest or Template.xsf
	/// </summary>
	public  interface IManifestFile {
		
		string LocalFilePath {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.SolutionFormatVersions FormatVersion {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.ProductVersions ProductVersion {
			get;
		}
		
		string InitialDocumentCaption {
			get;
			set;
		}
		
		string Urn {
			get;
			set;
		}
		
		global::System.Xml.XmlQualifiedName EditableNamespace {
			get;
		}
		
		global::System.Collections.Generic.Dictionary<string, string> SchemaFileNames {
			get;
		}
		
		string DefaultView {
			get;
		}
		
		bool IsWebEnabled {
			get;
			set;
		}
		
		bool CacheQueries {
			get;
			set;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.TrustLevels TrustLevel {
			get;
			set;
		}
		
		bool AutoTrustSetting {
			get;
			set;
		}
		
		global::System.Version SolutionVersion {
			get;
			set;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.SubmitTypes SubmitType {
			get;
		}
		
		bool DisableSubmitMenuItem {
			get;
			set;
		}
		
		string SubmitCaption {
			get;
			set;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.AfterSubmitOptions OnAfterSubmit {
			get;
			set;
		}
		
		bool ShowSubmitStatusDialog {
			get;
			set;
		}
		
		string TaskPaneCaption {
			get;
		}
		
		string TaskPaneReference {
			get;
		}
		
		string PublishUrl {
			get;
			set;
		}
		
		void Update();
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Files.FileCollection GetPackageFiles(SourceCode.Workflow.Design.InfoPath.FormTemplate.Solution parent);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.ViewCollection GetViews(SourceCode.Workflow.Design.InfoPath.FormTemplate.Solution parent);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.View GetDefaultView(SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.ViewCollection views);
		
		void SetDefaultView(SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.View view);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataAdapterCollection GetDataAdapters(SourceCode.Workflow.Design.InfoPath.FormTemplate.Solution parent);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataObjectCollection GetDataObjects(SourceCode.Workflow.Design.InfoPath.FormTemplate.Solution parent);
		
		bool HasDocumentSchema(string fileName);
		
		void AddDocumentSchema(string namespaceUri, string fileName);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Options.ToolbarCommandCollection GetToolbarCommands(SourceCode.Workflow.Design.InfoPath.FormTemplate.Options.BrowserOptions parent);
		
		global::System.Version IncrementVersion();
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet GetOnLoadRuleSet(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSetCollection ruleSets);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet AddOnLoadRuleSet(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSetCollection ruleSets);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataAdapter GetSingleSubmitAdapter(SourceCode.Workflow.Design.InfoPath.FormTemplate.Options.SubmitOptions parent);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet GetSubmitRuleSet(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSetCollection ruleSets);
		
		void ConfigureSubmit(SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataAdapter adapter);
		
		void ConfigureSubmit(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet set);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet AddSubmitRuleSet(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSetCollection ruleSets);
		
		void SetTaskPane(string name, string href);
		
		void DeleteTaskPane();
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSetCollection GetRuleSets(SourceCode.Workflow.Design.InfoPath.FormTemplate.Solution parent);
		
		bool HasDependencies(SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet set);
		
		bool IsPublishedBrowserEnabled(SourceCode.Workflow.Design.InfoPath.FormTemplate.XsnLocation solutionLocation);
		
		void AddSolutionPropertiesExtension(SourceCode.Workflow.Design.InfoPath.FormTemplate.XsnLocation branch, bool removeOtherBranches);
		
		void RemoveAllBranches();
		
		bool HasDependencies(SourceCode.Workflow.Design.InfoPath.FormTemplate.Files.File packageFile);
		
		bool HasDependencies(SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataObject obj);
		
		bool HasDependencies(SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataAdapter adapter);
	}
	
	/// <summary>
	/// Contains rule properties needed for solution
	/// </summary>
	internal interface IRule {
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleActionCollection Actions {
			get;
		}
		
		string Condition {
			get;
			set;
		}
		
		bool IsEnabled {
			get;
			set;
		}
		
		bool NameExists(string name);
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSet Parent {
			get;
		}
	}
	
	/// <summary>
	/// Interface for rule actions. That is either actions or actions in a conditional block.
	/// </summary>
	public  interface IRuleAction : SourceCode.Workflow.Design.InfoPath.FormTemplate.Core.IDesignerObject {
		
		string InvalidMessage {
			get;
		}
		
		bool IsValid {
			get;
		}
	}
	
	/// <summary>
	/// Interface for solution contents
	/// </summary>
	public  interface ISolution : SourceCode.Workflow.Design.InfoPath.FormTemplate.Core.IDesignerObject, SourceCode.Workflow.Design.InfoPath.FormTemplate.Core.IHaveDataConnections {
		
		bool BrowserEnable {
			get;
		}
		
		void Close();
		
		global::System.Net.CredentialCache Credentials {
			get;
			set;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataAdapterCollection DataAdapters {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections.DataObjectCollection DataObjects {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.View DefaultView {
			get;
			set;
		}
		
		bool Exists(bool raiseErrors);
		
		string FileName {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.SolutionFormatVersions FormatVersion {
			get;
		}
		
		string FormLibraryTitle {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Options.FormOptions FormOptions {
			get;
		}
		
		byte[] GetFileContent();
		
		string GetFileContentAsString();
		
		bool IsOpen {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource.MainDataSource MainDataSource {
			get;
		}
		
		string Name {
			get;
		}
		
		void Open(bool raiseErrors);
		
		string Path {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.ProductVersions ProductVersion {
			get;
		}
		
		void Publish(SourceCode.Workflow.Design.InfoPath.FormTemplate.XsnLocation location);
		
		void RaiseOpenException();
		
		void RemoveInvalidRules();
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Files.ResourceFileCollection ResourceFiles {
			get;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules.RuleSetCollection RuleSets {
			get;
		}
		
		void Save(bool incrementSolutionVersion);
		
		void SaveAs(string path, string formName, bool createUniqueUrn, bool removePublishedLocations);
		
		void SaveAs(string path, bool removePublishedLocations);
		
		void SaveAs(string path, string formName, bool removePublishedLocations);
		
		string SharePointSiteUrl {
			get;
		}
		
		void Update();
		
		string Urn {
			get;
			set;
		}
		
		SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.ViewCollection Views {
			get;
		}
	}
}

#pragma warning restore 1591
