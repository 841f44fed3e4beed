namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  /// <summary>
  /// Handle <see cref="ServiceProperty">ServiceProperty</see> creation
  /// Should be used along with <see cref="IFieldServicePropertyBuilder">IFieldServicePropertyBuilder</see>
  /// </summary>
  internal class FieldServicePropertyCreationInfo
  {
    /// <summary>
    /// Service configuration passed to every builder through this holder.
    /// </summary>
    internal Configuration ServiceSettings { get; private set; }

    public FieldServicePropertyCreationInfo(Configuration serviceSettings)
    {
      ServiceSettings = serviceSettings;
    }
  }
}
