/*
 * Holds the settings shared by the field builders, together with the base builder that the
 * type-specific builders extend. K2FieldCreationInfo carries the context, naming and hidden-field
 * options, the list and the current content type. It also carries a CreatedFields collection that
 * builders can check before adding a field. K2FieldBuilderBase.Create returns a one-item list
 * holding a DeepCopyObject copy of the source field, which subclasses then adjust.
 * CreateValueFieldFromK2Field derives an extra Text field from a copy, giving it a Value suffix
 * and keeping its original type.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field

{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
  public class K2FieldCreationInfo
  {
    public Context Context { get; private set; }
    public bool UseInternalFieldNames { get; private set; }
    public bool ParseLookupFieldValues { get; private set; }
    public bool ContentTypeFieldReadOnly { get; private set; }
    public bool IncludeHiddenLibraryFields { get; private set; }
    public bool IncludeHiddenListFields { get; private set; }
    /// <summary>
    /// Starts empty and is settable; K2FileFieldBuilder checks it for a field with internal name
    /// LinkFilename before adding its own.
    /// </summary>
    public List<IK2Field> CreatedFields { get; set; }

    public IK2List K2List { get; private set; }
    public IK2ContentType CurrentContentType { get; private set; }
    public ILogger Logger { get; private set; }

    public string TypeAsString { get; set; }

    /// <summary>
    /// Chains to the private constructor for every other setting and only then sets
    /// CurrentContentType.
    /// </summary>
    public K2FieldCreationInfo(
        Context context,
        bool useInternalFieldNames,
        bool parseLookupFieldValues,
        IK2List k2List,
        IK2ContentType currentContentType,
        ILogger logger,
        bool includeHiddenLibraryFields,
        bool includeHiddenListFields)

        : this(context,
             useInternalFieldNames,
             parseLookupFieldValues,
             k2List,
             logger,
             includeHiddenLibraryFields,
             includeHiddenListFields)
    {
      CurrentContentType = currentContentType;
    }

    private K2FieldCreationInfo(
        Context context,
        bool useInternalFieldNames,
        bool parseLookupFieldValues,
        IK2List k2List,
        ILogger logger,
        bool includeHiddenLibraryFields,
        bool includeHiddenListFields)
    {
      Logger = logger;

      Context = context;
      IncludeHiddenLibraryFields = includeHiddenLibraryFields;
      IncludeHiddenListFields = includeHiddenListFields;
      UseInternalFieldNames = useInternalFieldNames;
      ParseLookupFieldValues = parseLookupFieldValues;
      K2List = k2List;
      CreatedFields = new();
      // Mirrors the list's ContentTypesEnabled property, so the value is read from k2List at
      // construction time.
      ContentTypeFieldReadOnly = k2List.GetProperty<bool>(Constants.SharePointList.ContentTypesEnabled);
    }
  }

  internal class K2FieldBuilderBase : IK2FieldBuilder<IList<IK2Field>>
  {
    private readonly IK2Field _k2Field;
    internal K2FieldCreationInfo K2FieldCreationInfo { get; private set; }

    internal K2FieldBuilderBase(IK2Field k2Field, K2FieldCreationInfo k2FieldCreationInfo)
    {
      _k2Field = k2Field;
      K2FieldCreationInfo = k2FieldCreationInfo;
    }

    /// <summary>
    /// Each call asks DeepCopyObject for a new copy of _k2Field, so overrides edit the returned
    /// object instead of _k2Field. K2FileFieldBuilder calls this twice to get two separate fields.
    /// </summary>
    public virtual IList<IK2Field> Create()
    {
      // Auto-create the field
      IK2Field k2Field = (IK2Field)((SharePoint15.Common.Interfaces.IDeepCopyable)_k2Field).DeepCopyObject();
      // Create
      return new List<IK2Field>
      {
        k2Field
      };
    }

    internal static IK2Field CreateValueFieldFromK2Field(IK2Field k2Field, bool useInternalFieldNames)
    {
      IK2Field valueField = (IK2Field)((SharePoint15.Common.Interfaces.IDeepCopyable)k2Field).DeepCopyObject();

      // With internal name Price, useInternalFieldNames true gives title and internal name
      // Price_Value. False gives the title "<title> (Value)" and internal name Price_Value.
      ConvertToDefinedK2Field(valueField, " (Value)", "_Value", "Text", useInternalFieldNames);

      // Set max length to the default size.
      valueField.SetProperty(Constants.SharePointField.MaxLength, 255);

      return valueField;
    }

    private static void ConvertToDefinedK2Field(IK2Field k2Field, string titlePostfix, string internalNamePostfix, string typeAsString, bool useInternalFieldNames)
    {
      string title = string.Empty;
      // Read before any rename, so both new names extend the original internal name.
      string internalName = k2Field.GetProperty<string>(Constants.SharePointField.InternalName);

      if (useInternalFieldNames)
      {
        k2Field.SetProperty(Constants.SharePointField.Title, $"{internalName}{internalNamePostfix}");
      }
      else
      {
        title = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.K2Field.GetFieldTitle(k2Field);
        k2Field.SetProperty(Constants.SharePointField.Title, $"{title}{titlePostfix}");
      }

      k2Field.SetProperty(Constants.SharePointField.InternalName, $"{internalName}{internalNamePostfix}");

      // keep the original type
      string originalTypeAsString = k2Field.GetProperty<string>(Constants.SharePointField.TypeAsString);
      k2Field.SetProperty(Constants.K2Fields.OriginalTypeAsString, originalTypeAsString);

      // Override the type
      k2Field.SetProperty(Constants.SharePointField.TypeAsString, typeAsString);
      k2Field.SetProperty($"{Constants.K2Fields.ServiceDefinedField}", true);
    }
  }
}
