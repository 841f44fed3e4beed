using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.ServiceBroker
{
  /// <summary>
  /// Class to handle joining 2+ SmartObjects
  /// </summary>
  public class SmartObjectJoin : IDisposable
  {
    #region Fields

    /// <summary>
    /// SQL for the multi-object join
    /// </summary>
    private string _sql = String.Empty;
    /// <summary>
    /// Filter to contstrain the SQL for the multi-object join
    /// </summary>
    private string _filterxml = String.Empty;
    /// <summary>
    /// Internal store of the aliases used to build on the SQL
    /// </summary>
    private Dictionary<string, string> _names = new Dictionary<string, string>();
    /// <summary>
    /// Tables used in the JOIN
    /// </summary>
    private JoinTableCollection _sojointables = new JoinTableCollection();
    /// <summary>
    /// Sort Order
    /// </summary>
    private Dictionary<string, string> _orderBy = new Dictionary<string, string>();

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    public SmartObjectJoin()
    {
    }

    /// <summary>
    /// The finalizer does nothing; cleanup happens only through Dispose.
    /// </summary>
    ~SmartObjectJoin()
    {
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Internal store of the aliases used to build on the SQL
    /// </summary>
    public Dictionary<string, string> Names
    {
      get { return _names; }
      // The setters accept null. Dispose and Clear check aliases and join tables for null before
      // using them.
      set { _names = value; }
    }

    /// <summary>
    /// SQL for the multi-object join
    /// </summary>
    public string SQL
    {
      get { return _sql; }
      set { _sql = value; }
    }

    /// <summary>
    /// Filter to contstrain the SQL for the multi-object join
    /// </summary>
    public string FilterXML
    {
      get { return _filterxml; }
      set { _filterxml = value; }
    }

    /// <summary>
    /// Orderby to contstrain the SQL for the multi-object join
    /// </summary>
    public Dictionary<string, string> OrderBy
    {
      get { return _orderBy; }
      set { _orderBy = value; }
    }

    /// <summary>
    /// SmartObject Join tables
    /// </summary>
    public JoinTableCollection JoinTables
    {
      get { return _sojointables; }
      set { _sojointables = value; }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// After Dispose, Names returns null, and the join table collection is disposed but still
    /// referenced. OrderBy is left untouched.
    /// </summary>
    public void Dispose()
    {
      // Release resources
      _sql = String.Empty;
      _filterxml = String.Empty;
      if (_names != null)
      {
        _names.Clear();
        _names = null;
      }
      if (_sojointables != null)
      {
        _sojointables.Dispose();
      }
    }

    /// <summary>
    /// Empties the aliases and join tables but keeps the instances, so the object can be reused.
    /// SQL, FilterXML and OrderBy keep their values. After Dispose, the null check skips the
    /// aliases.
    /// </summary>
    internal void Clear()
    {
      if (_names != null)
      {
        _names.Clear();
      }
      if (_sojointables != null)
      {
        _sojointables.Clear();
      }
    }

    #endregion Methods
  }
}
