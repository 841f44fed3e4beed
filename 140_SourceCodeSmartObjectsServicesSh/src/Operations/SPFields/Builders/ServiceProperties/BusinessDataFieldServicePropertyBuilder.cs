/*
 * Builds the service property for a business data field. It takes the base property and adds a
 * 'relatedfieldinternalname' service property, read from the field's related static name. It then
 * calls ChangeInternalValuePropertyType on the result.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class BusinessDataFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal BusinessDataFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
			Property property = base.Create();

      // --- Attributes specific to the this type.
      property.MetaData.ServiceProperties.Add("relatedfieldinternalname", 
        K2Field.GetProperty<string>(SharePointField.RelatedFieldWssStaticName));

			// Called after base.Create has filled the property and the entry above is added, so it
			// acts on the finished property.
			property.ChangeInternalValuePropertyType();

      return property;
    }
  }
}
