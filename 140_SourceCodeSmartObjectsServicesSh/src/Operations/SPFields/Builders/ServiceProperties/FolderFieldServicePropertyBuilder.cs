/*
 * Builds the service property for a folder field, marking it as having no source field and adding
 * an 'IncludeInItemReference' entry.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class FolderFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal FolderFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      var property = base.Create();
      
      // Do not try to update, delete , reverify dependencies
      property.MetaData.ServiceProperties["hassourcefield"] = false;
      // The value is the string 'true', not a boolean like 'hassourcefield' above; it is added
      // with Add, while 'hassourcefield' is set through the indexer.
      property.MetaData.ServiceProperties.Add("IncludeInItemReference", "true");

			return property;
    }
  }
}
