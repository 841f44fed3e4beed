/*
 * Holds the settings of an email event in a workflow process and builds them from a JSON object
 * when one is given. The JSON constructor reads the priority and the flags, falling back to each
 * property type's default when a key is missing. It turns from, subject and body into expression
 * components through the controller, and to, cc, bcc and attachments into variant lists. With no
 * JSON, or through the parameterless constructor, InitializeComponent assigns new expressions and
 * lists instead. Both paths set componentId from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SmartFields = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email
{
    [Component(30006)]
    public class EmailConfiguration : EventConfiguration
    {
        /// <summary>
        /// Hides the base member with new and is left out of JSON serialization, so writing the
        /// configuration does not also write its owner.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public EmailConfiguration() : base()
        {
            this.InitializeComponent();
        }

        public EmailConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // A missing key reads as null from the dynamic JObject, and GetDefaultValue then
                // supplies the property type's default, for example false for the bool flags.
                this.mailPriority = json.mailPriority != null ? json.mailPriority : this.GetDefaultValue(nameof(mailPriority));
                this.sendEmailToTaskParticipants = json.sendEmailToTaskParticipants != null ? json.sendEmailToTaskParticipants : this.GetDefaultValue(nameof(sendEmailToTaskParticipants));
                this.sendEmailToWorkflowOriginator = json.sendEmailToWorkflowOriginator != null ? json.sendEmailToWorkflowOriginator : this.GetDefaultValue(nameof(sendEmailToWorkflowOriginator));
                this.showFrom = json.showFrom != null ? json.showFrom : this.GetDefaultValue(nameof(showFrom));

                // A positive id lets the controller build that component type from json.from; zero
                // or less falls back to a plain Expression built from the same JSON. Subject and
                // body follow the same pattern.
                int emailFromType = controller.GetComponentId(json.from, typeof(SmartFields.Expression));
                if (emailFromType > 0)
                {
                    this.from = controller.GetObject<SmartFields.Expression>(this, json.from, emailFromType);
                }
                else
                {
                    this.from = new SmartFields.Expression(controller, this, json.from);
                }
                this.to = controller.CreateVariantList<SmartFields.Expression>(this, json.to);
                this.cc = controller.CreateVariantList<SmartFields.Expression>(this, json.cc);
                this.bcc = controller.CreateVariantList<SmartFields.Expression>(this, json.bcc);

                int emailSubjectType = controller.GetComponentId(json.subject, typeof(SmartFields.Expression));

                if (emailSubjectType > 0)
                {
                    this.subject = controller.GetObject<SmartFields.Expression>(this, json.subject, emailSubjectType);
                }
                else
                {
                    this.subject = new SmartFields.Expression(controller, this, json.subject);
                }

                int emailBodyType = controller.GetComponentId(json.body, typeof(SmartFields.Expression));

                if (emailBodyType > 0)
                {
                    this.body = controller.GetObject<SmartFields.Expression>(this, json.body, emailBodyType);
                }
                else
                {
                    this.body = new SmartFields.Expression(controller, this, json.body);
                }

                this.attachments = controller.CreateVariantList<SmartFields.Expression>(this, json.attachments);

                // The Component attribute on this class carries 30006, so that is the value
                // componentId receives here.
                var componentValue = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentValue != null)
                {
                    this.componentId = componentValue.ComponentId;
                }
            }
            else
            {
                // A null JSON object gets the same new expressions and lists as the parameterless
                // constructor, while the priority and flags keep their type defaults.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.from = new SmartFields.Expression();
            this.to = new VariantListCollection<SmartFields.Expression>();
            this.cc = new VariantListCollection<SmartFields.Expression>();
            this.bcc = new VariantListCollection<SmartFields.Expression>();
            this.subject = new SmartFields.Expression();
            this.body = new SmartFields.Expression();
            this.attachments = new VariantListCollection<SmartFields.Expression>();

            var componentValue = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentValue != null)
            {
                this.componentId = componentValue.ComponentId;
            }
        }

        /// <summary>
        /// Reads the named property's declared type by reflection and returns a new default
        /// instance for value types (false for bool, the zero value for the enum) or null for
        /// reference types. A name with no matching property makes GetProperty return null, so
        /// reading PropertyType throws.
        /// </summary>
        object GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        public EmailPriorityTypes mailPriority { get; set; }

        public bool sendEmailToTaskParticipants { get; set; }

        public bool sendEmailToWorkflowOriginator { get; set; }

        public bool showFrom { get; set; }

        public SmartFields.Expression from { get; set; }

        public VariantListCollection<SmartFields.Expression> to { get; set; }

        public VariantListCollection<SmartFields.Expression> cc { get; set; }

        public VariantListCollection<SmartFields.Expression> bcc { get; set; }

        public SmartFields.Expression subject { get; set; }

        public SmartFields.Expression body { get; set; }

        public VariantListCollection<SmartFields.Expression> attachments { get; set; }
    }
}
