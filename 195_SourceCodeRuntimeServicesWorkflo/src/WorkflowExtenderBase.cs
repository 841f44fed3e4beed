/*
 * Supplies the common base type for workflow persistable-object extenders, and two static
 * conversions that subclasses use. ToValueRef coerces a CLR value into a ValueRef typed by a
 * ComponentModel DataType. ConvertFromWorkflowType maps a workflow field type name to a TypeRef.
 * The type chain puts a Workflow Object type above whatever the persistable-object base reports,
 * and subclasses such as the event extender stack further types on top.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Configuration;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow
{
  public abstract class WorkflowExtenderBase : PoExtenderBase
  {
    #region Protected

    protected override TypeRef CreateBaseType()
    {
      return new TypeRef("Object", "urn:SourceCode/Workflow", base.CreateBaseType());
    }

    #endregion Protected

    #region ToValueRef

    /// <summary>
    /// Converts an CLR object in to a Value Reference specifying a specific type.
    /// </summary>
    protected static ValueRef ToValueRef(object value, TypeRef targetType)
    {
      if (targetType == null)
      {
        throw new ArgumentNullException("targetType");
      }
      // Only types in the ComponentModel namespace name a DataType, so any other namespace is
      // rejected before the name is parsed.
      if (targetType.Namespace != "urn:SourceCode/ComponentModel")
      {
        throw new ArgumentOutOfRangeException("targetType");
      }
      DataType type;
      try
      {
        // Parsing ignores case, so a type named "int32" resolves to DataType.Int32; an unknown
        // name throws and is rethrown as out-of-range.
        type = (DataType)Enum.Parse(typeof(DataType), targetType.Name, true);
      }
      catch
      {
        throw new ArgumentOutOfRangeException("targetType");
      }
      // A null value returns before the switch with only the parsed type, so it succeeds even for
      // DataTypes that the switch would reject.
      if (value == null)
      {
        return new ValueRef(type, null);
      }
      // Each DataType is coerced to one CLR type through PoConvert. Date and DateTime both become
      // DateTime, Time becomes TimeSpan, and String, Html and Xml all become string, while the
      // ValueRef keeps the distinct DataType.
      switch (type)
      {
        case DataType.BinaryData:
          value = PoConvert.ChangeType(value, typeof(byte[]));
          break;
        case DataType.Boolean:
          value = PoConvert.ChangeType(value, typeof(bool));
          break;
        case DataType.DateTime:
        case DataType.Date:
          value = PoConvert.ChangeType(value, typeof(DateTime));
          break;
        case DataType.Time:
          value = PoConvert.ChangeType(value, typeof(TimeSpan));
          break;
        case DataType.Decimal:
          value = PoConvert.ChangeType(value, typeof(decimal));
          break;
        case DataType.Double:
          value = PoConvert.ChangeType(value, typeof(double));
          break;
        case DataType.Guid:
          value = PoConvert.ChangeType(value, typeof(Guid));
          break;
        case DataType.Int16:
          value = PoConvert.ChangeType(value, typeof(short));
          break;
        case DataType.Int32:
          value = PoConvert.ChangeType(value, typeof(int));
          break;
        case DataType.Int64:
          value = PoConvert.ChangeType(value, typeof(long));
          break;
        case DataType.UInt16:
          value = PoConvert.ChangeType(value, typeof(ushort));
          break;
        case DataType.UInt32:
          value = PoConvert.ChangeType(value, typeof(uint));
          break;
        case DataType.UInt64:
          value = PoConvert.ChangeType(value, typeof(ulong));
          break;
        case DataType.Char:
          value = PoConvert.ChangeType(value, typeof(char));
          break;
        case DataType.SByte:
          value = PoConvert.ChangeType(value, typeof(sbyte));
          break;
        case DataType.Byte:
          value = PoConvert.ChangeType(value, typeof(byte));
          break;
        case DataType.String:
        case DataType.Html:
        case DataType.Xml:
          value = PoConvert.ChangeType(value, typeof(string));
          break;
        default:
          // A DataType that parsed but has no case above reaches this point only with a non-null
          // value.
          throw new ArgumentOutOfRangeException("targetType");
      }
      return new ValueRef(type, value);
    }

    #endregion ToValueRef

    #region Convert Workflow Type to ComponentModel Enumeration

    /// <summary>
    /// Converts string enumeration from the k2 process into .net DataType enum object.
    /// </summary>
    protected internal static TypeRef ConvertFromWorkflowType(string workflowType)
    {
      // Null or empty input returns null, as does any name not listed below, so callers must
      // handle a null TypeRef.
      if (string.IsNullOrEmpty(workflowType)) return null;
      // Matching ignores case through ToLower: "DateTime" and "date" both give DataType.DateTime,
      // and "YesNo" gives Boolean.
      switch (workflowType.ToLower())
      {
        case "integer": return new TypeRef(DataType.Int32);
        case "float": return new TypeRef(DataType.Double);
        case "double": return new TypeRef(DataType.Decimal);
        case "long": return new TypeRef(DataType.Int64);
        case "binary": return new TypeRef(DataType.BinaryData);
        case "xml": return new TypeRef(DataType.Xml);
        case "decimal": return new TypeRef(DataType.Decimal);
        case "string":
        case "text":
        case "memo": return new TypeRef(DataType.String);
        case "autonumber": return new TypeRef(DataType.Int64);
        case "date":
        case "datetime": return new TypeRef(DataType.DateTime);
        case "time": return new TypeRef(DataType.Time);
        case "number": return new TypeRef(DataType.Int64);
        case "guid":
        case "autoguid": return new TypeRef(DataType.Guid);
        case "yesno":
        case "boolean": return new TypeRef(DataType.Boolean);
        case "image":
        case "file": return new TypeRef(DataType.BinaryData);
        case "multivalue":
        case "hyperlink": return new TypeRef(DataType.Xml);
        default: return null;
      }
    }

    #endregion Convert Workflow Type to ComponentModel Enumeration
  }
}
