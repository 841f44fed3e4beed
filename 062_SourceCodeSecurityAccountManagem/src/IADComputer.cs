/*
 * Declares a disposable directory computer object that exposes its name.
 */
using System;

namespace SourceCode.Security.AccountManagement
{
    public interface IADComputer : IADObject, IDisposable
    {
        string Name { get; }
    }
}
