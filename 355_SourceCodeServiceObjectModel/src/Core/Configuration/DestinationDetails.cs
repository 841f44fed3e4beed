/*
 * Serializable holder for one destination's settings: a numeric id, the username, password and
 * language used to connect, and a flag for connecting without user credentials. Each property only
 * stores and returns its backing field, with no checks, so null strings and any integer id are
 * accepted as given.
 */
namespace SourceCode.ServiceObjectModel.Core.Configuration
{
  #region using ...

  using System;
  using System.Xml.XPath;

  #endregion using ...

  [Serializable()]
  public class DestinationDetails
  {
    #region member variables

    private int _DestinationId;
    private string _Username;
    private string _Password;
    private string _Language;
    private bool _WithoutUserCredentials;
    #endregion // member variables

    #region properties
    public int DestinationId
    {
      set { _DestinationId = value; }
      get { return _DestinationId; }
    }

    public string Username
    {
      set { _Username = value; }
      get { return _Username; }
    }

    public string Password
    {
      set { _Password = value; }
      get { return _Password; }
    }

    public string Language
    {
      set { _Language = value; }
      get { return _Language; }
    }

    public bool WithoutUserCredentials
    {
      set { _WithoutUserCredentials = value; }
      get { return _WithoutUserCredentials; }
    }
    #endregion // properties
  }
}
