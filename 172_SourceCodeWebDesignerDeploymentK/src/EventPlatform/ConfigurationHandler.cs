/*
 * Converts an event platform configuration between the client model and the shape objects held in
 * the designer view, in both directions. Deploy copies the configuration's internalId, turns each
 * model subscription into a ShapeSubscription with its mapping data and fills its field mappings
 * through AddFieldMapping. AddFieldMapping turns each value into an authoring K2Field and looks up
 * the data field title through the controller. Load walks the shape subscriptions back into model
 * subscriptions, using ResolveMapping to rebuild the mapping data and turn each stored value into
 * a model Expression. The State enums are cast by number between the two models.
 */
namespace SourceCode.WebDesigner.Deployment.K2Process.EventPlatform
{
 using System;
 using SourceCode.Framework;
 using SourceCode.Framework.Design;
 using SourceCode.WebDesigner.Deployment;
 using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
 using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
 using SourceCode.Workflow.Design;
 using SourceCode.Workflow.Design.EventPlatform;
 using ClientModelComponent = WebDesigner.Framework.ObjectModel.Core.Model.Component;
 using EventPlatformSubscription = WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform.Subscription;
 using FieldType = SourceCode.Workflow.Design.EventPlatform.FieldType;

 public class ConfigurationHandler : HandlerBase
 {
  /// <summary>
  /// A data field reference equal to this value marks a folio mapping rather than a real data
  /// field; it is kept as the mapping identifier and given the fixed title "Folio".
  /// </summary>
  private const string FolioFlag = "09dfaa24-ac04-4827-8082-646bc8918f80";

  #region Constructors and Destructors

  public ConfigurationHandler()
  {
  }

  public ConfigurationHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller)
   : base(controller)
  {
  }

  public ConfigurationHandler(WebDesigner.Framework.ObjectModel.Core.ComponentController controller, ShapesView view, ProcessView processView)
   : base(controller, view, processView)
  {
  }

  #endregion

  #region Public Methods

  /// <summary>
  /// An object that is not an EventPlatformConfiguration arrives as null and makes Deploy throw
  /// ArgumentNullException.
  /// </summary>
  public override T Deploy<T>(object modelObject)
  {
   return (T)this.Deploy(Controller, modelObject as EventPlatformConfiguration);
  }

  #endregion

  #region Methods

  public object Deploy(WebDesigner.Framework.ObjectModel.Core.ComponentController controller, EventPlatformConfiguration modelEventPlatformConfiguration)
  {
   if (controller == null)
    throw new ArgumentNullException("controller");

   if (modelEventPlatformConfiguration == null)
    throw new ArgumentNullException("modelItem");

   ShapeEventPlatformConfiguration shapeEventPlatformConfiguration = new ShapeEventPlatformConfiguration()
   {
    InternalId = modelEventPlatformConfiguration.internalId
   };

   foreach (EventPlatformSubscription modelSubscription in modelEventPlatformConfiguration.subscriptions)
   {
    ShapeSubscription shapeSubscription = new ShapeSubscription()
    {
     Identifier = modelSubscription.identifier,
     EventObjectIdentifier = modelSubscription.eventObjectIdentifier,
     Type = modelSubscription.type
    };
    shapeSubscription.Description = modelSubscription.description;
    shapeSubscription.DisplayName = modelSubscription.displayName;
    shapeSubscription.CreatorSystem = modelSubscription.creatorSystem;
    shapeSubscription.CreatorObjectIdentifier = modelSubscription.creatorObjectIdentifier;
    shapeSubscription.EventIdentifier = modelSubscription.eventIdentifier;

    // The ShapeData internalId is taken from the subscription's internalId; Load reads it back
    // into the rebuilt model Data.
    shapeSubscription.ShapeMapping = new ShapeMapping
    {
     ShapeData = new ShapeData
     {
      Subject = modelSubscription.mapping.data.subject,
      Id = modelSubscription.mapping.data.id,
      Version = modelSubscription.mapping.data.version,
      InternalId = modelSubscription.internalId
     }
    };
    shapeSubscription.Version = modelSubscription.version;
    // This is a numeric cast, so the two State enums must give matching values to the same states.
    shapeSubscription.State = (SourceCode.Workflow.Design.EventPlatform.State)modelSubscription.state;
    shapeSubscription.InternalId = modelSubscription.internalId;

    ShapeSubscription subscription = shapeSubscription;

    // Each subscription receives its own field mappings.
    this.AddFieldMapping(subscription.ShapeMapping.ShapeData.ShapeMappingCollection, modelSubscription);

    shapeEventPlatformConfiguration.ShapeSubscriptionCollection.Add(subscription);
   }

   return shapeEventPlatformConfiguration;
  }

