/*
 * A read view of an activity instance destination, covering its ids, owning process instance id,
 * data and XML fields and descriptive details. Only ExpectedDuration and Priority are settable.
 */
using System;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IActivityInstanceDestination
	{
		int ActID { get; }
		int ActInstID { get; }
		IDataFields DataFields { get; }
		string Description { get; }
		string DisplayName { get; }
		int ExpectedDuration { get; set; }
		int ID { get; }
		string MetaData { get; }
		string Name { get; }
		int Priority { get; set; }
		int ProcInstID { get; }
		DateTime StartDate { get; }
		IXmlFields XmlFields { get; }
	}
}
