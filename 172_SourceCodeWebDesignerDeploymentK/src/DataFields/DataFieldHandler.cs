/*
 * Converts workflow data fields between the web designer's client model and the authoring model,
 * in both directions. Deploy builds an authoring DataField from a model item. It fills the scope
 * and flags, takes a typed value from GetValue and turns the model type name into an authoring
 * type name. When a ShapesView exists, it parks the designer-only settings on a shape view item
 * keyed by the model's internalId. Load reverses this: it turns the authoring type back into a
 * model type, parses the stored value into the matching model field and restores the designer-only
 * settings from MappedViewItem. The two type-name maps are not mirror images, so a round trip can
 * change a field's type.
 */
namespace SourceCode.WebDesigner.Deployment.K2Process.DataFields
{
 using System;
 using System.Diagnostics;
 using System.Globalization;
 using SourceCode.Framework;
 using SourceCode.Framework.Design;
 using SourceCode.WebDesigner.Deployment;
 using SourceCode.WebDesigner.Deployment.K2Process.Properties;
 using SourceCode.WebDesigner.Framework.ObjectModel.Core;
 using SourceCode.Workflow.Authoring;
 using SourceCode.Workflow.Design;
 using ClientModel = WebDesigner.Framework.ObjectModel;
 using DataFieldScope = WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataFieldScope;
 using DataFieldTypes = WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataFieldTypes;
 using ModelDataField = WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField;

 public class DataFieldHandler : HandlerBase
 {
  #region Constructors and Destructors

  public DataFieldHandler()
  {
  }

  public DataFieldHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller)
   : base(controller)
  {
  }

  public DataFieldHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
   : base(controller, view, processView)
  {
  }

  #endregion

  #region Public Methods

  /// <summary>
  /// The model object is cast with as, so an object of any other type arrives as null and the
  /// overload throws ArgumentNullException for modelItem; the handler's own Controller is passed
  /// on.
  /// </summary>
  public override T Deploy<T>(object modelObject)
  {
   return (T)this.Deploy(Controller, modelObject as ClientModel.Workflow.Process.K2Process.DataField);
  }

  public object Deploy(WebDesigner.Framework.ObjectModel.Core.ComponentController controller, ModelDataField modelItem)
  {
   if (controller == null)
    throw new ArgumentNullException("controller");

   if (modelItem == null)
    throw new ArgumentNullException("modelItem");

   DataField authoringModel = new SourceCode.Workflow.Authoring.DataField();

   // Every scope other than Process, including unrecognised values, is deployed as Activity.
   if (modelItem.scope == DataFieldScope.process)
   {
    authoringModel.Scope = FieldScope.Process;
   }
   else
   {
    authoringModel.Scope = FieldScope.Activity;
   }

   authoringModel.Description = modelItem.description;
   authoringModel.Name = modelItem.title;
   authoringModel.Hidden = modelItem.hidden;
   authoringModel.OnDemand = modelItem.onDemand;
   authoringModel.Audit = modelItem.audit;
   // Locked carries the model's shared flag; Load copies Locked back into shared.
   authoringModel.Locked = modelItem.shared;

   Type objectType = null;
   object value = this.GetValue(modelItem, out objectType);

   authoringModel.Value = value;
   // The model type enum is turned into its name, mapped to an authoring type name and parsed into
   // DataTypes; for example yesNo gives "YESNO", then "Boolean". Any name the map does not list
   // becomes String.
   authoringModel.Type = (DataTypes)Enum.Parse(typeof(DataTypes), this.ReturnDataFieldAuthoringType(modelItem.type.ToString()));

   // The authoring DataField has no place for the system field, control and empty-value flags, so
   // they are stored on a shape view item; without a ShapesView they are not kept.
   if (this.ShapesView != null)
   {
    ShapeViewItem shapeViewItem = ShapesView.AddShapeViewItem("ShapeDataField", authoringModel, modelItem.internalId);

    if (shapeViewItem != null)
    {
     ShapeDataField shapeDataField = new ShapeDataField();

     shapeDataField.SystemField = modelItem.systemField;
     shapeDataField.DataFieldControl = modelItem.dataFieldControl;
     shapeDataField.IsEmptyValue = modelItem.isEmptyValue;
     shapeDataField.ManuallySetEmptyCheckbox = modelItem.manuallySetEmptyCheckbox;

     shapeViewItem.ShapeDataField = shapeDataField;
    }
   }

   return authoringModel;
  }

  /// <summary>
  /// Works in two passes: first a typed empty default is chosen for the field's type, then, unless
  /// isEmptyValue is set, the actual value replaces it. A type with no case leaves the value null
  /// and the out type null; otherwise the out type is the runtime type of the returned value.
  /// </summary>
  public object GetValue(ModelDataField modelDataField, out Type type)
  {
   type = null;
   object value = null;

   #region Show an empty value

   switch (modelDataField.type)
   {
    case DataFieldTypes.@string:
     value = string.Empty;
     break;
    case DataFieldTypes.number:
     value = 0;
     break;
    case DataFieldTypes.@decimal:
     value = decimal.Zero;
     break;
    case DataFieldTypes.yesNo:
     value = false;
     break;
    case DataFieldTypes.dateTime:
     // DateTime.MinValue stands for an empty date, just as 0, decimal zero and false do for the
     // other types.
     value = DateTime.MinValue;
     break;
   }

   #endregion

