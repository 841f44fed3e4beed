/*
 * Converts an item-reference smart field in the designer model into deployable field parts, and
 * converts those parts back into the model on load. Deploy resolves the referenced item reference
 * and its property, then builds an ItemReferenceFieldPart that carries an XML settings string and
 * registers it as a shape view item. Without a resolver type, that part is returned with a typed
 * return value. With one, the part becomes the id input of a management SmartObject method call
 * that turns users or groups into FQNs or emails. List parts may be wrapped in a Join function
 * with a ";" separator, and Load unwraps Join and management parts back down to the inner item
 * reference part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using SourceCode.WebDesigner.ServerProvider;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.Framework;
using SmartObjectField = SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions.SmartObjectField;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// Handler for item-reference smart fields. Controller, ShapesView, GetMappedViewItem,
    /// MappedViewItem and Load&lt;T&gt; are not declared in this class, so they come from
    /// HandlerBase or its ancestors. Most steps in Deploy and the wrapper methods either write
    /// shape view items into ShapesView or resolve references through Controller.
    /// </summary>
    public class ItemReferenceFieldHandler : HandlerBase
    {
        #region K2Application Management ObjectType
        /// <summary>
        /// DisplayName given to every management SmartObject part created by
        /// CreateK2ApplicationFieldPart.
        /// </summary>
        private const string K2Application_DisplayName = "K2Application";
        /// <summary>
        /// Suffix appended to a service instance name to form the management SmartObject name.
        /// LoadFromSmartObjectFieldPart uses the same suffix with EndsWith to recognise such parts,
        /// so changing it breaks loading of parts that were already deployed.
        /// </summary>
        private const string K2Application_Name = "_Management_K2Application";
        #endregion

        #region Model

        /// <summary>
        /// Compared case-insensitively with the resolved method's type. A match sets IsList on the
        /// deployed part, which is the only thing that makes WrapInJoin add a Join function.
        /// </summary>
        private const string SmartObject_MethodType_List = "List";
        #region Settings
        /// <summary>
        /// Element names for the settings XML. A SmartObject-property reference produces
        /// Settings/method/{objectName, methodName, methodType}. An item-reference reference
        /// produces Settings/property/{name, value}.
        /// </summary>
        private const string ItemReference_Settings = "Settings";
        private const string ItemReference_Settings_Method = "method";
        private const string ItemReference_Settings_ObjectName = "objectName";
        private const string ItemReference_Settings_MethodName = "methodName";
        private const string ItemReference_Settings_MethodType = "methodType";

        /// <summary>
        /// The property element records which property of the parent item reference the field
        /// reads, together with its value.
        /// </summary>
        private const string ItemReference_Settings_Property = "property";
        private const string ItemReference_Settings_Property_Name = "name";
        private const string ItemReference_Settings_Property_Value = "value";
        #endregion
        #endregion
        #region Smart Object

        /// <summary>
        /// Attribute read from the root element of the methods-definition XML of a dynamic
        /// SmartObject, giving the service instance that hosts the management SmartObject.
        /// </summary>
        private const string ServiceInstanceNameAttribute = "serviceInstanceName";
        /// <summary>
        /// Serves as the key of the wizard control value that holds the methods-definition XML. It
        /// is also the ".MethodsDefinition" text stripped from a definition reference to reach the
        /// values collection.
        /// </summary>
        private const string MethodsDefinition = "MethodsDefinition";

        #region Methods
        /// <summary>
        /// Display names set on the management part next to the matching method system names held
        /// in _subContextMethodLookup.
        /// </summary>
        private const string SmartObjectMethodDescription_GetK2EmailsForSharePointGroupMembers = "Get K2 Emails for SharePoint Group Members";
        private const string SmartObjectMethodDescription_GetK2FQNForSharePointGroups = "Get K2 FQN For SharePoint Groups";

        private const string SmartObjectMethodDescription_GetK2EmailsForSharePointUsers = "Get K2 Emails for SharePoint users";
        private const string SmartObjectMethodDescription_GetK2FQNForSharePointUsers = "Get K2 FQN For SharePoint Users";

        #endregion
        #region Inputs
        /// <summary>
        /// Type string given to every management-call input and return created below.
        /// </summary>
        private const string SmartObjectMethod_Type_Text = "Text";
        /// <summary>
        /// UserIds and GroupIds carry the item reference values into the lookup call. Load searches
        /// for these same keys to find the inner part again.
        /// </summary>
        private const string SmartObjectMethod_Input_UserIds = "UserIds";
        private const string SmartObjectMethod_Input_GroupIds = "GroupIds";
        /// <summary>
        /// Receives a fixed literal value in SetK2LabelInput.
        /// </summary>
        private const string SmartObjectMethod_Input_K2Label = "K2Label";
        /// <summary>
        /// Set only on FQN lookups, never on email lookups, from a copy of the part's Server field.
        /// </summary>
        private const string SmartObjectMethod_Input_HostServerConnectionString = "HostServerConnectionString";

        #endregion
        #region Return
        /// <summary>
        /// The return selected on FQN lookups.
        /// </summary>
        private const string SmartObjectMethod_Return_K2FQN = "K2FQN";
        /// <summary>
        /// The return selected on email lookups.
        /// </summary>
        private const string SmartObjectMethod_Return_K2Mail = "K2Mail";
        #endregion
        #region Property
        /// <summary>
        /// Property definition added to every management part, whether the lookup is for an FQN or
        /// an email.
        /// </summary>
        private const string SmartObjectMethod_Property_K2FQN = "K2FQN";
        private const string SmartObjectMethod_Property_K2Mail = "K2Mail";
        #endregion
        #endregion
        #region Functions
        /// <summary>
        /// Name given to created Join parts. LoadFromFunctionFieldPart compares against this exact
        /// name to recognise a wrapped item reference.
        /// </summary>
        private const string Function_Join_Name = "Join";
        /// <summary>
        /// Method description stored on created Join parts.
        /// </summary>
        private const string Function_Join_MethodDescription = "Join(Values, Seperator)";
        #region MethodPath
        /// <summary>
        /// Assembly-qualified type name and method name, separated by '|', stored as the MethodPath
        /// of created Join parts.
        /// </summary>
        private const string Function_Join_MethodPath = "SourceCode.Workflow.Functions.TextManipulation, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|Join";
        #endregion
        #region Inputs
        /// <summary>
        /// Values receives the list part, typed string[]. Seperator receives the ";" literal, typed
        /// string.
        /// </summary>
        private const string Function_Join_Input_Values = "Values";
        private const string Function_Join_Input_Seperator = "Seperator";
        #endregion
        #endregion
        /// <summary>
        /// Maps the four resolver types that translate straight into a management method call onto
        /// that method's system name. User and Group are absent; they reach this map only through
        /// the email or FQN wrappers. Load also uses the values as the set of method names it
        /// accepts.
        /// </summary>
        private Dictionary<ShapeItemReferenceFieldEventItem.ResolverType, string> _subContextMethodLookup = new Dictionary<ShapeItemReferenceFieldEventItem.ResolverType, string>
        {
            { ShapeItemReferenceFieldEventItem.ResolverType.GroupEmail, "GetK2EmailsForSharePointGroupMembers" },
            { ShapeItemReferenceFieldEventItem.ResolverType.GroupFQN, "GetK2FQNForSharePointGroups" },
            { ShapeItemReferenceFieldEventItem.ResolverType.UserEmail, "GetK2EmailsForSharePointUsers" },
            { ShapeItemReferenceFieldEventItem.ResolverType.UserFQN, "GetK2FQNForSharePointUsers" },
        };

        /// <summary>
        /// Service type passed when asking the server which service instance hosts a statically
        /// referenced SmartObject.
        /// </summary>
        private const string SharePoint_Service_Type = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";

        /// <summary>
        /// Full type names of an expression's parent that count as a destination context. For User
        /// and Group resolvers outside a decorated expression, such a parent turns the raw item
        /// reference into an FQN lookup.
        /// </summary>
        private List<string> _destinationComponents = new List<string>
        {
            "SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DestinationSet",
            "SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DeadlineRedirectAction",
        };

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ItemReferenceFieldHandler" /> class.
        /// </summary>
        public ItemReferenceFieldHandler()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ItemReferenceFieldHandler" /> class.
        /// </summary>
        /// <param name="controller">The controller used to interact with the
        /// current project.</param>
        public ItemReferenceFieldHandler(ComponentController controller)
            : base(controller)
        { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ItemReferenceFieldHandler" /> class.
        /// </summary>
        /// <param name="controller">The controller used to interact with the
        /// current project.</param>
        /// <param name="view">The currently active shape view.</param>
        /// <param name="processView">The process view.</param>
        public ItemReferenceFieldHandler(
            ComponentController controller,
            ShapesView view,
            ProcessView processView)
            : base(controller, view, processView)
        { }

        /// <summary>
        /// The deploy.
        /// </summary>
        /// <param name="modelObject">
        /// The model object.
        /// </param>
        /// <typeparam name="T">
        /// The return type to deploy to.
        /// </typeparam>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException("modelObject");
            }

            // The as-cast gives null for any other model type, which the inner Deploy rejects with
            // ArgumentNullException. The result may be an ItemReferenceFieldPart, a Join
            // FunctionFieldPart or a SmartObjectFieldPart, so the cast to T throws
            // InvalidCastException when T cannot hold the part that is returned.
            return (T)this.Deploy(Controller, modelObject as ItemReferenceField);
        }

        /// <summary>
        /// The deploy.
        /// </summary>
        /// <param name="controller">
        /// The controller. It provides access to the API and the current
        /// location when requesting deployment of a model.
        /// </param>
        /// <param name="modelItemReferenceSmartField">
        /// The model item reference smart field.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// itemReferenceDefinitionReference cannot be null or white space
        /// </exception>
        /// <exception cref="Exception">
        /// Unable to resolve the Smart Object Field through the resolved item
        /// reference definition.
        /// </exception>
        public object Deploy(ComponentController controller, ItemReferenceField modelItemReferenceSmartField)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            if (modelItemReferenceSmartField == null)
            {
                throw new ArgumentNullException("modelItemReferenceSmartField");
            }

            // A missing definition reference fails in one of two ways. A field without a title
            // gets a bare ArgumentNullException; a titled field gets a formatted message naming
            // the title, so the designer can tell which field is broken.
            if (string.IsNullOrWhiteSpace(modelItemReferenceSmartField.itemReferenceDefinitionReference))
            {
                if (string.IsNullOrEmpty(modelItemReferenceSmartField.title))
                {
                    throw new ArgumentNullException("itemReferenceDefinitionReference");
                }

                throw new Exception(string.Format(
                    Resources.ItemReferenceParentReferenceError,
                    modelItemReferenceSmartField.title));
            }

            // The resolved item reference supplies the type that picks the settings branch below,
            // plus the system name and title copied onto the part.
            ItemReference itemReference = Helper.ResolveReference<ItemReference>(controller, modelItemReferenceSmartField.itemReferenceDefinitionReference);

            // The property field can come from three places: a direct SmartObjectPropertyField
            // reference, the propertyReference of an ExternalReferencePropertyReference, or, for
            // ItemReference types, a field built from the item reference's single property. It
            // must be set by the check after the branches.
            SmartObjectPropertyField smartObjectPropertyField = null;
            ExternalReferencePropertyReference smartObjectPropertyReference = null;
            if (!string.IsNullOrEmpty(modelItemReferenceSmartField.smartObjectPropertyReference))
            {
                // If the model's smartObjectPropertyReference points to another reference - we need to resolve that first
                smartObjectPropertyReference = controller.ResolveReference<ExternalReferencePropertyReference>(modelItemReferenceSmartField.smartObjectPropertyReference);

                // When the string does not resolve as an indirection, the same string is tried as
                // a property field directly.
                if (smartObjectPropertyReference == null)
                {
                    // Assume support for other types
                    smartObjectPropertyField = controller.ResolveReference<SmartObjectPropertyField>(modelItemReferenceSmartField.smartObjectPropertyReference);
                }
                else if (!string.IsNullOrEmpty(smartObjectPropertyReference.propertyReference))
                {
                    smartObjectPropertyField = controller.ResolveReference<SmartObjectPropertyField>(smartObjectPropertyReference.propertyReference);
                }
            }

            // Only the SmartObjectProperty branch sets these. For ItemReference types both stay
            // false, so the part is never Join-wrapped and no dynamic item reference reaches the
            // wrappers.
            var methodIsList = false;
            var methodIsInteractive = false;

            XElement itemReferenceSettings = new XElement(ItemReference_Settings);
            // The SmartObjectProperty branch needs both the SmartObject reference and the method
            // reference; either one missing throws before anything is built.
            if (itemReference.type == ItemReferenceItemTypes.SmartObjectProperty)
            {
                if (string.IsNullOrWhiteSpace(itemReference.smartObjectReference))
                {
                    throw new ArgumentNullException("smartObjectReference");
                }

                if (string.IsNullOrWhiteSpace(itemReference.methodReference))
                {
                    throw new ArgumentNullException("methodReference");
                }

                SmartObjectField smartObjectField = controller.ResolveReference<SmartObjectField>(itemReference.smartObjectReference);
                if (smartObjectField == null)
                {
                    throw new Exception(Resources.SmartObjectFieldReferenceError);
                }

                // Marks the resolved model SmartObject as referenced. This is a side effect on a
                // shared model object, not on the part being built.
                smartObjectField.hasReference = true;

                SmartObjectMethodField smartObjectMethodField =
                    controller.ResolveReference<SmartObjectMethodField>(
                        itemReference.methodReference);
                if (smartObjectMethodField == null)
                {
                    throw new Exception(Resources.SmartObjectMethodReferenceError);
                }

                // For example, a method type of "list" or "LIST" sets IsList to true, while "Read"
                // sets it to false.
                methodIsList = string.Equals(smartObjectMethodField.type, SmartObject_MethodType_List, StringComparison.OrdinalIgnoreCase);
                // A dynamic SmartObject makes the item reference itself be passed to the wrappers.
                // The management SmartObject name then comes from its methods-definition XML
                // rather than from the property's parent SmartObject.
                methodIsInteractive = smartObjectField.isDynamic;

                // Store settings for deployed SharePoint Item References.
                itemReferenceSettings.Add(new XElement(
                    ItemReference_Settings_Method,
                    new XElement(ItemReference_Settings_ObjectName, smartObjectField.systemName),
                    new XElement(ItemReference_Settings_MethodName, smartObjectMethodField.systemName),
                    new XElement(ItemReference_Settings_MethodType, smartObjectMethodField.type)));
            }
            else if (itemReference.type == ItemReferenceItemTypes.ItemReference)
            {
                // Point it to the Parent ItemReference current Property
                var propertyValue = string.Empty;
                // When there is exactly one property, a new field is built from it. That field
                // replaces any property field resolved above, and its value is the property's own
                // value. With zero or several properties, the resolved field's system name doubles
                // as the value.
                if (itemReference.properties != null && itemReference.properties.Count == 1)
                {
                    smartObjectPropertyField = new SmartObjectPropertyField
                    {
                        systemName = itemReference.properties[0].name,
                        displayName = itemReference.properties[0].title
                    };

                    propertyValue = itemReference.properties[0].value;
                }
                else
                {
                    propertyValue = smartObjectPropertyField.systemName;
                }

                // Produces, for example, <property><name>Id</name><value>Id</value></property>
                // when a resolved field named Id is reused as the value.
                XElement propertyElement = new XElement(ItemReference_Settings_Property);
                XElement propertyName = new XElement(
                    ItemReference_Settings_Property_Name,
                    smartObjectPropertyField.systemName);
                XElement propertyFormat = new XElement(ItemReference_Settings_Property_Value, propertyValue);

                propertyElement.Add(propertyName);
                propertyElement.Add(propertyFormat);

                itemReferenceSettings.Add(propertyElement);
            }

            // For item types that match neither branch, the settings stay an empty Settings
            // element, and only the property field resolved from the model is used.
            if (smartObjectPropertyField == null)
            {
                throw new Exception(Resources.SmartObjectPropertyFieldReferenceError);
            }

            ItemReferenceFieldPart itemReferenceFieldPart = new ItemReferenceFieldPart();

            // IsList later decides whether WrapInJoin adds a Join function around this part.
            itemReferenceFieldPart.IsList = methodIsList;

            itemReferenceFieldPart.ItemReferenceName = itemReference.systemName;
            itemReferenceFieldPart.ItemReferenceDisplayName = itemReference.title;
            // Names the property of the resolved item reference that supplies the runtime value.
            itemReferenceFieldPart.ItemReferenceRuntimeProperty = smartObjectPropertyField.systemName; // Related Property of the resolved Item Reference
            itemReferenceFieldPart.ItemReferenceRuntimePropertyFriendlyName = modelItemReferenceSmartField.title;

            // Properties needed for Process.xml deployment.
            itemReferenceFieldPart.ItemReferenceType = itemReference.type.ToString();
            // XElement.ToString returns indented XML text; an item type that matches neither
            // branch stores "<Settings />".
            itemReferenceFieldPart.ItemReferenceSettings = itemReferenceSettings.ToString();

            // Create shape used to bind until Item Reference.
            if (ShapesView != null)
            {
                // The part is registered under the model field's internalId, so Load can copy that
                // id back through the mapped view item.
                ShapeViewItem shapeViewItem =
                    ShapesView.AddShapeViewItem(
                        "ItemReferenceFieldPart",
                        itemReferenceFieldPart,
                        modelItemReferenceSmartField.internalId);
                if (shapeViewItem != null)
                {
                    shapeViewItem.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.ItemReference;
                    // These two quick-reference keys are the strings
                    // LoadFromItemReferenceFieldPart looks up. Renaming either key breaks
                    // round-tripping.
                    shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(
                        new ShapeItemString("itemReferenceDefinitionReference", modelItemReferenceSmartField.itemReferenceDefinitionReference));

                    shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.Add(
                        new ShapeItemString("smartObjectPropertyReference", modelItemReferenceSmartField.smartObjectPropertyReference));

                    // The resolver type is stored as an event item so Load can restore it.
                    // GetResolverType throws on an unknown string, so an invalid resolver fails
                    // here, before any wrapping.
                    if (!string.IsNullOrEmpty(modelItemReferenceSmartField.resolverType))
                    {
                        var resolverType = GetResolverType(modelItemReferenceSmartField.resolverType);
                        shapeViewItem.ShapeEventItemData = new ShapeItemReferenceFieldEventItem
                        {
                            Type = resolverType
                        };
                    }
                }
            }

            // True when the parent expression is a decorated part. In that case a list result must
            // be reduced to a single string through Join.
            var isInDecoratorContext = IsInDecoratorContext(modelItemReferenceSmartField);
            // With no resolver, the item reference part is used as it is. It is Join-wrapped only
            // when it is both decorated and a list; otherwise it gets a typed return.
            if (string.IsNullOrEmpty(modelItemReferenceSmartField.resolverType))
            {
                if (isInDecoratorContext)
                {
                    return WrapInJoin(itemReferenceFieldPart);
                }

                // The return is keyed by the property's system name, the same name stored in
                // ItemReferenceRuntimeProperty.
                itemReferenceFieldPart.Properties.Returns.Add(smartObjectPropertyField.systemName, new Return(smartObjectPropertyField.systemName,
                        new K2Field(),
                        smartObjectPropertyField.type,
                        true));
                // Calls the string overload declared below, not Object.GetType. It maps the
                // property's type string onto a runtime type.
                itemReferenceFieldPart.ValueType = this.GetType(smartObjectPropertyField.type);
                return itemReferenceFieldPart;
            }
            else
            {
                // The dynamic item reference is passed only when the SmartObject is dynamic;
                // otherwise null tells the wrappers to derive the management name from the
                // property's parent SmartObject.
                return WrapSubContext(modelItemReferenceSmartField, itemReferenceFieldPart, smartObjectPropertyField, isInDecoratorContext, methodIsInteractive ? itemReference : null);
            }
        }

        /// <summary>
        /// Maps a SmartObject property type string onto a runtime type, ignoring case. For example,
        /// "Number" gives Int64 and "YesNo" gives Boolean, while null, empty or any unlisted string
        /// such as "Text" gives string.
        /// </summary>
        internal Type GetType(string smartObjectPropertyType)
        {
            Type type = typeof(string);
            if (!string.IsNullOrEmpty(smartObjectPropertyType))
            {
                switch (smartObjectPropertyType.ToLower())
                {
                    case "number":
                        {
                            type = typeof(Int64);
                            break;
                        }
                    case "guid":
                        {
                            type = typeof(Guid);
                            break;
                        }
                    case "decimal":
                        {
                            type = typeof(Decimal);
                            break;
                        }
                    case "datetime":
                        {
                            type = typeof(DateTime);
                            break;
                        }
                    case "yesno":
                        {
                            type = typeof(Boolean);
                            break;
                        }
                    default:
                        {
                            type = typeof(string);
                            break;
                        }
                }
            }
            return type;
        }

        /// <summary>
        /// Dispatches on the resolver type, with format meaning the field sits in a decorated
        /// expression. User and Group depend on context; the four FQN and email types always build
        /// a management call; Label and Description are only Join-wrapped. Any other parsed value
        /// returns the part unchanged.
        /// </summary>
        internal K2FieldPart WrapSubContext(ItemReferenceField modelItemReference, ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            if (modelItemReference == null)
            {
                throw new ArgumentNullException("modelItemReference");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            if (smartObjectPropertyField == null)
            {
                throw new ArgumentNullException("smartObjectPropertyField");
            }

            // Parsed again rather than reused from Deploy, so an invalid string throws here too
            // when this method is called directly.
            switch (GetResolverType(modelItemReference.resolverType))
            {
                case ShapeItemReferenceFieldEventItem.ResolverType.User:
                    return WrapUserContext(modelItemReference, itemRefPart, smartObjectPropertyField, format, dynamicItemReference);

                case ShapeItemReferenceFieldEventItem.ResolverType.Group:
                    return WrapGroupContext(modelItemReference, itemRefPart, smartObjectPropertyField, format, dynamicItemReference);

                case ShapeItemReferenceFieldEventItem.ResolverType.UserFQN:
                    return WrapUserFQNContext(itemRefPart, smartObjectPropertyField, format, dynamicItemReference);

                case ShapeItemReferenceFieldEventItem.ResolverType.GroupFQN:
                    return WrapGroupFQNContext(itemRefPart, smartObjectPropertyField, format, dynamicItemReference);

                case ShapeItemReferenceFieldEventItem.ResolverType.UserEmail:
                    return WrapUserEmailContext(itemRefPart, smartObjectPropertyField, format, dynamicItemReference);

                case ShapeItemReferenceFieldEventItem.ResolverType.GroupEmail:
                    return WrapGroupEmailContext(itemRefPart, smartObjectPropertyField, format, dynamicItemReference);

                case ShapeItemReferenceFieldEventItem.ResolverType.Label:
                case ShapeItemReferenceFieldEventItem.ResolverType.Description:
                    return WrapDisplayName(itemRefPart, format);

                default:
                    return itemRefPart;
            }
        }

        /// <summary>
        /// Follows a chain of steps: definition reference, then the values-collection reference,
        /// then the resolved collection, then the methods-definition text. That text is parsed as
        /// XML and the root's serviceInstanceName attribute is read. XElement.Parse throws
        /// XmlException when the text is not well-formed XML.
        /// </summary>
        internal string GetServiceInstanceNameFromDynamicSmartObject(ItemReference dynamicItemReference)
        {
            string wizardContolValuesReference = GetWizardContolValuesReferenceFromMethodDefinition(dynamicItemReference);
            var valuesCollection = Controller.ResolveReference<VariantDictionaryCollection<string, ControlValueCollection>>(wizardContolValuesReference);
            return XElement.Parse(GetMethodsDefinitionXmlFromValuesCollection(valuesCollection)).Attribute(ServiceInstanceNameAttribute).Value;
        }

        internal string GetWizardContolValuesReferenceFromMethodDefinition(ItemReference dynamicItemReference)
        {
            if (dynamicItemReference == null)
            {
                throw new ArgumentNullException("dynamicItemReference");
            }

            if (string.IsNullOrEmpty(dynamicItemReference.definition))
            {
                throw new ArgumentNullException("definition");
            }

            // For example, "Wizard.Values.MethodsDefinition" becomes "Wizard.Values". Replace
            // removes every occurrence, not only a trailing one.
            return dynamicItemReference.definition.Replace(string.Format(".{0}", MethodsDefinition), string.Empty);
        }

        internal string GetMethodsDefinitionXmlFromValuesCollection(VariantDictionaryCollection<string, ControlValueCollection> valuesCollection)
        {
            if (valuesCollection == null)
            {
                throw new ArgumentNullException("valuesCollection");
            }

            if (!valuesCollection.ContainsKey(MethodsDefinition))
            {
                throw new Exception(Resource.ex_ItemReferenceFieldHander_MethodsDefinition);
            }

            // The value must be an expression holding exactly one smart field, and that field must
            // be a TextField. A null expression makes the null-conditional comparison false, so it
            // falls through to the final throw.
            var expression = valuesCollection[MethodsDefinition].value;
            if (expression?.smartFields.Count == 1)
            {
                if (!(expression.smartFields[0] is TextField methodsDefinition))
                {
                    throw new Exception(Resource.ex_ItemReferenceFieldHander_MethodsDefinition);
                }

                return methodsDefinition.text;
            }

            throw new Exception(Resource.ex_ItemReferenceFieldHander_MethodsDefinition);
        }

        internal ShapeItemReferenceFieldEventItem.ResolverType GetResolverType(string resolverType)
        {
            // Parsing ignores case, so "userfqn" gives UserFQN. A null or unmatched string throws
            // with the resolver text in the message. A numeric string such as "99" parses even
            // when no member has that value, and WrapSubContext then returns the part unchanged.
            if (!Enum.TryParse<ShapeItemReferenceFieldEventItem.ResolverType>(resolverType, true, out var type))
            {
                throw new Exception(string.Format(Resource.ex_ItemReferenceFieldHandler_InvalidResolverType, resolverType));
            }

            return type;
        }

        /// <summary>
        /// A decorated field gets an email lookup, a field under a destination component gets an
        /// FQN lookup, and any other field keeps the raw item reference part. Format is tested
        /// first, so a decorated field inside a destination still gets the email lookup.
        /// </summary>
        internal K2FieldPart WrapUserContext(ItemReferenceField modelItemReference, ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            if (modelItemReference == null)
            {
                throw new ArgumentNullException("modelItemReference");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            if (smartObjectPropertyField == null)
            {
                throw new ArgumentNullException("smartObjectPropertyField");
            }

            // The management SmartObject name comes from the dynamic item reference when one is
            // given, and otherwise from the static property's parent SmartObject.
            if (format)
            {
                var smoPartUserEmail = dynamicItemReference == null
                                           ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                           : CreateK2ApplicationFieldPart(dynamicItemReference);

                return WrapUserEmailContext(smoPartUserEmail, itemRefPart, format);
            }
            else if (IsInDestinationContext(modelItemReference))
            {
                var smoPartUserFqn = dynamicItemReference == null
                                         ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                         : CreateK2ApplicationFieldPart(dynamicItemReference);

                return WrapUserFQNContext(smoPartUserFqn, itemRefPart, format);
            }

            return itemRefPart;
        }

        /// <summary>
        /// Mirrors WrapUserContext for groups: decorated fields get the group email lookup,
        /// destination fields get the group FQN lookup, and all others keep the raw part.
        /// </summary>
        internal K2FieldPart WrapGroupContext(ItemReferenceField modelItemReference, ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            if (modelItemReference == null)
            {
                throw new ArgumentNullException("modelItemReference");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            if (smartObjectPropertyField == null)
            {
                throw new ArgumentNullException("smartObjectPropertyField");
            }

            if (format)
            {
                var smoPartGroupEmail = dynamicItemReference == null
                                            ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                            : CreateK2ApplicationFieldPart(dynamicItemReference);

                return WrapGroupEmailContext(smoPartGroupEmail, itemRefPart, format);
            }
            else if (IsInDestinationContext(modelItemReference))
            {
                var smoPartGroupFqn = dynamicItemReference == null
                                          ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                          : CreateK2ApplicationFieldPart(dynamicItemReference);

                return WrapGroupFQNContext(smoPartGroupFqn, itemRefPart, format);
            }

            return itemRefPart;
        }

        /// <summary>
        /// Picks the management part source the same way as the context wrappers, then fills it in
        /// as a user FQN lookup.
        /// </summary>
        internal K2FieldPart WrapUserFQNContext(ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            var smoPartUserFqn = dynamicItemReference == null
                                     ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                     : CreateK2ApplicationFieldPart(dynamicItemReference);

            return WrapUserFQNContext(smoPartUserFqn, itemRefPart, format);
        }

        /// <summary>
        /// Turns the management part into a user FQN call. It sets the method names, the UserIds,
        /// label and connection inputs, the K2FQN return and the K2FQN property, then Join-wraps
        /// the result when format is set and the part is a list.
        /// </summary>
        internal K2FieldPart WrapUserFQNContext(SmartObjectFieldPart smoPart, ItemReferenceFieldPart itemRefPart, bool format)
        {
            if (smoPart == null)
            {
                throw new ArgumentNullException("smoPart");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            smoPart.MethodDisplayName = new K2Field(new ValueTypePart(SmartObjectMethodDescription_GetK2FQNForSharePointUsers));
            smoPart.MethodName = new K2Field(new ValueTypePart(_subContextMethodLookup[ShapeItemReferenceFieldEventItem.ResolverType.UserFQN]));

            // SetUserIdsInput Join-wraps a list item reference part, so the UserIds input receives
            // one ";"-separated string value rather than a list.
            SetUserIdsInput(itemRefPart, smoPart);
            SetK2LabelInput(smoPart);
            SetHostServerConnectionStringInput(smoPart);
            SetK2FQNReturn(smoPart);

            SetK2FQNProperty(smoPart);

            if (format)
            {
                return WrapInJoin(smoPart);
            }

            return smoPart;
        }

        internal K2FieldPart WrapGroupFQNContext(ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            var smoPartGroupFqn = dynamicItemReference == null
                                      ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                      : CreateK2ApplicationFieldPart(dynamicItemReference);

            return WrapGroupFQNContext(smoPartGroupFqn, itemRefPart, format);
        }

        /// <summary>
        /// Group counterpart of the user FQN wrapper. It differs only in the method names and in
        /// using GroupIds as the id input.
        /// </summary>
        internal K2FieldPart WrapGroupFQNContext(SmartObjectFieldPart smoPart, ItemReferenceFieldPart itemRefPart, bool format)
        {
            if (smoPart == null)
            {
                throw new ArgumentNullException("smoPart");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            // The method name must be one of the _subContextMethodLookup values; otherwise
            // LoadFromSmartObjectFieldPart will not recognise the part.
            smoPart.MethodName = new K2Field(new ValueTypePart(_subContextMethodLookup[ShapeItemReferenceFieldEventItem.ResolverType.GroupFQN]));
            smoPart.MethodDisplayName = new K2Field(new ValueTypePart(SmartObjectMethodDescription_GetK2FQNForSharePointGroups));

            SetGroupIdsInput(itemRefPart, smoPart);
            SetK2LabelInput(smoPart);
            SetHostServerConnectionStringInput(smoPart);
            SetK2FQNReturn(smoPart);

            SetK2FQNProperty(smoPart);

            if (format)
            {
                return WrapInJoin(smoPart);
            }

            return smoPart;
        }

        internal K2FieldPart WrapUserEmailContext(ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            var smoPartUserEmail = dynamicItemReference == null
                                       ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                       : CreateK2ApplicationFieldPart(dynamicItemReference);

            return WrapUserEmailContext(smoPartUserEmail, itemRefPart, format);
        }

        /// <summary>
        /// Turns the management part into a user email call. Unlike the FQN wrappers it adds no
        /// HostServerConnectionString input, and it selects the K2Mail return while still adding
        /// the K2FQN property.
        /// </summary>
        internal K2FieldPart WrapUserEmailContext(SmartObjectFieldPart smoPart, ItemReferenceFieldPart itemRefPart, bool format)
        {
            if (smoPart == null)
            {
                throw new ArgumentNullException("smoPart");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            smoPart.MethodDisplayName = new K2Field(new ValueTypePart(SmartObjectMethodDescription_GetK2EmailsForSharePointUsers));
            smoPart.MethodName = new K2Field(new ValueTypePart(_subContextMethodLookup[ShapeItemReferenceFieldEventItem.ResolverType.UserEmail]));

            SetUserIdsInput(itemRefPart, smoPart);
            SetK2LabelInput(smoPart);
            SetK2MailReturn(smoPart);

            SetK2FQNProperty(smoPart);

            if (format)
            {
                return WrapInJoin(smoPart);
            }

            return smoPart;
        }

        internal K2FieldPart WrapGroupEmailContext(ItemReferenceFieldPart itemRefPart, SmartObjectPropertyField smartObjectPropertyField, bool format, ItemReference dynamicItemReference)
        {
            var smoPartGroupEmail = dynamicItemReference == null
                                        ? CreateK2ApplicationFieldPart(smartObjectPropertyField)
                                        : CreateK2ApplicationFieldPart(dynamicItemReference);

            return WrapGroupEmailContext(smoPartGroupEmail, itemRefPart, format);
        }

        /// <summary>
        /// Group counterpart of the user email wrapper, using GroupIds and the group email method
        /// names.
        /// </summary>
        internal K2FieldPart WrapGroupEmailContext(SmartObjectFieldPart smoPart, ItemReferenceFieldPart itemRefPart, bool format)
        {
            if (smoPart == null)
            {
                throw new ArgumentNullException("smoPart");
            }

            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            smoPart.MethodName = new K2Field(new ValueTypePart(
                _subContextMethodLookup[ShapeItemReferenceFieldEventItem.ResolverType.GroupEmail]));
            smoPart.MethodDisplayName = new K2Field(new ValueTypePart(SmartObjectMethodDescription_GetK2EmailsForSharePointGroupMembers));

            SetGroupIdsInput(itemRefPart, smoPart);
            SetK2LabelInput(smoPart);
            SetK2MailReturn(smoPart);
            SetK2FQNProperty(smoPart);

            if (format)
            {
                return WrapInJoin(smoPart);
            }

            return smoPart;
        }

        /// <summary>
        /// Label and Description need no lookup call. The part stays as it is unless it is
        /// decorated, in which case a list is reduced with Join.
        /// </summary>
        internal K2FieldPart WrapDisplayName(
            ItemReferenceFieldPart itemRefPart,
            bool format)
        {
            if (!format)
            {
                return itemRefPart;
            }

            return WrapInJoin(itemRefPart);
        }

        /// <summary>
        /// Static path to a management part: property field, then its parent method, then its
        /// parent SmartObject's system name, then the hosting service instance, then that name with
        /// the suffix appended. For example, instance "Sales" gives
        /// "Sales_Management_K2Application".
        /// </summary>
        internal SmartObjectFieldPart CreateK2ApplicationFieldPart(SmartObjectPropertyField smartObjectPropertyField)
        {
            var smartObjectSystemName = GetSmartObjectSystemName(smartObjectPropertyField);
            var managementSmoName = GetK2ApplicationManagementSmartObjectName(smartObjectSystemName);
            return CreateK2ApplicationFieldPart(managementSmoName);
        }

        /// <summary>
        /// Dynamic path: the service instance name is taken from the methods-definition XML instead
        /// of being looked up on the server.
        /// </summary>
        internal SmartObjectFieldPart CreateK2ApplicationFieldPart(ItemReference dynamicItemReference)
        {
            var serviceInstanceName = GetServiceInstanceNameFromDynamicSmartObject(dynamicItemReference);
            var managementSmoName = AppendManagementSmartObjectName(serviceInstanceName);
            return CreateK2ApplicationFieldPart(managementSmoName);
        }

        /// <summary>
        /// Builds the management SmartObject part shared by all lookups. Server is the project's
        /// default SmartObject environment field, the Guid is left empty and the part is marked as
        /// a list method.
        /// </summary>
        internal SmartObjectFieldPart CreateK2ApplicationFieldPart(string managementSmartobjectName)
        {
            if (string.IsNullOrEmpty(managementSmartobjectName))
            {
                throw new ArgumentNullException("managementSmartobjectName");
            }

            var k2AppPart = new SmartObjectFieldPart
            {
                Name = new K2Field(new ValueTypePart(managementSmartobjectName)),
                Server = EnvironmentFieldHandler.GetDefaultEnvironmentFieldByTypeAsK2Field(Controller, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField)),
                SmartObjectGuid = Guid.Empty,
                DisplayName = new K2Field(new ValueTypePart(K2Application_DisplayName)),
                IsListMethod = true
            };

            // Registered under the fixed internal id 1, the same id WrapInJoin uses for its Join
            // parts.
            ShapeViewItem viewItem =
                ShapesView.AddShapeViewItem(
                    "ItemReferenceFieldPart_ManagementSmartObject",
                    k2AppPart,
                    1);
            if (viewItem != null)
            {
                viewItem.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.ItemReference;
            }

            return k2AppPart;
        }

        /// <summary>
        /// Reduces a list part to one string. A part that is not a list comes back unchanged; a
        /// list part becomes the Values input of a new Join function part, with ";" as the
        /// Seperator input.
        /// </summary>
        internal K2FieldPart WrapInJoin(K2FieldPart input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Because CreateJoinFieldPart sets IsList to false, passing a Join part back in
            // returns it as it is, so nesting never produces two Joins.
            if (!input.IsList)
            {
                return input;
            }

            FunctionFieldPart join = CreateJoinFieldPart();

            // This call also overwrites the input's ValueType with string.
            this.SetValuesFunctionInput(join, input);
            this.SetSeperatorFunctionInput(join);

            var viewItem = ShapesView.AddShapeViewItem(
                "ItemReferenceFieldPart_Formatted",
                join,
                1);

            if (viewItem != null)
            {
                viewItem.ShapeSmartFieldData.SmartFieldType = SmartFieldTypes.ItemReference;
            }

            return join;
        }

        /// <summary>
        /// The Join part declares string as both its value type and its return type. Its IsList is
        /// false, so it counts as a single value everywhere downstream.
        /// </summary>
        internal FunctionFieldPart CreateJoinFieldPart()
        {
            var part = new FunctionFieldPart
            {
                WizardDefinition = new FunctionFieldPartDefinition(),
                Name = Function_Join_Name,
                MethodDescription = Function_Join_MethodDescription,
                ValueType = typeof(string),
                ReturnType = typeof(string),
                IsList = false,
                MethodPath = Function_Join_MethodPath
            };

            return part;
        }

        internal void SetValuesFunctionInput(FunctionFieldPart part, K2FieldPart input)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Changes the wrapped part in place; its previous ValueType, for example Int64 set
            // from a "number" property, is lost.
            input.ValueType = typeof(string);
            var valuesInput = new FunctionInput
            {
                Name = Function_Join_Input_Values,
                Type = typeof(string[]),
                Value = new K2Field(input)
            };

            part.Inputs.Add(valuesInput);
        }

        internal void SetSeperatorFunctionInput(FunctionFieldPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            // The separator is always the literal ";".
            var seperatorInput = new FunctionInput
            {
                Name = Function_Join_Input_Seperator,
                Type = typeof(string),
                Value = new K2Field(new ValueTypePart(";"))
            };

            part.Inputs.Add(seperatorInput);
        }

        internal void SetUserIdsInput(ItemReferenceFieldPart itemRefPart, SmartObjectFieldPart part)
        {
            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            // Each call creates a new Join part and shape item when the item reference part is a
            // list, so every management call owns its own Join.
            K2FieldPart join = WrapInJoin(itemRefPart);

            var input = new Input(SmartObjectMethod_Input_UserIds, new[] { new K2Field(join) })
            {
                Type = SmartObjectMethod_Type_Text
            };

            // Indexer assignment replaces any UserIds input already on the part instead of failing
            // on a duplicate key.
            part.Properties.Inputs[SmartObjectMethod_Input_UserIds] = input;
        }

        internal void SetGroupIdsInput(ItemReferenceFieldPart itemRefPart, SmartObjectFieldPart part)
        {
            if (itemRefPart == null)
            {
                throw new ArgumentNullException("itemRefPart");
            }

            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            K2FieldPart join = WrapInJoin(itemRefPart);

            var input = new Input(SmartObjectMethod_Input_GroupIds, new[] { new K2Field(join) })
            {
                Type = SmartObjectMethod_Type_Text
            };

            // Stored under the GroupIds key; Load checks this key before UserIds.
            part.Properties.Inputs[SmartObjectMethod_Input_GroupIds] = input;
        }

        internal void SetK2LabelInput(SmartObjectFieldPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            // The label input is always the literal "SP".
            var input = new Input(
                    SmartObjectMethod_Input_K2Label,
                    new[] {
                        new K2Field(new ValueTypePart("SP"))
                    })
            {
                Type = SmartObjectMethod_Type_Text
            };

            part.Properties.Inputs[SmartObjectMethod_Input_K2Label] = input;
        }

        /// <summary>
        /// Reads part.Server, so it has to run after CreateK2ApplicationFieldPart has set that
        /// field.
        /// </summary>
        internal void SetHostServerConnectionStringInput(SmartObjectFieldPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            var input = new Input(
                    SmartObjectMethod_Input_HostServerConnectionString,
                    new[] {
                        part.Server.Clone<K2Field>() // Must clone.
                    })
            {
                Type = SmartObjectMethod_Type_Text
            };

            part.Properties.Inputs[SmartObjectMethod_Input_HostServerConnectionString] = input;
        }

        internal void SetK2FQNReturn(SmartObjectFieldPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            // The return is stored by key and then marked selected through the stored entry, so an
            // earlier K2FQN return on the part is replaced.
            Return returnK2FQN = new Return(SmartObjectMethod_Return_K2FQN)
            {
                Type = SmartObjectMethod_Type_Text
            };

            part.Properties.Returns[SmartObjectMethod_Return_K2FQN] = returnK2FQN;
            part.Properties.Returns[SmartObjectMethod_Return_K2FQN].IsSelected = true;
        }

        internal void SetK2MailReturn(SmartObjectFieldPart part)
        {
            Return returnK2Mail = new Return(SmartObjectMethod_Return_K2Mail)
            {
                Type = SmartObjectMethod_Type_Text
            };
            // Same pattern as SetK2FQNReturn, selecting K2Mail as the value the email lookup
            // yields.
            part.Properties.Returns[SmartObjectMethod_Return_K2Mail] = returnK2Mail;
            part.Properties.Returns[SmartObjectMethod_Return_K2Mail].IsSelected = true;
        }

        internal void SetK2FQNProperty(SmartObjectFieldPart part)
        {
            Property propertyK2FQN = new Property
            {
                Name = SmartObjectMethod_Property_K2FQN,
                DisplayName = SmartObjectMethod_Property_K2FQN,
                Type = SmartObjectMethod_Type_Text
            };
            // Uses Add rather than the indexer, so whether a second call on the same part fails
            // depends on the collection's Add.
            part.Properties.Properties.Add(SmartObjectMethod_Property_K2FQN, propertyK2FQN);
        }

        internal void SetK2MailProperty(SmartObjectFieldPart part)
        {
            Property propertyK2FQN = new Property
            {
                Name = SmartObjectMethod_Property_K2Mail,
                DisplayName = SmartObjectMethod_Property_K2Mail,
                Type = SmartObjectMethod_Type_Text
            };
            part.Properties.Properties.Add(SmartObjectMethod_Property_K2Mail, propertyK2FQN);
        }

        /// <summary>
        /// Walks up two parents. A property whose parent is not a SmartObjectMethodField, or whose
        /// grandparent is not a SmartObjectField, yields null, and
        /// GetK2ApplicationManagementSmartObjectName then throws ArgumentNullException.
        /// </summary>
        internal string GetSmartObjectSystemName(SmartObjectPropertyField propertyField)
        {
            if (propertyField == null)
            {
                throw new ArgumentNullException("propertyField");
            }

            ExternalReferenceDefinition methodField = propertyField.parent as SmartObjectMethodField;
            var smartObjectField = methodField?.parent as SmartObjectField;
            return smartObjectField?.systemName;
        }

        private string GetK2ApplicationManagementSmartObjectName(string smartobjectSystemName)
        {
            if (string.IsNullOrEmpty(smartobjectSystemName))
            {
                throw new ArgumentNullException("smartobjectSystemName");
            }

            string serviceInstanceName = GetServiceInstanceNameFromSmartObjectName(smartobjectSystemName);
            return AppendManagementSmartObjectName(serviceInstanceName);
        }

        internal string AppendManagementSmartObjectName(string serviceInstanceName)
        {
            // string.Format renders a null instance name as empty, so a SmartObject with no
            // matching service instance gives just "_Management_K2Application".
            return string.Format("{0}{1}", serviceInstanceName, K2Application_Name);
        }

        /// <summary>
        /// The get service instance name from smart object name.
        /// </summary>
        /// <param name="smartObjectSystemName">
        /// The smart object system name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// The smart object system name is null or white space.
        /// </exception>
        private string GetServiceInstanceNameFromSmartObjectName(string smartObjectSystemName)
        {
            if (string.IsNullOrWhiteSpace(smartObjectSystemName))
            {
                throw new ArgumentNullException("smartObjectSystemName");
            }

            // Asks the server, through the controller's service provider, which instances of the
            // service type host the SmartObject. Distinct then FirstOrDefault picks the first
            // unique name, or null when there is none.
            var smartObjectClientServerClient = (ISmartObjectClientServerClient)Controller.ServiceProvider.GetService(typeof(ISmartObjectClientServerClient));
            return smartObjectClientServerClient
                .GetServiceInstanceNameBySmoNameAndServiceType(smartObjectSystemName, SharePoint_Service_Type)
                .Distinct()
                .FirstOrDefault();
        }

        #region Load

        /// <summary>
        /// Loads the specified K2 FieldPart and creates a model field from it.
        /// </summary>
        /// <param name="persistableObject">
        /// The K2 persistable object that have to be wrapped in a model
        /// object/field
        /// </param>
        /// <returns>
        /// If conversion to model object/field is not possible it returns null,
        /// otherwise the created model object/field
        /// </returns>
        protected override object Load(PersistableObject persistableObject)
        {
            // Tries each part type in turn: an item reference part directly, a Join function, then
            // a management SmartObject call. The first type match decides the result, and any
            // other type loads as null.
            if (persistableObject == null)
            {
                throw new ArgumentNullException("persistableObject");
            }

            {
                var itemReferenceFieldPart = persistableObject as ItemReferenceFieldPart;
                if (itemReferenceFieldPart is object)
                {
                    return LoadFromItemReferenceFieldPart(itemReferenceFieldPart);
                }
            }

            {
                var fieldPart = persistableObject as FunctionFieldPart;
                if (fieldPart is object)
                {
                    return LoadFromFunctionFieldPart(fieldPart);
                }
            }

            {
                var fieldPart = persistableObject as SmartObjectFieldPart;
                if (fieldPart is object)
                {
                    return LoadFromSmartObjectFieldPart(fieldPart);
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilding needs the mapped shape view item and both quick references. If either
        /// reference is missing the method returns null, even though the title has already been
        /// copied.
        /// </summary>
        private object LoadFromItemReferenceFieldPart(ItemReferenceFieldPart itemReferenceFieldPart)
        {
            ItemReferenceField itemReferenceField = new ItemReferenceField();

            itemReferenceField.title = itemReferenceFieldPart.ItemReferenceRuntimePropertyFriendlyName;

            ShapeViewItem shapeViewItem = GetMappedViewItem<ShapeViewItem>();
            if (shapeViewItem is object)
            {
                // The id comes from MappedViewItem, not from the ShapeViewItem fetched just above.
                itemReferenceField.internalId = MappedViewItem.InternalId;

                if (shapeViewItem.ShapeEventItemData is ShapeItemReferenceFieldEventItem eventItem)
                {
                    // Restores the resolver as the enum member name, for example "UserFQN", which
                    // GetResolverType parses back on the next deploy.
                    itemReferenceField.resolverType = eventItem.Type.ToString();
                }

                // Map extension properties
                if (shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("smartObjectPropertyReference", out var smartObjectPropertyReference))
                {
                    itemReferenceField.smartObjectPropertyReference = smartObjectPropertyReference.Value;

                    if (shapeViewItem.ShapeSmartFieldData.QuickReferenceCollection.TryGetValue("itemReferenceDefinitionReference", out var itemReferenceDefinitionReference))
                    {
                        itemReferenceField.itemReferenceDefinitionReference = itemReferenceDefinitionReference.Value;
                        return itemReferenceField;
                    }
                }
            }

            return null;
        }

        private object LoadFromFunctionFieldPart(FunctionFieldPart fieldPart)
        {
            if (fieldPart is null)
            {
                return null;
            }

            // A function part is taken as a wrapped item reference only if it is named Join, has
            // exactly two inputs, and its first input holds exactly one part. Other functions load
            // as null.
            if (fieldPart.Name != Function_Join_Name)
            {
                return null;
            }

            if (fieldPart.Inputs.Count != 2)
            {
                return null;
            }

            var inputValues = fieldPart.Inputs[0];
            var inputValuesValue = inputValues.Value;
            // A null Parts collection makes the comparison with 1 true, so that case returns null
            // as well.
            if (inputValuesValue is null || inputValuesValue.Parts?.Count != 1)
            {
                return null;
            }

            // The first input is Values, as added by SetValuesFunctionInput before the separator;
            // its single part is loaded as an ItemReferenceField.
            return this.Load<ItemReferenceField>(inputValues.Value.Parts[0]);
        }

        private object LoadFromSmartObjectFieldPart(SmartObjectFieldPart fieldPart)
        {
            if (fieldPart is null)
            {
                return null;
            }

            K2FieldPartCollection nameParts = fieldPart?.Name?.Parts;
            // For example, a name of "Sales_Management_K2Application" passes, while a name in two
            // parts or without the suffix loads as null.
            if (nameParts?.Count != 1 || !nameParts[0].Text.EndsWith(K2Application_Name))
            {
                return null;
            }

            K2FieldPartCollection methodNameParts = fieldPart.MethodName?.Parts;
            // The method name must be one of the four lookup methods, so a management SmartObject
            // called with any other method is not treated as an item reference.
            if (methodNameParts?.Count != 1 || !IsValidSubContextMethodName(methodNameParts[0].Text))
            {
                return null;
            }

            PersistableObjectDictionary<Input> inputs = fieldPart.Properties.Inputs;
            Input input = null;
            // GroupIds is checked before UserIds; parts built here only ever carry one of the two.
            if (inputs.ContainsKey(SmartObjectMethod_Input_GroupIds))
            {
                input = inputs[SmartObjectMethod_Input_GroupIds];
            }
            else if (inputs.ContainsKey(SmartObjectMethod_Input_UserIds))
            {
                input = inputs[SmartObjectMethod_Input_UserIds];
            }

            // The single part is the inner item reference part, or a Join wrapping it when
            // SetUserIdsInput or SetGroupIdsInput saw a list. Loading it can therefore go through
            // the Join path again.
            if (input is null || input.Values?.Count != 1 || input.Values[0].Parts?.Count != 1)
            {
                return null;
            }

            return Load<ItemReferenceField>(input.Values[0].Parts[0]);
        }

        /// <summary>
        /// Checks membership against the lookup's method names; the comparison is exact, with case
        /// respected.
        /// </summary>
        private bool IsValidSubContextMethodName(string text)
        {
            var knowMethodNames = _subContextMethodLookup.Values;
            return knowMethodNames.Contains(text);
        }

        #endregion

        /// <summary>
        /// True only when the direct parent is an Expression marked as a decorated part. For any
        /// other parent, including none, it is false.
        /// </summary>
        internal bool IsInDecoratorContext(ItemReferenceField field)
        {
            return field.parent is Expression parent
&& parent.isDecoratedPart;
        }

        /// <summary>
        /// True when the field's parent is an Expression whose own parent is one of the destination
        /// component types. For example, an expression under a DestinationSet gives true, while an
        /// expression with no parent gives false.
        /// </summary>
        internal bool IsInDestinationContext(ItemReferenceField field)
        {
            if (!(
field.parent is Expression parent && parent.parent != null))
            {
                return false;
            }

            // Compares full type names exactly, so a subclass of a listed component does not count
            // as a destination.
            string parentType = parent.parent.GetType().FullName;
            return _destinationComponents.Contains(parentType);
        }
    }
}
