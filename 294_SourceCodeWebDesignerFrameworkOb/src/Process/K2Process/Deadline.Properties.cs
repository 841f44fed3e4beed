using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// Serializable object for the Deadline component
    /// </summary>
    public partial class Deadline : ValidatedComponent
    {
        #region Component Specific Properties

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>
        /// The heading.
        /// </value>
        public string heading { get; set; }
		
        /// <summary>
        /// Repeat reminder if the deadline has passed
        /// </summary>
        public bool repeatReminder { get; set; }
        
        /// <summary>
        /// The redirect action for the deadline
        /// </summary>
        public DeadlineRedirectAction deadlineRedirectAction { get; set; }

        /// <summary>
        /// The email action for the deadline
        /// </summary>
        public DeadlineEmailAction deadlineEmailAction { get; set; }

        /// <summary>
        /// The Smart Object method action for the deadline 
        /// </summary>
        public DeadlineSmartObjectAction deadlineSmoAction { get; set; }

        /// <summary>
        /// The action type of the deadline (Redirect, Email, ST, Nothing)
        /// </summary>
        public DeadlineActionType actionType { get; set; }

        /// <summary>
        /// Smart Field for specific date configuration
        /// </summary>
        public Expression specificDate { get; set; }

        /// <summary>
        /// Smart Field for expressed as days configuration
        /// </summary>
        public Expression expressDays { get; set; }

        /// <summary>
        /// Smart Field for expressed as hours configuration
        /// </summary>
        public Expression expressHours { get; set; }

        /// <summary>
        /// SmartField for expressed as minutes configuration
        /// </summary>
        public Expression expressMinutes { get; set; }

        /// <summary>
        /// SmartField for expressed as seconds configuration
        /// </summary>
        public Expression expressSeconds { get; set; }

        /// <summary>
        /// The deadline (if any) should never expire or be overriden by values in the rule or workflow level deadlines
        /// </summary>
        public bool noDeadline { get; set; }

        /// <summary>
        ///if true expire the active sub workflow on deadline
        /// </summary>
        public bool expireActiveSubWorkflow { get; set; }

        /// <summary>
        /// If (true) the deadline is fixed to a specific date
        /// </summary>
        public bool dateChecked { get; set; }

        /// <summary>
        /// The specific time that the deadline is fixed to, otherwise if the dateChecked is not true, it will use the expressed 
        /// varaibles         
        /// </summary>
        public bool timeChecked { get; set; }

        //Work hours starts here
        /// <summary>
        /// If (true) the deadline will use working hours settings
        /// </summary>
        public bool withinWorkingHoursOnly { get; set; }

        /// <summary>
        /// If (true) the deadline will use default K2 working hours settings
        /// </summary>
        public bool isDefaultWorkingHours { get; set; }

        /// <summary>
        /// The working hours settings for the dealine, Hexadecimal, XML
        /// </summary>
        public string workingHours { get; set; }

        /// <summary>
        /// The dynamic working hours setting for the deadline, this is a surface type field that will calculate the working 
        /// hours dynamically.
        /// </summary>
        public Expression dynamicWorkingHours { get; set; }
        //Work hours ends here

        /// <summary>
        /// True if the deadline needs to wait for a response
        /// </summary>
        public bool waitForDeadline { get; set; }

        /// <summary>
        /// The expire on deadline flag
        /// </summary>
        public bool expireOnDeadline { get; set; }

        /// <summary>
        /// When the deadline is expired the workflow will autommatically follow the outcome selected here
        /// </summary>
        public string outcomeReference { get; set; }

        /// <summary>
        /// URL, ST or empty (nothing)
        /// </summary>
        public ReminderActionType reminderActionType { get; set; }

        /// <summary>
        /// Configuration used by the BeltaTia to store information about how one would like to repeat the reminder.
        /// </summary>
        public DeadlineRepetition repetition { get; set; }

        /// <summary>
        /// Configuration used by the BeltaTia to store information about how one would like to show what is contained within the deadline accordion
        /// </summary>
        public bool isExpanded { get; set; }

        #endregion
        /// <summary>
        /// Gives every reference-typed setting an empty object so the designer and serializer can
        /// read nested values without null checks; bool and enum settings are left at their
        /// language defaults, and heading, workingHours and outcomeReference stay null.
        /// </summary>
        void InitializeComponent()
        {
            //Start initializing component specific properties
            deadlineRedirectAction = new DeadlineRedirectAction();
            deadlineEmailAction = new DeadlineEmailAction();
            deadlineSmoAction = new DeadlineSmartObjectAction();
            specificDate = new Expression();
            expressDays = new Expression();
            expressHours = new Expression();
            expressMinutes = new Expression();
            expressSeconds = new Expression();
            dynamicWorkingHours = new Expression();
            repetition = new DeadlineRepetition();
            //End initializing component specific properties

            //Set component id below:
            ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null) componentId = ca.ComponentId;
        }

        /// <summary>
        /// Returns what a property holds when never assigned, which for reference types differs
        /// from the empty instances InitializeComponent sets up.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // Reflection lookup by name: GetProperty returns null when no public property has that
            // name, so an unknown or misspelled propName throws a NullReferenceException here
            // rather than returning a default.
            Type type = GetType().GetProperty(propName).PropertyType;
            // Value types get their zero value (false for the bool flags, the first-declared-zero
            // value for enums such as actionType), while strings and reference types like
            // Expression fall through to null.
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            // Null is the default for every reference-typed property, including the Expression and
            // action objects, even though InitializeComponent gives those an empty instance.
            return null;
        }
    }
}
