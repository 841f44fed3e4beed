using System.Data;
using SourceCode.Data.DacClient;

namespace SourceCode.SmartObjects.Interfaces
{
    /// <summary>
    /// The SmartObject service that the SmartObject client server hosts for the other hosted
    /// servers: SQL queries over SmartObjects, run for a session.
    /// </summary>
    public interface ISmartObjectService
    {
        IDataReader ExecuteSQLQueryReader(string query, DacParameterCollection parameters, bool autoAlias, string sessionCookie);
    }
}
