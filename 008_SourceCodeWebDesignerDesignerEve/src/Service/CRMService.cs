namespace SourceCode.WebDesigner.Designer.Events.CRM.Service
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Windows;
    
    
    /// <summary>
    ///  A class to hold parameters to the tempuri.org GetEntities method
    /// </summary>
	[DebuggerStepThrough()]
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[DataContract(Namespace="http://tempuri.org/")]
	public class GetEntitiesRequestBody
	{
		
        /// <summary>
        /// Gets or sets the CRMServiceURL field
        /// </summary>
		[DataMember(EmitDefaultValue=false, Order=0)]
		public string CRMServiceURL;
		
        /// <summary>
        /// Gets or sets the OrganizationName field
        /// </summary>
		[DataMember(EmitDefaultValue=false, Order=1)]
		public string OrganizationName;
		
		public GetEntitiesRequestBody()
		{
		}
		
		public GetEntitiesRequestBody(string CRMServiceURL, string OrganizationName)
		{
			this.CRMServiceURL = CRMServiceURL;
			this.OrganizationName = OrganizationName;
		}
	}
    
    
    /// <summary>
    ///  A class to hold parameters to the tempuri.org GetAttributes method
    /// </summary>
	[DebuggerStepThrough()]
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[DataContract(Namespace="http://tempuri.org/")]
	public class GetAttributesRequestBody
	{
	    /// <summary>
        /// Gets or sets the CRMServiceURL field
        /// </summary>
		[DataMember(EmitDefaultValue=false, Order=0)]
		public string CRMServiceURL;
		
        /// <summary>
        /// Gets or sets the OrganizationName field
        /// </summary>
		[DataMember(EmitDefaultValue=false, Order=1)]
		public string OrganizationName;
		
	    /// <summary>
        /// Gets or sets the EntityType field
        /// </summary>
		[DataMember(EmitDefaultValue=false, Order=2)]
		public string EntityType;
		
		public GetAttributesRequestBody()
		{
		}
		
		public GetAttributesRequestBody(string CRMServiceURL, string OrganizationName, string EntityType)
		{
			this.CRMServiceURL = CRMServiceURL;
			this.OrganizationName = OrganizationName;
			this.EntityType = EntityType;
		}
	}
}
