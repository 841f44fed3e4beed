namespace SourceCode.Workflow.Design.Shapes.View.DataItems
{
    using SourceCode.Framework.Design;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;

    /// <summary>
    /// Represents a specific type of event, associated with sub-process, stored in the ShapeGraphicEvent.  
    /// It corresponds to the Sub Process (Synchronous, Asynchronous, Repeatable Synchronous or Repeatable Asynchronous) event.
    /// </summary>
    public class ShapeSubProcessEventItem : ShapeEventItem
    {
        /// <summary>
        /// This is an auto-property, so setting it raises no change notification.
        /// </summary>
        public CallingType CallingType { get; set; }

        /// <summary>
        /// Method to save the object to the serialization information.
        /// </summary>
        /// <param name="content">Serialization information to save</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // The calling type is always saved. Load still checks for it, so older content without
            // it keeps the default value.
            content.SetProperty("CallingType", this.CallingType);
        }

        /// <summary>
        /// Method to load the object from the serialization information.
        /// </summary>
        /// <param name="content">Serialization information to load</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("CallingType"))
                this.CallingType = (CallingType)content.GetPropertyAsEnum("CallingType", typeof(CallingType));
        }
    }
}
