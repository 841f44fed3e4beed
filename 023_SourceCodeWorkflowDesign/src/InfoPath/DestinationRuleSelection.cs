namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Selects where a form rule sends its data; the stored value is the member's position.
    /// </summary>
    public enum DestinationRuleSelection : int
    {
        /// <summary>
        /// Send data through an ActiveDirectory connection.
        /// </summary>
        ActiveDirectory,


        /// <summary>
        /// Send data through the specified SmartObject method.
        /// </summary>
        SmartFunction,

        /// <summary>
        /// Send data through the specified web method.
        /// </summary>
        Other
    }
}
