using System;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using MO = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;

namespace SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes
{
  public class OutcomeHandler : HandlerBase
  {
    #region Constructors

    public OutcomeHandler() : base()
    {
    }

    public OutcomeHandler(ComponentController controller) : base(controller)
    {
    }

    public OutcomeHandler(ComponentController controller, SourceCode.Workflow.Design.ShapesView shapesView, SourceCode.Workflow.Design.ProcessView processView) : base(controller, shapesView, processView)
    {
    }

    #endregion

    #region Overrides

    public override T Deploy<T>(object modelObject)
    {
      // A model object that is not an MO.Outcome arrives as null and fails argument validation in
      // GetOutcomeTitle.
      return (T)Deploy(this.Controller, modelObject as MO.Outcome);
    }

    internal object Deploy(ComponentController controller, MO.Outcome modelOutcome)
    {
      string outcomeTitle = GetOutcomeTitle(controller, modelOutcome);

      // The resolved title is used for both constructor arguments, so the authoring outcome's two
      // names are always identical.
      SourceCode.Workflow.Authoring.Outcome outcome = new SourceCode.Workflow.Authoring.Outcome(outcomeTitle, outcomeTitle);

      if (this.ShapesView != null)
      {
        // The shape item carries the reference data that Load reads back; without a ShapesView the
        // outcome deploys but its links and internal id cannot be restored on load.
        this.ShapesView.AddUpdateShapeViewItem("Outcome", outcome, modelOutcome.internalId, modelOutcome);
      }

      return outcome;
    }

    internal static string GetOutcomeTitle(ComponentController controller, MO.Outcome modelOutcome)
    {
      #region Validate Arguments

      if (controller == null)
        throw new ArgumentNullException("controller");

      if (modelOutcome == null)
        throw new ArgumentNullException("modelOutcome");

      #endregion

      // Title precedence is fixed: the outcome's own title wins, then a linked client action, then
      // a linked outcome. A non-empty title makes both references irrelevant to the deployed name.
      if (string.IsNullOrEmpty(modelOutcome.title) == false)
        return modelOutcome.title;

      if (string.IsNullOrEmpty(modelOutcome.linkedActionReference) == false)
      {
        //
        // Retrieve the CEC Action component through the component Controller; this is the persistant representation of a CEC Action
        //
        MO.Events.Client.ClientEventConfigurationAction clientEventConfigurationAction = controller.ResolveReference<MO.Events.Client.ClientEventConfigurationAction>(modelOutcome.linkedActionReference);

        if (clientEventConfigurationAction == null)
        {
          throw new Exception(Resource.ex_Outcome_noTitleSupplied);
        }

        // The action's title is returned as is, so a resolved action with an empty actionTitle
        // yields an empty outcome title rather than an exception.
        return clientEventConfigurationAction.actionTitle;
      }

      if (string.IsNullOrEmpty(modelOutcome.linkedOutcomeReference) == false)
      {
        //
        // Retrieve the linked outcome component through the component Controller
        //
        MO.Outcome linkedOutcome = controller.ResolveReference<MO.Outcome>(modelOutcome.linkedOutcomeReference);

        if (linkedOutcome == null)
          throw new Exception(Resource.ex_Outcome_noTitleSupplied);

        // The linked outcome's own linked-outcome reference is never followed, so resolution stops
        // after one hop and a chain of outcome links cannot recurse indefinitely.
        return GetOutcomeTitleForLinkedOutcomeReference(controller, linkedOutcome);
      }

      // Reached when the title and both references are null or empty; deploying such an outcome
      // always fails.
      throw new Exception(Resource.ex_Outcome_noTitleSupplied);
			
    }

