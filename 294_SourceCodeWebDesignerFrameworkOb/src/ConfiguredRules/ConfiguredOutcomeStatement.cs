/*
 * Builds an outcome statement for configured rules, either empty or filled from a JSON object. The
 * JSON constructor reads the selected display items through the controller, the linked outcome
 * reference strings and the waitForResponse flag, filling absent optional fields with defaults.
 * Both construction paths set componentId from the class's ComponentAttribute.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    [ComponentAttribute(80006)]
    public class ConfiguredOutcomeStatement : ConfiguredStatement
    {
        /// <summary>
        /// Excluded from JSON serialization, so the parent reference is not written out with the
        /// statement.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
      

        #region Creation and Initialisation
        public ConfiguredOutcomeStatement() : base()
        {
            InitializeComponent();
        }

        public ConfiguredOutcomeStatement(ComponentController controller, object parent, JObject jsonObject)
        : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                this.selectedItems = controller.CreateVariantList<ConfiguredRuleDisplayItem>(this, json.selectedItems);
                // A missing linkedOutcomeReferences field yields an empty list rather than null.
                this.linkedOutcomeReferences = (json.linkedOutcomeReferences != null ? ((JArray)json.linkedOutcomeReferences).ToObject<List<string>>() : new List<string>());
                // When the field is absent, GetDefaultValue finds that waitForResponse is a bool,
                // which is a value type, so the flag becomes false.
                this.waitForResponse = (json.waitForResponse != null ? json.waitForResponse : GetDefaultValue("waitForResponse"));

                // Looked up on the runtime type; for this class the id is 80006.
                SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute componentAttribute = (SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute));
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // A null JSON object gets the same empty collections as the parameterless
                // constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.selectedItems = new VariantListCollection<ConfiguredRuleDisplayItem>();
            this.linkedOutcomeReferences = new List<string>();

            SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute componentAttribute = (SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute));
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Returns the type's default for value types and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type tempType = GetType().GetProperty(propName).PropertyType;
            if (tempType.IsValueType)
                return Activator.CreateInstance(tempType);
            return null;
        }
        #endregion


        #region Public Properties

        public VariantListCollection<ConfiguredRuleDisplayItem> selectedItems { get; set; }
        public List<string> linkedOutcomeReferences { get; set; }
        public bool waitForResponse { get; set; }
        #endregion
    }
}
