/*
 * Models a deadline email action with five repeat timing expressions (days, hours, minutes,
 * seconds, amount), a repeat-infinitely flag and an email configuration. The JSON constructor
 * fills each child in turn: it asks the controller for a component id, fetches the controller's
 * object when the id is positive, and otherwise builds a new child from the matching JSON
 * fragment, passing this instance as that child's parent. Without JSON, every child expression and
 * the configuration are set to fresh empty instances.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    #region Component
    [Component(-1)]
    public class DeadlineEmailAction : ValidatedComponent
    {
        /// <summary>
        /// Kept out of JSON output, so serializing this action does not walk back into its owner.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

       
        public DeadlineEmailAction()
        {
            InitializeComponent();
        }
        public DeadlineEmailAction(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // The owner is stored before any child is built.
            this.parent = parent;
            if (jsonObject != null)
            {
                // The same lookup-or-create step repeats for every child. A positive id returns
                // the controller's object for that id. Zero or below constructs a new Expression
                // from the fragment read off the JSON object.
                int repeatDays_id = controller.GetComponentId(((dynamic)jsonObject).repeatDays, typeof(Expression));
        
                if ( repeatDays_id > 0)
                    repeatDays = controller.GetObject<Expression>(this, ((dynamic)jsonObject).repeatDays, repeatDays_id);
                else
                    repeatDays = new Expression(controller, this, ((dynamic)jsonObject).repeatDays);
                int repeatHours_id = controller.GetComponentId(((dynamic)jsonObject).repeatHours, typeof(Expression));
        
                if ( repeatHours_id > 0)
                    repeatHours = controller.GetObject<Expression>(this, ((dynamic)jsonObject).repeatHours, repeatHours_id);
                else
                    repeatHours = new Expression(controller, this, ((dynamic)jsonObject).repeatHours);
                int repeatMinutes_id = controller.GetComponentId(((dynamic)jsonObject).repeatMinutes, typeof(Expression));
        
                if ( repeatMinutes_id > 0)
                    repeatMinutes = controller.GetObject<Expression>(this, ((dynamic)jsonObject).repeatMinutes, repeatMinutes_id);
                else
                    repeatMinutes = new Expression(controller, this, ((dynamic)jsonObject).repeatMinutes);
                int repeatSeconds_id = controller.GetComponentId(((dynamic)jsonObject).repeatSeconds, typeof(Expression));
        
                if ( repeatSeconds_id > 0)
                    repeatSeconds = controller.GetObject<Expression>(this, ((dynamic)jsonObject).repeatSeconds, repeatSeconds_id);
                else
                    repeatSeconds = new Expression(controller, this, ((dynamic)jsonObject).repeatSeconds);
                int repeatAmount_id = controller.GetComponentId(((dynamic)jsonObject).repeatAmount, typeof(Expression));
        
                if ( repeatAmount_id > 0)
                    repeatAmount = controller.GetObject<Expression>(this, ((dynamic)jsonObject).repeatAmount, repeatAmount_id);
                else
                    repeatAmount = new Expression(controller, this, ((dynamic)jsonObject).repeatAmount);
                // When the JSON has no repeatInfinitely value, the default for the property's type
                // is used, which is false for bool.
                repeatInfinitely = ((dynamic)jsonObject).repeatInfinitely != null ? ((dynamic)jsonObject).repeatInfinitely : GetDefaultValue("repeatInfinitely");
                // The email configuration uses the same lookup-or-create rule, but its id is
                // resolved against the EmailConfiguration type rather than Expression.
                int emailConfiguration_id = controller.GetComponentId(((dynamic)jsonObject).emailConfiguration, typeof(EmailConfiguration));
        
                if ( emailConfiguration_id > 0)
                    emailConfiguration = controller.GetObject<EmailConfiguration>(this, ((dynamic)jsonObject).emailConfiguration, emailConfiguration_id);
                else
                    emailConfiguration = new EmailConfiguration(controller, this, ((dynamic)jsonObject).emailConfiguration);
            }
            else
            {
                // A null JSON object gives the same empty children as the parameterless
                // constructor.
                InitializeComponent();
            }
        }
        /// <summary>
        /// Resets only the child objects. repeatInfinitely keeps its bool default of false, and
        /// parent is not touched.
        /// </summary>
        private void InitializeComponent()
        {
            repeatDays = new Expression();
            repeatHours = new Expression();
            repeatMinutes = new Expression();
            repeatSeconds = new Expression();
            repeatAmount = new Expression();
            emailConfiguration = new EmailConfiguration();
        }
        /// <summary>
        /// Finds the named property's declared type by reflection and returns a default-constructed
        /// value for value types, or null for reference types. propName must name a public property
        /// of this class.
        /// </summary>
        private object GetDefaultValue(string propName)
        { 
            Type type = this.GetType().GetProperty(propName).PropertyType; 

            if (type.IsValueType) 
            { 
               return Activator.CreateInstance(type); 
            } 
            return null; 
         }

        #endregion
  
            #region Properties


            public Expression repeatDays{ get; set; }


            public Expression repeatHours{ get; set; }


            public Expression repeatMinutes{ get; set; }


            public Expression repeatSeconds{ get; set; }


            public Expression repeatAmount{ get; set; }


            public bool repeatInfinitely{ get; set; }


            public EmailConfiguration emailConfiguration{ get; set; }

            #endregion

    }

}
