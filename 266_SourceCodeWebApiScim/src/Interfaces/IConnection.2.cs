/*
 * Abstracts a connection that is opened with a string and later disposed.
 */
using System;

namespace SourceCode.Web.Api.Scim.Interfaces
{
    public interface IConnection : IDisposable
    {
        void Open(string ConStr);
    }
}
