namespace SourceCode.Workflow.Design.SharePoint.Search
{
    using System.Resources;
    using SourceCode.Framework;
    using SourceCode.Framework.Design;
    using SourceCode.Framework.Design.UI;
    using SourceCode.Framework.Design.UITypeEditors;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.ItemReferences.SmartObjectItem;

    /// <summary>
    /// This is a Search Event class that inherits from the K2 Event class.
    /// </summary>
    [K2Image(typeof(SearchEventImage))]
    public class SearchEvent : Event
    {
			#region Constructors

		/// <summary>
		/// Each new search event is a SmartObject-type event with its own SearchEventItem, set
		/// before any load runs.
		/// </summary>
		public SearchEvent()
		{
			
			/*
			 * Set the event type; SmartObject, Mail or Custom.
			 */
			Type = EventTypes.Server;

			/*
			 * Create the SmartObject Event Item.
			 */
			EventItem = new SearchEventItem();
			
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the event item.
		/// </summary>
		/// <value>
		/// The event item.
		/// </value>
		public SearchEventItem EventItem
		{
			// Uses "as", so this returns null rather than throwing when the base item is not a
			// SearchEventItem.
			get { return base.EventItem as SearchEventItem; }
			set { base.EventItem = value; }
		}
		#endregion
		#region Methods

		/// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Adds no state of its own; everything is loaded and saved by the base Event.
            base.OnLoad(content);
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }
		#endregion

    }
}
