/*
 * Persists the reminder option, deadline option and deadline type of an activity item, using enum
 * types from the execution core namespace. These are saved after the base item and note.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Activity item that stores reminder and deadline settings.
    /// </summary>
    public class ShapeReminderActivityItem : ShapeActivityItem
    {
        public ReminderOption ReminderOption { get; set; }

        public DeadlineOption DeadlineOption { get; set; }

        public DeadlineType DeadlineType { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // All three are written every time, so saved content always carries a value for each,
            // default members included.
            content.SetProperty("ReminderOption", this.ReminderOption);
            content.SetProperty("DeadlineOption", this.DeadlineOption);
            content.SetProperty("DeadlineType", this.DeadlineType);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each enum is read independently; a missing key keeps the current value, which is the
            // enum's zero value for a new item.
            if (content.HasProperty("ReminderOption"))
            {
                // The saved names are parsed into the design-time enums. Renaming their members
                // breaks loading of saved content.
                this.ReminderOption = (ReminderOption)content.GetPropertyAsEnum("ReminderOption", typeof(ReminderOption));
            }
            if (content.HasProperty("DeadlineOption"))
            {
                // The explicit cast turns the untyped result back into the enum.
                this.DeadlineOption = (DeadlineOption)content.GetPropertyAsEnum("DeadlineOption", typeof(DeadlineOption));
            }
            if (content.HasProperty("DeadlineType"))
            {
                this.DeadlineType = (DeadlineType)content.GetPropertyAsEnum("DeadlineType", typeof(DeadlineType));
            }
        }
    }
}
