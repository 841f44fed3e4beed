/*
 * Builds the service property for a file field. It shows the field's type string as the display
 * name and sets its 'typeasstring' service property to 'File'.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class FileFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal FileFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      // Starts from the base property; only the display name and one service property are changed
      // below.
      var property = base.Create();
      
      // --- Get the type to assign it to DisplayName
      string typeAsString = K2Field.GetProperty<string>(SharePointField.TypeAsString);

      // --- Assign
      property.MetaData.DisplayName = typeAsString;

      // --- Force typeasstring
      property.MetaData.ServiceProperties["typeasstring"] = "File";

      return property;
    }
  }
}
