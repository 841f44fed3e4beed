/*
 * Exposes the model variables of a deployment session as a service object named Variable with six
 * methods: list a parent's variables, list all variables, load, create, save and delete.
 * DescribeSchema declares the properties, inputs, return lists and the delete parameter. Execute
 * parses the incoming method name and dispatches to one private handler. Each handler reads its
 * inputs from the service object, opens the named session through a manager from the broker, and,
 * apart from Delete, sets broker.ServicePackage.ResultTable to one DataTable. Create, Save and
 * Delete change the model inside a changeset, commit it, then synchronize the session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelVariable = SourceCode.ComponentModel.Variable;

namespace SourceCode.SmartObjects.Services.Deployment
{
    /// <summary>
    /// Holds only constants, nested name classes, an enum and static methods, with no static
    /// fields. Each call reads its inputs afresh from broker.Service.ServiceObjects[Name], so
    /// nothing carries over from one call to the next.
    /// </summary>
    internal static class Variable
    {
        /// <summary>
        /// Used as the service object's name and its service type in DescribeSchema, and as the key
        /// every handler uses to find the object in broker.Service.ServiceObjects. All of these
        /// uses read this one constant, so changing it renames the object and moves the lookup key
        /// together.
        /// </summary>
        public const string Name = "Variable";
        public const string SmartObjectType = Name;

        /// <summary>
        /// Parameter names are kept apart from properties because DeleteForceDelete is read through
        /// Methods[...].MethodParameters, not through the object's Properties.
        /// </summary>
        private static class ParameterNames
        {
            /// <summary>
            /// nameof makes the value the identifier text itself, so renaming this constant also
            /// renames the parameter that DescribeSchema declares and Delete reads back.
            /// </summary>
            public const string DeleteForceDelete = nameof(DeleteForceDelete);
        }

        /// <summary>
        /// These property names are shared by DescribeSchema, by the handlers' reads from
        /// serviceObject.Properties, and by the DataTable column names. Because each value comes
        /// from nameof, the string equals the constant's identifier, and renaming a constant
        /// changes the exposed property and the result column at once.
        /// </summary>
        private static class PropertyNames
        {
            /// <summary>
            /// Names the deployment session passed to Session.OpenSession. It is the first input of
            /// all six methods and appears in no return list.
            /// </summary>
            public const string SessionName = nameof(SessionName);
            /// <summary>
            /// Model item id of the variable. Load, Save and Delete turn its text into a number
            /// with Convert.ToUInt32, so "-1" throws OverflowException and "abc" throws
            /// FormatException.
            /// </summary>
            public const string Id = nameof(Id);
            /// <summary>
            /// An input to GetList and Create and an output of GetAllVariables and Load. GetList
            /// requires the id to resolve to an item container and throws otherwise, while Create
            /// tries a complex type and falls back to the model root.
            /// </summary>
            public const string ParentId = nameof(ParentId);
            /// <summary>
            /// DisplayName of the owning complex type, left empty when that DisplayName is null or
            /// empty. In GetAllVariables and Load, a variable with no complex-type parent shows the
            /// session model's Name here instead.
            /// </summary>
            public const string ParentDisplayName = nameof(ParentDisplayName);
            /// <summary>
            /// Display form of the parent complex type's BaseType, built by
            /// ComplexType.GetReturnTypeDisplayName. It stays empty when the parent is not a
            /// complex type.
            /// </summary>
            public const string ParentDisplayTypeName = nameof(ParentDisplayTypeName);
            /// <summary>
            /// Short variable name. Create also folds it into the variable's namespace, and Save
            /// compares it case-insensitively with the stored name before renaming.
            /// </summary>
            public const string Name = nameof(Name);
            /// <summary>
            /// Namespace of the variable item itself, which Create derives from a fixed urn and the
            /// name. It is returned by several methods but is never declared as an input.
            /// </summary>
            public const string Namespace = nameof(Namespace);
            /// <summary>
            /// Readable form of the variable's return type, produced by
            /// ComplexType.GetReturnTypeDisplayName. It is output only.
            /// </summary>
            public const string ReturnTypeDisplayName = nameof(ReturnTypeDisplayName);
            /// <summary>
            /// Data type name of the variable. Create parses it case-insensitively into the
            /// DataType enum, so "int32" and "Int32" both work. GetAllVariables uses it as an
            /// optional, case-sensitive filter.
            /// </summary>
            public const string ReturnTypeName = nameof(ReturnTypeName);
            /// <summary>
            /// Namespace of the return type. It is an input of Create and an optional exact-match
            /// filter in GetAllVariables.
            /// </summary>
            public const string ReturnTypeNamespace = nameof(ReturnTypeNamespace);
            /// <summary>
            /// True when the variable's Value object is a ValueRef. A variable created without a
            /// Value holds null, and a null test with "is ValueRef" is false, so such a variable
            /// reports false.
            /// </summary>
            public const string IsValueType = nameof(IsValueType);
            /// <summary>
            /// The value as text. On input it is converted by the declared data type in Create or
            /// by the stored data type in Save. On output GetVariableValue renders it with
            /// ToString, or as empty when no value resolves.
            /// </summary>
            public const string Value = nameof(Value);
            /// <summary>
            /// Number of VariableRef items in the session model that share the variable's name and
            /// namespace. GetList, Load and GetUsedByCount report 0 when the search yields null.
            /// </summary>
            public const string UsedByCount = nameof(UsedByCount);
            /// <summary>
            /// Image path from ImagePath.GetImagePath for the variable item. It is output only.
            /// </summary>
            public const string ImagePath = nameof(ImagePath);
            /// <summary>
            /// Optional text. Create stores an empty string when it is omitted, and Save leaves the
            /// stored text unchanged when it is omitted.
            /// </summary>
            public const string Description = nameof(Description);
        }

        /// <summary>
        /// Names of the six methods. DescribeSchema registers each member as a method, Execute
        /// parses the incoming method string back into a member, and Delete finds its own method by
        /// VariableMethods.Delete.ToString(), so a member's name serves as the public method name.
        /// </summary>
        private enum VariableMethods
        {
            /// <summary>
            /// List method over the direct members of one parent container.
            /// </summary>
            GetList,
            /// <summary>
            /// List method over the ModelVariable items of the whole session model, with optional
            /// return-type filters.
            /// </summary>
            GetAllVariables,
            Load,
            /// <summary>
            /// Create, Save and Delete are the three members whose handlers change the model inside
            /// a changeset.
            /// </summary>
            Create,
            Save,
            /// <summary>
            /// Delete is the one method with a parameter and the one with no return list.
            /// </summary>
            Delete
        }

        /// <summary>
        /// Builds the Variable service object with fifteen properties and six methods, then
        /// registers it with serviceInstance. Each method's return list names the same properties,
        /// in the same order, as the DataTable columns its handler adds. Keep both sides in step
        /// when either changes.
        /// </summary>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            // The fluent chain declares all properties first, then each method between
            // WithMethodBuilder and EndMethod. Inputs marked false are the ones the handlers
            // null-check before use: Value, Description and the two GetAllVariables filters.
            // Inputs marked true are read without such a check. DeleteForceDelete is defined at
            // object level by WithParameterDefinition before the Delete builder attaches it with
            // WithParameter.
            var methodBuilder = new ServiceObjectBuilder<VariableMethods>(Name)
                .WithServiceType(Name)
                .WithProperty(PropertyNames.SessionName, SoType.Text)
                .WithProperty(PropertyNames.Id, SoType.Number)
                .WithProperty(PropertyNames.ImagePath, SoType.Text)
                .WithProperty(PropertyNames.ParentId, SoType.Number)
                .WithProperty(PropertyNames.ParentDisplayName, SoType.Text)
                .WithProperty(PropertyNames.ParentDisplayTypeName, SoType.Text)
                .WithProperty(PropertyNames.Name, SoType.Text)
                .WithProperty(PropertyNames.Namespace, SoType.Text)
                .WithProperty(PropertyNames.ReturnTypeDisplayName, SoType.Text)
                .WithProperty(PropertyNames.ReturnTypeName, SoType.Text)
                .WithProperty(PropertyNames.ReturnTypeNamespace, SoType.Text)
                .WithProperty(PropertyNames.IsValueType, SoType.YesNo)
                .WithProperty(PropertyNames.Value, SoType.Text)
                .WithProperty(PropertyNames.UsedByCount, SoType.Number)
                .WithProperty(PropertyNames.Description, SoType.Text)

                .WithMethodBuilder(VariableMethods.GetList, MethodType.List)
                    .WithInput(true, PropertyNames.SessionName)
                    .WithInput(true, PropertyNames.ParentId)
                    .WithReturn(
                        PropertyNames.Id,
                        PropertyNames.ImagePath,
                        PropertyNames.ParentDisplayName,
                        PropertyNames.ParentDisplayTypeName,
                        PropertyNames.Name,
                        PropertyNames.Namespace,
                        PropertyNames.ReturnTypeDisplayName,
                        PropertyNames.ReturnTypeName,
                        PropertyNames.ReturnTypeNamespace,
                        PropertyNames.IsValueType,
                        PropertyNames.Value,
                        PropertyNames.UsedByCount,
                        PropertyNames.Description)
                .EndMethod()

                .WithMethodBuilder(VariableMethods.GetAllVariables, MethodType.List)
                    .WithInput(true, PropertyNames.SessionName)
                    .WithInput(false, PropertyNames.ReturnTypeName)
                    .WithInput(false, PropertyNames.ReturnTypeNamespace)
                    .WithReturn(
                        PropertyNames.Id,
                        PropertyNames.ImagePath,
                        PropertyNames.ParentId,
                        PropertyNames.ParentDisplayName,
                        PropertyNames.ParentDisplayTypeName,
                        PropertyNames.Name,
                        PropertyNames.Namespace,
                        PropertyNames.ReturnTypeDisplayName,
                        PropertyNames.ReturnTypeName,
                        PropertyNames.ReturnTypeNamespace,
                        PropertyNames.IsValueType,
                        PropertyNames.Value,
                        PropertyNames.UsedByCount,
                        PropertyNames.Description)
                .EndMethod()

                .WithMethodBuilder(VariableMethods.Load, MethodType.Read)
                    .WithInput(true, PropertyNames.SessionName)
                    .WithInput(true, PropertyNames.Id)
                    .WithReturn(
                        PropertyNames.ParentId,
                        PropertyNames.ImagePath,
                        PropertyNames.ParentDisplayName,
                        PropertyNames.ParentDisplayTypeName,
                        PropertyNames.Name,
                        PropertyNames.Namespace,
                        PropertyNames.ReturnTypeDisplayName,
                        PropertyNames.ReturnTypeName,
                        PropertyNames.ReturnTypeNamespace,
                        PropertyNames.IsValueType,
                        PropertyNames.Value,
                        PropertyNames.UsedByCount,
                        PropertyNames.Description)
                .EndMethod()

                .WithMethodBuilder(VariableMethods.Create, MethodType.Create)
                    .WithInput(true, PropertyNames.SessionName)
                    .WithInput(true, PropertyNames.ParentId)
                    .WithInput(true, PropertyNames.Name)
                    .WithInput(true, PropertyNames.ReturnTypeName)
                    .WithInput(true, PropertyNames.ReturnTypeNamespace)
                    .WithInput(false, PropertyNames.Value)
                    .WithInput(false, PropertyNames.Description)
                    .WithReturn(
                        PropertyNames.Id,
                        PropertyNames.ImagePath,
                        PropertyNames.Name,
                        PropertyNames.Namespace,
                        PropertyNames.ReturnTypeDisplayName,
                        PropertyNames.ReturnTypeName,
                        PropertyNames.ReturnTypeNamespace,
                        PropertyNames.IsValueType,
                        PropertyNames.Value,
                        PropertyNames.UsedByCount,
                        PropertyNames.Description)
                .EndMethod()

                .WithMethodBuilder(VariableMethods.Save, MethodType.Update)
                    .WithInput(true, PropertyNames.SessionName)
                    .WithInput(true, PropertyNames.Id)
                    .WithInput(true, PropertyNames.Name)
                    .WithInput(false, PropertyNames.Value)
                    .WithInput(false, PropertyNames.Description)
                    .WithReturn(
                        PropertyNames.Id,
                        PropertyNames.ImagePath,
                        PropertyNames.Name,
                        PropertyNames.Namespace,
                        PropertyNames.ReturnTypeDisplayName,
                        PropertyNames.ReturnTypeName,
                        PropertyNames.ReturnTypeNamespace,
                        PropertyNames.IsValueType,
                        PropertyNames.Value,
                        PropertyNames.UsedByCount,
                        PropertyNames.Description)
                .EndMethod()

                .WithParameterDefinition(
                    ParameterNames.DeleteForceDelete,
                    SoType.YesNo, null, null)
                .WithMethodBuilder(VariableMethods.Delete, MethodType.Delete)
                    .WithInput(true, PropertyNames.SessionName)
                    .WithInput(true, PropertyNames.Id)
                    .WithParameter(ParameterNames.DeleteForceDelete, SoType.YesNo, true,
                        VariableResources.ParamDeleteForceDelete, "")
                .EndMethod()
                ;
            // Version is set on methodBuilder.Service after the chain finishes; that same object
            // is the one registered below.
            methodBuilder.Service.Version = "";

            // Registers the finished definition. Execute later finds this object under the same
            // Name in broker.Service.ServiceObjects.
            serviceInstance.ServiceObjects.Create(methodBuilder.Service);
        }

        /// <summary>
        /// Entry point for one call. It maps the method string to a handler, which then reads its
        /// own inputs from the broker and sets broker.ServicePackage.ResultTable; Delete sets no
        /// table.
        /// </summary>
        public static void Execute(DeploymentService broker, string method)
        {
            VariableMethods methodName;
            // Enum.TryParse with ignoreCase true accepts "load" or "LOAD" for Load. It also
            // accepts numeric text, so "2" parses to Load. A number outside 0 to 5 parses without
            // error but matches no case below, so no handler runs.
            if (!Enum.TryParse(method, true, out methodName))
            {
                // An unparseable name such as "Rename" ends here with NotImplementedException,
                // whose message is formatted with the object name and the raw method string.
                throw new NotImplementedException(String.Format(Resources.MethodNotSupportedError, Name, method));
            }

            // Each case hands the whole broker to its handler. Handlers take no other arguments
            // and return nothing; they report through the broker and through exceptions.
            switch (methodName)
            {
                case VariableMethods.GetList:
                    GetList(broker);
                    break;
                case VariableMethods.GetAllVariables:
                    GetAllVariables(broker);
                    break;
                case VariableMethods.Load:
                    Load(broker);
                    break;
                case VariableMethods.Create:
                    Create(broker);
                    break;
                case VariableMethods.Save:
                    Save(broker);
                    break;
                case VariableMethods.Delete:
                    Delete(broker);
                    break;
            }
        }

        /// <summary>
        /// Gets the list of variables associated with the specified parent model item of any kind of model item that can define variables.
        /// </summary>
        /// <param name="broker"></param>
        private static void GetList(DeploymentService broker)
        {
            // Reads SessionName and ParentId, then resolves the parent as an IModelItemContainer.
            // It emits one row for each ModelVariable among that parent's direct Members; nested
            // containers are not walked. The parent display values are computed once and repeated
            // on every row. For example, a complex type with two variables and one other member
            // yields two rows.
            var methodName = VariableMethods.GetList.ToString();
            // The service object carries the caller's input values in its Properties, and the
            // handler reads them through the shared PropertyNames constants.
            var serviceObject = broker.Service.ServiceObjects[Name];
            // SessionName must be present, because .Value.ToString() on a null value throws
            // NullReferenceException.
            var sessionName = serviceObject.Properties[PropertyNames.SessionName].Value.ToString();
            // ParentId is kept as text until the session is open and is converted below.
            var parentId = serviceObject.Properties[PropertyNames.ParentId].Value.ToString();

            // Create result DataTable
            var dataTable = new DataTable();
            // Column order matches the GetList return list. Rows.Add below supplies values by
            // position in this order, so inserting a column means inserting a value at the same
            // position.
            dataTable.Columns.Add(PropertyNames.Id, typeof(int));
            dataTable.Columns.Add(PropertyNames.ImagePath);
            dataTable.Columns.Add(PropertyNames.ParentDisplayName);
            dataTable.Columns.Add(PropertyNames.ParentDisplayTypeName);
            dataTable.Columns.Add(PropertyNames.Name);
            dataTable.Columns.Add(PropertyNames.Namespace);
            dataTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            // Typed bool and int columns make the DataTable convert the supplied values. Columns
            // added without a type default to string.
            dataTable.Columns.Add(PropertyNames.IsValueType, typeof(bool));
            dataTable.Columns.Add(PropertyNames.Value);
            dataTable.Columns.Add(PropertyNames.UsedByCount, typeof(int));
            dataTable.Columns.Add(PropertyNames.Description);

            // The manager and the session are disposed when the using blocks end, including when a
            // lookup below throws.
            using (var manager = broker.GetManagerInstance())
            {
                // The session is opened by name for the rest of the method, and every model read
                // below goes through clientSession.Model.
                using (var clientSession = Session.OpenSession(manager, sessionName, true))
                {
                    // Convert.ToUInt32 on the ParentId text turns "12" into 12, while "-1" throws
                    // OverflowException and "x" throws FormatException.
                    var parentModelId = Convert.ToUInt32(parentId);
                    var parentModelItem = clientSession.Model.GetModelItem<IModelItemContainer>(parentModelId);
                    // A null lookup result becomes an ArgumentException that carries the numeric
                    // id, so the table is never set for a bad parent.
                    if (parentModelItem == null)
                    {
                        throw new ArgumentException(string.Format(Resources.InvalidParentIdError, parentModelId));
                    }

                    // Both parent display values stay empty unless the parent is a
                    // ModelComplexType. A parent container of another kind still lists its
                    // variables, with blank ParentDisplayName and ParentDisplayTypeName.
                    var parentDisplayName = string.Empty;
                    var parentDisplayTypeName = string.Empty;
                    var parentComplexType = parentModelItem as ModelComplexType;
                    if (parentComplexType != null)
                    {
                        // The IsNullOrEmpty guard means a null DisplayName leaves
                        // ParentDisplayName as the empty string.
                        if (!string.IsNullOrEmpty(parentComplexType.DisplayName))
                        {
                            parentDisplayName = parentComplexType.DisplayName;
                        }

                        // Describes the parent's BaseType in the same display form used for the
                        // variables' own return types.
                        parentDisplayTypeName = ComplexType.GetReturnTypeDisplayName(clientSession, parentComplexType.BaseType);
                    }

                    // OfType keeps only the ModelVariable items among Members and skips other
                    // member kinds.
                    foreach (var modelItem in parentModelItem.Members.OfType<ModelVariable>())
                    {
                        // Usage is found by searching the whole session model for VariableRef
                        // items with this variable's name and namespace. The search runs once per
                        // row.
                        var variableRefs = clientSession.Model.GetModelItemsByName<VariableRef>(modelItem.Name,
                            modelItem.Namespace);
                        // True only for a ValueRef instance. A null Value, or a Value of another
                        // RefBase type, gives false.
                        var variableIsValueType = modelItem.Value is ValueRef;
                        var variableValue = GetVariableValue(modelItem);
                        // The values line up by position with the thirteen columns added above.
                        // The expression variableRefs?.Count() ?? 0 gives 0 when the search
                        // returns null.
                        dataTable.Rows.Add(
                            modelItem.Id,
                            ImagePath.GetImagePath(modelItem),
                            parentDisplayName,
                            parentDisplayTypeName,
                            modelItem.Name,
                            modelItem.Namespace,
                            ComplexType.GetReturnTypeDisplayName(clientSession, modelItem.ReturnType),
                            modelItem.ReturnType.Name,
                            modelItem.ReturnType.Namespace,
                            variableIsValueType,
                            variableValue,
                            variableRefs?.Count() ?? 0,
                            modelItem.Description);
                    }
                }
            }
            // The table is published only after the session is closed. An exception earlier leaves
            // ResultTable untouched by this call.
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Gets the list of variables.
        /// ReturnTypeName and ReturnTypeNamespace may be specified to form a filter.
        /// </summary>
        /// <param name="broker"></param>
        private static void GetAllVariables(DeploymentService broker)
        {
            // Walks the ModelVariable items found by enumerating the session model and skips those
            // that fail the optional type filters. It emits one row for each remaining variable.
            // The parent shown in each row is the result of
            // GetRootParentOfType<ModelComplexType>(), or the session model when that result is
            // null.
            var methodName = VariableMethods.GetAllVariables.ToString();

            var serviceObject = broker.Service.ServiceObjects[Name];
            var sessionName = serviceObject.Properties[PropertyNames.SessionName].Value.ToString();
            // An empty string means no filter. A filter takes effect only when its property exists
            // and has a non-null value.
            var filterReturnTypeName = string.Empty;
            var filterReturnTypeNamespace = string.Empty;

            // Both the property and its Value are null-checked because the two filters are
            // optional inputs.
            var filterReturnTypeNameProperty = serviceObject.Properties[PropertyNames.ReturnTypeName];
            if (filterReturnTypeNameProperty != null && filterReturnTypeNameProperty.Value != null)
            {
                filterReturnTypeName = filterReturnTypeNameProperty.Value.ToString();
            }
            var filterReturnTypeNamespaceProperty = serviceObject.Properties[PropertyNames.ReturnTypeNamespace];
            if (filterReturnTypeNamespaceProperty != null && filterReturnTypeNamespaceProperty.Value != null)
            {
                filterReturnTypeNamespace = filterReturnTypeNamespaceProperty.Value.ToString();
            }

            // Create result DataTable
            var dataTable = new DataTable();
            // Same thirteen columns as GetList, plus ParentId in third place, matching this
            // method's return list.
            dataTable.Columns.Add(PropertyNames.Id, typeof(int));
            dataTable.Columns.Add(PropertyNames.ImagePath);
            dataTable.Columns.Add(PropertyNames.ParentId, typeof(int));
            dataTable.Columns.Add(PropertyNames.ParentDisplayName);
            dataTable.Columns.Add(PropertyNames.ParentDisplayTypeName);
            dataTable.Columns.Add(PropertyNames.Name);
            dataTable.Columns.Add(PropertyNames.Namespace);
            dataTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            dataTable.Columns.Add(PropertyNames.IsValueType, typeof(bool));
            dataTable.Columns.Add(PropertyNames.Value);
            dataTable.Columns.Add(PropertyNames.UsedByCount, typeof(int));
            dataTable.Columns.Add(PropertyNames.Description);

            using (var manager = broker.GetManagerInstance())
            {
                // This overload passes default(OpenSessionOptions), while the other handlers call
                // the three-argument OpenSession.
                using (var clientSession = Session.OpenSession(manager, default(OpenSessionOptions), sessionName, true))
                {
                    foreach (var modelItem in clientSession.Model.OfType<ModelVariable>())
                    {
                        // string.Compare is case-sensitive and culture-aware, so a filter of
                        // "String" keeps a variable typed "String" but drops one typed "string".
                        // Both filters must pass. With ReturnTypeName "Int32" and no namespace
                        // filter, every Int32 variable is kept whatever its type namespace.
                        if (!string.IsNullOrEmpty(filterReturnTypeName) &&
                            string.Compare(modelItem.ReturnType.Name, filterReturnTypeName) != 0)
                        {
                            continue;
                        }
                        if (!string.IsNullOrEmpty(filterReturnTypeNamespace) &&
                            string.Compare(modelItem.ReturnType.Namespace, filterReturnTypeNamespace) != 0)
                        {
                            continue;
                        }

                        // Same usage search as in GetList, but its result is counted with Count()
                        // directly.
                        var variableRefs = clientSession.Model.GetModelItemsByName<VariableRef>(modelItem.Name, modelItem.Namespace);
                        var variableIsValueType = modelItem.Value is ValueRef;
                        // Declared as ITypedItem so the session model can stand in when no
                        // complex-type parent is found. Either object supplies Id and Name for the
                        // row.
                        ITypedItem parentModel = modelItem.GetRootParentOfType<ModelComplexType>();
                        if (parentModel == null)
                        {
                            parentModel = clientSession.Model;
                        }

                        var parentDisplayName = string.Empty;
                        var parentDisplayTypeName = string.Empty;
                        // Only a complex-type parent supplies a DisplayName and a BaseType
                        // description. A null BaseType leaves ParentDisplayTypeName empty.
                        var parentComplexType = parentModel as ModelComplexType;
                        if (parentComplexType != null)
                        {
                            if (!string.IsNullOrEmpty(parentComplexType.DisplayName))
                            {
                                parentDisplayName = parentComplexType.DisplayName;
                            }
                            if (parentComplexType.BaseType != null)
                            {
                                parentDisplayTypeName = ComplexType.GetReturnTypeDisplayName(clientSession, parentComplexType.BaseType);
                            }
                        }
                        else
                        {
                            // With the model as parent, ParentDisplayName is the model's Name and
                            // ParentDisplayTypeName stays empty.
                            parentDisplayName = parentModel.Name;
                        }

                        var variableValue = GetVariableValue(modelItem);
                        // ParentId comes from parentModel.Id, which is the model's own id when no
                        // complex-type parent was found.
                        dataTable.Rows.Add(
                            modelItem.Id,
                            ImagePath.GetImagePath(modelItem),
                            parentModel != null ? parentModel.Id : 0,
                            parentDisplayName,
                            parentDisplayTypeName,
                            modelItem.Name,
                            modelItem.Namespace,
                            ComplexType.GetReturnTypeDisplayName(clientSession, modelItem.ReturnType),
                            modelItem.ReturnType.Name,
                            modelItem.ReturnType.Namespace,
                            variableIsValueType,
                            variableValue,
                            variableRefs.Count(),
                            modelItem.Description);
                    }
                }
            }
            // Replaces any earlier ResultTable on the broker with this table.
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Loads one variable by Id and returns a single row, using the same parent resolution as
        /// GetAllVariables. An unknown id throws ArgumentException with VariableDoesNotExistError
        /// instead of returning an empty table.
        /// </summary>
        private static void Load(DeploymentService broker)
        {
            var methodName = VariableMethods.Load.ToString();
            var serviceObject = broker.Service.ServiceObjects[Name];
            var sessionName = serviceObject.Properties[PropertyNames.SessionName].Value.ToString();
            // Id arrives as a property value and is converted only after the session opens.
            var modelId = serviceObject.Properties[PropertyNames.Id].Value.ToString();

            // Create result DataTable
            var dataTable = new DataTable();
            // ParentId leads this table and Id is absent, since the caller already supplied it.
            // The order matches Load's return list.
            dataTable.Columns.Add(PropertyNames.ParentId, typeof(int));
            dataTable.Columns.Add(PropertyNames.ImagePath);
            dataTable.Columns.Add(PropertyNames.ParentDisplayName);
            dataTable.Columns.Add(PropertyNames.ParentDisplayTypeName);
            dataTable.Columns.Add(PropertyNames.Name);
            dataTable.Columns.Add(PropertyNames.Namespace);
            dataTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            dataTable.Columns.Add(PropertyNames.IsValueType, typeof(bool));
            dataTable.Columns.Add(PropertyNames.Value);
            dataTable.Columns.Add(PropertyNames.UsedByCount, typeof(int));
            dataTable.Columns.Add(PropertyNames.Description);

            using (var manager = broker.GetManagerInstance())
            {
                using (var clientSession = Session.OpenSession(manager, sessionName, true))
                {
                    var modelItemId = Convert.ToUInt32(modelId);
                    var modelItem = clientSession.Model.GetModelItem<ModelVariable>(modelItemId);

                    // A null lookup result leads to the else branch, so the table holds exactly
                    // one row or the method throws.
                    if (modelItem != null)
                    {
                        var variableRefs = clientSession.Model.GetModelItemsByName<VariableRef>(modelItem.Name, modelItem.Namespace);
                        var variableIsValueType = modelItem.Value is ValueRef;
                        var variableValue = GetVariableValue(modelItem);

                        // Same fallback as GetAllVariables: the session model stands in when no
                        // complex-type parent is found.
                        ITypedItem parentModel = modelItem.GetRootParentOfType<ModelComplexType>();
                        if (parentModel == null)
                        {
                            parentModel = clientSession.Model;
                        }

                        var parentDisplayName = string.Empty;
                        var parentDisplayTypeName = string.Empty;
                        var parentComplexType = parentModel as ModelComplexType;
                        if (parentComplexType != null)
                        {
                            if (!string.IsNullOrEmpty(parentComplexType.DisplayName))
                            {
                                parentDisplayName = parentComplexType.DisplayName;
                            }
                            if (parentComplexType.BaseType != null)
                            {
                                parentDisplayTypeName = ComplexType.GetReturnTypeDisplayName(clientSession, parentComplexType.BaseType);
                            }
                        }
                        else
                        {
                            parentDisplayName = parentModel.Name;
                        }

                        // The first value is the parent's id, because this table starts with
                        // ParentId rather than Id.
                        dataTable.Rows.Add(
                            parentModel != null ? parentModel.Id : 0,
                            ImagePath.GetImagePath(modelItem),
                            parentDisplayName,
                            parentDisplayTypeName,
                            modelItem.Name,
                            modelItem.Namespace,
                            ComplexType.GetReturnTypeDisplayName(clientSession, modelItem.ReturnType),
                            modelItem.ReturnType.Name,
                            modelItem.ReturnType.Namespace,
                            variableIsValueType,
                            variableValue,
                            variableRefs?.Count() ?? 0,
                            modelItem.Description);
                    }
                    else
                    {
                        throw new ArgumentException(string.Format(VariableResources.VariableDoesNotExistError, modelItemId));
                    }
                }
            }
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Creates a variable from Name, ReturnTypeName and an optional Value and Description. It
        /// adds the variable to the parent complex type or to the model root and returns one row
        /// describing it. The steps run in this order: duplicate check, changeset, type parse,
        /// value conversion, insertion, row building, Commit, then Synchronize. An exception at any
        /// step skips everything after it, including Commit and Synchronize.
        /// </summary>
        private static void Create(DeploymentService broker)
        {
            var methodName = VariableMethods.Create.ToString();
            var serviceObject = broker.Service.ServiceObjects[Name];
            var sessionName = serviceObject.Properties[PropertyNames.SessionName].Value.ToString();
            var parentId = serviceObject.Properties[PropertyNames.ParentId].Value.ToString();
            // The name is used both as the variable name and as part of its namespace.
            var newName = serviceObject.Properties[PropertyNames.Name].Value.ToString();
            // Parsed later, case-insensitively, as the name of a DataType member.
            var typeName = serviceObject.Properties[PropertyNames.ReturnTypeName].Value.ToString();
            var typeNamespace = serviceObject.Properties[PropertyNames.ReturnTypeNamespace].Value.ToString();
            var newValueIsSet = false;
            // Value is optional. Null leaves newValueIsSet false and the variable is created
            // without a value, while an empty string still counts as supplied.
            var newValue =serviceObject.Properties[PropertyNames.Value].Value;
            var newValueString = string.Empty;
            if (newValue != null)
            {
                newValueString = newValue.ToString();
                newValueIsSet = true;
            }
            // A null Description becomes an empty string, so the new variable always gets a
            // non-null Description.
            var description = serviceObject.Properties[PropertyNames.Description].Value;
            var descriptionString = string.Empty;
            if (description != null)
            {
                descriptionString = description.ToString();
            }

            // Create result DataTable
            var dataTable = new DataTable();
            // Same order as Create's return list. UsedByCount is added here without a type, so it
            // is a string column holding the count as text.
            dataTable.Columns.Add(PropertyNames.Id, typeof(int));
            dataTable.Columns.Add(PropertyNames.ImagePath);
            dataTable.Columns.Add(PropertyNames.Name);
            dataTable.Columns.Add(PropertyNames.Namespace);
            dataTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            dataTable.Columns.Add(PropertyNames.IsValueType, typeof(bool));
            dataTable.Columns.Add(PropertyNames.Value);
            dataTable.Columns.Add(PropertyNames.UsedByCount);
            dataTable.Columns.Add(PropertyNames.Description);

            using (var manager = broker.GetManagerInstance())
            {
                using (var clientSession = Session.OpenSession(manager, sessionName, true))
                {
                    // The variable's namespace is the string form of FormalNamespace built from
                    // the fixed urn and the new name. It therefore depends on the name, and two
                    // variables with different names get different namespaces.
                    var newNamespace = new FormalNamespace("urn:SourceCode/ModelVariables", newName).ToString();
                    // The duplicate check uses the name and namespace together, and it runs before
                    // any changeset is opened.
                    var modelCheck = clientSession.Model.GetModelItemsByName<ModelVariable>(newName, newNamespace).FirstOrDefault();
                    if (modelCheck != null)
                    {
                        // A duplicate ends the call with ArgumentException. Save reports the same
                        // condition with InvalidOperationException.
                        throw new ArgumentException(string.Format(VariableResources.VariableAlreadyExistsError, newName));
                    }
                    // Model changes and the row are made inside this changeset. Commit is the last
                    // statement in the block, so it runs only if every earlier step succeeded.
                    using (var customChangeset = clientSession.Model.CreateChangeset("Creating variable..."))
                    {
                        DataType type;
                        // Case-insensitive parse of the type name, so "int32" gives
                        // DataType.Int32. As with any Enum.TryParse, numeric text such as "3" also
                        // parses.
                        if (!Enum.TryParse(typeName, true, out type))
                        {
                            throw new ArgumentException(string.Format(Resources.InvalidTypeError, typeName));
                        }

                        // Stays null when no Value was supplied, or when the type matches none of
                        // the cases below; ModelVariable is then built with a null value.
                        RefBase refBase = null;
                        // Each case converts the Value text with the conversion for its type, and
                        // a failure surfaces as that conversion's own exception. For example,
                        // Convert.ToByte("300") throws OverflowException and
                        // Convert.ToInt32("1.5") throws FormatException, both before Commit.
                        switch (type)
                        {
                            case DataType.Guid:
                                if (newValueIsSet)
                                {
                                    // Guid.Parse accepts the standard textual GUID forms and
                                    // throws FormatException for anything else.
                                    refBase = new ValueRef(Guid.Parse(newValueString));
                                }
                                break;
                            // These four text-like types keep the supplied string unchanged,
                            // including an empty string.
                            case DataType.String:
                            case DataType.Memo:
                            case DataType.File:
                            case DataType.Image:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(newValueString);
                                }
                                break;
                            case DataType.Boolean:
                                if (newValueIsSet)
                                {
                                    // Convert.ToBoolean on a string accepts only "True" or "False"
                                    // in any letter case, with surrounding whitespace allowed.
                                    // Input such as "1" or "yes" throws FormatException.
                                    refBase = new ValueRef(Convert.ToBoolean(newValueString));
                                }
                                break;
                            case DataType.Char:
                                if (newValueIsSet)
                                {
                                    // Convert.ToChar needs exactly one character, so "ab" or ""
                                    // throws FormatException.
                                    refBase = new ValueRef(Convert.ToChar(newValueString));
                                }
                                break;
                            case DataType.Byte:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToByte(newValueString));
                                }
                                break;
                            case DataType.SByte:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToSByte(newValueString));
                                }
                                break;
                            case DataType.Int16:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToInt16(newValueString));
                                }
                                break;
                            case DataType.Int32:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToInt32(newValueString));
                                }
                                break;
                            case DataType.UInt16:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToUInt16(newValueString));
                                }
                                break;
                            case DataType.UInt32:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToUInt32(newValueString));
                                }
                                break;
                            case DataType.Int64:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToInt64(newValueString));
                                }
                                break;
                            case DataType.UInt64:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToUInt64(newValueString));
                                }
                                break;
                            case DataType.DateTime:
                                if (newValueIsSet)
                                {
                                    // Convert.ToDateTime parses with the current culture, so the
                                    // same text can yield different dates under different server
                                    // cultures.
                                    refBase = new ValueRef(Convert.ToDateTime(newValueString));
                                }
                                break;
                            case DataType.Decimal:
                                if (newValueIsSet)
                                {
                                    // The Decimal, Single and Double conversions also use the
                                    // current culture, so whether "1,5" or "1.5" is read as one
                                    // and a half depends on the server culture.
                                    refBase = new ValueRef(Convert.ToDecimal(newValueString));
                                }
                                break;
                            case DataType.Single:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToSingle(newValueString));
                                }
                                break;
                            case DataType.Double:
                                if (newValueIsSet)
                                {
                                    refBase = new ValueRef(Convert.ToDouble(newValueString));
                                }
                                break;
                        }
                        // The TypeRef is built from the parsed DataType alone, and refBase may be
                        // null here.
                        var newVariable = new ModelVariable(newName, newNamespace, new TypeRef(type), refBase);
                        newVariable.Description = descriptionString;

                        // ParentId is tried as a complex type. Whenever that lookup yields null,
                        // the variable is added to the model's own Members instead, so a ParentId
                        // that is not a complex type raises no error at this step.
                        var parentComplexType = clientSession.Model.GetModelItem<ModelComplexType>(Convert.ToUInt32(parentId));
                        if(parentComplexType != null)
                        {
                            parentComplexType.Members.Add(newVariable);
                        }
                        else
                        {
                            ((IModelItemContainer)clientSession.Model).Members.Add(newVariable);
                        }
                        // True when a Value was supplied and converted, and false when refBase
                        // stayed null.
                        var variableIsValueType = newVariable.Value is ValueRef;
                        // The row is built before Commit, from the in-memory variable just added.
                        dataTable.Rows.Add(
                            newVariable.Id,
                            ImagePath.GetImagePath(newVariable),
                            newVariable.Name,
                            newVariable.Namespace,
                            ComplexType.GetReturnTypeDisplayName(clientSession, newVariable.ReturnType),
                            newVariable.ReturnType.Name,
                            newVariable.ReturnType.Namespace,
                            variableIsValueType,
                            GetVariableValue(newVariable),
                            GetUsedByCount(newVariable, clientSession),
                            newVariable.Description);
                        // Reached only if conversion, insertion and row building all succeeded.
                        customChangeset.Commit();
                    }
                    // Runs after the changeset is disposed, and is skipped when anything above
                    // throws.
                    clientSession.Synchronize();
                }
            }
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Updates an existing variable in place. Value is converted by the variable's stored data
        /// type, Name is changed after a duplicate check, and Description is replaced when
        /// supplied. The data type and Namespace are not changed. The lookup, checks and edits all
        /// happen inside one changeset, and any exception skips Commit and Synchronize.
        /// </summary>
        private static void Save(DeploymentService broker)
        {
            var methodName = VariableMethods.Save.ToString();
            var serviceObject = broker.Service.ServiceObjects[Name];
            // Inputs are cast with (string) rather than converted. A non-string property value
            // throws InvalidCastException, while a null value casts to null.
            var sessionName = (string)serviceObject.Properties[PropertyNames.SessionName].Value;
            // A null Id stays null here, and Convert.ToUInt32 of a null string returns 0, so the
            // lookup below would then ask for item 0.
            var modelId = (string)serviceObject.Properties[PropertyNames.Id].Value;
            var newName = (string)serviceObject.Properties[PropertyNames.Name].Value;
            var newValue = serviceObject.Properties[PropertyNames.Value].Value;
            var newValueAsString = string.Empty;
            var newValueIsSet = false;
            if (newValue != null)
            {
                newValueAsString = newValue.ToString();
                newValueIsSet = true;
            }
            // Description changes only when it is supplied, and so does Value (see below).
            var description = serviceObject.Properties[PropertyNames.Description].Value;
            var descriptionAsString = string.Empty;
            var descriptionIsSet = false;
            if (description != null)
            {
                descriptionAsString = description.ToString();
                descriptionIsSet = true;
            }

            // Create result DataTable
            var dataTable = new DataTable();
            // Matches Save's return list, which is the same as Create's.
            dataTable.Columns.Add(PropertyNames.Id, typeof(int));
            dataTable.Columns.Add(PropertyNames.ImagePath);
            dataTable.Columns.Add(PropertyNames.Name);
            dataTable.Columns.Add(PropertyNames.Namespace);
            dataTable.Columns.Add(PropertyNames.ReturnTypeDisplayName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeName);
            dataTable.Columns.Add(PropertyNames.ReturnTypeNamespace);
            dataTable.Columns.Add(PropertyNames.IsValueType, typeof(bool));
            dataTable.Columns.Add(PropertyNames.Value);
            dataTable.Columns.Add(PropertyNames.UsedByCount, typeof(int));
            dataTable.Columns.Add(PropertyNames.Description);

            using (var manager = broker.GetManagerInstance())
            {
                using (var clientSession = Session.OpenSession(manager, sessionName, true))
                {
                    var modelItemId = Convert.ToUInt32(modelId);
                    // The variable is looked up inside the changeset, so every outcome below,
                    // including the not-found exception, happens before Commit.
                    using (var customChangeset = clientSession.Model.CreateChangeset("Modifying variable..."))
                    {
                        var modelItem = clientSession.Model.GetModelItem<ModelVariable>(modelItemId);

                        if (modelItem != null)
                        {

                            // A variable with no ReturnType is rejected with
                            // VariableNotValueTypeError before Name or Description are touched.
                            if (modelItem.ReturnType != null)
                            {
                                // refBase starts as null and is assigned to Value only when a new
                                // Value was supplied, so omitting Value keeps the stored value.
                                RefBase refBase = null;
                                // Conversion follows the stored data type, not any type input, so
                                // Save cannot change a variable's type. For example, a stored
                                // Int32 variable given Value "42" gets ValueRef(42). Given "abc",
                                // it throws FormatException and nothing is committed.
                                switch (modelItem.ReturnType.DataType)
                                {
                                    case DataType.Guid:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Guid.Parse(newValueAsString));
                                        }
                                        break;
                                    case DataType.String:
                                    case DataType.Memo:
                                    case DataType.File:
                                    case DataType.Image:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(newValueAsString);
                                        }
                                        break;
                                    case DataType.Boolean:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToBoolean(newValueAsString));
                                        }
                                        break;
                                    case DataType.Char:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToChar(newValueAsString));
                                        }
                                        break;
                                    case DataType.Byte:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToByte(newValueAsString));
                                        }
                                        break;
                                    case DataType.SByte:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToSByte(newValueAsString));
                                        }
                                        break;
                                    case DataType.Int16:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToInt16(newValueAsString));
                                        }
                                        break;
                                    case DataType.Int32:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToInt32(newValueAsString));
                                        }
                                        break;
                                    case DataType.UInt16:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToUInt16(newValueAsString));
                                        }
                                        break;
                                    case DataType.UInt32:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToUInt32(newValueAsString));
                                        }
                                        break;
                                    case DataType.Int64:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToInt64(newValueAsString));
                                        }
                                        break;
                                    case DataType.UInt64:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToUInt64(newValueAsString));
                                        }
                                        break;
                                    case DataType.DateTime:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToDateTime(newValueAsString));
                                        }
                                        break;
                                    case DataType.Decimal:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToDecimal(newValueAsString));
                                        }
                                        break;
                                    case DataType.Single:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToSingle(newValueAsString));
                                        }
                                        break;
                                    case DataType.Double:
                                        if (newValueIsSet)
                                        {
                                            refBase = new ValueRef(Convert.ToDouble(newValueAsString));
                                        }
                                        break;
                                    // Unlike Create, Save throws for an unlisted data type even
                                    // when no Value was supplied. Such a variable cannot be
                                    // renamed or given a new description through Save.
                                    default:
                                        throw new ArgumentException(VariableResources.InvalidVariableType);
                                }
                                // Value is replaced only when it was supplied. An empty string
                                // supplied for a text type is stored as the empty string.
                                if (newValueIsSet)
                                {
                                    modelItem.Value = refBase;
                                }
                            }
                            else
                            {
                                throw new ArgumentException(VariableResources.VariableNotValueTypeError);
                            }

                            // The comparison ignores case, so renaming "Total" to "total" counts
                            // as no change. The stored name keeps its original casing, and no
                            // duplicate check runs.
                            if (!modelItem.Name.Equals(newName, StringComparison.OrdinalIgnoreCase))
                            {
                                // This check searches for the new name under the fixed urn
                                // namespace itself and under the urn combined with that name, as
                                // Create stores it.
                                var modelCheck = clientSession.Model.GetModelItemsByName<ModelVariable>(newName, "urn:SourceCode/ModelVariables").FirstOrDefault()
                                    ?? clientSession.Model.GetModelItemsByName<ModelVariable>(newName, new FormalNamespace("urn:SourceCode/ModelVariables", newName).ToString()).FirstOrDefault();
                                // A match in either namespace blocks the rename with
                                // InvalidOperationException.
                                if (modelCheck != null)
                                {
                                    throw new InvalidOperationException(string.Format(VariableResources.VariableAlreadyExistsError, newName));
                                }
                                // Only Name changes. Namespace keeps the value derived from the
                                // old name, and the row below reports that stored namespace.
                                modelItem.Name = newName;
                            }
                            // An empty string counts as supplied, so sending "" clears the stored
                            // description.
                            if (descriptionIsSet)
                            {
                                modelItem.Description = descriptionAsString;
                            }
                            // Read after the edits, so the row reflects the updated Value, Name
                            // and Description.
                            var variableIsValueType = modelItem.Value is ValueRef;
                            var variableValue = GetVariableValue(modelItem);
                            // The usage count comes from GetUsedByCount, which searches by the
                            // current name and namespace. After a rename it counts VariableRef
                            // items that carry the new name.
                            dataTable.Rows.Add(
                                modelItem.Id,
                                ImagePath.GetImagePath(modelItem),
                                modelItem.Name,
                                modelItem.Namespace,
                                ComplexType.GetReturnTypeDisplayName(clientSession, modelItem.ReturnType),
                                modelItem.ReturnType.Name,
                                modelItem.ReturnType.Namespace,
                                variableIsValueType,
                                variableValue,
                                GetUsedByCount(modelItem, clientSession),
                                modelItem.Description);

                        }
                        else
                        {
                            // A missing variable raises ArgumentException here, while Delete
                            // raises InvalidOperationException for the same case.
                            throw new ArgumentException(string.Format(VariableResources.VariableDoesNotExistError, modelItemId));
                        }
                        // Reached only after a successful edit and row. Synchronize then runs
                        // outside the changeset.
                        customChangeset.Commit();
                    }
                    clientSession.Synchronize();
                }
            }
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Deletes one variable by Id through VariableDeleteVisitor inside a changeset, then
        /// commits and synchronizes. It sets no ResultTable, so callers get no rows back.
        /// </summary>
        private static void Delete(DeploymentService broker)
        {
            var methodName = VariableMethods.Delete.ToString();

            // The parameter is read from the method entry, not from Properties. It must have a
            // value, because .Value.ToString() on null throws NullReferenceException.
            var forceDelete = broker.Service.ServiceObjects[Name].Methods[methodName]
                .MethodParameters[ParameterNames.DeleteForceDelete].Value.ToString();

            var serviceObject = broker.Service.ServiceObjects[Name];
            var sessionName = serviceObject.Properties[PropertyNames.SessionName].Value.ToString();
            var modelId = serviceObject.Properties[PropertyNames.Id].Value.ToString();

            using (var manager = broker.GetManagerInstance())
            {
                using (var clientSession = Session.OpenSession(manager, sessionName, true))
                {
                    // Id is converted before the changeset opens, so bad text fails without
                    // creating a changeset.
                    var modelItemId = Convert.ToUInt32(modelId);
                    using (var customChangeset = clientSession.Model.CreateChangeset("Deleting variable..."))
                    {
                        var modelItem = clientSession.Model.GetModelItem<ModelVariable>(modelItemId);
                        if (modelItem != null)
                        {
                            // The visitor is given the session, and whatever it changes is
                            // committed by the Commit below, together with this changeset.
                            var deleteVisitor = new VariableDeleteVisitor(clientSession);
                            deleteVisitor.DeleteVariable(modelItem);
                        }
                        else
                        {
                            throw new InvalidOperationException(string.Format(VariableResources.VariableDoesNotExistError, modelItemId));
                        }
                        customChangeset.Commit();
                    }
                    clientSession.Synchronize();
                }
            }
        }

        /// <summary>
        /// Retrieves variable value from Variable
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        static string GetVariableValue(ModelVariable variable)
        {
            // Turns a variable's value into text for the Value column. It returns empty when Value
            // is null, when GetValueRefFromReference yields null, or when the resolved value is
            // null; otherwise it returns the value's ToString. For example, a resolved Int32 42
            // gives "42" and a Boolean true gives "True". Dates and numbers are formatted by the
            // current culture.
            var answer = string.Empty;
            if (variable.Value != null)
            {
                var valueFromRef = variable.Value.GetValueRefFromReference();
                if (valueFromRef != null)
                {
                    // The else branch casts null to string, so answer becomes null and the check
                    // below turns it back into an empty string.
                    if (valueFromRef.Value != null)
                        answer = valueFromRef.Value.ToString();
                    else
                        answer = (string) valueFromRef.Value;
                }
                if (answer == null)
                {
                    answer = string.Empty;
                }
            }
            return answer;
        }

        /// <summary>
        /// Counts the references to the Variable in the session model
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="clientSession"></param>
        /// <returns></returns>
        static int GetUsedByCount(ModelVariable variable, ClientSession clientSession)
        {
            // Counts the VariableRef items in the whole session model that have the variable's
            // name and namespace, treating a null search result as 0. Create and Save call this
            // helper, while the read methods inline the same search.
            var usedByList = clientSession.Model.GetModelItemsByName<VariableRef>(variable.Name, variable.Namespace);
            if (usedByList == null)
            {
                return 0;
            }
            return usedByList.Count();
        }
    }
}
