/*
 * Holds the values configured for one control in a smart wizard event: security values and
 * property-mapper row values keyed by string, plus an expression, a filter and list options. It is
 * built either empty, with fresh default members, or from a JSON object through a
 * ComponentController. For each single-object member, a positive component id reported by the
 * controller means the instance is fetched with GetObject; otherwise a new one is built from the
 * JSON fragment. Both paths then copy the id from the Component attribute into componentId.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
    #region Referenced Types


    #region SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.ValidatedComponent

    /// <summary>
    /// Both construction paths read this attribute back by reflection to set componentId.
    /// </summary>
    [Component(60000)]
    public class ControlValueCollection : ValidatedComponent
    {
        /// <summary>
        /// JsonIgnore keeps the owner reference out of serialized output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// ControlValueCollection
        /// </summary>
        public ControlValueCollection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ControlValueCollection
        /// </summary>
        public ControlValueCollection(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // The parent goes to the base constructor too; keeping it here makes it readable
            // through this property.
            this.parent = parent;

            // A null JSON object gives the same defaults as the parameterless constructor.
            if (jsonObject != null)
            {
                #region Deserialize Members

                //securityValues
                securityValues =
                    controller.CreateVariantDictionary<string, SecurityControlValueCollection>(
                        this,
                        ((dynamic)jsonObject).securityValues
                    );

                //values
                values =
                    controller.CreateVariantDictionary<string, PropertyMapperRowValueCollection>(
                        this,
                        ((dynamic)jsonObject).values
                    );

                //value
                int id = controller.GetComponentId(((dynamic)jsonObject).value, typeof(Core.ConfiguredSmartFields.Expression));
                // If GetComponentId returns a positive id, GetObject is called with that id. Zero
                // or a negative value instead constructs a new Expression from the JSON fragment.
                if (id > 0)
                {
                    value =
                        controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, ((dynamic)jsonObject).value, id);
                }
                else
                {
                    value =
                        new Core.ConfiguredSmartFields.Expression(controller, this, ((dynamic)jsonObject).value);
                }

                //filterValue
                id = controller.GetComponentId(((dynamic)jsonObject).filterValue, typeof(Core.ConfiguredRules.ConfiguredFilter));
                // Same id check as for value, applied to the filter.
                if (id > 0)
                {
                    filterValue =
                        controller.GetObject<Core.ConfiguredRules.ConfiguredFilter>(this, ((dynamic)jsonObject).filterValue, id);
                }
                else
                {
                    filterValue =
                        new Core.ConfiguredRules.ConfiguredFilter(controller, this, ((dynamic)jsonObject).filterValue);
                }

                //listOptions
                id = controller.GetComponentId(((dynamic)jsonObject).listOptions, typeof(SmartObjectListOptions));
                // Same id check again, applied to the list options.
                if (id > 0)
                {
                    listOptions =
                        controller.GetObject<SmartObjectListOptions>(this, ((dynamic)jsonObject).listOptions, id);
                }
                else
                {
                    listOptions =
                        new SmartObjectListOptions(controller, this, ((dynamic)jsonObject).listOptions);
                }

                #endregion

                // GetType() reads the attribute from the runtime type, so a subclass with its own
                // Component attribute gets its own id. Without an attribute, componentId keeps
                // whatever the base constructor set.
                var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();

                if (componentIdAttribute != null)
                {
                    componentId = componentIdAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        #region Helper Methods

        /// <summary>
        /// Shared by the parameterless constructor and the null-JSON path. It assigns empty
        /// dictionaries and default-constructed members, so none of these properties start as null.
        /// </summary>
        private void InitializeComponent()
        {
            #region Initialize Default Member Values

            //securityValues
            securityValues =
                new VariantDictionaryCollection<string, SecurityControlValueCollection>();

            //values
            values =
                new VariantDictionaryCollection<string, PropertyMapperRowValueCollection>();

            //value
            value =
                new Core.ConfiguredSmartFields.Expression();

            //filterValue
            filterValue =
                new Core.ConfiguredRules.ConfiguredFilter();

            //listOptions
            listOptions =
                new SmartObjectListOptions();

            #endregion

            var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();

            if (componentIdAttribute != null)
            {
                componentId = componentIdAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Get the Type default value for a specific object property using its property name
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // GetProperty returns null for an unknown name, so reading PropertyType then throws a
            // NullReferenceException.
            var propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
            {
                // Value types get their zero value from Activator: for an int property the result
                // is 0, for a bool property it is false.
                return Activator.CreateInstance(propType);
            }

            // Reference-typed properties, such as any of the collections here, default to null.
            return null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// SecurityControlValueCollection Dictionary
        /// </summary>
        public VariantDictionaryCollection<string, SecurityControlValueCollection> securityValues { get; set; }

        /// <summary>
        /// PropertyMapperRowValueCollection Dictionary
        /// </summary>
        public VariantDictionaryCollection<string, PropertyMapperRowValueCollection> values { get; set; }

        /// <summary>
        /// Expression
        /// </summary>
        public Core.ConfiguredSmartFields.Expression value { get; set; }

        /// <summary>
        /// ConfiguredFilter
        /// </summary>
        public Core.ConfiguredRules.ConfiguredFilter filterValue { get; set; }

        /// <summary>
        /// SmartObjectListOptions
        /// </summary>
        public SmartObjectListOptions listOptions { get; set; }

        #endregion


    }

    #endregion

    #endregion
}
