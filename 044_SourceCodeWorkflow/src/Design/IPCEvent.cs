using System;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// A default implementation of an IPC event
	/// </summary>
	[K2Image(typeof(DefaultIPCEventImage))]
	public class IPCEvent : Event
	{
		/// <summary>
		/// IPC Event constructor
		/// </summary>
		public IPCEvent()
		{
			// An IPCEvent built with this constructor gets a code-based extender, not the
			// WindowsWorkflow default of the parameterless IPCEventItem constructor.
			this.EventItem = new IPCEventItem(ExtenderOutputType.Code);//default designer output for an IPC event item
			Type = SourceCode.Workflow.Authoring.EventTypes.IPC;
		}
	}
}
