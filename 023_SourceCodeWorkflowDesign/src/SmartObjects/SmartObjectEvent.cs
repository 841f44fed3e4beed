/*
 * Server event whose event item is a SmartObjectEventItem created in the constructor; the
 * EventItem property hides the base one and casts it back, giving null if another type is stored.
 */
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SmartObjects
{
    [K2ImageAttribute(typeof(SmartObjectEventIcon))]
	public class SmartObjectEvent : ServerEvent
	{
		#region Construction
		public SmartObjectEvent()
		{
			EventItem = new SmartObjectEventItem();
		}
		#endregion

		#region Event Methods
		public new SmartObjectEventItem EventItem
		{
			get { return base.EventItem as SmartObjectEventItem; }
			set { base.EventItem = value; }
		}

		#endregion
	}
}
