using System;
using System.ComponentModel.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    ///<summary>
    /// Event arguments for services that require communications back to the process model.
    ///<seealso cref="CommandID"/>
    ///</summary>
    public class QueryCommandEventArgs : EventArgs
    {
        private QueryCommandResult _result;
        private CommandID _commandID;

        ///<summary>
        /// Initialize the command for a specific command ID.
        ///</summary>
        public QueryCommandEventArgs(CommandID commandID)
        {
            _commandID = commandID;
            // Starts as Unhandled, so a caller that still sees Unhandled knows no handler acted.
            _result = QueryCommandResult.Unhandled;
        }

        ///<summary>
        /// The unique ID of the command.
        ///</summary>
        public CommandID CommandID
        {
            get { return _commandID; }
        }

        ///<summary>
        /// Indicate if the command was handled or not.
        ///</summary>
        public QueryCommandResult Result
        {
            get { return _result; }
            // Any handler may set this. With several handlers the last write wins.
            set { _result = value; }
        }
    }
}
