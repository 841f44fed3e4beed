/*
 * Data access contract over a connection string: open and close a connection, execute SQL text for
 * an int result, and query scalars, tables, stored procedures, readers or whether rows exist.
 */
using System.Data;
using System.Data.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.DataAccess
{
    public interface IDataAccess
    {
        string ConnectionString { get; }
        IDbConnection OpenConnection();
        void CloseConnection();
        int ExecuteSQL(string sqlString, bool transactionStarted);
        object QueryScalar(string sqlString);
        DataTable Query(string sqlString);
        DataTable QueryStoredProcedure(string procedureName, params DbParameter[] parameters);
        IDataReader QueryReader(string sqlString);
        bool QueryHasRows(string sqlString);
    }
}
