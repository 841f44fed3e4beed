/*
 * Builds the service property for a date/time field by adding its display format and unique-value
 * flag to the base property. A friendly display format is added as well when the field carries
 * one.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class DateTimeFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal DateTimeFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      Property property = base.Create();

      // --- The display format
      string displayFormat = K2Field.GetProperty<string>(SharePointField.DisplayFormat);

      // --- The enforce unique values attribute
      bool enforceUniqueValues = K2Field.GetProperty<bool>(SharePointField.EnforceUniqueValues);

      // --- Build and add the service properties
      property.MetaData.ServiceProperties.Add("DisplayFormat", displayFormat);
      property.MetaData.ServiceProperties.Add("EnforceUniqueValues", enforceUniqueValues);
      string friendlyDisplayFormat;
      // Unlike the two entries above, FriendlyDisplayFormat is optional: if TryGetProperty fails,
      // no key is added at all.
      if (K2Field.TryGetProperty(SharePointField.FriendlyDisplayFormat, out friendlyDisplayFormat))
      {
        property.MetaData.ServiceProperties.Add("FriendlyDisplayFormat", friendlyDisplayFormat);
      }

      return property;
    }
  }
}
