/*
 * Contract for running a command with a list of SQL parameters, optionally after reverting
 * impersonation, returning a scalar, a reader, a filled table or a row count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SourceCode.WebDesigner.ServerProvider
{
  public interface ISQLConnectionClass: IDisposable
  {
    object ExecuteScalar(bool revertToSelf, string cmdText, List<SqlParameter> parameters);

    SqlDataReader ExecuteReader(bool revertToSelf, string cmdText, List<SqlParameter> parameters);

    DataTable ExecuteStoredProcedure(bool revertToSelf, string cmdText, List<SqlParameter> parameters);

    int ExecuteNonQuery(bool revertToSelf, string cmdText, List<SqlParameter> parameters);


  }
}
