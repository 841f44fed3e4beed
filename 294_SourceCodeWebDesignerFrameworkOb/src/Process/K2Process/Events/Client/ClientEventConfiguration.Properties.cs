using System;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    public partial class ClientEventConfiguration : EventConfiguration
    {
        #region Initialization

        /// <summary>
        /// initialization fires constructor so we need to define component id
        /// </summary>
        void InitializeComponent()
        {
            this.instruction = new Expression();
            this.actions = new VariantListCollection<ClientEventConfigurationAction>();
            this.actionStatementRule = new ConfiguredRule();
            this.formConfiguration = new ClientForm();
            this.votingRule = new ConfiguredRule();
            this.destinationSets = new VariantListCollection<DestinationSet>();
            this.slots = new Expression();
            this.destintationRule = new ConfiguredRule();
            this.timeLine = new Deadline();
            this.reminder = new Reminder();
            this.emailConfiguration = new EmailConfiguration();

            var attribute = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
        }
        /// <summary>
        /// defines default value for all properties 
        /// </summary>
        /// <param name="propName"></param>
        /// <returns></returns>
        private object GetDefaultValue(string propName)
        {
            // The name must match a public instance property exactly, including its lower-case
            // spelling such as "actionStatementRuleType"; if no property matches, GetProperty
            // returns null and reading PropertyType throws a NullReferenceException.
            var theType = this.GetType().GetProperty(propName).PropertyType;

            // Value types automatically carry a default value, which is the value of new-constructed instances o the type.
            if (theType.IsValueType)
            {
                // This gives the zero value of the type, so bool properties such as
                // sendNotification report false, and the enum actionStatementRuleType reports
                // whatever RuleTemplateTypes member has the value 0.
                return Activator.CreateInstance(theType);
            }
            else
            {
                // Reference-typed properties such as instruction, actions or selectedFormTypeText
                // report null here, even though InitializeComponent gives the object-typed ones
                // new empty instances, so this default can differ from a freshly built object's
                // actual value.
                return null;
            }
        }

        #endregion
        /// <summary>
        /// instructions for destination users, for example: if destination users let CALRELIO see what you should need, your task is ...
        /// </summary>
        public Expression instruction { get; set; }

        /// <summary>
        /// Actions collection; action - pressable button in the form, for example Approve, Deny, 
        /// </summary>
        public VariantListCollection<ClientEventConfigurationAction> actions { get; set; }

        /// <summary>
        /// action statements, action is performed if actionStatementRuleType and actionStatementRule are true
        /// </summary>
        public ConfiguredRule actionStatementRule { get; set; }

        /// <summary>
        /// rule type ie - "all true", "any true", "formula", "custom data source", "view flow data"
        /// "all true" means that all elements of action statement rule must be true AND operator
        /// in other case "any true" means that any elements of action statement rule must be true OR operator
        /// default = all true
        /// </summary>
        public RuleTemplateTypes actionStatementRuleType { get; set; }

        //Form Settings

        /// <summary>
        /// type of form page ie "Default ASP.NET Page","Auto-generated E-Form Page", "Custom Page"
        /// </summary>
        public ClientForm formConfiguration { get; set; }

        /// <summary>
        /// rule define winner action user, required only for voting
        /// </summary>
        public ConfiguredRule votingRule { get; set; }

        /// <summary>
        /// allRecipients and certainRecipients are separate flags; nothing in this class keeps them
        /// from both being true or both false, so code reading them must decide which one wins.
        /// </summary>
        public bool allRecipients { get; set; }

        /// <summary>
        /// Like allRecipients, this starts false and is only changed by whoever sets it, because
        /// InitializeComponent leaves it unset.
        /// </summary>
        public bool certainRecipients { get; set; }

		/// <summary>
        /// contains reference to voting action for [Approve if One Action] condition, applicable only if backup action 
        /// is selected for actions, this action will be chosen when voting rule is true
        /// </summary>
        public string votingRuleConsensusSelectedOutcomeReference { get; set; }

        /// <summary>
        /// destination users List, determines where task will be sent
        /// </summary>
        public VariantListCollection<DestinationSet> destinationSets { get; set; }

        /// <summary>
        /// used by client event
        /// in case client event is sent with single user or role, this property contains number of slots, for example
        /// role is selected as destination and slot is equal 2, it means that two task will sent to user from role queue
        /// by default user role is filled with default empty string and it equals 1 if role is selected in destination drop down list
        /// this property has priority over voting rule
        /// if slot expression is specified voting rule is not used
        /// </summary>
        public Expression slots { get; set; }

        /// <summary>
        /// This is a plain flag with a default of false; this class neither reads it nor relates it
        /// to destinationSets.
        /// </summary>
        public bool votingResolveGroupsToIndividuals { get; set; }

        /// <summary>
        /// rule that defines it destination set should be used
        /// if this rule is true destination set is used, in other case it is ignored if there are some other destination sets
        /// available, by default it is empty
        /// </summary>
        public ConfiguredRule destintationRule {get; set;}

		#region DeadlinesAndReminders

		/// <summary>
		/// allow to define expiration date what corresponds to the "time limit" option in "Deadlines and Reminders" tab
		/// </summary>
		public Deadline timeLine { get; set; }

		/// <summary>
		/// reminder allows to specify date offset and number of reminders
		/// </summary>
		public Reminder reminder { get; set; }

		/// <summary>
		/// specify whether SourceCode should send deadline and reminder notifications when task is done
		/// The default value is false
		/// </summary>
		public bool dontSentEmailIfTaskIsComplete { get; set; }

		#endregion

		/// <summary>
		/// Notification section
		/// </summary>
		public EmailConfiguration emailConfiguration { get; set; }

		/// <summary>
		/// specify whether SourceCode should send notification message or not
		/// </summary>
		public bool sendNotification { get; set; }

        /// <summary>
        /// indicates that other object properties must be used or no
        /// </summary>
        public bool useStandardTemplate { get; set; }

        /// <summary>
        /// indicates that smart actions are enabled or no
        /// </summary>
        public bool isSmartActionsEnabled { get; set; }

        /// <summary>
        /// This holds display text only, separate from formConfiguration; nothing here keeps the
        /// two in step, and its default is null.
        /// </summary>
        public string selectedFormTypeText { get; set; }

    }
}
