/*
 * Defines what a named data source element exposes: a collection of nested elements, and a flag
 * telling whether it has any children.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource {
	using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
	
	
	/// <summary>
	/// Interface for data source elements
	/// </summary>
	public  interface IDataSourceElement : SourceCode.Workflow.Design.InfoPath.FormTemplate.Core.IDesignerNameObject {
		
		DataSourceElementCollection Items {
			get;
		}
		
		bool HasChildren {
			get;
		}
	}
}

#pragma warning restore 1591
