using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  /// <summary>
  /// This is a SharePoint field which is renamed to "Link to item" in SharePoint UI
  /// From a SO point of view, it is a nothing...
  /// </summary>
  internal class LinkToItemFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal LinkToItemFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      Property property = base.Create();

      // Do not try to Update, Reverify dependencies 
      property.MetaData.ServiceProperties["hassourcefield"] = false;

      // SharePoint ALWAYS includes this field in the item Reference, see GetItemReference;
      if (property.MetaData.ServiceProperties.Contains("entitypropertyname"))
      {
        property.MetaData.ServiceProperties["entitypropertyname"] = string.Empty;
      }

      return property;
    }
  }
}
