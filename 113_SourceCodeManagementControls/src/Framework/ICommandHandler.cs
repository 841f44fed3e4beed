using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// Supplies command definitions and answers whether a command is available, then runs it.
    /// </summary>
    public interface ICommandHandler
    {
        IEnumerable<DefineCommand> DefinedCommands { get; }

        /// <summary>
        /// Called to find out the state of a command before it runs.
        /// </summary>
        void QueryCommand(object sender, CommandEventArgs e);
        /// <summary>
        /// Runs the command described by the event arguments.
        /// </summary>
        void ExecuteCommand(object sender, CommandEventArgs e);

        /// <summary>
        /// Called with the services the handler uses. It comes before query or execute.
        /// </summary>
        void Initialize(IServiceProvider serviceProvider);

        /// <summary>
        /// Attaches the event binding used to execute the command.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="predicate">The predicate.</param>
        ICommandHandler BindToEvent<TEventArgs>(CommandEventBinding binding, Func<CommandID, TEventArgs, bool> predicate)
            where TEventArgs : EventArgs;
    }
}
