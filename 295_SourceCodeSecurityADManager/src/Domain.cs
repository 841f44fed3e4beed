/*
 * Holds one directory domain's name and LDAP path, plus an optional user name and password for
 * binding to it, all fixed at construction and exposed read-only. Translation and
 * ProtocolTransition pick a domain from a list of these by Name or by Path, and the Secur32
 * lookups hand such a list to ADHelper to obtain binding credentials. Dispose and the finalizer
 * only reset fields to null; no directory resource is held.
 */
using System;
using System.DirectoryServices;

namespace SourceCode.Security.ADManager
{
  [CLSCompliant(true)]
  public class Domain : IDisposable
  {
    private string _username = null;
    private string _password = null;

    public Domain(string name, string path)
    {
      this._name = name;
      this._path = path;
    }

    public Domain(string name, string path, string username, string password)
    {
      this._name = name;
      this._path = path;
      this._username = username;
      this._password = password;
    }

    #region Properties

    public string Name
    {
        get { return _name; }
    }

    public string Path
    {
        get { return _path; }
    }

    public string UserName
    {
        get { return _username; }
    }

    public string Password
    {
        get { return _password; }
    }

    #endregion

    #region Variables

    private string _name = string.Empty;

    private string _path = string.Empty;

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Only the name and path end up null here; UserName and Password keep their values until the
    /// finalizer runs.
    /// </summary>
    public void Dispose()
    {
        if (!string.IsNullOrEmpty(this._name))
        {
            this._name = string.Empty;
        }
        this._name = null;
        if (!string.IsNullOrEmpty(this._path))
        {
            this._path = string.Empty;
        }
        this._path = null;
    }

    #endregion

    ~Domain()
    {
        if (!string.IsNullOrEmpty(this._name))
        {
            this._name = string.Empty;
        }
        this._name = null;
        if (!string.IsNullOrEmpty(this._path))
        {
            this._path = string.Empty;
        }
        this._path = null;
        if (!string.IsNullOrEmpty(this._username))
        {
          this._username = string.Empty;
        }
        this._username = null;
        if (!string.IsNullOrEmpty(this._password))
        {
          this._password = string.Empty;
        }
        this._password = null;
    }
  }
}
