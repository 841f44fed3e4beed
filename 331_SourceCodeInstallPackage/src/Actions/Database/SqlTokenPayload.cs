/*
 * Base inputs for database actions: a required connection string that defaults to the host server
 * variable.
 */
using System.Data.SqlClient;

using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Database
{
	public abstract class SqlTokenPayload : TokenPayload
	{
		[InputParameter("ConnectionString")]
		[Default("[HOSTSERVERCONNECTIONSTRING]")]
		[Required]
		public string ConnectionString { get; set; }

		/// <summary>
		/// Database name, taken from the connection string's Initial Catalog.
		/// </summary>
		public string DbName => DBQuery.GetConnectionStringBuilder(ConnectionString).InitialCatalog;
	}
}
