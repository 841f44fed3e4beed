/*
 * Models a workflow process as a generic container of nodes, links, configuration, UI data,
 * external reference definitions, tracked references and errors. The parameterless constructor
 * starts it empty. The controller constructor fills it from a JSON object through the controller,
 * or falls back to the same empty state when the JSON is null.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    using System;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    #region Component Declaration

    /// <summary>
    /// The new() constraints let the code create default configuration and UI instances when none
    /// are supplied.
    /// </summary>
    [Component(-2)]
    public class Process<IConfigurationType, IUIType, INodeType, ILinkType>: NamedObject
        where IConfigurationType : class, new()
        where IUIType : class, new()
        where INodeType : class, new()
        where ILinkType : class, new()
    {
        // This is a reference to the parent object in the component hierarchy.
        [JsonIgnore()]
        public object parent { get; set; }

#pragma warning disable
        public Process()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The base constructor runs first with the same controller, parent and JSON, and only then
        /// is parent stored here.
        /// </summary>
        public Process(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                nodes = controller.CreateVariantList<INodeType>(this, ((dynamic)jsonObject).nodes);
                links = controller.CreateVariantList<ILinkType>(this, ((dynamic)jsonObject).links);
                // Unlike the lists, configuration and ui are null-checked, so a missing JSON
                // member gives a fresh default instance instead of a controller call.
                configuration = ((dynamic)jsonObject).configuration != null ? controller.GetObject<IConfigurationType>(this, ((dynamic)jsonObject).configuration) : new IConfigurationType();
                ui = ((dynamic)jsonObject).ui != null ? controller.GetObject<IUIType>(this, ((dynamic)jsonObject).ui) : new IUIType();
                externalReferenceDefinitions =
                    controller.CreateVariantList<ExternalReferenceDefinition>(this, ((dynamic)jsonObject).externalReferenceDefinitions);
                trackedReferences = controller.CreateVariantList<TrackedReference>(this, ((dynamic)jsonObject).trackedReferences);
                errors = controller.CreateVariantList<ErrorInformation>(this, ((dynamic)jsonObject).errors);
            }
            else
            {
                InitializeComponent();
            }
        }

		/// <summary>
		/// Gives every member a non-null empty or default value, so both construction paths without
		/// JSON end in the same state.
		/// </summary>
		private void InitializeComponent()
		{
            nodes = new VariantListCollection<INodeType>();
            links = new VariantListCollection<ILinkType>();
            configuration = new IConfigurationType();
            ui = new IUIType();
            externalReferenceDefinitions = new VariantListCollection<ExternalReferenceDefinition>();
            trackedReferences = new VariantListCollection<TrackedReference>();
            errors = new VariantListCollection<ErrorInformation>();
		}

        /// <summary>
        /// Looks up the named public property by reflection and returns a zeroed value for value
        /// types (an int property gives 0) and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                return Activator.CreateInstance(propType);
            }
            return null;
        }

		/// <summary>
		/// Unlike parent, these properties carry no JsonIgnore attribute.
		/// </summary>
		public VariantListCollection<INodeType> nodes { get; set; }
		public VariantListCollection<ILinkType> links { get; set; }
		public IConfigurationType configuration { get; set; }
		public IUIType ui { get; set; }
		public VariantListCollection<ExternalReferenceDefinition> externalReferenceDefinitions { get; set; }
		public VariantListCollection<TrackedReference> trackedReferences { get; set; }
		public VariantListCollection<ErrorInformation> errors { get; set; }
#pragma warning restore
    }
    #endregion
}
