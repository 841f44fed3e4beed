namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	
	
	/// <summary>
	/// Available layouts to use when generating a page
	/// </summary>
	public enum ASPNETLayouts
	{
		/// <summary>
		/// None sits at -1 so it stays apart from BlankPage at 0, the first real layout.
		/// </summary>
		None = -1,
		/// <summary>
		/// Only one real layout is listed here.
		/// </summary>
		BlankPage = 0,
	}
	
	/// <summary>
	/// Available code generation types
	/// </summary>
	public enum ASPNETPageGenerationTypes
	{
		/// <summary>
		/// Standard WSS .aspx page
		/// </summary>
		Standard = 1,
		/// <summary>
		/// Workflow Integration .aspx page
		/// </summary>
		WorkflowIntegration = 0,
	}
	
	/// <summary>
	/// Versions of generated page code, oldest first with values rising by one.
	/// </summary>
	public enum ASPNETPageGenerationVersion
	{
		/// <summary>
		/// Legacy is 0, so an unset field reads as Legacy.
		/// </summary>
		Legacy = 0,
		VS2005 = 1,
		VS2008 = 2,
    }

	/// <summary>
	/// Available page types
	/// </summary>
	public enum ASPNETPageTypes
	{
		/// <summary>
		/// Association page
		/// </summary>
		AssociationPage = 0,
		/// <summary>
		/// Instantiation page
		/// </summary>
		InstantiationPage = 1,
		/// <summary>
		/// Task page
		/// </summary>
		TaskPage = 2,
	}
	
	/// <summary>
	/// Available repeater types
	/// </summary>
	public enum ASPNETRepeaterTypes
	{
		/// <summary>
		/// Changes Collection for a List repeater
		/// </summary>
		SaveDataField = 0,
		/// <summary>
		/// Changes Collection for an XML repeater
		/// </summary>
		SaveXmlField = 1,
		/// <summary>
		/// Workflow Mapping Collection for a list repeater
		/// </summary>
		LoadDataField = 2,
		/// <summary>
		/// Workflow Mapping Collection for an XML repeater
		/// </summary>
		LoadXmlField = 3,
	}
		
	/// <summary>
	/// Available field types for packages
	/// </summary>
	public enum RuntimeFieldType
	{
		/// <summary>
		/// A field taken from the package data.
		/// </summary>
		DataField,
		/// <summary>
		/// A field taken from a SharePoint list.
		/// </summary>
		SharePointField,
	}
}
