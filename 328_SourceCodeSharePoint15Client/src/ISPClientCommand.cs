using System;
namespace SourceCode.SharePoint15.Client
{
    /// <summary>
    /// Serves as an inheritable node in an actionable command chain.
    /// </summary>
    public interface ISPClientCommand
    {
        /// <summary>
        /// This flag is writable by any holder of the interface, like the IsTerminal flag on
        /// IClientExecutionPlanContext. Command is an untyped Delegate, so its signature is checked
        /// only when it is invoked.
        /// </summary>
        bool IsTerminal { get; set; }

        /// <summary>
        /// Represents an action to take.
        /// </summary>
        Delegate Command { get; set; }

        /// <summary>
        /// Represents the result of executing (this).<see cref="Command"/>.
        /// </summary>
        SPClientCommandResult Result { get; set; }

        /// <summary>
        /// Performs the specified command and implicitly sets the result.
        /// </summary>
        void Execute();
    }
}
