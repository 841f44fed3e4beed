/*
 * Details of an event instance: id, name, description, metadata and start date, with expected
 * duration and priority settable.
 */
using System;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IEventInstance
	{
		string Description { get; }
		int ExpectedDuration { get; set; }
		int ID { get; }
		string MetaData { get; }
		string Name { get; }
		int Priority { get; set; }
		DateTime StartDate { get; }
	}
}
