/*
 * Exposes a "Property" service object that lists, loads and rebinds the properties of model
 * complex types inside a named deployment session. DescribeSchema registers the object's
 * properties, parameters and six methods, and Execute turns the incoming method name into one
 * private handler. Each handler reads its inputs from the broker's service object, opens a package
 * deployment manager and a client session, reads or edits the session model, and hands a DataTable
 * to broker.ServicePackage.ResultTable. The three write handlers edit inside a model changeset,
 * commit it, then call session.Synchronize. The three list and read handlers build rows with the
 * same variable lookup, IsPromotable rule and default-value text.
 */
namespace SourceCode.SmartObjects.Services.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Collections;
    using SourceCode.ComponentModel.Design;
    using SourceCode.Deployment.Management;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using ModelComplexType = SourceCode.ComponentModel.ComplexType;
    using ModelProperty = SourceCode.ComponentModel.Property;
    using ModelVariable = SourceCode.ComponentModel.Variable;

    /// <summary>
    /// Class for Deployment service property methods and meta builders.
    /// </summary>
    internal static class Property
    {
        // The service property name.
        public const string Name = "Property";
        /// <summary>
        /// SmartObjectType is set from Name, so both constants hold the same text and either can be
        /// used where the object's name is expected.
        /// </summary>
        public const string SmartObjectType = Name;

        #region Meta definition

        /// <summary>
        /// Describes the schema for this service
        /// </summary>
        /// <param name="serviceInstance">The service instance to describe</param>
        /// <param name="serviceFolders">The service folders to describe</param>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            // Each WithMethodBuilder call opens a method definition and EndMethod returns to the
            // object builder, so inputs, parameters and returns bind to the nearest open method.
            // WithParameterDefinition runs before the method that uses that parameter through
            // WithParameter. The return names listed here are also the column names the handlers
            // add to their DataTables, so a property added to a method's return list also needs a
            // matching column and row value in that handler.
            ServiceObjectBuilder<PropertyMethods> serviceObject =
                new ServiceObjectBuilder<PropertyMethods>(Name).WithServiceType(Property.Name)
                    .WithProperty(PropertyNames.Id, SoType.Number)
                    .WithProperty(PropertyNames.ImagePath, SoType.Text)
                    .WithProperty(PropertyNames.IsPromotable, SoType.YesNo)
                    .WithProperty(PropertyNames.ParentId, SoType.Number)
                    .WithProperty(PropertyNames.SessionName, SoType.Text)
                    .WithProperty(PropertyNames.Name, SoType.Text)
                    .WithProperty(PropertyNames.Namespace, SoType.Text)
                    .WithProperty(PropertyNames.ReturnTypeDisplayName, SoType.Text)
                    .WithProperty(PropertyNames.ReturnTypeName, SoType.Text)
                    .WithProperty(PropertyNames.ReturnTypeNamespace, SoType.Text)
                    .WithProperty(PropertyNames.VariableId, SoType.Number)
                    .WithProperty(PropertyNames.VariableDisplayName, SoType.Text)
                    .WithProperty(PropertyNames.DefaultValue, SoType.Text)
                    .WithProperty(PropertyNames.ValueStatusPath, SoType.Text)
                    .WithMethodBuilder(PropertyMethods.GetList, MethodType.List)
                        .WithInput(true, PropertyNames.SessionName)
                        .WithInput(true, PropertyNames.ParentId)
                        .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.IsPromotable, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.ReturnTypeDisplayName, PropertyNames.ReturnTypeName, PropertyNames.ReturnTypeNamespace, PropertyNames.VariableId, PropertyNames.VariableDisplayName, PropertyNames.ValueStatusPath, PropertyNames.DefaultValue)
                    .EndMethod()
                    .WithMethodBuilder(PropertyMethods.GetAll, MethodType.List)
                        .WithInput(true, PropertyNames.SessionName)
                        .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.IsPromotable, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.ReturnTypeDisplayName, PropertyNames.ReturnTypeName, PropertyNames.ReturnTypeNamespace, PropertyNames.VariableId, PropertyNames.VariableDisplayName, PropertyNames.ValueStatusPath, PropertyNames.DefaultValue)
                    .EndMethod()
                        .WithMethodBuilder(PropertyMethods.Load, MethodType.Read)
                        .WithInput(true, PropertyNames.SessionName)
                        .WithInput(true, PropertyNames.Id)
                        .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.IsPromotable, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.ReturnTypeDisplayName, PropertyNames.ReturnTypeName, PropertyNames.ReturnTypeNamespace, PropertyNames.VariableId, PropertyNames.VariableDisplayName, PropertyNames.ValueStatusPath, PropertyNames.DefaultValue)
                    .EndMethod()
                    .WithParameterDefinition(ParameterNames.PromoteToVariableVariableName, SoType.Text)
                    .WithMethodBuilder(PropertyMethods.PromoteToVariable, MethodType.Read)
                        .WithInput(true, PropertyNames.SessionName)
                        .WithInput(true, PropertyNames.Id)
                        .WithParameter(ParameterNames.PromoteToVariableVariableName, SoType.Text, isRequired: true, description: PropertyResources.ParamPromoteToVariableVariableName)
                        .WithReturn(PropertyNames.VariableId)
                    .EndMethod()
                    .WithParameterDefinition(ParameterNames.UnbindVariableDeleteVariableIfNotUsed, SoType.YesNo)
                    .WithMethodBuilder(PropertyMethods.RevertProperty, MethodType.Read)
                        .WithInput(true, PropertyNames.SessionName)
                        .WithInput(true, PropertyNames.Id)
                        .WithParameter(ParameterNames.UnbindVariableDeleteVariableIfNotUsed, SoType.YesNo, isRequired: true, description: PropertyResources.ParamUnbindVariableDeleteVariableIfNotUsed)
                        .WithReturn(PropertyNames.VariableId)
                    .EndMethod()
                    .WithMethodBuilder(PropertyMethods.AssignVariable, MethodType.Read)
                        .WithInput(true, PropertyNames.SessionName)
                        .WithInput(true, PropertyNames.Id)
                        .WithInput(true, PropertyNames.VariableId)
                        .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.ReturnTypeDisplayName, PropertyNames.ReturnTypeName, PropertyNames.ReturnTypeNamespace, PropertyNames.IsPromotable, PropertyNames.VariableId, PropertyNames.VariableDisplayName, PropertyNames.ValueStatusPath, PropertyNames.DefaultValue)
                    .EndMethod();

            // DEV: Explicitly make version an empty string to allow any and all views to target it.
            serviceObject.Service.Version = string.Empty;

            // Registration comes after Version is set to empty, so the registered definition
            // carries the empty version.
            serviceInstance.ServiceObjects.Create(serviceObject.Service);
        }

        /// <summary>
        /// Execute the specified method.
        /// </summary>
        /// <param name="broker">The deployment broker</param>
        /// <param name="method">The method to execute</param>
        public static void Execute(DeploymentService broker, string method)
        {
            // TryParse runs with ignoreCase true, so "getlist" and "GETLIST" both select GetList.
            // Enum parsing also accepts numeric text, so "2" selects Load.
            if (!Enum.TryParse(method, true, out PropertyMethods methodEnum))
            {
                // The message is formatted with the service object name and the raw method text
                // the caller sent.
                throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, Property.Name, method));
            }

            // Each handler takes only the broker and reads its inputs from it and writes its
            // result back to it, so the dispatcher passes nothing else.
            switch (methodEnum)
            {
                case PropertyMethods.GetList:
                    Property.GetList(broker);
                    break;
                case PropertyMethods.GetAll:
                    Property.GetAll(broker);
                    break;
                case PropertyMethods.Load:
                    Property.Load(broker);
                    break;
                case PropertyMethods.PromoteToVariable:
                    Property.PromoteToVariable(broker);
                    break;
                case PropertyMethods.RevertProperty:
                    Property.RevertProperty(broker);
                    break;
                case PropertyMethods.AssignVariable:
                    Property.AssignVariable(broker);
                    break;
            }
        }

        /// <summary>
        /// Method that describes the service object methods
        /// </summary>
        private enum PropertyMethods
        {
            /// <summary>
            /// The member names double as the public method names: DescribeSchema registers them
            /// and Execute parses incoming names back into these members, so renaming a member
            /// changes the name callers must send.
            /// </summary>
            GetList,
            GetAll,
            Load,
            PromoteToVariable,
            RevertProperty,
            AssignVariable
        }

        /// <summary>
        /// Static class that holds the names of all the service parameters.
        /// </summary>
        private static class ParameterNames
        {
            /// <summary>
            /// These names are used twice: in DescribeSchema to declare the parameters, and in the
            /// write handlers to read them from the method's MethodParameters. Both uses must keep
            /// the same text.
            /// </summary>
            public const string PromoteToVariableVariableName = "PromoteToVariableVariableName";
            public const string UnbindVariableDeleteVariableIfNotUsed = "UnbindVariableDeleteVariableIfNotUsed";
        }

        /// <summary>
        /// Static class that holds the names of all the service properties.
        /// </summary>
        private static class PropertyNames
        {
            /// <summary>
            /// Each name is used as a schema property, as a key for reading input values from the
            /// service object, and as a DataTable column name, so the three uses stay linked
            /// through these constants.
            /// </summary>
            public const string Id = "Id";
            /// <summary>
            /// IsPromotable is true only for writable properties that are not yet bound to a
            /// variable, which is the same condition PromoteToVariable checks before it acts.
            /// </summary>
            public const string IsPromotable = "IsPromotable";
            /// <summary>
            /// ParentId is an input only to GetList, where it is converted to an unsigned id of the
            /// complex type whose members are listed.
            /// </summary>
            public const string ParentId = "ParentId";
            /// <summary>
            /// SessionName is a required input of every method and names the client session opened
            /// for the call.
            /// </summary>
            public const string SessionName = "SessionName";
            public const string Name = "Name";
            public const string Namespace = "Namespace";
            public const string ReturnTypeDisplayName = "ReturnTypeDisplayName";
            public const string ReturnTypeName = "ReturnTypeName";
            public const string ReturnTypeNamespace = "ReturnTypeNamespace";
            /// <summary>
            /// VariableId is output as 0 when no bound variable is found. AssignVariable also takes
            /// it as an input, and both write handlers return it.
            /// </summary>
            public const string VariableId = "VariableId";
            public const string VariableDisplayName = "VariableDisplayName";
            /// <summary>
            /// DefaultValue holds the text produced by GetDefaultValue, which reads the property's
            /// original or current static value.
            /// </summary>
            public const string DefaultValue = "DefaultValue";
            public const string ImagePath = "ImagePath";
            /// <summary>
            /// ValueStatusPath holds the variable image path for a property bound to a variable and
            /// an empty string otherwise.
            /// </summary>
            public const string ValueStatusPath = "ValueStatusPath";
        }
        #endregion

        #region read methods

        /// <summary>
        /// Gets a list of Properties
        /// </summary>
        /// <param name="broker">The broker.</param>
        private static void GetList(DeploymentService broker)
        {
            string name = PropertyMethods.GetList.ToString();
            var methodToExecute = broker.Service.ServiceObjects[Property.Name].Methods;
            // The same service object carries both the incoming input values and, through the
            // broker, the outgoing result table.
            ServiceObject so = broker.Service.ServiceObjects[Property.Name];

            #region Input properties

            // get <SessionName> property (required)
            string sessionName = (string)so.Properties[PropertyNames.SessionName].Value;

            // get <ParentId> property (required)
            string parentId = (string)so.Properties[PropertyNames.ParentId].Value;

            #endregion

            // create result table
            DataTable resultTable = new DataTable();
            // Rows.Add below fills these columns by position, so the order of its arguments must
            // follow this column order. Only Id and VariableId are typed Int32 and IsPromotable is
            // typed bool; every other column defaults to string.
            resultTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.ImagePath);
            resultTable.Columns.Add(PropertyNames.IsPromotable, typeof(bool));
            resultTable.Columns.Add(PropertyNames.Name);
            resultTable.Columns.Add(PropertyNames.Namespace);
            resultTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            resultTable.Columns.Add(PropertyNames.VariableId, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.VariableDisplayName);
            resultTable.Columns.Add(PropertyNames.ValueStatusPath);
            resultTable.Columns.Add(PropertyNames.DefaultValue);

            // Acquire package deployment manager.
            using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
            using (ClientSession session = Session.OpenSession(deploymentManager, sessionName, true))
            {
                // Convert.ToUInt32 throws FormatException for non-numeric text and
                // OverflowException for negative values or values above 4294967295. A null string
                // converts to 0.
                uint parentIntId = Convert.ToUInt32(parentId);
                ModelComplexType parent = session.Model.GetModelItem<ModelComplexType>(parentIntId);
                // A null result covers both an id with no model item and an item that is not a
                // complex type. Either one fails with ArgumentException naming the numeric id.
                if (parent == null)
                {
                    throw new ArgumentException(string.Format(Resources.InvalidParentIdError, parentIntId));
                }

                // DEV: We are including read-write and read-only properties in this list, however, we are only editing scope: object properties and not arguments.
                foreach (ModelProperty property in parent.Members.OfType<ModelProperty>().Where(x => x.Scope != MemberScope.Argument))
                {
                    // For each property the variable and its display name start empty. They are
                    // filled only when the property's value is a variable reference, so unbound
                    // properties report VariableId 0 and an empty display name.
                    ModelVariable variable = null;
                    string variableDisplayName = string.Empty;
                    // A property that has been promoted or assigned holds a VariableRef as its
                    // Value in place of a static value, and that is the test for being bound.
                    bool isVariableRef = property.Value is VariableRef;

                    if (isVariableRef)
                    {
                        VariableRef variableRef = property.Value as VariableRef;
                        // The variable is found by the reference's name and namespace, taking the
                        // first match. If none is found, variable stays null, so the row shows
                        // VariableId 0 and an empty display name while ValueStatusPath still shows
                        // the variable image.
                        variable = session.Model.GetModelItemsByName<ModelVariable>(variableRef.Name, variableRef.Namespace).FirstOrDefault();
                        if (variable != null)
                        {
                            // DisplayName is used when it is non-empty and the variable's Name
                            // otherwise. For example, a variable named "Total" with no display
                            // name is shown as "Total".
                            if (!string.IsNullOrEmpty(variable.DisplayName))
                            {
                                variableDisplayName = variable.DisplayName;
                            }
                            else
                            {
                                variableDisplayName = variable.Name;
                            }
                        }
                    }

                    // IsPromotable is true only when the ReadWrite bit is set and the value is not
                    // a variable reference. A read-only property gives false, and so does a
                    // writable property that is already bound. ReturnTypeDisplayName is resolved
                    // through the session, while the type name and namespace come straight from
                    // ReturnType.
                    resultTable.Rows.Add(
                        property.Id,
                        ImagePath.GetTypeRefImagePathRecursive(property.ReturnType),
                        ((property.ModifierAttributes & AssignableModifiers.ReadWrite) != 0) && !isVariableRef, // IsPromotable
                        property.Name,
                        property.Namespace,
                        ComplexType.GetReturnTypeDisplayName(session, property.ReturnType),
                        property.ReturnType.Name,
                        property.ReturnType.Namespace,
                        variable != null ? variable.Id : 0,
                        variableDisplayName,
                        isVariableRef ? ImagePath.GetVariableImagePath() : string.Empty,
                        Property.GetDefaultValue(property));
                }
            }

            #region Set output properties

            // assign result table
            broker.ServicePackage.ResultTable = resultTable;

            #endregion
        }

        /// <summary>
        /// Gets a flat list of Properties for all Views in the Session
        /// </summary>
        /// <param name="broker">The broker.</param>
        private static void GetAll(DeploymentService broker)
        {
            string name = PropertyMethods.GetAll.ToString();
            var methodToExecute = broker.Service.ServiceObjects[Property.Name].Methods;

            // get <SessionName> property (required)
            string sessionName = broker.Service.ServiceObjects[Property.Name].Properties[PropertyNames.SessionName].Value.ToString();

            // create result table
            DataTable resultTable = new DataTable();
            // Same twelve columns, in the same order, as GetList, so rows from both methods have
            // one shape.
            resultTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.ImagePath);
            resultTable.Columns.Add(PropertyNames.IsPromotable, typeof(bool));
            resultTable.Columns.Add(PropertyNames.Name);
            resultTable.Columns.Add(PropertyNames.Namespace);
            resultTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            resultTable.Columns.Add(PropertyNames.VariableId, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.VariableDisplayName);
            resultTable.Columns.Add(PropertyNames.ValueStatusPath);
            resultTable.Columns.Add(PropertyNames.DefaultValue);

            // Acquire package deployment manager.
            using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
            using (ClientSession session = Session.OpenSession(deploymentManager, sessionName, true))
            {
                // Only the model's own members that are complex types with the Root flag are
                // visited. The properties of each one are read directly from its Members.
                foreach (ModelComplexType complexType in session.Model.Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Root)))
                {
                    // There is no scope filter here, unlike GetList, so argument-scope properties
                    // appear in this list as well.
                    foreach (ModelProperty property in complexType.Members.OfType<ModelProperty>())
                    {
                        ModelVariable variable = null;
                        string variableDisplayName = string.Empty;
                        // The binding test, variable lookup and display-name fallback match
                        // GetList, so a property gets the same values from either method.
                        bool isVariableRef = property.Value is VariableRef;

                        if (isVariableRef)
                        {
                            VariableRef variableRef = property.Value as VariableRef;
                            variable = session.Model.GetModelItemsByName<ModelVariable>(variableRef.Name, variableRef.Namespace).FirstOrDefault();
                            if (variable != null)
                            {
                                if (!string.IsNullOrEmpty(variable.DisplayName))
                                {
                                    variableDisplayName = variable.DisplayName;
                                }
                                else
                                {
                                    variableDisplayName = variable.Name;
                                }
                            }
                        }

                        // Row values and their order match GetList, including the IsPromotable
                        // rule and the VariableId of 0 when no variable is found.
                        resultTable.Rows.Add(
                            property.Id,
                            ImagePath.GetTypeRefImagePathRecursive(property.ReturnType),
                            ((property.ModifierAttributes & AssignableModifiers.ReadWrite) != 0) && !isVariableRef, // IsPromotable
                            property.Name,
                            property.Namespace,
                            ComplexType.GetReturnTypeDisplayName(session, property.ReturnType),
                            property.ReturnType.Name,
                            property.ReturnType.Namespace,
                            variable != null ? variable.Id : 0,
                            variableDisplayName,
                            isVariableRef ? ImagePath.GetVariableImagePath() : string.Empty,
                            Property.GetDefaultValue(property));
                    }
                }
            }

            #region Set output properties

            // assign result table
            broker.ServicePackage.ResultTable = resultTable;

            #endregion
        }

        /// <summary>
        /// Loads the Property based on an Id
        /// </summary>
        /// <param name="broker">The broker.</param>
        private static void Load(DeploymentService broker)
        {
            string name = PropertyMethods.Load.ToString();
            var methodToExecute = broker.Service.ServiceObjects[Property.Name].Methods;
            ServiceObject so = broker.Service.ServiceObjects[Property.Name];

            #region Input properties

            // get <SessionName> property (required)
            string sessionName = so.Properties[PropertyNames.SessionName].Value.ToString();

            // get <Id> property (required)
            string id = so.Properties[PropertyNames.Id].Value.ToString();

            #endregion

            // create result table
            DataTable resultTable = new DataTable();
            // Same column layout as GetList and GetAll. This method adds at most one row.
            resultTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.ImagePath);
            resultTable.Columns.Add(PropertyNames.IsPromotable, typeof(bool));
            resultTable.Columns.Add(PropertyNames.Name);
            resultTable.Columns.Add(PropertyNames.Namespace);
            resultTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            resultTable.Columns.Add(PropertyNames.VariableId, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.VariableDisplayName);
            resultTable.Columns.Add(PropertyNames.ValueStatusPath);
            resultTable.Columns.Add(PropertyNames.DefaultValue);

            // Acquire package deployment manager.
            using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
            using (ClientSession session = Session.OpenSession(deploymentManager, sessionName, true))
            {
                // The Id text is converted the same way as ParentId in GetList, with the same
                // FormatException and OverflowException cases.
                uint propertyId = Convert.ToUInt32(id);
                ModelProperty property = session.Model.GetModelItem<ModelProperty>(propertyId);
                // A missing id, or an id of an item that is not a property, is reported by the
                // ArgumentException in the else branch. So on success the table holds exactly one
                // row.
                if (property != null)
                {
                    ModelVariable variable = null;
                    string variableDisplayName = string.Empty;
                    bool isVariableRef = property.Value is VariableRef;

                    if (isVariableRef)
                    {
                        // The cast cannot yield null here because isVariableRef has already
                        // confirmed the type.
                        VariableRef variableRef = property.Value as VariableRef;
                        variable = session.Model.GetModelItemsByName<ModelVariable>(variableRef.Name, variableRef.Namespace).FirstOrDefault();
                        if (variable != null)
                        {
                            if (!string.IsNullOrEmpty(variable.DisplayName))
                            {
                                variableDisplayName = variable.DisplayName;
                            }
                            else
                            {
                                variableDisplayName = variable.Name;
                            }
                        }
                    }

                    // The row is built with the same rules as in the list methods, so Load and
                    // GetList agree for the same property.
                    resultTable.Rows.Add(
                        property.Id,
                        ImagePath.GetTypeRefImagePathRecursive(property.ReturnType),
                        ((property.ModifierAttributes & AssignableModifiers.ReadWrite) != 0) && !isVariableRef, // IsPromotable
                        property.Name,
                        property.Namespace,
                        ComplexType.GetReturnTypeDisplayName(session, property.ReturnType),
                        property.ReturnType.Name,
                        property.ReturnType.Namespace,
                        variable != null ? variable.Id : 0,
                        variableDisplayName,
                        isVariableRef ? ImagePath.GetVariableImagePath() : string.Empty,
                        Property.GetDefaultValue(property));
                }
                else
                {
                    throw new ArgumentException(string.Format(PropertyResources.PropertyDoesNotExistError, propertyId));
                }
            }

            #region Set output properties

            // assign result table
            broker.ServicePackage.ResultTable = resultTable;

            #endregion
        }

        #endregion

        #region write methods

        /// <summary>
        /// Promotes the Property to a Variable.
        /// </summary>
        /// <param name="broker">The broker.</param>
        private static void PromoteToVariable(DeploymentService broker)
        {
            string name = PropertyMethods.PromoteToVariable.ToString();
            var methodToExecute = broker.Service.ServiceObjects[Property.Name].Methods;
            // The variable name comes from the method's own parameters, not from the object
            // properties that hold SessionName and Id.
            var parameters = methodToExecute[name].MethodParameters;
            ServiceObject so = broker.Service.ServiceObjects[Property.Name];

            #region Input properties

            // get <PromoteToVariableVariableName> property (required)
            string promoteToVariableVariableName = (string)parameters[ParameterNames.PromoteToVariableVariableName].Value;

            // get <SessionName> property (required)
            string sessionName = so.Properties[PropertyNames.SessionName].Value.ToString();

            // get <Id> property (required)
            string id = so.Properties[PropertyNames.Id].Value.ToString();

            #endregion

            // create result table
            DataTable resultTable = new DataTable();
            // The result has a single column holding the new variable's id.
            resultTable.Columns.Add(PropertyNames.VariableId, typeof(Int32));

            // Acquire package deployment manager.
            using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
            using (ClientSession session = Session.OpenSession(deploymentManager, sessionName, true))
            {
                // The Id text is converted as in Load, so non-numeric or out-of-range text throws
                // before any session change.
                uint propertyId = Convert.ToUInt32(id);
                ModelProperty property = session.Model.GetModelItem<ModelProperty>(propertyId);

                // The checks run in a fixed order: the property must exist, then be writable, then
                // not already be bound. Each failure throws before any changeset is opened.
                if (property == null)
                {
                    throw new ArgumentException(string.Format(PropertyResources.PropertyDoesNotExistError, id));
                }

                // Do not allow read-only properties to be promoted (because we can not edit/revert their value).
                if ((property.ModifierAttributes & AssignableModifiers.ReadWrite) == 0)
                {
                    // A read-only property is rejected using its DisplayName in the message, while
                    // the other errors in this method use Name.
                    throw new InvalidOperationException(string.Format(PropertyResources.CannotPromotePropertyReadOnly, property.DisplayName));
                }

                // Do not allow a property to be promoted more than once.
                if (property.Value is VariableRef)
                {
                    // A value that is already a VariableRef means the property is bound, so
                    // promoting it again is refused.
                    throw new InvalidOperationException(string.Format(PropertyResources.CannotPromotePropertyAlreadyPromotedError, property.Name));
                }

                // The variable is placed on the topmost complex type that contains the property,
                // not on the property's direct parent.
                ModelComplexType parent = property.GetRootParentOfType<ModelComplexType>();
                if (parent != null)
                {
                    // Create a child variable as per other view and component properties already promoted
                    using (IModelChangeset changeset = session.Model.CreateChangeset("Promoting variable..."))
                    {
                        // The variable namespace is built from this fixed root plus the parent's
                        // name, so every variable promoted within one root type shares one
                        // namespace.
                        string rootNamespace = @"urn:SourceCode/ModelVariables";
                        var formalNamespace = new FormalNamespace(rootNamespace, parent.Name);
                        string variableNamespace = formalNamespace.ToString();
                        // The new variable takes the property's return type and its current value,
                        // so the static value moves into the variable before the property is
                        // rebound.
                        var newVar = new ModelVariable(promoteToVariableVariableName, variableNamespace, property.ReturnType, property.Value);
                        // The variable joins the parent's members before the property references
                        // it, which lets the reference and the id refer to an item that is part of
                        // the model.
                        parent.Members.Add(newVar);
                        // After this step the property's Value is a VariableRef, which is what
                        // GetList and the others use to report the property as bound.
                        property.Value = newVar.GetReference();
                        // The id is read once the variable has been added to the parent, and it
                        // becomes the single result row.
                        resultTable.Rows.Add(newVar.Id);
                        // Commit is called inside the using block. Disposal then closes the
                        // changeset whether or not an exception occurred earlier.
                        changeset.Commit();
                    }

                    // Synchronize runs after the changeset is committed and disposed, so the
                    // committed edit is what gets synchronized.
                    session.Synchronize();
                }
                else
                {
                    // Without a root complex parent there is nowhere to add the variable, so the
                    // method throws and the model is not changed.
                    throw new InvalidOperationException(string.Format(PropertyResources.CannotPromotePropertyNoParentError, property.Name));
                }
            }

            #region Set output properties

            // assign result table
            broker.ServicePackage.ResultTable = resultTable;

            #endregion
        }

        /// <summary>
        /// Reverts the Property back to it's original static value.
        /// </summary>
        /// <param name="broker">The broker.</param>
        private static void RevertProperty(DeploymentService broker)
        {
            string name = PropertyMethods.RevertProperty.ToString();
            var methodToExecute = broker.Service.ServiceObjects[Property.Name].Methods;
            // The delete flag is a method parameter, while SessionName and Id are object
            // properties.
            var parameters = methodToExecute[name].MethodParameters;
            ServiceObject so = broker.Service.ServiceObjects[Property.Name];

            #region Input properties

            // get <UnbindVariableDeleteVariableIfNotUsed> property (required)
            string unbindVariableDeleteVariableIfNotUsed = (string)parameters[ParameterNames.UnbindVariableDeleteVariableIfNotUsed].Value;

            // get <SessionName> property (required)
            string sessionName = so.Properties[PropertyNames.SessionName].Value.ToString();

            // get <Id> property (required)
            string id = so.Properties[PropertyNames.Id].Value.ToString();

            #endregion

            // create result table
            DataTable resultTable = new DataTable();
            // The result has one VariableId column. The branch taken below decides whether a row
            // is added.
            resultTable.Columns.Add(PropertyNames.VariableId, typeof(Int32));

            // Acquire package deployment manager.
            using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
            using (ClientSession session = Session.OpenSession(deploymentManager, sessionName, true))
            {
                // The Id text is converted as in Load, with the same exception cases.
                uint propertyId = Convert.ToUInt32(id);
                ModelProperty property = session.Model.GetModelItem<ModelProperty>(propertyId);
                // When no property has this id, nothing is thrown and the table assigned at the
                // end is empty.
                if (property != null)
                {
                    // Only a bound property can be reverted. An unbound one throws in the else
                    // branch below.
                    if (property.Value is VariableRef)
                    {
                        using (IModelChangeset changeset = session.Model.CreateChangeset("Unbinding variable..."))
                        {
                            VariableRef variableRef = property.Value as VariableRef;
                            // The variable is looked up before Value is overwritten, because the
                            // lookup needs the reference's name and namespace.
                            ModelVariable variable = session.Model.GetModelItemsByName<ModelVariable>(variableRef.Name, variableRef.Namespace).FirstOrDefault();

                            // Unassign the variable reference, restore the original value and delete the variable.
                            property.Value = property.OriginalValue;

                            // Return the id of the variable.
                            if (Convert.ToBoolean(unbindVariableDeleteVariableIfNotUsed))
                            {
                                // This search runs after the property's own reference has been
                                // replaced by OriginalValue, so it counts only other references to
                                // the same name and namespace. For example, a variable bound to
                                // two properties still has one reference after one is reverted, so
                                // it is kept and no row is added.
                                if (!session.Model.GetModelItemsByName<VariableRef>(variableRef.Name, variableRef.Namespace).Any())
                                {
                                    // When the variable was not found, the null-conditional
                                    // operator skips the removal, but the row with 0 is still
                                    // added.
                                    variable?.GetParentOfType<IModelItemSet>().Remove(variable);
                                    resultTable.Rows.Add(0);
                                }
                            }
                            else
                            {
                                // With the flag false the variable is kept and its id is returned,
                                // or 0 when the lookup found nothing.
                                resultTable.Rows.Add(variable != null ? variable.Id : 0);
                            }

                            // The value change and any variable removal are committed together in
                            // one changeset.
                            changeset.Commit();
                        }

                        // Synchronize runs only in the bound branch, after the changeset has been
                        // disposed.
                        session.Synchronize();
                    }
                    else
                    {
                        // The message uses the property's Name.
                        throw new InvalidOperationException(string.Format(PropertyResources.PropertyNotPromotedError, property.Name));
                    }
                }
            }

            #region Set output properties

            // assign result table
            broker.ServicePackage.ResultTable = resultTable;

            #endregion
        }

        /// <summary>
        /// Assigns a Variable to a Property.
        /// </summary>
        /// <param name="broker">The broker.</param>
        private static void AssignVariable(DeploymentService broker)
        {
            string name = PropertyMethods.AssignVariable.ToString();
            ServiceObject so = broker.Service.ServiceObjects[Property.Name];

            #region Input properties

            // get <SessionName> property (required)
            string sessionName = so.Properties[PropertyNames.SessionName].Value.ToString();

            // get <Id> property (required)
            uint propertyId = Convert.ToUInt32(so.Properties[PropertyNames.Id].Value.ToString());

            // get <VariableId> property (required)
            uint variableId = Convert.ToUInt32(so.Properties[PropertyNames.VariableId].Value.ToString());

            #endregion

            // create result table
            DataTable resultTable = new DataTable();
            // The column order here differs from the other read methods: IsPromotable comes after
            // ReturnTypeNamespace, matching this method's return list in DescribeSchema. Rows.Add
            // below follows this order.
            resultTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.ImagePath);
            resultTable.Columns.Add(PropertyNames.Name);
            resultTable.Columns.Add(PropertyNames.Namespace);
            resultTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeName);
            resultTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            resultTable.Columns.Add(PropertyNames.IsPromotable, typeof(bool));
            resultTable.Columns.Add(PropertyNames.VariableId, typeof(Int32));
            resultTable.Columns.Add(PropertyNames.VariableDisplayName);
            resultTable.Columns.Add(PropertyNames.ValueStatusPath);
            resultTable.Columns.Add(PropertyNames.DefaultValue);

            // Acquire package deployment manager.
            using (PackageDeploymentManager deploymentManager = broker.GetManagerInstance())
            using (ClientSession session = Session.OpenSession(deploymentManager, sessionName, true))
            {
                // The variable is checked before the property, so a bad VariableId fails even when
                // the property id is also wrong.
                var variable = session.Model.GetModelItem<ModelVariable>(variableId);
                if (variable == null)
                {
                    throw new ArgumentException(string.Format(VariableResources.NoVariableSelectedError));
                }

                // The property must exist and be writable before it is changed. Its missing case
                // throws ArgumentException in the else branch with the numeric id.
                var property = session.Model.GetModelItem<ModelProperty>(propertyId);
                if (property != null)
                {
                    // Only writability is checked. A property already bound to another variable is
                    // rebound to this one, and the earlier variable is not touched.
                    if ((property.ModifierAttributes & AssignableModifiers.ReadWrite) == 0)
                    {
                        throw new InvalidOperationException(string.Format(PropertyResources.CannotPromotePropertyReadOnly, property.DisplayName));
                    }

                    // The new reference replaces whatever Value the property held. OriginalValue
                    // is not changed here.
                    using (IModelChangeset changeset = session.Model.CreateChangeset("Assigning variable..."))
                    {
                        // Assign the variable to the property.
                        property.Value = variable.GetReference();

                        // The assignment is committed before Synchronize, as in the other write
                        // handlers.
                        changeset.Commit();
                    }

                    // Synchronize the session.
                    session.Synchronize();

                    // The binding is read back from the property after synchronizing. When the
                    // value is a VariableRef, IsPromotable is false and ValueStatusPath carries
                    // the variable image.
                    bool isVariableRef = property.Value is VariableRef;
                    string variableDisplayName = string.Empty;
                    if (isVariableRef)
                    {
                        // The display name uses the same fallback as the read methods, taking the
                        // variable's Name when DisplayName is empty.
                        if (!string.IsNullOrEmpty(variable.DisplayName))
                        {
                            variableDisplayName = variable.DisplayName;
                        }
                        else
                        {
                            variableDisplayName = variable.Name;
                        }
                    }

                    // VariableId is the input id, not a fresh lookup. IsPromotable is just the
                    // negated binding test, since writability was already checked above.
                    resultTable.Rows.Add(
                        property.Id,
                        ImagePath.GetTypeRefImagePathRecursive(property.ReturnType),
                        property.Name,
                        property.Namespace,
                        ComplexType.GetReturnTypeDisplayName(session, property.ReturnType),
                        property.ReturnType.Name,
                        property.ReturnType.Namespace,
                        !isVariableRef, // IsPromotable
                        variableId,
                        variableDisplayName,
                        isVariableRef ? ImagePath.GetVariableImagePath() : string.Empty,
                        Property.GetDefaultValue(property));
                }
                else
                {
                    // The message reports the numeric id that was looked up.
                    throw new ArgumentException(string.Format(PropertyResources.PropertyDoesNotExistError, propertyId));
                }
            }

            #region Set output properties

            // assign result table
            broker.ServicePackage.ResultTable = resultTable;

            #endregion
        }

        /// <summary>
        /// Gets the static value of a Property, if one exists.
        /// </summary>
        /// <param name="property">The Property.</param>
        private static string GetDefaultValue(ModelProperty property)
        {
            // OriginalValue is preferred when it holds a ValueRef, falling back to the current
            // Value. For a promoted property the current Value is a VariableRef, so its static
            // text comes from OriginalValue. For an untouched property whose Value holds 5, the
            // result is "5".
            var valueOrDefault = property.OriginalValue as ValueRef ?? property.Value as ValueRef; ;
            // When neither value is a ValueRef, for example a bound property with no original
            // static value, the result is an empty string.
            if (valueOrDefault == null)
            {
                return string.Empty;
            }

            var value = valueOrDefault.Value;
            // A ValueRef that holds null also gives an empty string, so no value and a null value
            // look the same to callers.
            if (value == null)
            {
                return string.Empty;
            }

            // A value that is an empty string is shown as a resource placeholder, which keeps an
            // explicit empty value distinct from having no value.
            if (value.Equals(string.Empty))
            {
                return PropertyResources.DefaultValueEmpty;
            }

            // Invariant culture makes the text independent of the server's locale. For example,
            // 1.5 becomes "1.5" and not "1,5", and true becomes "True".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
