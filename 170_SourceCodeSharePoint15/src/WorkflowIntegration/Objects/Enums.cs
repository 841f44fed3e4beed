namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    /// <summary>
    /// The _start type of the SharePoint workflow
    /// </summary>
    public enum WorkflowStartType
    {
        /// <summary>
        /// The _none
        /// </summary>
        None,

        /// <summary>
        /// The _form
        /// </summary>
        Form,

        /// <summary>
        /// The events
        /// </summary>
        Events,

        /// <summary>
        /// The manual
        /// </summary>
        Manual,

        /// <summary>
        /// The event and manual
        /// </summary>
        EventAndManual
    }

    /// <summary>
    /// The _status of the SharePoint workflow
    /// </summary>
    public enum WorkflowStatus
    {
        /// <summary>
        /// The _none
        /// </summary>
        None,

        /// <summary>
        /// The _saved
        /// </summary>
        Saved,

        /// <summary>
        /// The _deployed
        /// </summary>
        Deployed
    }

    /// <summary>
    /// The type of form submission method
    /// </summary>
    public enum FormSubmitType
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// New item
        /// </summary>
        NewItem,

        /// <summary>
        /// Edit item
        /// </summary>
        EditItem,

        /// <summary>
        /// Display item
        /// </summary>
        DisplayItem
    }
}