   // Show actual value
   if (modelDataField.isEmptyValue == false)
   {
    switch (modelDataField.type)
    {
     case DataFieldTypes.@string:
      value = modelDataField.stringValue ?? string.Empty;
      break;
     case DataFieldTypes.number:
      int intValue = 0;
      // numberValue is turned to text and re-parsed as an int, so only whole values in int range
      // pass; for example 12 yields 12, while 12.5 fails the parse and throws with the field's
      // title and value.
      if (int.TryParse(modelDataField.numberValue.ToString(), out intValue))
      {
       value = intValue;
       break;
      }
      else
      {
       throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.unable_to_parse_dataField_value_as_integer, modelDataField.title, modelDataField.numberValue.ToString()));
      }

     case DataFieldTypes.@decimal:
      value = modelDataField.numberValue;
      break;
     case DataFieldTypes.yesNo:
      value = modelDataField.boolValue;
      break;
     case DataFieldTypes.dateTime:
      value = modelDataField.dateTimeValue;
      break;
    }
   }

   if (value != null)
    type = value.GetType();

   return value;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Matching is case-insensitive because of ToUpperInvariant; the result must name a DataTypes
  /// member for Enum.Parse in Deploy to succeed.
  /// </summary>
  private string ReturnDataFieldAuthoringType(string type)
  {
   string authoringType = string.Empty;

   switch (type.ToUpperInvariant())
   {
    case "NUMBER":
     authoringType = "Integer";
     break;
    case "STRING":
     authoringType = "String";
     break;
    case "DECIMAL":
     authoringType = "Decimal";
     break;
    case "YESNO":
     authoringType = "Boolean";
     break;
    case "DATETIME":
     authoringType = "Date";
     break;
    default:
     authoringType = "String";
     break;
   }

   return authoringType;
  }

  /// <summary>
  /// Double, Long and Decimal all collapse into decimal, so a Long field that is loaded and then
  /// deployed again comes out as Decimal.
  /// </summary>
  private string ReturnDataFieldModelType(string type)
  {
   string modelType = string.Empty;

   switch (type.ToUpperInvariant())
   {
    case "INTEGER":
     modelType = "number";
     break;
    case "STRING":
     modelType = "string";
     break;
    case "DOUBLE":
    case "LONG":
    case "DECIMAL":
     modelType = "decimal";
     break;
    case "BOOLEAN":
     modelType = "yesNo";
     break;
    case "DATE":
     modelType = "dateTime";
     break;
    default:
     modelType = "string";
     break;
   }

   return modelType;
  }

  /// <summary>
  /// Only authoring DataField objects are loaded; any other persistable object yields null.
  /// </summary>
  protected override object Load(PersistableObject persistableObject)
  {
   if (persistableObject == null)
    throw new ArgumentNullException("persistableObject");

   if (persistableObject is DataField)
   {
    return this.Load((DataField)persistableObject);
   }

   return null;
  }

  internal object Load(DataField dataField)
  {
   ModelDataField modelDataField = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField();

   modelDataField.description = dataField.Description;
   modelDataField.title = dataField.Name;
   modelDataField.hidden = dataField.Hidden;
   modelDataField.onDemand = dataField.OnDemand;
   modelDataField.audit = dataField.Audit;
   modelDataField.shared = dataField.Locked;

   // Only Process is written; for any other scope the model keeps the scope it had when it was
   // created.
   if (dataField.Scope == FieldScope.Process)
   {
    modelDataField.scope = DataFieldScope.process;
   }

   #region Set Type and Value for dataField ModelObject

   // For example, an authoring Long gives "LONG", which maps to "decimal" and parses to
   // DataFieldTypes.decimal.
   modelDataField.type = (DataFieldTypes)Enum.Parse(typeof(DataFieldTypes), this.ReturnDataFieldModelType(dataField.Type.ToString()));
   switch (modelDataField.type)
   {
    case DataFieldTypes.@decimal:
     decimal modelDecimal;
     // The stored value is turned to text and parsed; if that fails, the error message names the
     // field and the text that failed.
     if (decimal.TryParse(dataField.Value.ToString(), out modelDecimal))
     {
      modelDataField.numberValue = modelDecimal;
     }
     else
     {
      throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.unable_to_parse_dataField_value_as_decimal, dataField.Name, dataField.Value.ToString()));
     }
     break;
    case DataFieldTypes.number:
     int modelInt = 0;

     if (int.TryParse(dataField.Value.ToString(), out modelInt))
     {
      modelDataField.numberValue = modelInt;
     }
     else
     {
      throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resource.unable_to_parse_dataField_value_as_integer, dataField.Name, dataField.Value.ToString()));
     }
     break;
    case DataFieldTypes.@string:
     // These are direct casts, so the stored value must already be a string, bool or DateTime for
     // them to succeed.
     modelDataField.stringValue = (string)dataField.Value;
     break;
    case DataFieldTypes.yesNo:
     modelDataField.boolValue = (bool)dataField.Value;
     break;
    case DataFieldTypes.dateTime:
     modelDataField.dateTimeValue = (DateTime)dataField.Value;
     break;
   }

   #endregion

   // The mapped view item holds the internalId and designer-only settings that Deploy stored; a
   // non-shape item only gives the internalId.
   if (this.MappedViewItem != null)
   {
    modelDataField.internalId = MappedViewItem.InternalId;

    ShapeViewItem shapeViewItem = this.MappedViewItem as ShapeViewItem;
    if (shapeViewItem != null && shapeViewItem.ShapeDataField != null)
    {
     ShapeDataField shapeDataField = shapeViewItem.ShapeDataField;

     modelDataField.systemField = shapeDataField.SystemField;
     modelDataField.dataFieldControl = shapeDataField.DataFieldControl;
     modelDataField.isEmptyValue = shapeDataField.IsEmptyValue;
     modelDataField.manuallySetEmptyCheckbox = shapeDataField.ManuallySetEmptyCheckbox;
    }
   }
   return modelDataField;
  }

  #endregion
 }
}