    /// <summary>
    /// Get the title of the outcome.
    /// </summary>
    /// <param name="controller">The controller that contains the reference to the title of the outcome, can not be null.</param>
    /// <param name="modelOutcome">The outcome that needs a title defined, can not be null.</param>
    /// <returns>The title of the outcome.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the controller or outcome are null.</exception>
    /// <exception cref="Exception">Thrown if the title cannot be retrieved.</exception>
    private static string GetOutcomeTitleForLinkedOutcomeReference(ComponentController controller, MO.Outcome modelOutcome)
    {
      #region Validate Arguments

      if (controller == null)
        throw new ArgumentNullException("controller");

      if (modelOutcome == null)
        throw new ArgumentNullException("modelOutcome");

      #endregion


      // Same order as GetOutcomeTitle minus the linked-outcome step.
      if (string.IsNullOrEmpty(modelOutcome.title) == false)
        return modelOutcome.title;

      if (string.IsNullOrEmpty(modelOutcome.linkedActionReference) == false)
      {
        //
        // Retrieve the CEC Action component through the component Controller; this is the persistant representation of a CEC Action
        //
        MO.Events.Client.ClientEventConfigurationAction clientEventConfigurationAction = controller.ResolveReference<MO.Events.Client.ClientEventConfigurationAction>(modelOutcome.linkedActionReference);

        if (clientEventConfigurationAction == null)
        {
          throw new Exception(Resource.ex_Outcome_noTitleSupplied);
        }

        return clientEventConfigurationAction.actionTitle;
      }

      throw new Exception(Resource.ex_Outcome_noTitleSupplied);
    }

    protected override object Load(SourceCode.Framework.PersistableObject persistableObject)
    {
      //
      // Make certain that the persistable object is of the correct type; in this case we expect an Outcome
      //
      if (persistableObject is SourceCode.Workflow.Authoring.Outcome)
      {
        SourceCode.Workflow.Authoring.Outcome persisted = persistableObject as SourceCode.Workflow.Authoring.Outcome;

        MO.Outcome outcomeMO = new MO.Outcome();

        // A whitespace-only name is treated as absent, leaving title unset so deploy falls back to
        // the linked references.
        if (string.IsNullOrWhiteSpace(persisted.Name) == false)
          outcomeMO.title = persisted.Name;

        //
        // Retrieve the graphical representation for this outcome from the deployed view items
        //
        SourceCode.Workflow.Design.ShapeViewItem viewItem = this.GetMappedViewItem<SourceCode.Workflow.Design.ShapeViewItem>();

        // With no mapped view item, the loaded outcome has only a title and no references, so a
        // later deploy of an untitled one throws.
        if (viewItem != null)
        {
          outcomeMO.internalId = viewItem.InternalId;

          SourceCode.Workflow.Design.ShapeItemString ruleGroupReference;

          // Each reference is optional in the saved shape; a missing key leaves the model property
          // at its default.
          if (viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("linkedActionReference", out ruleGroupReference))
          {
            outcomeMO.linkedActionReference = ruleGroupReference.Value;
          }

          SourceCode.Workflow.Design.ShapeItemString linkedOutcomeReference;

          if (viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("linkedOutcomeReference", out linkedOutcomeReference))
          {
            outcomeMO.linkedOutcomeReference = linkedOutcomeReference.Value;
          }

          SourceCode.Workflow.Design.ShapeItemString eventConfigurationReference;

          if (viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("eventConfigurationReference", out eventConfigurationReference))
          {
            outcomeMO.eventConfigurationReference = eventConfigurationReference.Value;
          }

          SourceCode.Workflow.Design.ShapeItemString outcomeRuleReference;

          if (viewItem.ShapeOutcomeReferenceData.QuickReferenceCollection.TryGetValue("outcomeRuleReference", out outcomeRuleReference))
          {
            outcomeMO.outcomeRuleReference = outcomeRuleReference.Value;
          }

          // Read only from the shape data, independent of whether a persisted name was present.
          outcomeMO.isCustomTitle = viewItem.ShapeOutcomeReferenceData.IsCustomTitle;
        }

        return outcomeMO;
      }

      // Any other persistable type yields null rather than an exception, so callers must check the
      // result.
      return null;
    }

    #endregion
  }
}
