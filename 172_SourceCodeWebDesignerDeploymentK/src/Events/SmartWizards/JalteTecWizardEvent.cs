using SourceCode.Workflow.Authoring;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards
{
    /// <summary>
    /// This is a base event.
    /// </summary>
    public class JalteTecWizardEvent : Event
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JalteTecWizardEvent"/> class.
        /// </summary>
        public JalteTecWizardEvent() : base()
        {
            // The event type is reset to the enum's default value rather than left to whatever the
            // base constructor sets.
            this.Type = default(EventTypes);
        }
    }
}
