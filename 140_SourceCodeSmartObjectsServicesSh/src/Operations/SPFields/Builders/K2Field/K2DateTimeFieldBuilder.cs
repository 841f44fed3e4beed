/*
 * Copies a date-time field and translates its numeric DisplayFormat and FriendlyDisplayFormat
 * properties into the string values stored under the SharePointField constants.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
  internal class K2DateTimeFieldBuilder : K2FieldBuilderBase
  {
    internal K2DateTimeFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
      : base(k2Field, k2FieldCreationInfo)
    { }
    
    public override IList<IK2Field> Create()
    {
      // Get the base field
      IK2Field field = base.Create().FirstOrDefault();
      // Returns null, not an empty list, when the base yields no copy.
      if (field == null)
      {
        return null;
      }

      // Only 0 maps to dateonly; every other number, such as 1, maps to datetime.
      string displayFormat = field.GetProperty<int>("DisplayFormat") == 0 ? "dateonly" : "datetime";
      field.SetProperty(Constants.SharePointField.DisplayFormat, displayFormat);

      // Zero and one (disabled) map to "standard" and any other value maps to "friendly".
      int friendlyFormatValue = field.GetProperty<int>("FriendlyDisplayFormat");
      // For example, a stored value of 2 yields friendly, while 1 yields standard.
      string friendlyDisplayFormat = friendlyFormatValue == 0 || friendlyFormatValue == 1 ? "standard" : "friendly";
      field.SetProperty(Constants.SharePointField.FriendlyDisplayFormat, friendlyDisplayFormat);

      return new List<IK2Field>
      {
        field
      };
    }
  }
}
