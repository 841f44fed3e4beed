/*
 * Disposable directory entry wrapper exposing property values by name and a check for whether a
 * key exists.
 */
using System;
using System.DirectoryServices;


namespace SourceCode.Sync.Providers.AD.Interfaces {
  public interface IK2DirectoryEntry : IDisposable {
    PropertyValueCollection GetProperty(string propertyName);
    bool HasPropertyKey(string propertyName);
  }
}
