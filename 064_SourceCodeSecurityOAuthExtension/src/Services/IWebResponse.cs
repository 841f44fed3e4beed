/*
 * A disposable reply whose body can be read as a typed object.
 */
using System;

namespace SourceCode.Security.OAuth.Extensions.Services
{
    public interface IWebResponse : IDisposable
    {
        T ReadResult<T>();
    }
}
