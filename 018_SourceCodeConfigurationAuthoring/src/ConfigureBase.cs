using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SourceCode.Configuration.Authoring
{
    /// <summary>
    /// The base of the configure components: the configuration variables a component works with,
    /// and their copy in the host server database.
    /// </summary>
    public class ConfigureBase
    {
        public Dictionary<string, string> VarArray { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The component type the component was loaded for.
        /// </summary>
        public string ComponentType { get; set; }

        /// <summary>
        /// Keeps variables in VarArray only, without writing them to the host server database.
        /// </summary>
        public bool DoNotUpdateVariables { get; set; }

        public string HostServerDBConnectionString { get; set; }

        public void SetVariable(string token, string value)
        {
            if (string.IsNullOrEmpty(token))
                return;

            VarArray[token] = value;
            UpdateHostserverDB(token, value);
        }

        /// <summary>
        /// Writes a variable to the host server database's configuration, unless variables are not
        /// to be updated or no host server database is set.
        /// </summary>
        public void UpdateHostserverDB(string token, string value)
        {
            if (DoNotUpdateVariables || string.IsNullOrEmpty(HostServerDBConnectionString))
                return;

            using (var connection = new SqlConnection(HostServerDBConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE [HostServer].[Configuration] SET [VariableValue] = @value WHERE [VariableToken] = @token " +
                                      "IF @@ROWCOUNT = 0 INSERT INTO [HostServer].[Configuration]([VariableToken],[VariableValue]) VALUES (@token, @value)";
                command.Parameters.AddWithValue("@token", token);
                command.Parameters.AddWithValue("@value", (object)value ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes every variable to the host server database.
        /// </summary>
        public void UpdateDBwithVariables()
        {
            foreach (KeyValuePair<string, string> variable in VarArray)
                UpdateHostserverDB(variable.Key, variable.Value);
        }
    }
}
