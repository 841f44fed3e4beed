namespace SourceCode.SharePoint15.Client
{
    #region SourceCode.SharePoint15.Client.Interface.IClientExecutionPlanContext

    using System.Dynamic;
    using SourceCode.SharePoint15.Client.Objects;

    /// <summary>
    /// Defines the context in which a client execution plan runs.
    /// </summary>
    public interface IClientExecutionPlanContext : IAuditableOperationContext
    {
        /// <summary>
        /// Gets or sets the plan data.
        /// </summary>
        /// <value>
        /// The plan data.
        /// </value>
        dynamic PlanData { get; set; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        Context Context { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is terminal.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is terminal; otherwise, <c>false</c>.
        /// </value>
        bool IsTerminal { get; set; }

        /// <summary>
        /// Checks whether a property exists in the plan data.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>a boolean value</returns>
        bool PropertyExistsInPlanData(string propertyName);
    }

    #endregion

}
