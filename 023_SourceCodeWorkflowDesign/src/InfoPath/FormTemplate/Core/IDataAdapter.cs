using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Core
{
	/// <summary>
	/// A data connection that fetches data from an external source.
	/// </summary>
    public interface IDataAdapter : IDesignerNameObject
	{
		/// <summary>
		/// Gets the <see cref="AdapterOptions">adapter option</see> designating the choice the user has done when creating this adapter.
		/// </summary>
        AdapterOptions Option { get; }
    }
}
