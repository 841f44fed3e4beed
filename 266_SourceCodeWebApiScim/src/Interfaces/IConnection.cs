using System;

namespace SourceCode.Web.Api.Scim.Interfaces
{
    /// <summary>
    /// An abstraction of a connection to a data source
    /// </summary>
    public interface IConnection: IDisposable
    {
        /// <summary>
        /// Opens with the given connection string. Release goes through IDisposable.
        /// </summary>
        void Open(string ConStr);
    }


    /// <summary>
    /// An abstraction of a connection factory to a data source
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>
        /// Each call yields a connection the caller disposes.
        /// </summary>
        IConnection GetConnection();
    }
}