  /// <summary>
  /// Appends one shape field mapping per model field mapping of the subscription.
  /// </summary>
  private void AddFieldMapping(ShapeMappingCollection shapeMappingCollection, EventPlatformSubscription subscription)
  {
   if (subscription == null)
    throw new ArgumentNullException("subscription");

   foreach (WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields.SetDataFieldMapping fieldMapping in subscription.mapping.data.fields)
   {
    // The folio mapping needs no controller lookup, since it refers to no model data field.
    if (fieldMapping.dataFieldReference == FolioFlag)
    {
     shapeMappingCollection.Add(
      new ShapeFieldMapping()
      {
       Identifier = FolioFlag,
       Value = this.CreateAuthoringModel<SourceCode.Workflow.Authoring.K2Field>(fieldMapping.value),
       CustomTitle = "Folio",
       InternalId = fieldMapping.internalId,
       FieldType = FieldType.Configuration
      });
    }
    else
    {
     // Every other reference is looked up through the controller, and the data field found
     // supplies CustomTitle, so the reference must resolve for its title to be read.
     WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField dataField = Controller.ResolveReference<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataField>(fieldMapping.dataFieldReference);

     shapeMappingCollection.Add(
      new ShapeFieldMapping()
      {
       Identifier = fieldMapping.dataFieldReference,
       Value = this.CreateAuthoringModel<SourceCode.Workflow.Authoring.K2Field>(fieldMapping.value),
       CustomTitle = dataField.title,
       InternalId = fieldMapping.internalId,
       FieldType = FieldType.Configuration
      });
    }
   }
  }

  /// <summary>
  /// Only a ShapeEventPlatformConfiguration is loaded; any other persistable object yields null.
  /// </summary>
  protected override object Load(PersistableObject persistableObject)
  {
   if (persistableObject == null)
    throw new ArgumentNullException("persistableObject");

   ShapeEventPlatformConfiguration shapeEventPlatformConfiguration = persistableObject as ShapeEventPlatformConfiguration;

   if (shapeEventPlatformConfiguration != null)
   {
    EventPlatformConfiguration eventPlatformConfiguration = new EventPlatformConfiguration();
    eventPlatformConfiguration.internalId = shapeEventPlatformConfiguration.InternalId;

    foreach (ShapeSubscription shapeSubscription in shapeEventPlatformConfiguration.ShapeSubscriptionCollection)
    {
     // The mapping's own internalId comes from the ShapeMapping, while ResolveMapping fills its
     // data, including the ShapeData internalId.
     Mapping mapping = new Mapping();
     mapping.internalId = shapeSubscription.ShapeMapping.InternalId;
     ResolveMapping(shapeSubscription.ShapeMapping, mapping);

     var subscription = new EventPlatformSubscription
     {
      identifier = shapeSubscription.Identifier,
      eventObjectIdentifier = shapeSubscription.EventObjectIdentifier,
      eventIdentifier = shapeSubscription.EventIdentifier,
      type = shapeSubscription.Type,
      displayName = shapeSubscription.DisplayName,
      description = shapeSubscription.Description,
      creatorSystem = shapeSubscription.CreatorSystem,
      creatorObjectIdentifier = shapeSubscription.CreatorObjectIdentifier,
      version = shapeSubscription.Version,
      state = (SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform.State)shapeSubscription.State,
      mapping = mapping
     };
     subscription.internalId = shapeSubscription.InternalId;

     eventPlatformConfiguration.subscriptions.Add(subscription);

    }

    return eventPlatformConfiguration;
   }

   return null;
  }

  /// <summary>
  /// Each call puts a new Data object with an empty field list in place of modelMapping.data, so
  /// fields from an earlier call are dropped.
  /// </summary>
  internal void ResolveMapping(ShapeMapping shapeMapping, Mapping modelMapping)
  {
   if (modelMapping == null)
    throw new ArgumentNullException("modelMapping");

   if (shapeMapping == null)
    throw new ArgumentNullException("shapeMapping");

   modelMapping.data = new Data
   {
    subject = shapeMapping.ShapeData.Subject,
    id = shapeMapping.ShapeData.Id,
    version = shapeMapping.ShapeData.Version,
    fields = new WebDesigner.Framework.ObjectModel.Core.Collections.VariantListCollection<WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields.SetDataFieldMapping>(),
    internalId = shapeMapping.ShapeData.InternalId
   };

   foreach (ShapeFieldMapping shapeFieldMapping in shapeMapping.ShapeData.ShapeMappingCollection)
   {
    // Each stored value is turned back into an Expression using the current views. The identifier,
    // folio flag included, goes back unchanged into dataFieldReference, so a round trip keeps it.
    // CustomTitle and FieldType are not read back.
    WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression modelExpression = this.CreateModelObject<WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(shapeFieldMapping.Value, this.ShapesView, this.ProcessView);

    WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields.SetDataFieldMapping fieldMapping = new WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields.SetDataFieldMapping
    {
     value = modelExpression,
     dataFieldReference = shapeFieldMapping.Identifier,
     internalId = shapeFieldMapping.InternalId
    };

    modelMapping.data.fields.Add(fieldMapping);
   }
  }

  #endregion
 }
}
