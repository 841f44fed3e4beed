namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  ///   Workflow extender, access to the runtime object for the configuration of the runtime object
  /// </summary>
  public interface IExtender : IRequireReferences
  {
    /// <summary>
    /// Name of the extender to display in the namespace
    /// </summary>
    string Name
    {
      get;
    }

    /// <summary>
    ///   Configuration-data
    /// </summary>
    string MetaData
    {
      // Configuration data is the settable string here. Runtime data comes from GetRuntimeData
      // instead of a stored property.
      get;
      set;
    }

    /// <summary>
    ///   Gets the runtime data.
    /// </summary>
    string GetRuntimeData();

    /// <summary>
    ///   Gets a value indicating whether this instance requires a compilition.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance requires compilition; otherwise, <c>false</c>.
    /// </value>
    bool RequireCompilation
    {
      // Read-only. Callers cannot switch compilation on or off through this interface.
      get;
    }
  }
}
