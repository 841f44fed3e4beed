namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Used for events.
    /// </summary>
    public class EventEmailEscalationAction : EmailEscalationAction
    {
        public EventEmailEscalationAction()
        {
            // Replaces the plain email execution type set by the base constructor with the event
            // variant.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Mail.EventEmailEscalationAction));
        }

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <remarks>
        /// We need to explicitly specify the type for automation purposes for event escalation actions, otherwise when using
        /// Event.AddErrorEscalation the escalation action generated will be a normal EmailEscalationAction rather than an
        /// EventEmailEscalationAction and this will blow over at runtime.
        /// </remarks>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            // The base load does not set this type, so it is set again here; otherwise a loaded
            // action would run as the plain email action.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Mail.EventEmailEscalationAction));
        }
    }
}
