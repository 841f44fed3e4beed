/*
 * Server event whose image follows the kind of extender on its event item.
 */
namespace SourceCode.Workflow.Design
{
	using System;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Framework;

	public class ServerEvent : Event
	{
		public ServerEvent()
		{
			// Every new instance is typed as a server event.
			this.Type = EventTypes.Server;
		}

		protected override K2Image CreateImage()
		{
			// A CodeExtender selects the code image and a WindowsWorkflowExtender selects the
			// workflow image. No event item, or any other extender, falls back to the base image.
			if (this.EventItem != null && this.EventItem.Extender is CodeExtender)
			{
				return new K2Image(SourceCode.Workflow.Authoring.Resources.DefaultServerEventCodeImageXAML);
			}
			else if (this.EventItem != null && this.EventItem.Extender is WindowsWorkflowExtender)
			{
				return new K2Image(SourceCode.Workflow.Authoring.Resources.DefaultServerEventWorkflowImageXAML);
			}
			else
			{
				return base.CreateImage();
			}
		}
	}
}
