/*
 * Holds the settings of an event that calls another workflow, built either empty or from a JSON
 * object through a ComponentController. When JSON is given, each Expression child is reused from
 * the controller if it already knows that JSON object, or created otherwise. Missing scalar
 * settings fall back to the default of their property type, and the dictionaries come from the
 * controller. Without JSON, InitializeComponent creates empty children instead. Both paths finish
 * by copying the id from the class's Component attribute into componentId.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow
{
	/// <summary>
	/// The id given here is what the constructors and InitializeComponent read back through
	/// reflection to set componentId.
	/// </summary>
	[SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component( 30022 )]
	public class CallSubWorkflowEventConfiguration : EventConfiguration
	{
        /// <summary>
        /// JsonIgnore keeps this back-reference out of Newtonsoft serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #region Constructors

        public CallSubWorkflowEventConfiguration() : base()
        {
			// Advise the ComponentController of any child components registered in the InitializeComponent() procedure.

			InitializeComponent();
		}

		public CallSubWorkflowEventConfiguration(ComponentController controller, object parent, JObject jsonObject) : base( controller, parent, jsonObject )
		{
            // Stored after the base constructor has already received the same parent.
            this.parent = parent;

            if (jsonObject != null)
			{
				dynamic json = jsonObject;

				// An id above zero means the controller already holds an Expression for this JSON,
				// so that instance is fetched and shared rather than duplicated.
				int selectedWorkflowIndex = controller.GetComponentId(json.selectedWorkflow, typeof(Core.ConfiguredSmartFields.Expression));

                if (selectedWorkflowIndex > 0)
                {
                    this.selectedWorkflow = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.selectedWorkflow, selectedWorkflowIndex);
                }
                else
                {
                    // Zero or less falls through to building a fresh Expression owned by this
                    // configuration.
                    this.selectedWorkflow = new Core.ConfiguredSmartFields.Expression(controller, this, json.selectedWorkflow);
                }

				// An absent key takes the default of the property's type, so the cast never sees
				// null: no selectedWorkflowId gives 0, and no selectedWorkflowFullName gives null.
				this.selectedWorkflowId = (int)(json.selectedWorkflowId != null ? json.selectedWorkflowId : GetDefaultValue("selectedWorkflowId"));
				this.selectedWorkflowFullName = (string)(json.selectedWorkflowFullName != null ? json.selectedWorkflowFullName : GetDefaultValue("selectedWorkflowFullName"));
				this.synchronous = (bool)(json.synchronous != null ? json.synchronous : GetDefaultValue("synchronous"));
				this.processSendFields = controller.CreateVariantDictionary<string, PropertyMapperRowValueCollection>(this, json.processSendFields);
				this.processReturnFields = controller.CreateVariantDictionary<string, Core.ConfiguredSmartFields.Expression>(this, json.processReturnFields);
				this.account = (string)(json.account != null ? json.account : GetDefaultValue("account"));
				// The enum defaults are the enum value whose number is 0, because GetDefaultValue
				// creates a zeroed value type.
				this.subWorkflowCallType = (CallSubWorkflowCallingType)(json.subWorkflowCallType != null ? json.subWorkflowCallType : GetDefaultValue("subWorkflowCallType"));
				this.waitMode = (CallSubWorkflowWaitMode)(json.waitMode != null ? json.waitMode : GetDefaultValue("waitMode"));

				// Resolved the same way as selectedWorkflow: reuse when the controller returns an
				// id above zero, otherwise create.
				int slotInstanceDataIndex = controller.GetComponentId(json.slotInstanceData, typeof(Core.ConfiguredSmartFields.Expression));

                if (slotInstanceDataIndex > 0)
                {
                    this.slotInstanceData = controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, json.slotInstanceData, slotInstanceDataIndex);
                }
                else
                {
                    this.slotInstanceData = new Core.ConfiguredSmartFields.Expression(controller, this, json.slotInstanceData);
                }
            }
			else
			{
				// Advise the ComponentController of any child components registered in the InitializeComponent() procedure.

				InitializeComponent();
			}

			// The JSON branch skips InitializeComponent, so this repeats its attribute step to
			// make sure both branches set componentId.
			ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

			if (componentAttribute != null) this.componentId = componentAttribute.ComponentId;
		}

		#endregion

		/// <summary>
		/// This method registers any top-level child components.
		/// </summary>
		private void InitializeComponent()
		{
			this.selectedWorkflow = new Core.ConfiguredSmartFields.Expression();
			this.processSendFields = new VariantDictionaryCollection<string, PropertyMapperRowValueCollection>();
			this.processReturnFields = new VariantDictionaryCollection<string, Core.ConfiguredSmartFields.Expression>();
			this.slotInstanceData = new Core.ConfiguredSmartFields.Expression();

			ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

			if (componentAttribute != null ) this.componentId = componentAttribute.ComponentId;
		}

		#region Properties
		
		/// <summary>
		/// propName must name a public property of the runtime type, because the PropertyType
		/// lookup needs GetProperty to find it.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			Type propType = this.GetType().GetProperty(propName).PropertyType;
			if (propType.IsValueType)
			{
				// For value types, Activator gives the zeroed value, so int becomes 0 and bool
				// becomes false; reference types fall to null below.
				return Activator.CreateInstance(propType);
			}
			return null;
		}

		public Core.ConfiguredSmartFields.Expression selectedWorkflow { get; set; }

		public int selectedWorkflowId { get; set; }

		public string selectedWorkflowFullName { get; set; }

		public bool synchronous { get; set; }

		public VariantDictionaryCollection<string, PropertyMapperRowValueCollection> processSendFields { get; set; }

		public VariantDictionaryCollection<string, Core.ConfiguredSmartFields.Expression> processReturnFields { get; set; }

		public string account { get; set; }

		public CallSubWorkflowCallingType subWorkflowCallType { get; set; }

		public CallSubWorkflowWaitMode waitMode { get; set; }

		public Core.ConfiguredSmartFields.Expression slotInstanceData { get; set; }

		#endregion
	}
}
