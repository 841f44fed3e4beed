/*
 * Disposable source of a SmartObject's definition as a string, looked up by its system name.
 */
using System;
using SourceCode.SmartObjects.Management;

namespace SourceCode.WebDesigner.ServerProvider
{
  public interface ISmartObjectManagementServer : IDisposable
  {
        String GetSmartObjectDefinition(string systemName);
           bool IsDisposed { get; }
    }
}
