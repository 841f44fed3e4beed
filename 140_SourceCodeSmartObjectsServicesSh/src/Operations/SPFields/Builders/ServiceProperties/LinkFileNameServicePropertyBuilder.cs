using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  /// <summary>
  /// This is a SharePoint field which is renamed to "Link filename" in SharePoint UI
  /// From a SO point of view, it should be treated as string and not hyperlink
  /// </summary>
  internal class LinkFileNameServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal LinkFileNameServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      Property property = base.Create();

      // Maps to the file leaf name and forces a text string, overriding the hyperlink typing from
      // the base.
      property.MetaData.ServiceProperties["entitypropertyname"] = SharePointField.FileLeafRef;
      property.MetaData.ServiceProperties["typeasstring"] = "Text";
      property.Type = "System.String";
      property.MetaData.DisplayName = K2Field.GetProperty<string>(SharePointField.Title);

      return property;
    }
  }
}
