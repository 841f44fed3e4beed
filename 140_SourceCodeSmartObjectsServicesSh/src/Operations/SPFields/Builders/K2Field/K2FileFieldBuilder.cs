/*
 * Turns a file field into up to two fields: a retyped copy of the source field and a second copy
 * reshaped into a LinkFilename name field. Which of the two are returned depends on the current
 * content type Id and on whether CreatedFields already holds a LinkFilename field. The result can
 * therefore hold zero, one or two fields.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field
{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
  internal class K2FileFieldBuilder : K2FieldBuilderBase
  {
    internal K2FileFieldBuilder(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
      : base(k2Field, k2FieldCreationInfo)
    { }

    public override IList<IK2Field> Create()
    {
      IK2Field field = base.Create().FirstOrDefault();
      if (field == null)
      {
        return null;
      }
      
      IList<IK2Field> k2fields = new List<IK2Field>();

      string typeAsString;
      // Document libraries get the type Document and other lists get File. When internal names are
      // in use, the field's InternalName becomes its type instead.
      if (K2FieldCreationInfo.K2List != null && K2FieldCreationInfo.K2List.GetProperty<int>("BaseType") == (int)Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
      {
        typeAsString = K2FieldCreationInfo.UseInternalFieldNames ? field.GetProperty<string>("InternalName") : "Document";
      }
      else
      {
        typeAsString = K2FieldCreationInfo.UseInternalFieldNames ? field.GetProperty<string>("InternalName") : "File";
      }
      field.SetProperty(Constants.SharePointField.TypeAsString, typeAsString);

      // Create link field
      IK2Field linkedField = base.Create().FirstOrDefault();
      if (linkedField != null)
      {
        AdjustFieldPropertiesForServiceDefinedField(linkedField, K2FieldCreationInfo.UseInternalFieldNames);

        // Create the property of the field
        if (K2FieldCreationInfo.CurrentContentType != null && K2FieldCreationInfo.CurrentContentType.GetProperty<string>("Id").StartsWith("0x0120"))
        {
          linkedField.SetProperty(Constants.SharePointField.Required, field.GetProperty<bool>("Required"));
        }
        else
        {
          k2fields.Add(field);
        }

        // Skips the link field when CreatedFields already has one with internal name LinkFilename,
        // so a second one is not added.
        if (!K2FieldCreationInfo.CreatedFields.FieldExistsInCollection(Constants.SharePointField.InternalName, "LinkFilename"))
        {
          k2fields.Add(linkedField);
        }
      }

      return k2fields;
    }

    #region Public Methods

    /// <summary>
    /// Overwrites the names, title, type and flags of the given field in place. The title is
    /// LinkFilename, or Name when internal names are off.
    /// </summary>
    public static void AdjustFieldPropertiesForServiceDefinedField(IK2Field k2Field, bool useInternalFieldNames)
    {
      k2Field.SetProperty(Constants.SharePointField.StaticName, "LinkFilename");
      k2Field.SetProperty(Constants.SharePointField.EntityPropertyName, "LinkFilename");
      k2Field.SetProperty(Constants.SharePointField.InternalName, "LinkFilename");
      k2Field.SetProperty(Constants.SharePointField.Title, useInternalFieldNames ? "LinkFilename" : "Name");
      k2Field.SetProperty(Constants.SharePointField.ReadOnlyField, false);
      k2Field.SetProperty(Constants.SharePointField.Required, false);
      k2Field.SetProperty(Constants.K2Fields.ServiceDefinedField, true);
      k2Field.SetProperty(Constants.SharePointField.TypeAsString, "LinkFilename");
      k2Field.SetProperty(Constants.SharePointField.MaxLength, 255);
    }

    #endregion
  }
}
