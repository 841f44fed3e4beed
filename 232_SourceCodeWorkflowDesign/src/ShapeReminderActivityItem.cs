using SourceCode.Framework;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Activity item that stores reminder and deadline settings using the run-time enum types.
    /// </summary>
    public class ShapeReminderActivityItem : ShapeActivityItem
    {
        public ReminderOption ReminderOption { get; set; }

        public DeadlineOption DeadlineOption { get; set; }

        public DeadlineType DeadlineType { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // All three enums are always written, so a reload restores even default values
            // exactly.
            content.SetProperty("ReminderOption", this.ReminderOption);
            content.SetProperty("DeadlineOption", this.DeadlineOption);
            content.SetProperty("DeadlineType", this.DeadlineType);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ReminderOption"))
            {
                // The enum types are named in full so that parsing uses the run-time execution
                // types. Renaming their members breaks loading of saved content.
                this.ReminderOption = (ReminderOption)content.GetPropertyAsEnum("ReminderOption", typeof(Shapes.Execution.Core.ReminderOption));
            }
            if (content.HasProperty("DeadlineOption"))
            {
                this.DeadlineOption = (DeadlineOption)content.GetPropertyAsEnum("DeadlineOption", typeof(Shapes.Execution.Core.DeadlineOption));
            }
            if (content.HasProperty("DeadlineType"))
            {
                this.DeadlineType = (DeadlineType)content.GetPropertyAsEnum("DeadlineType", typeof(Shapes.Execution.Core.DeadlineType));
            }
        }
    }
}
