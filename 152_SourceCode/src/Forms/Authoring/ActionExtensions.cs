/*
 * Copies an Action by taking its action type and execution type and rebuilding each property
 * through NewProperty, so the copy holds its own Property objects.
 */
namespace SourceCode.Forms.Authoring
{
    using SourceCode.Forms.Authoring.Eventing;

    public static class ActionExtensions
    {
        public static Action NewAction(this Action action)
        {
            var newAction = new Action();
            newAction.ActionType = action.ActionType;
            newAction.ExecutionType = action.ExecutionType;
            foreach (Property property in action.Properties)
            {
                newAction.Properties.Add(property.NewProperty());
            }

            return newAction;
        }
    }
}
