/*
 * Design-time user task event that creates its own UserTaskEventItem and, during validation,
 * reports an error when no actions are configured.
 */
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Shapes.Properties;

namespace SourceCode.Workflow.Design.Shapes;

public class UserTaskEvent : Event
{
    public UserTaskEvent()
        : base()
    {
        base.EventItem = new UserTaskEventItem();
        base.Type = EventTypes.UserTask;
    }

    /// <summary>
    /// Keeps all of the base errors and appends one, formatted with DisplayName, when Actions is
    /// empty.
    /// </summary>
    protected override ValidationErrorCollection Validate()
    {
        ValidationErrorCollection validationErrorCollection = base.Validate();
        if (base.Actions.Count == 0)
        {
            validationErrorCollection.Add(new ValidationError(string.Format(Resources.ex_UserTaskEvent_NoActionsConfigured, DisplayName)));
        }

        return validationErrorCollection;
    }
}
