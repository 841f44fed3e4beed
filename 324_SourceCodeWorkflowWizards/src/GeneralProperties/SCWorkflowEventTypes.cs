namespace SourceCode.Workflow.Wizards.GeneralProperties
{
    /// <summary>
    /// Event kinds of other event designers that the general property page treats apart; none of them is one of the
    /// authoring model's EventTypes, so an event of this model is never taken for one.
    /// </summary>
    public enum SCWorkflowEventTypes
    {
        SCMessageEvent = 100,
        SCFineGranularEvent = 101,
        SCSMOServiceObjectEvent = 102
    }
}
