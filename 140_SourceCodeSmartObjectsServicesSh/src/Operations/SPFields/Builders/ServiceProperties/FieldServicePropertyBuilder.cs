using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  /// <summary>
  /// Default implementation of IFieldBuilder
  /// Add specific implementation if really needed
  /// </summary>
  internal class FieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    /// <summary>
    /// Adds nothing to the base; used for field kinds with no extra settings.
    /// </summary>
    public FieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }
  }
}
