namespace SourceCode.SmartObjects.Services.Workflow
{
    /// <summary>
    /// An action of a worklist item's event, as Actions reads it from the workflow database and
    /// the worklist item methods list it.
    /// </summary>
    public class Action
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
