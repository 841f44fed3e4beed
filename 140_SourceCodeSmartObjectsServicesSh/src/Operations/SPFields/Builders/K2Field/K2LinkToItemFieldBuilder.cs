/*
 * Supplies a read-only LinkToItem field of type Link that is built entirely in code. Only its
 * title depends on the naming option held in K2FieldCreationInfo.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
  internal class K2LinkToItemFieldBuilder : K2FieldBuilderBase
  {
    /// <summary>
    /// No source field is needed because Create never uses the base copy.
    /// </summary>
    internal K2LinkToItemFieldBuilder(K2FieldCreationInfo k2FieldCreationInfo)
      : base(null, k2FieldCreationInfo)
    { }

    public override IList<IK2Field> Create()
    {
      return new List<IK2Field>
      {
        BuildLinkToItemField(K2FieldCreationInfo.UseInternalFieldNames)
      };
    }

    /// <summary>
    /// With internal names the title is LinkToItem, otherwise it is Link to Item. The internal,
    /// static and entity names stay LinkToItem either way, and each call assigns a new Guid.
    /// </summary>
    private static IK2Field BuildLinkToItemField(bool useInternalFieldNames)
    {
      SourceCode.SmartObjects.Services.SharePoint15.Common.Models.K2Field k2Field = new();
      k2Field.SetProperty(Constants.SharePointField.Id, Guid.NewGuid());
      k2Field.SetProperty(Constants.SharePointField.Title, useInternalFieldNames ? "LinkToItem" : "Link to Item");
      k2Field.SetProperty(Constants.SharePointField.InternalName, "LinkToItem");
      k2Field.SetProperty(Constants.SharePointField.StaticName, "LinkToItem");
      k2Field.SetProperty(Constants.SharePointField.EntityPropertyName, "LinkToItem");
      k2Field.SetProperty(Constants.K2Fields.ServiceDefinedField, true);
      k2Field.SetProperty(Constants.SharePointField.TypeAsString, "Link");
      // Marked read-only, unlike the Folder and LinkFilename fields, which are set writable.
      k2Field.SetProperty(Constants.SharePointField.ReadOnlyField, true);
      k2Field.SetProperty(Constants.SharePointField.Required, false);
      k2Field.SetProperty(Constants.SharePointField.Hidden, false);
      k2Field.SetProperty(Constants.SharePointField.Sealed, false);
      k2Field.SetProperty(Constants.SharePointField.DefaultValue, String.Empty);
      return k2Field;
    }
  }
}
