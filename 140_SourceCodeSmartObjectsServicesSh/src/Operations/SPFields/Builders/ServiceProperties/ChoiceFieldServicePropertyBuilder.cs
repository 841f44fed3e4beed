/*
 * Builds the service property for a choice field. It reads three settings from the field: whether
 * free-text entries are allowed, whether values must be unique, and the edit format. Each is added
 * under its own service property key.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class ChoiceFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal ChoiceFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      Property property = base.Create();

      bool fillInChoice = K2Field.GetProperty<bool>(SharePointField.FillInChoice);
      bool enforceUniqueValues = K2Field.GetProperty<bool>(SharePointField.EnforceUniqueValues);
      string editFormat = K2Field.GetProperty<string>(SharePointField.EditFormat);
      
      // All three entries are added unconditionally, each from its GetProperty read above.
      property.MetaData.ServiceProperties.Add("FillInChoice", fillInChoice);
      property.MetaData.ServiceProperties.Add("EnforceUniqueValues", enforceUniqueValues);
      property.MetaData.ServiceProperties.Add("EditFormat", editFormat);

      return property;
    }
  }
}
