/*
 * Converts a set-folio step between the web designer model and a DataTransferEvent shape whose
 * single data mapping involves the process folio. Deploy builds the shape with the model's title,
 * system name and description, turns the configuration into a one-entry dictionary with
 * CreateMappingDictionary, and hands that to DataEventItemHandler.BuildDataEventItem to produce
 * the event item. Load reverses the shape into a model: it casts the stored object to Event,
 * copies display name, name and description, sets a fixed wizard id, and fills folioField from the
 * source of the first mapping through GetSourceField and CreateModelObject.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.DataEvent;

using WF = SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using DEP = SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.SetFolio
{
  public class SetFolioEventHandler : EventHandlerBase
  {
    #region Constructors

    public SetFolioEventHandler() { }

    public SetFolioEventHandler(DEP::ComponentController controller) : base(controller) { }

    public SetFolioEventHandler(DEP::ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView) { }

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
    public override T Deploy<T>(Object modelObject) => (T)Deploy(Controller, modelObject as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio);

    /// <summary>
    /// The generic Deploy casts with as, so a model of another type reaches here as null and throws
    /// ArgumentNullException.
    /// </summary>
    public Object Deploy(DEP.ComponentController componentController, SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio modelSetFolio)
    {
      if (componentController == null)
        throw new ArgumentNullException(nameof(componentController));

      if (modelSetFolio == null)
        throw new ArgumentNullException(nameof(modelSetFolio));

      var setFolioEvent = new SourceCode.Workflow.Design.Shapes.DataTransferEvent() {
        DisplayName = modelSetFolio.title,
        Name = modelSetFolio.systemName
      };

      SetActivityEventDescription(setFolioEvent, modelSetFolio);

      // The configuration is cast with as, so a missing configuration or one of another type
      // becomes null and CreateMappingDictionary throws ArgumentNullException; a new
      // DataEventItemHandler is created on each call.
      setFolioEvent.EventItem = new SourceCode.WebDesigner.Deployment.K2Process.Events.Data.DataEventItemHandler().BuildDataEventItem(CreateMappingDictionary(modelSetFolio.configuration as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolioConfiguration));

      return setFolioEvent;
    }

    /// <summary>
    /// Returns exactly one entry, keyed by the authoring field built from folioField, whose value
    /// is a field referring to the process folio.
    /// </summary>
    internal Dictionary<K2Field, K2Field> CreateMappingDictionary(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolioConfiguration modelSetFolioConfiguration)
    {
      if (modelSetFolioConfiguration == null)
        throw new ArgumentNullException(nameof(modelSetFolioConfiguration));

      var target = CreateAuthoringModel<K2Field>(modelSetFolioConfiguration.folioField);

      // The source is a K2Field with a single WorkflowContextFieldPart pointing at the
      // ProcessFolio workflow context property.
      var source = new K2Field(new[] { new WorkflowContextFieldPart(WorkflowContextProperty.ProcessFolio) });

      var mapping = new Dictionary<K2Field, K2Field> { { target, source } };

      return mapping;
    }

    /// <summary>
    /// A null object throws here, and the cast to Event throws InvalidCastException for any other
    /// type.
    /// </summary>
    protected override Object Load(PersistableObject persistableObject)
    {
      if (persistableObject == null)
        throw new ArgumentNullException(nameof(persistableObject));

      var setFolioEvent = (Event)persistableObject;
      var setFolio = new SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolio {
        title = setFolioEvent.DisplayName,
        systemName = setFolioEvent.Name,
        description = setFolioEvent.Description,
        wizardId = 3002,
        configuration = LoadModelConfiguration(setFolioEvent.EventItem)
      };
      return setFolio;
    }

    /// <summary>
    /// An event with no EventItem makes loading fail with ArgumentNullException.
    /// </summary>
    internal SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolioConfiguration LoadModelConfiguration(EventItem eventItem)
    {
      if (eventItem == null)
        throw new ArgumentNullException(nameof(eventItem));

      var config = new SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio.SetFolioConfiguration
      {
        folioField = CreateModelObject<DEP.ConfiguredSmartFields.Expression>(GetSourceField(eventItem), ShapesView, ProcessView)
      };
      return config;
    }

    /// <summary>
    /// Only the first mapping is read and any further mappings are ignored; an item that is neither
    /// DataEventItem nor DataTransferEventItem yields null, which is then passed to
    /// CreateModelObject.
    /// </summary>
    internal K2Field GetSourceField(EventItem eventItem)
    {
      // DataEventItem is tested first, then the Shapes DataTransferEventItem, which keeps its
      // mappings in a collection named Mappings instead of MappingCollection.
      if (eventItem is DataEventItem)
        return ((DataEventItem)eventItem).MappingCollection[0].Source;

      if (eventItem is SourceCode.Workflow.Design.Shapes.DataTransferEventItem)
        return ((SourceCode.Workflow.Design.Shapes.DataTransferEventItem)eventItem).Mappings[0].Source;

      return null;
    }

    #endregion Deployment
  }
}
