/*
 * Carries one database command's type, text and arguments as an ICommand. The constructor without
 * a command type defaults to a stored procedure, so its name argument is a procedure name.
 */
using System.Data;

namespace SourceCode.Deployment.Runtime
{
    public class SqlCommand : ICommand
    {
        public string CommandText { get; set; }

        public object[] Parameters { get; set; }

        public CommandType CommandType { get; set; }

        public SqlCommand(string commandName, params object[] parameters) : this(CommandType.StoredProcedure, commandName, parameters)
        {

        }

        public SqlCommand(CommandType commandType, string commandText, params object[] parameters)
        {
            CommandType = commandType;
            CommandText = commandText;
            Parameters = parameters;
        }
    }
}
