/*
 * Converts inline-function smart-field models to workflow authoring FunctionFieldPart objects and
 * back. Deploy validates the model, resolves the return and parameter types by name, and builds
 * one FunctionInput per parameter. It registers each input and the finished part in the ShapesView
 * under the model's internal ids, and sets MethodPath to "class, assembly|function" from a session
 * lookup. Load tries a fixed chain of loaders: LoadContext passes workflow-context and
 * item-reference parts to their own handlers, and LoadDefault rebuilds an InlineFunctionField.
 * Both directions read the "InlineFunctionLookup" session dictionary, which holds JSON
 * InlineFunctionLookup entries keyed by the assembly id as a string.
 */
using Newtonsoft.Json;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ConfigurationErrorsException = System.Configuration.ConfigurationErrorsException;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace SourceCode.WebDesigner.Deployment.K2Process.SmartFields
{
    /// <summary>
    /// Inline Function Field Handler
    /// </summary>
    public class InlineFunctionFieldHandler : HandlerBase
    {
        /// <summary>
        /// Wizard Element
        /// </summary>
        public WizardElement wizElem;
        /// <summary>
        /// Lookup Json
        /// </summary>
        public string lookupJson;
        /// <summary>
        /// Method path of the update-data-field function: GetDisplayName maps it to a resource
        /// name, and LoadParameter forces every parameter type string of it to the RuntimeData
        /// name.
        /// </summary>
        private const string updateDataFieldInlineFunction = "SourceCode.Workflow.Functions.DataFunctions.Context, SourceCode.Workflow.Functions.DataFunctions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d|UpdateDataField";

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineFunctionFieldHandler"/> class
        /// </summary>
        public InlineFunctionFieldHandler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineFunctionFieldHandler"/> class
        /// </summary>
        /// <param name="controller">The controller</param>
        public InlineFunctionFieldHandler(ComponentController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineFunctionFieldHandler"/> class
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="view">The view</param>
        /// <param name="processView">The process view</param>
        public InlineFunctionFieldHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }

        /// <inheritdoc/>
        public override T Deploy<T>(object modelObject)
        {
            // A non-null object that is not an InlineFunctionField becomes null through the as
            // cast, so the overload below throws for it instead of this check.
            if (modelObject == null)
            {
                throw new ArgumentNullException(nameof(modelObject));
            }

            // The result is a FunctionFieldPart, so T must be a type that this object can be cast
            // to.
            return (T)this.Deploy(this.Controller, modelObject as InlineFunctionField);
        }

        /// <summary>
        /// Deploy the component controller
        /// </summary>
        /// <param name="controller">Inline function field controller</param>
        /// <param name="modelInlineFunctionField">Model Inline Function Field</param>
        /// <returns>Object inline function field</returns>
        public object Deploy(ComponentController controller, InlineFunctionField modelInlineFunctionField)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (modelInlineFunctionField == null)
            {
                throw new ArgumentNullException("modelItem");
            }

            // Only zero is rejected here; a negative id passes this check and is rejected later by
            // Lookup.
            if (modelInlineFunctionField.assemblyId == 0)
            {
                throw new ArgumentOutOfRangeException("The model item does not have a valid assembly id");
            }

            if (string.IsNullOrEmpty(modelInlineFunctionField.functionName))
            {
                throw new ArgumentOutOfRangeException("The model item does not have a function name");
            }

            FunctionFieldPart functionFieldPart = new FunctionFieldPart();
            // The return type must resolve before any input is built; "System.String" resolves
            // through Type.GetType, and a type from another loaded assembly resolves by its full
            // name through the assembly scan.
            Type methodReturnType = ResolveType(modelInlineFunctionField.methodReturnType);
            if (methodReturnType == null)
            {
                throw new ArgumentNullException("Could not resolve the model item type");
            }

            // An array return type marks the part as a list, e.g. System.String[] gives true and
            // System.String gives false.
            functionFieldPart.IsList = methodReturnType.IsArray;

            // The wizard element read from configuration is kept in wizElem, so later calls on the
            // same handler reuse it without another configuration read.
            if (this.wizElem != null)
            {
                functionFieldPart.WizardDefinition = new FunctionFieldPartDefinition(this.wizElem);
            }
            else
            {
                this.wizElem = ConfigurationManager.Wizards["Function FieldPart Wizard"];
                functionFieldPart.WizardDefinition = new FunctionFieldPartDefinition(this.wizElem);
            }

            FunctionInput inputObject;
            // Inputs are added in parameter order, and GetDisplayName later depends on that order
            // to pick the matching method overload.
            foreach (InlineFunctionParameter parameter in modelInlineFunctionField.parameters)
            {
                inputObject = new FunctionInput();
                inputObject.Name = parameter.title;
                inputObject.Value = this.CreateAuthoringModel<K2Field>(parameter.value);
                Type runtimeDataType = typeof(RuntimeData<object>);
                // RuntimeData parameters are matched by the case-insensitive CLR name of the
                // closed generic type and get that type directly, without name resolution.
                if (parameter.parameterType.Equals(runtimeDataType.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    inputObject.Type = typeof(RuntimeData<object>);
                }
                else
                {
                    // A full name outside the core library is looked up in the loaded assemblies;
                    // a name that still does not resolve makes SetInlineFunctionParameterValueIsList
                    // throw a NullReferenceException on Type.
                    inputObject.Type = ResolveType(parameter.parameterType);
                }

                inputObject.Description = parameter.description;
                // Every deployed input is marked required, whatever the model says.
                inputObject.Optional = false;
                // This must run after Type and Value are set, because it reads both.
                this.SetInlineFunctionParameterValueIsList(inputObject);
                functionFieldPart.Inputs.Add(inputObject);
                // Registering the input against the parameter's internal id lets LoadParameter
                // recover that id from the same input object.
                this.ShapesView.AddShapeViewItem("FunctionInput", inputObject, parameter.internalId);
            }

            functionFieldPart.MethodDescription = string.Empty;
            functionFieldPart.ValueType = methodReturnType;
            functionFieldPart.ReturnType = methodReturnType;

            // Lookup prefixes the class name to the stored assembly name, e.g. class "Ns.Funcs"
            // and stored "MyLib" give "Ns.Funcs, MyLib".
            var lookupData = this.Lookup(modelInlineFunctionField.assemblyId, modelInlineFunctionField.className);
            if (string.IsNullOrEmpty(lookupData.AssemblyName))
            {
                throw new ArgumentNullException("Could not find the lookup assembly name");
            }

            functionFieldPart.Name = modelInlineFunctionField.functionName;
            // With the example above and function "Trim", MethodPath becomes "Ns.Funcs,
            // MyLib|Trim", the form GetDisplayName and GetAssemblyInfo split on the pipe.
            functionFieldPart.MethodPath = string.Format("{0}|{1}", lookupData.AssemblyName, modelInlineFunctionField.functionName);

            this.ShapesView.AddShapeViewItem("FunctionFieldPart", functionFieldPart, modelInlineFunctionField.internalId);
            return functionFieldPart;
        }

        private static Type ResolveType(string typeName)
        {
            // Type.GetType only finds names that are assembly-qualified or in the core library, so
            // the fallback scans every loaded assembly and returns the first match in load order,
            // or null if none has the type.
            return Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
        }

        internal void SetInlineFunctionParameterValueIsList(FunctionInput functionInput)
        {
            if (functionInput == null)
            {
                throw new ArgumentNullException(nameof(functionInput));
            }

            if (functionInput.Value == null)
            {
                throw new ArgumentNullException("Value");
            }

            // For a scalar type the value and each of its parts are forced to non-list; array and
            // object types keep their list flags unchanged. Cast throws InvalidCastException if
            // any part is not a K2FieldPart.
            if (!functionInput.Type.IsArray && functionInput.Type != typeof(object))
            {
                functionInput.Value.IsList = false;
                functionInput.Value.Parts.Cast<K2FieldPart>().ToList().ForEach(x =>
                {
                    x.IsList = false;
                });
            }
        }

        internal Dictionary<string, object> GetInlineFunctionLookupData()
        {
            Dictionary<string, object> inlineFunctionLookup = null;
            object lookupSessionObj = null;
            // A missing variable, a value of another type and an empty dictionary all end in the
            // same exception, so this method never returns null.
            if (this.Controller.SessionVariables.TryGetValue("InlineFunctionLookup", out lookupSessionObj))
            {
                inlineFunctionLookup = lookupSessionObj as Dictionary<string, object>;
                if (inlineFunctionLookup != null && inlineFunctionLookup.Count > 0)
                {
                    return inlineFunctionLookup;
                }
            }

            throw new ConfigurationErrorsException(Resource.ex_ConfigurationException_inlineFunctionDetails_notfound);
        }

        internal InlineFunctionLookup Lookup(int assemblyId, string className)
        {
            // Ids of zero or below are rejected before the session dictionary is read.
            if (assemblyId <= 0)
            {
                throw new ArgumentNullException(nameof(assemblyId));
            }

            if (className == null)
            {
                throw new ArgumentNullException(nameof(className));
            }

            InlineFunctionLookup inlineFunctionLookup = null;
            Dictionary<string, object> inlineFunctionLookupDictionary = GetInlineFunctionLookupData();
            // The key is the decimal text of the id, e.g. 12 is looked up as "12".
            if (inlineFunctionLookupDictionary == null || !inlineFunctionLookupDictionary.ContainsKey(assemblyId.ToString()))
            {
                throw new ConfigurationErrorsException(Resource.ex_ConfigurationException_inlineFunctionDetails_notfound);
            }
            
            object asmEntry;
            if (inlineFunctionLookupDictionary.TryGetValue(assemblyId.ToString(), out asmEntry))
            {
                // The entry is stored as JSON text, so its string form is deserialized into the
                // lookup record.
                inlineFunctionLookup = JsonConvert.DeserializeObject<InlineFunctionLookup>(asmEntry.ToString());
                inlineFunctionLookup.AssemblyName = string.Format("{0}, {1}", className, inlineFunctionLookup.AssemblyName);
            }

            return inlineFunctionLookup;
        }

        /// <inheritdoc/>
        protected override object Load(PersistableObject persistableObject)
        {
            // Non-null input that is not a FunctionFieldPart yields null without trying any
            // loader.
            if (persistableObject == null)
            {
                throw new ArgumentNullException(nameof(persistableObject));
            }
            var fieldPart = persistableObject as FunctionFieldPart;
            if (fieldPart != null)
            {
                // Loaders run in array order and the first non-null result wins; LoadDefault
                // always returns an object, so it ends the chain.
                foreach (var item in _handlers)
                {
                    var result = item.Invoke(this, fieldPart);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        private static object LoadContext(InlineFunctionFieldHandler handler, FunctionFieldPart fieldPart)
        {
            // The mapped view item's smart-field type picks a dedicated handler; missing data or
            // any other type returns null so the chain falls through to LoadDefault.
            var viewItem = handler.GetMappedViewItem<ShapeViewItem>();
            if (viewItem?.ShapeSmartFieldData != null)
            {
                switch (viewItem.ShapeSmartFieldData.SmartFieldType)
                {
                    case SmartFieldTypes.WorkflowContext:
                        // The new handler shares this handler's controller and shapes view but
                        // gets no process view.
                        return new WorkflowContextFieldHandler(handler.Controller, handler.ShapesView, null).Load<WorkflowContextField>(fieldPart);
                    case SmartFieldTypes.ItemReference:
                        return new ItemReferenceFieldHandler(handler.Controller, handler.ShapesView, null).Load<ItemReferenceField>(fieldPart);
                }
            }

            return null;
        }

        /// <summary>
        /// LoadContext must come first, otherwise context and item-reference parts would be rebuilt
        /// as plain inline functions.
        /// </summary>
        private static readonly Func<InlineFunctionFieldHandler, FunctionFieldPart, object>[] _handlers = new Func<InlineFunctionFieldHandler, FunctionFieldPart, object>[]
        {
            LoadContext,
            LoadDefault
        };

        private static object LoadDefault(InlineFunctionFieldHandler handler, FunctionFieldPart functionFieldPart)
        {
            InlineFunctionField inlineFunctionField = new InlineFunctionField();
            inlineFunctionField.functionName = functionFieldPart.Name;
            // ReturnType.ToString gives a name like "System.String", which ResolveType reads back
            // on the next deploy.
            inlineFunctionField.methodReturnType = functionFieldPart.ReturnType.ToString();
            if (handler.MappedViewItem != null)
            {
                inlineFunctionField.internalId = handler.MappedViewItem.InternalId;
            }

            // Assembly id and class name are filled only when the class part of MethodPath
            // resolves to a type; otherwise they keep their default values.
            if (handler.GetAssemblyInfo(functionFieldPart.MethodPath) is Type inlineFunctionAssemblyInfo)
            {
                // Get Lookup Assembly Id
                inlineFunctionField.assemblyId = handler.ReverseLookup(inlineFunctionAssemblyInfo.Assembly.FullName);
                // The class name is the type's full name without the assembly, the same value
                // Lookup prefixes during deploy.
                inlineFunctionField.className = inlineFunctionAssemblyInfo.FullName;
            }

            handler.LoadParameters(functionFieldPart.Inputs, inlineFunctionField, functionFieldPart.MethodPath);
            inlineFunctionField.returnType = ConfiguredSmartFieldTypesConverter.FromDotNetType(functionFieldPart.ReturnType);
            inlineFunctionField.title = GetDisplayName(functionFieldPart);

            return inlineFunctionField;
        }

        /// <summary>
        /// Gets the display name
        /// </summary>
        /// <param name="functionFieldPart">Inline function field part</param>
        /// <returns>The display name</returns>
        public static string GetDisplayName(FunctionFieldPart functionFieldPart)
        {
            if (functionFieldPart == null)
            {
                throw new ArgumentNullException(nameof(functionFieldPart));
            }

            // Checks run in order: an empty path gives Name, the update-data-field path gives the
            // resource text, and any other path tries reflection.
            if (string.IsNullOrWhiteSpace(functionFieldPart.MethodPath))
            {
                return functionFieldPart.Name;
            }

            if (functionFieldPart.MethodPath.Equals(updateDataFieldInlineFunction))
            {
                return Resource.UpdateDataField_Friendly_Name;
            }

            if (functionFieldPart.MethodPath.Contains('|'))
            {
                // Only paths with exactly one pipe are inspected, e.g. "Ns.Funcs, MyLib|Trim"
                // gives class "Ns.Funcs, MyLib" and method "Trim".
                var methodPathValue = functionFieldPart.MethodPath.Split('|');
                if (methodPathValue.Length == 2)
                {
                    var classValue = methodPathValue[0];
                    var methodValue = methodPathValue[1];
                    Type type = Type.GetType(classValue);

                    if (type != null)
                    {
                        List<Type> paramaters = new List<Type>();
                        foreach (FunctionInput input in functionFieldPart.Inputs)
                        {
                            paramaters.Add(input.Type);
                        }

                        // The input types, in input order, select the overload; a method with a
                        // different parameter list is not found and Name is used.
                        MethodInfo methodInfo = type.GetMethod(methodValue, paramaters.ToArray());
                        if (methodInfo != null)
                        {
                            // Only a DisplayNameAttribute declared directly on the method counts,
                            // because inherited attributes are not requested.
                            object methodAttributes = methodInfo.GetCustomAttributes(false).FirstOrDefault(x => x is DisplayNameAttribute);
                            if (methodAttributes != null)
                            {
                                return (methodAttributes as DisplayNameAttribute).DisplayName;
                            }
                        }
                    }
                }
            }

            return functionFieldPart.Name;
        }

        internal void LoadParameters(IEnumerable<FunctionInput> functionInputCollection, InlineFunctionField modelInlineFunctionField, string methodPath = "")
        {
            if (functionInputCollection == null)
            {
                throw new ArgumentNullException(nameof(functionInputCollection));
            }

            if (modelInlineFunctionField == null)
            {
                throw new ArgumentNullException(nameof(modelInlineFunctionField));
            }

            foreach (var input in functionInputCollection)
            {
                // Parameters are appended in input order to any that the model already holds.
                InlineFunctionParameter parameter = this.LoadParameter(input, methodPath);
                modelInlineFunctionField.parameters.Add(parameter);
            }
        }

        internal InlineFunctionParameter LoadParameter(FunctionInput functionInput, string methodPath = "")
        {
            if (functionInput == null)
            {
                throw new ArgumentNullException(nameof(functionInput));
            }

            InlineFunctionParameter inlineFunctionParameter = new InlineFunctionParameter();
            inlineFunctionParameter.title = functionInput.Name;
            inlineFunctionParameter.value = this.CreateModelObject<Expression>(functionInput.Value, this.ShapesView, this.ProcessView);
            
            // The default empty path never matches, so only the update-data-field function gets
            // the RuntimeData type string, which mirrors the RuntimeData check in Deploy.
            if (methodPath.Equals(updateDataFieldInlineFunction))
            {
                inlineFunctionParameter.parameterType = typeof(RuntimeData<object>).ToString();
            }
            else
            {
                inlineFunctionParameter.parameterType = functionInput.Type.ToString();
            }

            inlineFunctionParameter.description = functionInput.Description;
            // The smart-field type comes from the input's real Type, even when parameterType was
            // overridden above.
            inlineFunctionParameter.type = ConfiguredSmartFieldTypesConverter.FromDotNetType(functionInput.Type);
            // The internal id is recovered from the view item that Deploy registered for this same
            // input.
            var viewItem = this.ShapesView.ItemData.GetViewItem<ShapeViewItem>(functionInput);
            if (viewItem != null)
            {
                inlineFunctionParameter.internalId = viewItem.InternalId;
            }

            return inlineFunctionParameter;
        }

        internal int ReverseLookup(string assemblyName)
        {
            Dictionary<string, object> inlineFunctionLookupDictionary = GetInlineFunctionLookupData();
            if (inlineFunctionLookupDictionary == null)
            {
                throw new ConfigurationErrorsException(Resource.ex_ConfigurationException_inlineFunctionDetails_notfound);
            }

            // Builds a map from stored assembly name to id string; the first pass keys each pair
            // by its deserialized assembly name, and the second keeps the pair's original key. Two
            // entries with the same assembly name make ToDictionary throw ArgumentException.
            Dictionary<string, string> functionLookup = inlineFunctionLookupDictionary.ToDictionary(x => this.DeserializeKey(x))
                .ToDictionary(x => x.Key, y => y.Value.Key);
            string intKey = string.Empty;
            // The match is an exact, case-sensitive comparison with the name passed in.
            if (functionLookup.TryGetValue(assemblyName.ToString(), out intKey))
            {
                int intValue = 0;
                // An id key that is not numeric falls through to the same configuration exception
                // as a missing name.
                if (int.TryParse(intKey, out intValue))
                {
                    return intValue;
                }
            }

            throw new ConfigurationErrorsException(Resource.ex_ConfigurationException_inlineFunctionDetails_notfound);
        }

        internal string DeserializeKey(KeyValuePair<string, object> keyValuePair)
        {
            // The default pair has a null key and a null value, so it is rejected before the key
            // check.
            if (keyValuePair.Equals(default(KeyValuePair<string, object>)))
            {
                throw new ArgumentNullException(nameof(keyValuePair));
            }

            if (string.IsNullOrEmpty(keyValuePair.Key))
            {
                throw new ArgumentNullException("Key");
            }

            if (keyValuePair.Value == null || keyValuePair.Value.ToString() == string.Empty)
            {
                throw new ArgumentNullException("Value");
            }

            // This returns the assembly name as stored, without the class prefix that Lookup adds.
            InlineFunctionLookup lookup = JsonConvert.DeserializeObject<InlineFunctionLookup>(keyValuePair.Value.ToString());
            if (lookup != null)
            {
                return lookup.AssemblyName;
            }

            // JSON that deserializes to null, such as the literal null, yields an empty key.
            return string.Empty;
        }

        internal Type GetAssemblyInfo(string methodPath)
        {
            if (string.IsNullOrWhiteSpace(methodPath))
            {
                throw new ArgumentNullException(nameof(methodPath));
            }
            // Split always returns at least one element, so the first part is the class text, e.g.
            // "Ns.Funcs, MyLib" from "Ns.Funcs, MyLib|Trim".
            var parts = methodPath.Split('|');
            if (parts.Length > 0)
            {
                // The type name is matched ignoring case, and null is returned instead of an
                // exception when the type cannot be found.
                var inlineFunctionType = Type.GetType(parts[0], false, true); // Second parameter - False : For Other Assemblies not throw the exceptions.
                if (inlineFunctionType != null)
                {
                    return inlineFunctionType;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Inline Function Lookup Data
    /// </summary>
    public class InlineFunctionLookup
    {
        /// <summary>
        /// Gets or sets the Assembly Name
        /// </summary>
        public string AssemblyName
        {
            // Holds the name as stored in the session JSON; Lookup overwrites it with the "class,
            // assembly" form before returning.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Function Name
        /// </summary>
        public string FunctionName
        {
            get;
            set;
        }
    }
}
