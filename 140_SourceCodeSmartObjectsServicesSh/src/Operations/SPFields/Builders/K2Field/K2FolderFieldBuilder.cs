/*
 * Builds a Folder field from scratch rather than from a SharePoint field. Every property is set in
 * code, so the base builder gets no source field and this Create does not call the base copy.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
  internal class K2FolderFieldBuilder : K2FieldBuilderBase
  {
    /// <summary>
    /// Passes null as the source field because Create below builds the field itself.
    /// </summary>
    internal K2FolderFieldBuilder(K2FieldCreationInfo k2FieldCreationInfo)
      : base(null,  k2FieldCreationInfo)
    { }

    public override IList<IK2Field> Create()
    {
      // Always returns exactly one newly built field.
      return new List<IK2Field>
      {
        CreateK2FolderField()
      };
    }

    /// <summary>
    /// Each call assigns a new Guid, so two builds produce fields with different Ids. The field is
    /// writable, visible and optional, with empty strings for validation, default value and
    /// description.
    /// </summary>
    private static IK2Field CreateK2FolderField()
    {
      SourceCode.SmartObjects.Services.SharePoint15.Common.Models.K2Field field = new();
      field.SetProperty(Constants.SharePointField.Id, Guid.NewGuid());
      field.SetProperty(Constants.SharePointField.Title, "Folder");
      field.SetProperty(Constants.SharePointField.InternalName, "Folder");
      field.SetProperty(Constants.SharePointField.StaticName, "Folder");
      field.SetProperty(Constants.K2Fields.ServiceDefinedField, true);
      field.SetProperty(Constants.SharePointField.TypeAsString, "Folder");
      field.SetProperty(Constants.SharePointField.ReadOnlyField, false);
      field.SetProperty(Constants.SharePointField.Hidden, false);
      field.SetProperty(Constants.SharePointField.Sealed, false);
      field.SetProperty(Constants.SharePointField.EntityPropertyName, String.Empty);
      field.SetProperty(Constants.SharePointField.Required, false);
      field.SetProperty(Constants.SharePointField.ValidationFormula, String.Empty);
      field.SetProperty(Constants.SharePointField.ValidationMessage, String.Empty);
      field.SetProperty(Constants.SharePointField.DefaultValue, String.Empty);
      field.SetProperty(Constants.SharePointField.Description, String.Empty);
      return field;
    }
  }
}
