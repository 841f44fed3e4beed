using System;
using SourceCode.Designer.Client;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using WF = SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using DEP = SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SmartWizards
{
  /// <summary>
  /// Converts a designer smart wizard step into a JalteTecWizardEvent and back; the wizard id lives
  /// on the shape data, not on the event.
  /// </summary>
  public class SmartWizardEventHandler : EventHandlerBase
  {
    #region Constructors

    public SmartWizardEventHandler() { }

    public SmartWizardEventHandler(DEP::ComponentController controller) : base(controller) { }

    public SmartWizardEventHandler(DEP::ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView) { }

    #endregion

    #region Deployment

    /// <summary>
    /// Deploys the EventItem to the specified target object.
    /// </summary>
    /// <returns>The deployed EventItem</returns>
    /// <remarks>
    /// The Model Object is used to find the appropriate Handler to handle this Deployment step.
    /// The passed reference is used to populate / use any existing objects inside the specified model object.
    /// </remarks>
    public override T Deploy<T>(Object modelObject) => (T)Deploy(Controller, modelObject as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.SmartWizardEvent);

    /// <summary>
    /// Throws on a null controller or model; a model with no configuration still deploys, just
    /// without an event item.
    /// </summary>
    internal Object Deploy(DEP::ComponentController controller, WF.Process.K2Process.Events.SmartWizard.SmartWizardEvent modelSmartWizardEvent)
    {
      if (controller == null)
        throw new ArgumentNullException(nameof(controller));
      if (modelSmartWizardEvent == null)
        throw new ArgumentNullException(nameof(modelSmartWizardEvent));

      var eventItemHandler = new SmartWizardEventItemHandler(controller, ShapesView, null);

      // The wizard definition is always marked Complete on deploy, whatever state the designer
      // model held.
      var activityEvent = new JalteTecWizardEvent {
        WizardDefinition = new JalteTecWizardWizardDefinition {
          Status = WizardStatus.Complete
        },
        Name = modelSmartWizardEvent.systemName,
        DisplayName = modelSmartWizardEvent.title
      };

      SetActivityEventDescription(activityEvent, modelSmartWizardEvent);

      // Without a configuration the event is left with no EventItem, so Load will find no
      // definition JSON and return null for it.
      if (modelSmartWizardEvent.configuration != null)
        activityEvent.EventItem = eventItemHandler.Deploy<JalteTecWizardEventItem>(modelSmartWizardEvent);

      // The wizard id is kept only in the shape data, so with no ShapesView it is not saved and
      // Load leaves wizardId unset.
      if (ShapesView != null)
      {
        var svi = ShapesView.AddShapeViewItem("SmartWizardEvent", activityEvent, modelSmartWizardEvent.internalId);
        if (svi != null)
        {
          ShapeSmartWizardEventItem datas = new ShapeSmartWizardEventItem() {
            WizardId = modelSmartWizardEvent.wizardId
          };
          svi.ShapeEventItemData = datas;
        }
      }

      return activityEvent;
    }

    /// <summary>
    /// Returns null for any other object type, and also when no configuration can be built from the
    /// event item, even if a wizard definition was parsed.
    /// </summary>
    protected override Object Load(PersistableObject persistableObject)
    {
      if (persistableObject is JalteTecWizardEvent swEvent)
      {
        var result = new WF.Process.K2Process.Events.SmartWizard.SmartWizardEvent();

        // set wizard id from the shape
        if (MappedViewItem != null)
        {
          if (MappedViewItem is ShapeViewItem shape)
          {
            if (shape.ShapeEventItemData is ShapeSmartWizardEventItem shapeSWI)
              result.wizardId = shapeSWI.WizardId;
          }
        }

        // load from event item
        var smartWizard = swEvent.EventItem as JalteTecWizardEventItem;
        // Blank or whitespace JSON is skipped, so wizardDefinition stays unset rather than failing
        // to parse.
        if (smartWizard != null && !string.IsNullOrWhiteSpace(smartWizard.SmartWizardDefinitionJson))
        {
          dynamic swDef = BeltaTiaManagementClient.ParseJSON(smartWizard.SmartWizardDefinitionJson);

          // load wizard definition
          if (swDef != null)
          {
            result.wizardDefinition = new WF.SmartWizards.SmartWizardDefinition(Controller, result, swDef);
          }
        }

        var config = CreateModelObject<WF.Process.K2Process.Events.SmartWizard.SmartWizardConfiguration>(swEvent.EventItem, ShapesView, null);
        if (config != null)
        {
          result.configuration = config;
          return result;
        }
      }

      return null;
    }

    #endregion Deployment

  }
}
