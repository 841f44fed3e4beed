using System.Dynamic;
using System.Collections.Generic;
using SourceCode.Logging;

namespace SourceCode.SharePoint15.Client
{
    /// <summary>
    /// Execution context for the chained client command
    /// </summary>
    public class ClientExecutionPlanContext : IClientExecutionPlanContext, IAuditableOperationContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientExecutionPlanContext" /> class.
        /// </summary>
        /// <param name="context">execution context containing connection to SharePoint service</param>        
        /// <param name="logger">logger object</param>        
        public ClientExecutionPlanContext(Context context, ILogger logger)
        {
            // Holds the connection and logger shared by every command run with this context.
            this.Context = context;
            this.Logger = logger;

            /// Initialize command data object which will hold all chained command parameters and results
            this.PlanData = new ExpandoObject();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientExecutionPlanContext" /> class.
        /// </summary>
        /// <param name="context">execution context containing connection to SharePoint service</param>        
        /// <param name="logger">logger object</param>
        /// <param name="planData">object containing data from previous chained commands in the plan</param>
        public ClientExecutionPlanContext(Context context, ILogger logger, ExpandoObject planData) : this(context, logger)
        {
            // Replaces the new empty bag set by the chained constructor, so the commands of a plan
            // read and write the same object; passing null leaves PlanData null.
            this.PlanData = planData;
        }

        /// <summary>
        /// Gets or sets chained command data
        /// </summary>
        public dynamic PlanData { get; set; }

        /// <summary>
        /// Gets client execution plan context containing SharePoint service connection
        /// </summary>
        public Context Context { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current command is the last one in the chain
        /// </summary>
        public bool IsTerminal { get; set; }

        /// <summary>
        /// Gets logger object
        /// </summary>
        public ILogger Logger { get; private set; }

        /// <summary>
        /// Checks if property exists in the PlanData object
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <returns>true if the property exists in the PlanData otherwise false</returns>
        public bool PropertyExistsInPlanData(string propertyName)
        {
            // ExpandoObject implements IDictionary, so the key check avoids the exception thrown
            // when reading a member that was never set; a null PlanData throws here.
            if (((IDictionary<string, object>)this.PlanData).ContainsKey(propertyName))
            {
                return true;
            }

            return false;
        }
    }
}
