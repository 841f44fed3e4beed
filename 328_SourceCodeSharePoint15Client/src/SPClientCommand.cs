using System;

namespace SourceCode.SharePoint15.Client
{
    /// <summary>
    /// Represents a Command object executed against an SharePoint service
    /// </summary>
    public class SPClientCommand : ISPClientCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPClientCommand"/> class.
        /// </summary>
        /// <param name="isTreminal">flag to indicate that this command is the last one in the chain</param>
        /// <param name="command">delegate to invoke to retrieve query parameters.</param>
        /// <param name="clientExecutionPlanContext">command context</param>
        public SPClientCommand(bool isTreminal, Delegate command, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The terminal flag decides whether Execute keeps the delegate's return value.
            this.IsTerminal = isTreminal;
            this.Command = command;
            this.ClientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// Gets or sets a flag indicating whether this is the last command in the chain
        /// </summary>
        public bool IsTerminal { get; set; }

        /// <summary>
        /// Gets or sets Executes command delegate to retrieve query parameters
        /// </summary>
        public Delegate Command { get; set; }

        /// <summary>
        /// Gets or sets command execution plan result
        /// </summary>
        public SPClientCommandResult Result { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the command is chained
        /// </summary>
        public bool IsChained { get; set; }

        /// <summary>
        /// Gets or sets gets the context for current command
        /// </summary>
        public IClientExecutionPlanContext ClientExecutionPlanContext { get; set; }

        /// <summary>
        /// Executs command against provided context
        /// </summary>
        public void Execute()
        {
            // The context receives the flag before the delegate runs so the delegate can see
            // whether it is last in the chain.
            this.ClientExecutionPlanContext.IsTerminal = this.IsTerminal;
            if (this.IsTerminal)
            {
                // Only the terminal command wraps the return value in a result; DynamicInvoke
                // wraps exceptions thrown by the delegate in TargetInvocationException.
                SPClientCommandResult result = new SPClientCommandResult(this.Command.DynamicInvoke(new object[] { this.ClientExecutionPlanContext }));
                this.Result = result;
                return;
            }

            // Non-terminal commands pass data on only through the shared context; their return
            // value is discarded and Result stays unset.
            this.Command.DynamicInvoke(new object[] { this.ClientExecutionPlanContext });
        }
    }
}
