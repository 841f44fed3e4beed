/*
 * Names the kinds of SmartObject definitions, properties, methods, associations, mappings and
 * modes that the SmartObject service passes between its data layer and callers. Several enums fix
 * explicit numeric values.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
  public enum SmartObjectDefinitionType
  {
    User,
    LookUp,
    System,
    Composite,
    OutOfBoxReport,
    None,
    Internal,
    WorkflowAnalytics,
  }

  /// <summary>
  /// Passed to IDataService.GetSmartObjectDefinition and GetSmartObjectDefinitions. Direct is 0, so
  /// an uninitialized field of this type reads as Direct.
  /// </summary>
  public enum SmartObjectDefinitionOptions
  {
    Direct = 0,
    Cached = 1
  }

  public enum PropertyDefinitionType
  {
    Text,
    Memo,
    Number,
    Decimal,
    Autonumber,
    YesNo,
    DateTime,
    Image,
    File,
    HyperLink,
    MultiValue,
    XML,
    Guid,
    AutoGuid,

    Date,
    Time,
  }

  public enum MethodDefinitionType
  {
    read,
    create,
    update,
    delete,
    list,
    execute,
  }

  public enum AssociationType
  {
    OneToOne = 0,
    OneToMany = 1,
    ManyToOne = 2,
    ManyToMany = 3
  }

  public enum PropertyMappingType
  {
    None,
    Property,
    Value,
    System,
    Parameter,
  }

  public enum TypeRefType
  {
    SmartProperty,
    SmartMethod,
    SmartMethodParameter
  }

  public enum RequiredType
  {
    Default,
    Required,
    Optional,
  }

  public enum XmlMappingType
  {
    Text,
    XML
  }

  public enum SmartObjectDefinitionMode
  {
    Simple = 0,
    Advanced
  }
}
