/*
 * Converts an email step between the web designer's model event and the workflow designer's
 * EmailEvent shape, in both directions. Deploy checks both arguments, builds a shape carrying the
 * model's title and system name, builds its event item from the model configuration through
 * CreateAuthoringModel, and copies the description with SetActivityEventDescription. Load goes the
 * other way, accepting either a legacy MailEvent or a Shapes.EmailEvent and rebuilding the
 * configuration through CreateModelObject with the handler's ShapesView and ProcessView.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;

using WF = SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using DEP = SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Deployment.K2Process.Events.Email
{
  public class EmailEventHandler : EventHandlerBase
  {
    #region Constructors

    public EmailEventHandler() { }

    public EmailEventHandler(DEP::ComponentController controller) : base(controller) { }

    public EmailEventHandler(DEP::ComponentController controller, ShapesView view, ProcessView processView) : base(controller, view, processView) { }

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
    public override T Deploy<T>(Object modelObject) => (T)Deploy(Controller, modelObject as SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email.EmailEvent);

    /// <summary>
    /// The generic Deploy passes the handler's own Controller and casts with as, so a model object
    /// of any other type arrives here as null and raises ArgumentNullException instead of an
    /// invalid cast.
    /// </summary>
    public Object Deploy(DEP.ComponentController controller, WF.Process.K2Process.Events.Email.EmailEvent modelEmailEvent)
    {
      if (controller == null)
        throw new ArgumentNullException(nameof(controller));

      if (modelEmailEvent == null)
        throw new ArgumentNullException(nameof(modelEmailEvent));

      var emailEvent = new SourceCode.Workflow.Design.Shapes.EmailEvent {
        DisplayName = modelEmailEvent.title,
        Name = modelEmailEvent.systemName
      };

      // The configuration is cast directly, so a configuration of another type throws
      // InvalidCastException, while a null configuration is passed on as null.
      emailEvent.EventItem = CreateAuthoringModel<SourceCode.Workflow.Design.Shapes.EmailEventItem>((WF.Process.K2Process.Events.Email.EmailConfiguration)modelEmailEvent.configuration);

      SetActivityEventDescription(emailEvent, modelEmailEvent);

      return emailEvent;
    }

    protected override Object Load(PersistableObject persistableObject)
    {
      // The legacy MailEvent type is tested before the Shapes type, and any other non-null object
      // falls through to return null rather than throwing.
      if (persistableObject == null)
        return null;
      else if (persistableObject is SourceCode.Workflow.Design.Mail.MailEvent)
        return LoadLegacy((SourceCode.Workflow.Design.Mail.MailEvent)persistableObject);
      else if (persistableObject is SourceCode.Workflow.Design.Shapes.EmailEvent)
      {
        var event2010 = (SourceCode.Workflow.Design.Shapes.EmailEvent)persistableObject;

        // This branch sets only wizardId and configuration on the new model, giving the same fixed
        // wizard id as LoadLegacy.
        var model = new WF.Process.K2Process.Events.Email.EmailEvent()
        {
          wizardId = 3001
        };
        var configuration = CreateModelObject<WF.Process.K2Process.Events.Email.EmailConfiguration>(event2010.EventItem, ShapesView, ProcessView);
        // When CreateModelObject yields null, the model keeps its default configuration.
        if (configuration != null)
          model.configuration = configuration;
        return model;
      }
      return null;
    }

    /// <summary>
    /// Loads the older MailEvent type by reading its EventItem the same way as the Shapes branch of
    /// Load, so both stored forms produce the same model type.
    /// </summary>
    internal WF.Process.K2Process.Events.Email.EmailEvent LoadLegacy(SourceCode.Workflow.Design.Mail.MailEvent mailEvent)
    {
      if (mailEvent == null)
        return null;

      var result = new WF.Process.K2Process.Events.Email.EmailEvent()
      {
        wizardId = 3001,
      };
      var configuration = CreateModelObject<WF.Process.K2Process.Events.Email.EmailConfiguration>(mailEvent.EventItem, ShapesView, ProcessView);
      if (configuration != null)
        result.configuration = configuration;
      return result;
    }

    #endregion Deployment
  }
}
