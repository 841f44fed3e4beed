using System.Collections.Generic;


namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	/// <summary>
	/// Represents a collection of ASP.NET page layout options.
	/// </summary>
	public class ASPNETLayoutCollection : List<ASPNETLayout>
	{
		/// <summary>
		/// Initialize the instance of the ASPNETLayoutCollection class.
		/// </summary>
		public ASPNETLayoutCollection()
		{
		}
	}
}
