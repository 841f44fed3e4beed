using System;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath.SucceedingRule;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.ItemReferences;

namespace SourceCode.Workflow.Design.InfoPath
{
  [K2ImageAttribute(typeof(InfoPath.InfoPathClientEventImage))]
  public class InfoPathClientEvent : Event
  {
    public InfoPathClientEvent()
      : base()
    {
      // The client type and the typed event item are set on construction, so the EventItem
      // property below returns this instance unless it is replaced.
      this.Type = EventTypes.Client;
      this.EventItem = new InfoPathClientEventItem();
    }

    /// <summary>
    /// The "new" property hides the base member. Code holding a base Event reference reads the base
    /// property, and the cast returns null if a different item type was assigned.
    /// </summary>
    public new InfoPathClientEventItem EventItem
    {
      get { return base.EventItem as InfoPathClientEventItem; }
      set { base.EventItem = value; }
    }

    public new InfoPathSucceedingRule SucceedingRule
    {
      // Returns null when there is no Activity or when the activity's rule is of another type.
      get { return this.Activity != null && this.Activity.SucceedingRule is InfoPathSucceedingRule ? this.Activity.SucceedingRule as InfoPathSucceedingRule : null; }
    }

    public override T Clone<T>()
    {
      // Always clones as InfoPathClientEvent. The "as T" cast gives null when T is not compatible
      // with it.
      return base.Clone<InfoPathClientEvent>() as T;
    }

    public void AddInfoPathSucceedingRule()
    {
      if (this.Activity == null)
        return;

      // An existing InfoPathSucceedingRule is kept. Any other rule type reads as null above, so it
      // gets replaced.
      if (this.SucceedingRule == null)
        this.Activity.SucceedingRule = new SourceCode.Workflow.Design.InfoPath.SucceedingRule.InfoPathSucceedingRule();
    }

    public void AddTaskFormsDataFields()
    {
      // Each field is added only if missing, so repeated calls do not duplicate fields. Nothing is
      // added without an Activity.
      if (this.Activity != null && !this.Activity.DataFields.Contains(InfoPathHelper.DefaultTaskFormName))
      {
        DataField taskFormField = new DataField();
        taskFormField.Name = InfoPathHelper.DefaultTaskFormName;
        taskFormField.Type = DataTypes.String;
        taskFormField.Audit = false;
        taskFormField.Hidden = true;
        taskFormField.Log = false;
        taskFormField.Scope = FieldScope.Destination;
        this.Activity.DataFields.Add(taskFormField);
      }

      if (this.Activity != null && !this.Activity.DataFields.Contains(InfoPathHelper.DefaultTaskFormFinishedFieldName))
      {
        DataField taskFormFinishedField = new DataField();
        taskFormFinishedField.Name = InfoPathHelper.DefaultTaskFormFinishedFieldName;
        taskFormFinishedField.Type = DataTypes.Boolean;
        taskFormFinishedField.Audit = false;
        taskFormFinishedField.Hidden = true;
        taskFormFinishedField.Log = false;
        taskFormFinishedField.Scope = FieldScope.Destination;
        // Starts false, so the task begins as not finished.
        taskFormFinishedField.Value = false;
        this.Activity.DataFields.Add(taskFormFinishedField);
      }
    }

    /// <summary>
    /// Assigns a Wizard Definition to the InfoPath Client Event. When K2 is ready for the Client Event Item to be configured, K2 will look for this Wizard and open it accordingly and pass it the DefaultWizardDefinition that was used to build it.
    /// The Wizard will then read the properties of the definition to determine what to do.
    /// </summary>
    /// <param name="definition">The Definition to assign to the Wizard, once aissigned, K2 will see this Definition when its beginning to open the related Wizard.</param>
    public void AddWizardDefinition(WizardDefinition definition)
    {
      if (definition == null)
        throw new ArgumentNullException("definition");

      this.WizardDefinition = definition;
    }

    /// <summary>
    /// Returns a List of InfoPathClientEvent from all the Activities in a K2 Process.
    /// </summary>
    /// <param name="process">The K2 SourceCode.Workflow.Authoring.Process which would contain the Activities associated with a list of InfoPath Client Events.</param>
    /// <returns>A List of InfoPathClientEvent.</returns>
    public static List<InfoPathClientEvent> GetAllInfoPathClientEvents(Process process)
    {
      List<InfoPathClientEvent> returnEvents = new List<InfoPathClientEvent>();
      if (process == null)
        return returnEvents;

      // An empty or null process gives an empty list, never null.
      if (process.Activities.Count < 1)
        return returnEvents;

      foreach (Activity activity in process.Activities)
      {
        foreach (Event @event in activity.Events)
        {
          if (@event is InfoPathClientEvent)
            returnEvents.Add(@event as InfoPathClientEvent);
        }
      }

      return returnEvents;
    }

    /// <summary>
    /// Assigns a Wizard Definition to a DefaultActivity. When K2 is ready for the Activity to be configured, K2 will look for this Wizard and open it accordingly and pass it the DefaultWizardDefinition that was used to build it.
    /// The Wizard will then read the properties of the definition to determine what to do.
    /// </summary>
    /// <param name="activity">The DefaultActivity to assign the WizardDefinition to.</param>
    public static void AddDefaultActivityWizardDefinition(DefaultActivity activity)
    {
      if (activity == null)
        throw new ArgumentNullException("activity");

      WizardElement definition = ConfigurationManager.Wizards[Common.DefaultActivityWizardName];
      if (definition == null)
        throw new Exception("The Default Activity Wizard has not been registered in the " + Common.ConfigurationManagerFileName + " file.");

      activity.WizardDefinition = new DefaultWizardDefinition(definition);
      activity.WizardDefinition.Status = WizardStatus.Delayed;

      bool useDefaultDestinationRule = true;

      //Custom Destination Rule
      if ((activity.WizardDefinition.RegisteredItem as PropertyWizardElement).Settings["DestinationRuleAssembly"] != null &&
          (activity.WizardDefinition.RegisteredItem as PropertyWizardElement).Settings["DestinationRuleType"] != null)
      {
        //Get the name of the Assembly which contains the DestinationRule to use
        string assemblyName = (activity.WizardDefinition.RegisteredItem as PropertyWizardElement).Settings["DestinationRuleAssembly"].Value;

        //Get the name of the NameSpace.Class for the DestinationRule to use
        string fullClassName = (activity.WizardDefinition.RegisteredItem as PropertyWizardElement).Settings["DestinationRuleType"].Value;

        try
        {
          Assembly assembly = System.Reflection.Assembly.Load(assemblyName);
          if (assembly != null)
          {
            Type type = assembly.GetType(fullClassName);
            if (type != null)
            {
              // The type needs a public parameterless constructor, or Activator throws and the
              // catch falls back to the default rule.
              object typeInstance = Activator.CreateInstance(type);
              if (typeInstance != null && typeInstance is DestinationRule)
              {
                activity.DestinationRule = typeInstance as DestinationRule;
                useDefaultDestinationRule = false;

                if (typeInstance is SimpleDestinationRule)
                {
                  (typeInstance as SimpleDestinationRule).ResolveQueuesToUsers = false;
                }

                // Slots is set to 1 only when a custom rule is applied.
                activity.Slots = 1;
              }
            }
          }
        }
        catch // if anything goes wrong while trying to activate the custom destination rule, use the default behavior below
        { }
      }

      if (useDefaultDestinationRule)
        activity.DestinationRule = new DefaultDestinationRule(ExtenderOutputType.Code);
    }
  }
}
