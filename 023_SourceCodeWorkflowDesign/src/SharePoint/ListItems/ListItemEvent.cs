/*
 * Defines a serializable server-type workflow event that carries a ListItemEventItem, created by
 * the constructor and exposed through a retyped EventItem property.
 */
using System;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{

	[Serializable]
	[K2Image(typeof(ListItemEventIcon))]
	public class ListItemEvent : SourceCode.Workflow.Authoring.Event
	{
		public ListItemEvent()
		{
			EventItem = new ListItemEventItem();
			Type = EventTypes.Server;
			// Runs after the initial assignments, so a newly constructed event starts out not
			// marked as modified.
			SetModified(false);
		}

		public new ListItemEventItem EventItem
		{
			// The as cast gives null rather than throwing when the base item is some other type.
			get { return base.EventItem as ListItemEventItem; }
			set { base.EventItem = value; }
		}
	}
}
