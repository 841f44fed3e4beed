/*
 * Builds a client event configuration from a JSON object, or falls back to InitializeComponent
 * when no JSON is given. Each nested component is either fetched from the controller, when the
 * controller reports a positive id for its JSON fragment, or newly constructed from that fragment
 * with this object as its parent. List members go through the controller's variant-list factory.
 * Scalar settings take the JSON value when present and otherwise the default that GetDefaultValue
 * returns for the property's name. Once all members are set, the component id is copied from the
 * class's ComponentAttribute.
 */
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    public partial class ClientEventConfiguration
      : EventConfiguration
    {

          #region Constructors

            /// <summary>
            /// The base constructor receives the same controller, parent and JSON before any of the
            /// assignments below run.
            /// </summary>
            public ClientEventConfiguration(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
            {
                    this.parent = parent;

            // A null JSON object skips all property reads and uses the else branch instead.
            if (jsonObject != null)
                {
                    // Reading members through dynamic lets each property be looked up by name on
                    // the JObject; a property missing from the JSON comes back as null, which the
                    // default and id checks below rely on.
                    dynamic json = jsonObject;
                    int id;
                    // The id lookup decides reuse versus creation: a positive id hands back the
                    // object the controller already holds for that id, while zero or below builds
                    // a new Expression from the fragment. The same pattern repeats for each nested
                    // component below.
                    id = controller.GetComponentId(json.instruction, typeof(Expression));
                    instruction = (id > 0) ? controller.GetObject<Expression>(this, json.instruction, id) : new Expression(controller, this, json.instruction);
                    // Actions and destination sets are built as variant lists from their JSON
                    // arrays, not through the id lookup.
                    actions = controller.CreateVariantList<ClientEventConfigurationAction>(this, json.actions);
                    id = controller.GetComponentId(json.actionStatementRule, typeof(ConfiguredRule));
                    actionStatementRule = (id > 0) ? controller.GetObject<ConfiguredRule>(this, json.actionStatementRule, id) : new ConfiguredRule(controller, this, json.actionStatementRule);
                    // Only a null value triggers the default, so a value present in the JSON
                    // replaces the default even when it is false or empty.
                    actionStatementRuleType = (json.actionStatementRuleType != null) ? json.actionStatementRuleType : GetDefaultValue("actionStatementRuleType");
                    id = controller.GetComponentId(json.formConfiguration, typeof(ClientForm));
                    formConfiguration = (id > 0) ? controller.GetObject<ClientForm>(this, json.formConfiguration, id) : new ClientForm(controller, this, json.formConfiguration);
                    id = controller.GetComponentId(json.votingRule, typeof(ConfiguredRule));
                    votingRule = (id > 0) ? controller.GetObject<ConfiguredRule>(this, json.votingRule, id) : new ConfiguredRule(controller, this, json.votingRule);
                    destinationSets = controller.CreateVariantList<DestinationSet>(this, json.destinationSets);
                    allRecipients = (json.allRecipients != null) ? json.allRecipients : GetDefaultValue("allRecipients");
                    certainRecipients = (json.certainRecipients != null) ? json.certainRecipients : GetDefaultValue("certainRecipients");
                    votingRuleConsensusSelectedOutcomeReference = (json.votingRuleConsensusSelectedOutcomeReference != null) ? json.votingRuleConsensusSelectedOutcomeReference : GetDefaultValue("votingRuleConsensusSelectedOutcomeReference");
                    id = controller.GetComponentId(json.slots, typeof(Expression));
                    slots = (id > 0) ? controller.GetObject<Expression>(this, json.slots, id) : new Expression(controller, this, json.slots);
                    votingResolveGroupsToIndividuals = (json.votingResolveGroupsToIndividuals != null) ? json.votingResolveGroupsToIndividuals : GetDefaultValue("votingResolveGroupsToIndividuals");
                    id = controller.GetComponentId(json.destintationRule, typeof(ConfiguredRule));
                    destintationRule = (id > 0) ? controller.GetObject<ConfiguredRule>(this, json.destintationRule, id) : new ConfiguredRule(controller, this, json.destintationRule);
                    id = controller.GetComponentId(json.timeLine, typeof(Deadline));
                    timeLine = (id > 0) ? controller.GetObject<Deadline>(this, json.timeLine, id) : new Deadline(controller, this, json.timeLine);
                    id = controller.GetComponentId(json.reminder, typeof(Reminder));
                    reminder = (id > 0) ? controller.GetObject<Reminder>(this, json.reminder, id) : new Reminder(controller, this, json.reminder);
                    dontSentEmailIfTaskIsComplete = (json.dontSentEmailIfTaskIsComplete != null) ? json.dontSentEmailIfTaskIsComplete : GetDefaultValue("dontSentEmailIfTaskIsComplete");
                    // The type is qualified through Events.Email so the email event's
                    // configuration class is the one looked up and built.
                    id = controller.GetComponentId(json.emailConfiguration, typeof(Events.Email.EmailConfiguration));
                    emailConfiguration = (id > 0) ? controller.GetObject<Events.Email.EmailConfiguration>(this, json.emailConfiguration, id) : new Events.Email.EmailConfiguration(controller, this, json.emailConfiguration);
                    sendNotification = (json.sendNotification != null) ? json.sendNotification : GetDefaultValue("sendNotification");
                    useStandardTemplate = (json.useStandardTemplate != null) ? json.useStandardTemplate : GetDefaultValue("useStandardTemplate");
                    isSmartActionsEnabled = (json.isSmartActionsEnabled != null) ? json.isSmartActionsEnabled : GetDefaultValue("isSmartActionsEnabled");
                    selectedFormTypeText = (json.selectedFormTypeText != null) ? json.selectedFormTypeText : GetDefaultValue("selectedFormTypeText");
                    // The component id comes from the attribute on the runtime type, so a
                    // subclass's attribute takes precedence; without an attribute, componentId
                    // keeps whatever value it already had.
                    ComponentAttribute x = this.GetType().GetCustomAttribute<ComponentAttribute>();
                    if (x != null) this.componentId = x.ComponentId;
                }
                    else
                {
                    // With no JSON to read, the members are left to InitializeComponent.
                    this.InitializeComponent();
                }
    }


            #endregion
    }
}
