/*
 * Turns a client-model data field into an authoring XmlField for deployment. The generic Deploy
 * casts the model object and hands it, with the handler's Controller, to the internal Deploy. That
 * method checks both arguments and copies the descriptive flags, the string value as XML content
 * and the schema onto a new XmlField. Load returns null for every input, so this handler builds no
 * model object from a persisted field.
 */
namespace SourceCode.WebDesigner.Deployment.K2Process.DataFields
{
 using System;
 using SourceCode.Framework;
 using SourceCode.Framework.Design;
 using SourceCode.WebDesigner.Deployment;
 using SourceCode.Workflow.Authoring;
 using SourceCode.Workflow.Design;
 using ClientModelDataField = WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField;

 public class XmlFieldHandler : HandlerBase
 {
  #region Constructors and Destructors

  public XmlFieldHandler()
  {
  }

  public XmlFieldHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller)
   : base(controller)
  {
  }

  public XmlFieldHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
   : base(controller, view, processView)
  {
  }

  #endregion

  #region Public Methods

  /// <summary>
  /// An object that is not a client-model data field arrives as null and makes Deploy throw
  /// ArgumentNullException.
  /// </summary>
  public override T Deploy<T>(object modelObject)
  {
   return (T)this.Deploy(Controller, modelObject as ClientModelDataField);
  }

  #endregion

  #region Methods

  internal object Deploy(WebDesigner.Framework.ObjectModel.Core.ComponentController controller, ClientModelDataField modelItem)
  {
   if (controller == null)
    throw new ArgumentNullException("controller");

   if (modelItem == null)
    throw new ArgumentNullException("modelItem");

   // Scope is always Activity here, whatever scope the model item holds.
   SourceCode.Workflow.Authoring.XmlField xmlField = new SourceCode.Workflow.Authoring.XmlField
   {
    Scope = FieldScope.Activity
   };
   xmlField.Description = modelItem.description;
   xmlField.Name = modelItem.title;
   xmlField.Hidden = modelItem.hidden;
   xmlField.OnDemand = modelItem.onDemand;
   xmlField.Audit = modelItem.audit;
   // Log takes the model's shared flag, whereas DataFieldHandler puts shared into Locked.
   xmlField.Log = modelItem.shared;
   // The XML content comes from stringValue; the model's type and empty-value settings are not
   // read.
   xmlField.Value = modelItem.stringValue;
   xmlField.SchemaURI = modelItem.schema;

   return xmlField;
  }

  protected override object Load(PersistableObject persistableObject)
  {
   return null;
  }

  #endregion
 }
}
