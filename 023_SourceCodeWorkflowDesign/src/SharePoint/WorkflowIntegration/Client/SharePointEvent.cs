/*
 * Workflow event of client type whose event item is a SharePointEventItem. The constructor sets
 * both, and Clone gives the cloned event its own Clone of the item.
 */
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using System;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
	[K2Image(typeof(ClientEventImage))]
	public class SharePointEvent : Event
	{
		/// <summary>
		/// The default constructor
		/// </summary>
		public SharePointEvent()
		{
			
			this.Type = SourceCode.Workflow.Authoring.EventTypes.Client;
			this.EventItem = new SharePointEventItem();
		}

		public SharePointEventItem EventItem
		{
			// Because of the as cast, this returns null if the base item holds something that is
			// not a SharePointEventItem.
			get { return base.EventItem as SharePointEventItem; }
			set { base.EventItem = value; }
		}		

		#region ICloneable Members

		public override T Clone<T>()
		{
			SharePointEvent clone = base.Clone<SharePointEvent>();
			clone.EventItem = base.EventItem.Clone<SharePointEventItem>();
			// The as cast yields null when SharePointEvent cannot be cast to T.
			return clone as T;
		}
		#endregion
	}
}
