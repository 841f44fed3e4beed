/*
 * Disposable lookup of SmartObjects by system name, one or many at once, plus string details of an
 * object or one of its methods and service instance names filtered by service type.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.ServerProvider
{
  public interface ISmartObjectClientServerClient :IDisposable
  {

        SmartObject GetSmartObject(String systemName);
    SmartObject[] GetSmartObjects(string[] sysnames);

    bool IsDisposed { get; }

    String GetSmartObjectDetails(String systemName);

    String GetSmartObjectMethodDetails(String smartObjectSystemName, String methodSystemName);

    List<string> GetServiceInstanceNameBySmoNameAndServiceType(string smartObjectName, string serviceType);
    }
}
