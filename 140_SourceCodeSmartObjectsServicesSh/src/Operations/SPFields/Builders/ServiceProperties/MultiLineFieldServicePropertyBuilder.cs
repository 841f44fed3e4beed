/*
 * Builds the service property for a multi-line text field. It copies four settings from the field
 * into service properties on the base property: append-only, unique values, rich text and line
 * count.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class MultiLineFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal MultiLineFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      Property property = base.Create();

      bool appendOnly = K2Field.GetProperty<bool>(SharePointField.MultiLineAppendOnly);
      bool enforceUniqueValues = K2Field.GetProperty<bool>(SharePointField.EnforceUniqueValues);
      bool richText = K2Field.GetProperty<bool>(SharePointField.MultiLineRichText);
      int numberOfLines = K2Field.GetProperty<int>(SharePointField.MultiLineNumberOfLines);

      // All four entries are added unconditionally under fixed key names, in an order that differs
      // from the reads above.
      property.MetaData.ServiceProperties.Add("AppendOnly", appendOnly);
      property.MetaData.ServiceProperties.Add("EnforceUniqueValues", enforceUniqueValues);
      property.MetaData.ServiceProperties.Add("NumberOfLines", numberOfLines);
      property.MetaData.ServiceProperties.Add("RichText", richText);
      return property;
    }
  }
}
