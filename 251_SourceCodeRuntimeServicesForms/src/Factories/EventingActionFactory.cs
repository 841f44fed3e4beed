/*
 * Builds and synchronises the model entry for a single eventing action. Generate can add a complex
 * type for the action, with its details, under an Actions container. It can then record references
 * to the forms, views, SmartObjects, methods, processes, activities and images named in the
 * action's properties. For actions that are not references, it also passes the action's results,
 * parameters and handlers to child factories. ApplyChanges runs the other way: it reads the
 * references held in the model and writes any new values back into the action's properties, filter
 * XML, mappings and state name, then calls the same child factories. All collaborators are MEF
 * imports and are cleared on dispose.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SourceCode.ComponentModel;
using View = SourceCode.Forms.Authoring.View;
using DataType = SourceCode.ComponentModel.DataType;
using SourceCode.ComponentModel.Design;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using SourceCode.Runtime.Services.Forms.Properties;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Filter = SourceCode.Forms.Authoring.Filters.Filter;
using ModelProperty = SourceCode.ComponentModel.Property;
using Property = SourceCode.Forms.Authoring.Property;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IEventingActionFactory))]
    public class EventingActionFactory : BaseFactory<Action>, IEventingActionFactory
    {
        /// <inheritdoc cref="IFormsFindReference"/>
        [Import(typeof(IFormsFindReference))]
        private IFormsFindReference _findReference;

        /// <inheritdoc cref="IEventingMappingCollectionFactory"/>
        [Import(typeof(IEventingMappingCollectionFactory))]
        private IEventingMappingCollectionFactory _resultsFactory;

        /// <inheritdoc cref="IEventingMappingCollectionFactory"/>
        [Import(typeof(IEventingMappingCollectionFactory))]
        private IEventingMappingCollectionFactory _parametersFactory;

        /// <inheritdoc cref="IFiltersExpressionFactory"/>
        [Import(typeof(IFiltersExpressionFactory))]
        private IFiltersExpressionFactory _expressionFactory;

        /// <inheritdoc cref="IEventingHandlerCollectionFactory"/>
        [Import(typeof(IEventingHandlerCollectionFactory))]
        private IEventingHandlerCollectionFactory _handlersFactory;

        /// <inheritdoc cref="IFormsSessionData" />
        [Import(typeof(IFormsSessionData))] internal IFormsSessionData _formsSessionData;

        /// <summary>
        /// Set once by Dispose. Both Generate and ApplyChanges throw ObjectDisposedException when
        /// it is true.
        /// </summary>
        private bool disposed;

        public EventingActionFactory()
        {
        }

        /// <summary>
        /// Adds this action's model entries and references to itemResult. The work depends on the
        /// option flags. IncludeActions creates the action's complex type, PopulateDetails fills in
        /// its members, and FindReferences records the external items the action points to. A null
        /// instance is a no-op.
        /// </summary>
        public override void Generate(Action instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (itemResult == null)
            {
                throw new ArgumentNullException("itemResult");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            if (instance != null)
            {
                // Remains null unless IncludeActions is set. The InitiateProcess and FormLifeCycle
                // branches below attach references to this type, and several of them throw if it
                // is still null when a reference is found.
                ComplexType ctAction = null;

                if (options.Contains(GetOptionFlags.IncludeActions))
                {
                    ComplexType targetContainer = null;

                    // The action is placed under the Actions child of its handler's complex type,
                    // when the handler is known to the result model.
                    if (instance.Handler != null)
                    {
                        var ctHandler = itemResult.Result<ComplexType>().GetComplexType(instance.Handler);
                        if (ctHandler != null)
                        {
                            targetContainer = ctHandler.GetNestedComplexType("Actions", true, MemberScope.Model);
                        }
                    }

                    // Falls back to the root's Actions container when the action has no handler or
                    // the handler has no complex type in the result.
                    if (targetContainer == null)
                    {
                        targetContainer = itemResult.Result<ComplexType>().GetNestedComplexType("Actions", true, MemberScope.Model);
                    }

                    // The action type is named by GetActionName, placed in a child namespace of
                    // the container, and based on the common action base type. Its display name
                    // comes from the session data.
                    ctAction = new ComplexType(instance.GetActionName(), targetContainer.CreateChildNamespace(), Constants.BaseTypes.ActionBaseType)
                    {
                        DisplayName = _formsSessionData.GetActionDisplayName(instance)
                    };

                    // Adds four fixed members (Guid, DefinitionID, ActionType, Method), then one
                    // member for each eventing property.
                    if (options.Contains(GetOptionFlags.PopulateDetails))
                    {
                        ctAction.AddMember(new ModelProperty("Guid", ctAction.CreateChildNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.Inout, new ValueRef(instance.Guid), true) { Scope = MemberScope.Model });
                        ctAction.AddMember(new ModelProperty("DefinitionID", ctAction.CreateChildNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.Inout, new ValueRef(instance.DefinitionGuid), true));
                        ctAction.AddMember(new ModelProperty("ActionType", ctAction.CreateChildNamespace(), new TypeRef(DataType.Text), AssignableModifiers.Inout, new ValueRef(instance.ActionType.ToString()), false));
                        ctAction.AddMember(new ModelProperty("Method", ctAction.CreateChildNamespace(), new TypeRef(DataType.Text), AssignableModifiers.Inout, new ValueRef(instance.Method), false));

                        // The property members share a namespace formed by appending an atom of
                        // (action name, "Properties") to the action's namespace, which groups them
                        // under the action.
                        var propertyNamespace = new FormalNamespace(FormalNamespace.Parse(ctAction.Namespace), new FormalNamespaceAtom(ctAction.Name, "Properties")).ToString();

                        foreach (var eventingProperty in instance.Properties.EnumerateSafely())
                        {
                            var name = eventingProperty.Name;
                            // Skipping this pair keeps ProcessName out of the property members of
                            // InitiateProcess actions.
                            if (name == "ProcessName" && instance.ActionType == ActionType.InitiateProcess)
                            {
                                //Skip the ProcessName property since in eventing a ProcessName property has SmartObject as ActionType
                                continue;
                            }
                            var value = eventingProperty.Value;

                            var result = Guid.Empty;

                            // Each value is typed by content.
                            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301" becomes a Guid member holding
                            // the parsed value, while "Save" or an empty value stays Text.
                            if (Guid.TryParse(value, out result))
                            {
                                ctAction.AddMember(new ModelProperty(name, propertyNamespace, new TypeRef(DataType.Guid), AssignableModifiers.Out, new ValueRef(result), false));
                            }
                            else
                            {
                                ctAction.AddMember(new ModelProperty(name, propertyNamespace, new TypeRef(DataType.Text), AssignableModifiers.Out, new ValueRef(value), false));
                            }
                        }
                    }

                    // The action is attached to its container only after all of its members have
                    // been added.
                    targetContainer.AddMember(ctAction);
                }

                // References are gathered only for actions that are not references themselves.
                // Each one is labelled with the action's full display name and placed under the
                // complex type of the handler's event. That parent stays null when there is no
                // handler or event.
                if (options.Contains(GetOptionFlags.FindReferences) && !instance.IsReference)
                {
                    ComplexType parentComplexType = null;
                    string friendlyName = string.Empty;

                    friendlyName = _formsSessionData.GetActionFullDisplayName(instance);

                    if (instance.Handler != null && instance.Handler.Event != null)
                    {
                        parentComplexType = itemResult.Result<ComplexType>().GetComplexType(instance.Handler.Event);
                    }

                    if (!string.IsNullOrEmpty(instance.Properties["FormID"]))
                    {
                        // The FormID text must be a valid GUID here, because Guid.Parse throws
                        // FormatException otherwise. An empty GUID and any form that the finder
                        // excludes for this action are skipped.
                        var guid = Guid.Parse(instance.Properties["FormID"]);
                        if (guid != Guid.Empty)
                        {
                            if (!_findReference.ExcludeFromFind<Form>(instance, guid))
                            {
                                // ConstructDummyIfNotFound is passed so that a lookup can still
                                // yield a reference when the form itself is not found. A reference
                                // is added only when the lookup returns one.
                                var propertyRef = _findReference.FindReferenceForm(guid, options, FindOptionFlags.ConstructDummyIfNotFound);
                                if (propertyRef != null)
                                {
                                    itemResult.AddReference(propertyRef, friendlyName, parentComplexType);
                                }
                            }
                        }
                    }

                    // Follows the same steps as FormID, using ViewID and the view finder.
                    if (!string.IsNullOrEmpty(instance.Properties["ViewID"]))
                    {
                        var guid = Guid.Parse(instance.Properties["ViewID"]);
                        if (guid != Guid.Empty)
                        {
                            if (!_findReference.ExcludeFromFind<View>(instance, guid))
                            {
                                var propertyRef = _findReference.FindReferenceView(guid, options, FindOptionFlags.ConstructDummyIfNotFound);
                                if (propertyRef != null)
                                {
                                    itemResult.AddReference(propertyRef, friendlyName, parentComplexType);
                                }
                            }
                        }
                    }

                    // The filter XML is parsed into a Filter. Its expression is then passed to the
                    // expression factory with this action as context, so references inside the
                    // filter are collected too. The Filter is disposed afterwards.
                    if (!string.IsNullOrEmpty(instance.Properties["Filter"]))
                    {
                        var filterXml = instance.Properties["Filter"];
                        if (filterXml != null)
                        {
                            using (var filter = Filter.FromXml(filterXml))
                            {
                                if (filter != null)
                                {
                                    _expressionFactory.Generate(filter.Expression, options, ref itemResult, instance);
                                }
                            }
                        }
                    }

                    switch (instance.ActionType)
                    {
                        // Two SmartObject lookups can run here. The first uses the ObjectID text
                        // as given. The second uses GetSmartObjectGuid, which falls back to a
                        // view's primary source when ObjectID is missing.
                        case ActionType.CallSmartObjectMethod:
                            {
                                if (!string.IsNullOrEmpty(instance.Properties["ObjectID"]))
                                {
                                    var propertyRef = _findReference.FindReferenceSmartObject(Guid.Parse(instance.Properties["ObjectID"]), options, FindOptionFlags.ConstructDummyIfNotFound);
                                    if (propertyRef != null)
                                    {
                                        itemResult.AddReference(propertyRef, friendlyName, parentComplexType);
                                    }
                                }

                                // Guid.Empty means no SmartObject could be resolved. In that case
                                // no method reference is attempted and only a warning is logged.
                                var smartObjectGuid = GetSmartObjectGuid(instance);
                                if (smartObjectGuid != Guid.Empty)
                                {
                                    var soRef = _findReference.FindReferenceSmartObject(smartObjectGuid, options, FindOptionFlags.ConstructDummyIfNotFound);

                                    if (soRef != null)
                                    {
                                        // A method reference is resolved only when Method is set.
                                        // When ObjectID is empty, a method that the session data
                                        // reports as a view system method is also skipped.
                                        if (!string.IsNullOrEmpty(instance.Properties["Method"]) && (!string.IsNullOrEmpty(instance.Properties["ObjectID"]) || !_formsSessionData.IsViewSystemMethod(instance.Properties["Method"])))
                                        {
                                            // The method is looked up relative to the TypeRef
                                            // above the SmartObject reference, so it belongs to
                                            // that SmartObject's type.
                                            var typeRef = soRef.FindParentTargetOfType<TypeRef>();
                                            var methodRef = _findReference.FindReferenceSmartObjectMethod(typeRef, instance.Properties["Method"], options,
                                                FindOptionFlags.ConstructDummyIfNotFound);

                                            if (methodRef != null)
                                            {
                                                itemResult.AddReference(methodRef, friendlyName, parentComplexType);
                                            }
                                            else
                                            {
                                                Logger.LogWarningInfo("EventingActionFactory", "Generate()", string.Format(Resources.LoggingUnableToRetrieveSmartObjectMethodReference, instance.Properties["Method"], smartObjectGuid));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        Logger.LogWarningInfo("EventingActionFactory", "Generate()", string.Format(Resources.LoggingUnableToFindPropertyRefForSmoGuid, smartObjectGuid));
                                    }
                                }
                                else
                                {
                                    Logger.LogWarningInfo("EventingActionFactory", "Generate()", Resources.LoggingUnableToRetrieveSmartObjectGuid);
                                }
                            }
                            break;

                        case ActionType.InitiateProcess:
                            {
                                // The process name comes from ProcessName, but ActivityFullName
                                // overrides it with the path before its last backslash. For
                                // example, "Folder\Proc\Step" gives the process "Folder\Proc" and
                                // also adds a reference to the activity itself.
                                string processName = null;

                                if (!string.IsNullOrEmpty(instance.Properties["ProcessName"]))
                                {
                                    processName = instance.Properties["ProcessName"];
                                }

                                if (!string.IsNullOrEmpty(instance.Properties["ActivityFullName"]))
                                {
                                    var activityFullName = instance.Properties["ActivityFullName"];
                                    processName = activityFullName.Substring(0, activityFullName.LastIndexOf('\\'));
                                    var typeRef = _findReference.FindReferenceProcessActivity(activityFullName, options,
                                        FindOptionFlags.ConstructDummyIfNotFound);

                                    if (typeRef != null)
                                    {
                                        if (ctAction == null)
                                        {
                                            Logger.LogErrorInfo("EventingActionFactory", "Generate()", string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                            throw new Exception(string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                        }

                                        // Activity references are attached through the action
                                        // type, together with itemResult, so ctAction must exist
                                        // at this point.
                                        ctAction.AddReference(typeRef, itemResult, friendlyName, parentComplexType);
                                    }
                                }

                                if (!string.IsNullOrEmpty(processName))
                                {
                                    // A web workflow is looked up first, without placeholder
                                    // construction. Only if none is found is a process reference
                                    // looked up with ConstructDummyIfNotFound, so a process
                                    // reference can be produced even when the process is not
                                    // found.
                                    var typeRef = _findReference.FindReferenceWebWorkflow(processName, options,
                                        FindOptionFlags.None);

                                    if (typeRef != null)
                                    {
                                        ctAction.AddReference(typeRef, itemResult, friendlyName, parentComplexType);
                                    }

                                    if (typeRef == null)
                                    {
                                        typeRef = _findReference.FindReferenceProcess(processName, options,
                                        FindOptionFlags.ConstructDummyIfNotFound);

                                        if (typeRef != null)
                                        {
                                            if (ctAction == null)
                                            {
                                                Logger.LogErrorInfo("EventingActionFactory", "Generate()", string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                                throw new Exception(string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                            }

                                            ctAction.AddReference(typeRef, itemResult, friendlyName, parentComplexType);
                                        }
                                    }
                                }
                            }
                            break;

                        case ActionType.FormLifeCycle:
                            {
                                // An image reference is added only when all of these hold:
                                // ControlID is set, a parameter mapping targets the "Source"
                                // property with a non-empty value, the control resolves to a
                                // Picture, and that value parses as a long image ID. For example,
                                // a source value of "42" looks up image 42.
                                if (!string.IsNullOrEmpty(instance.Properties["ControlID"]))
                                {
                                    foreach (var mapping in instance.Parameters.EnumerateSafely())
                                    {
                                        if (mapping.TargetType == MappingTargetType.PropertyType &&
                                            mapping.TargetID.Equals("Source") && !string.IsNullOrEmpty(mapping.SourceValue))
                                        {
                                            // The parent of the control is chosen from ViewID,
                                            // FormID or the root, as described at
                                            // GetControlParent.
                                            var controlParent = GetControlParent(instance);
                                            if (controlParent != null)
                                            {
                                                var control =
                                                    controlParent.FindChild(Guid.Parse(instance.Properties["ControlID"]), true) as Control;

                                                if (control != null && control.Type.Equals("Picture"))
                                                {
                                                    long res = 0;
                                                    if (long.TryParse(mapping.SourceValue, out res))
                                                    {
                                                        var typeRef = _findReference.FindReferenceImage(res, options,
                                                            FindOptionFlags.ConstructDummyIfNotFound);

                                                        if (typeRef != null)
                                                        {
                                                            if (ctAction == null)
                                                            {
                                                                Logger.LogErrorInfo("EventingActionFactory", "Generate()", string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                                                throw new Exception(string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                                            }

                                                            ctAction.AddReference(typeRef, itemResult, friendlyName, parentComplexType);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }

                // Child collections are passed on whatever the option flags are, because each
                // child factory applies the options itself. Reference actions skip this step.
                if (!instance.IsReference)
                {
                    _resultsFactory.Generate(instance.Results, options, ref itemResult);
                    _parametersFactory.Generate(instance.Parameters, options, ref itemResult);

                    _handlersFactory.Generate(instance.Handlers, options, ref itemResult);
                }
            }
        }

        /// <summary>
        /// Writes model changes back into the action. Each ID property is handed to its matching
        /// reference so it can take a new value. Then the filter XML, process and activity names,
        /// the state name and image mappings are refreshed, and finally the child collections are
        /// processed. rootComplexType is required, and a null instance is a no-op.
        /// </summary>
        public override void ApplyChanges(ComplexType rootComplexType, Action instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (rootComplexType == null)
            {
                throw new ArgumentNullException("rootComplexType");
            }

            if (instance != null)
            {
                // May be null when the action has no complex type in the model. In that case the
                // process, activity and image steps below only log a warning.
                var ctAction = rootComplexType.GetComplexType(instance);

                Property property = null;

                property = instance.Properties.Get("FormID");

                Guid formId = Guid.Empty;
                // Each ID is handled only when the property exists and parses as a non-empty GUID.
                // The property is then passed to TryUpdate on the reference found by value in the
                // root's references.
                if (property != null && Guid.TryParse(property.Value, out formId) && formId != Guid.Empty)
                {
                    _findReference.FindReferenceFormByValue(rootComplexType.References, formId).TryUpdate(property);
                }

                property = instance.Properties.Get("ViewID");

                Guid viewId = Guid.Empty;
                if (property != null && Guid.TryParse(property.Value, out viewId) && viewId != Guid.Empty)
                {
                    _findReference.FindReferenceViewByValue(rootComplexType.References, viewId).TryUpdate(property);
                }

                property = instance.Properties.Get("ControlID");

                Guid controlId = Guid.Empty;
                if (property != null && Guid.TryParse(property.Value, out controlId) && controlId != Guid.Empty)
                {
                    // A control reference is matched on the control GUID and also scoped by this
                    // action's instance, subform and subform-instance GUIDs.
                    _findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, controlId, instance.InstanceGuid, instance.SubFormGuid, instance.SubFormInstanceGuid, true).TryUpdate(property);
                }

                if (!string.IsNullOrEmpty(instance.Properties["Filter"]))
                {
                    var filterXml = instance.Properties["Filter"];
                    if (filterXml != null)
                    {
                        using (var filter = Filter.FromXml(filterXml))
                        {
                            if (filter != null)
                            {
                                _expressionFactory.ApplyChanges(rootComplexType, filter.Expression, instance);
                                // The filter is serialised back to XML after its expression has
                                // been updated, so the changed references are kept in the Filter
                                // property.
                                instance.Properties["Filter"] = filter.ToXml();
                            }
                        }
                    }
                }

                switch (instance.ActionType)
                {
                    // UpdateSmartObject shares this ObjectID update with CallSmartObjectMethod.
                    // Here ObjectID is parsed with Guid.Parse, so it must be valid GUID text.
                    case ActionType.CallSmartObjectMethod:
                    case ActionType.UpdateSmartObject:
                        {
                            property = instance.Properties.Get("ObjectID");
                            if (property != null)
                            {
                                _findReference.FindReferenceSmartObjectByValue(rootComplexType.References, Guid.Parse(property.Value)).TryUpdate(property);
                            }
                        }
                        break;

                    case ActionType.InitiateProcess:
                        {
                            if (!string.IsNullOrEmpty(instance.Properties["ProcessName"]))
                            {
                                var originalProcessName = instance.Properties["ProcessName"];
                                var newProcessName = string.Empty;
                                // The new name is first taken from a matching web workflow
                                // reference. The process reference is checked only when that gives
                                // no name or the same name. The property is rewritten only when
                                // the final name is non-empty and differs from the original.
                                if (ctAction != null)
                                {
                                    TypeRef typeRef = _findReference.FindReferenceWebWorkflowByValue(ctAction.References, instance.Properties["ProcessName"]);
                                    if (typeRef != null)
                                    {
                                        newProcessName = typeRef.GetValue<string>();
                                    }

                                    if (string.IsNullOrEmpty(newProcessName) || string.Equals(instance.Properties["ProcessName"], newProcessName))
                                    {
                                        typeRef = _findReference.FindReferenceProcessByValue(ctAction.References, instance.Properties["ProcessName"]);
                                        if (typeRef != null)
                                        {
                                            newProcessName = typeRef.GetValue<string>();
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(newProcessName) && !string.Equals(originalProcessName, newProcessName))
                                    {
                                        instance.Properties["ProcessName"] = newProcessName;

                                        //Check if the state name matches the last segment of the original process name (Eventing will automatically create a state if the selected process doesn't exist)
                                        if (instance.Handler != null && instance.Handler.Event != null && instance.Handler.Event.State != null)
                                        {
                                            // Only the last path segment is compared.
                                            // "Old\Approve" gives "Approve", and a name without a
                                            // backslash is kept whole because LastIndexOf returns
                                            // -1.
                                            originalProcessName = originalProcessName.Substring(originalProcessName.LastIndexOf('\\') + 1);

                                            // For example, if the process changes from
                                            // "Old\Approve" to "New\Review" and the event's state
                                            // is named "Approve", the state is renamed "Review". A
                                            // state with any other name is left alone.
                                            if (string.Equals(instance.Handler.Event.State.Name, originalProcessName))
                                            {
                                                //Rename the state to the new value
                                                var renamedStateName = newProcessName.Substring(newProcessName.LastIndexOf('\\') + 1);

                                                var ctState = rootComplexType.GetComplexType(instance.Handler.Event.State);
                                                if (ctState != null)
                                                {
                                                    // The model type is renamed inside a changeset from
                                                    // the model's changeset service, committed before it
                                                    // is disposed. The authoring state object is then
                                                    // renamed separately, so the two names stay the
                                                    // same.
                                                    using (var changeset = rootComplexType.Model.GetService<IChangesetManagerService>().Create(Resources.ChangeServiceStateNameChange))
                                                    {
                                                        ctState.Name = renamedStateName;
                                                        changeset.Commit();
                                                    }
                                                }
                                                instance.Handler.Event.State.Name = renamedStateName;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.LogWarningInfo("EventingActionFactory", "ApplyChanges()", string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                }
                            }

                            if (!string.IsNullOrEmpty(instance.Properties["ActivityFullName"]))
                            {
                                if (ctAction != null)
                                {
                                    // ActivityFullName is replaced only when the references under
                                    // the action return a non-empty value.
                                    var newActivityFullName = _findReference.FindReferenceProcessActivityValue(ctAction.References, instance.Properties["ActivityFullName"]);
                                    if (!string.IsNullOrEmpty(newActivityFullName))
                                    {
                                        instance.Properties["ActivityFullName"] = newActivityFullName;
                                    }
                                }
                                else
                                {
                                    Logger.LogWarningInfo("EventingActionFactory", "ApplyChanges()", string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                }
                            }
                        }
                        break;

                    case ActionType.FormLifeCycle:
                        {
                            // Uses the same conditions as Generate: the control must be a Picture
                            // fed by a non-empty "Source" mapping. The mapping's value, name and
                            // display name are then overwritten with the ID and name of the image
                            // found among the action's references.
                            if (!string.IsNullOrEmpty(instance.Properties["ControlID"]))
                            {
                                foreach (var mapping in instance.Parameters.EnumerateSafely())
                                {
                                    if (mapping.TargetType == MappingTargetType.PropertyType &&
                                            mapping.TargetID.Equals("Source") && !string.IsNullOrEmpty(mapping.SourceValue))
                                        {
                                            var controlParent = GetControlParent(instance);
                                        if (controlParent != null)
                                        {
                                            var control =
                                                controlParent.FindChild(Guid.Parse(instance.Properties["ControlID"]), true) as Control;

                                            if (control != null && control.Type.Equals("Picture"))
                                            {
                                                if (ctAction != null)
                                                {
                                                    var imageValue = _findReference.FindReferenceImageValue(ctAction.References);
                                                    if (imageValue != null)
                                                    {
                                                        mapping.SourceValue = imageValue.ID.ToString();
                                                        mapping.SourceName = imageValue.Name;
                                                        mapping.SourceDisplayName = imageValue.Name;
                                                    }
                                                }
                                                else
                                                {
                                                    Logger.LogWarningInfo("EventingActionFactory", "ApplyChanges()", string.Format(Resources.LoggingComplexTypeNull, "ctAction"));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }

                // Unlike in Generate, the child collections are applied even for reference
                // actions, after this action's own properties have been updated.
                _resultsFactory.ApplyChanges(rootComplexType, instance.Results);
                _parametersFactory.ApplyChanges(rootComplexType, instance.Parameters);

                _handlersFactory.ApplyChanges(rootComplexType, instance.Handlers);
            }
        }

        /// <summary>
        /// Resolves the SmartObject GUID in this order. First, ObjectID if it parses. Next, the
        /// primary source of the containing view, if its GUID equals ViewID. Next, the finder's
        /// primary source for ViewID. Last, the containing view's primary source, whatever its
        /// ViewID. Each step runs only while the result is still Guid.Empty, and Guid.Empty is
        /// returned if none of them resolve.
        /// </summary>
        private Guid GetSmartObjectGuid(Action instance)
        {
            Guid soGuid = Guid.Empty;

            if (!string.IsNullOrEmpty(instance.Properties["ObjectID"]))
            {
                // TryParse leaves soGuid as Guid.Empty on unparsable text, so the later fallbacks
                // still run.
                Guid.TryParse(instance.Properties["ObjectID"], out soGuid);
            }

            if (soGuid == Guid.Empty && !string.IsNullOrEmpty(instance.Properties["ViewID"]))
            {
                var instanceView = instance.FindContainerOfType<View>();
                if (instanceView != null)
                {
                    if (instanceView.Guid.Equals(Guid.Parse(instance.Properties["ViewID"])))
                    {
                        soGuid = instanceView.GetPrimarySourceID();
                    }
                }
            }

            if (soGuid == Guid.Empty && !string.IsNullOrEmpty(instance.Properties["ViewID"]))
            {
                soGuid = _findReference.FindViewPrimarySource(Guid.Parse(instance.Properties["ViewID"]));
            }

            if (soGuid == Guid.Empty)
            {
                var instanceView = instance.FindContainerOfType<View>();
                if (instanceView != null)
                {
                    soGuid = instanceView.GetPrimarySourceID();
                }
            }

            return soGuid;
        }

        /// <summary>
        /// Finds the object that should hold the control named by ControlID, returning null when
        /// ControlID is empty. ViewID takes precedence over FormID. For either one, the root is
        /// returned when it is that view or form; otherwise the finder loads it by GUID. With
        /// neither ID set, the root is returned.
        /// </summary>
        private PersistableObject GetControlParent(Action instance)
        {
            if (!string.IsNullOrEmpty(instance.Properties["ControlID"]))
            {
                PersistableObject instanceParent = instance.FindRoot();
                if (!string.IsNullOrEmpty(instance.Properties["ViewID"]))
                {
                    if (instanceParent is View)
                    {
                        if (instanceParent.Guid.Equals(Guid.Parse(instance.Properties["ViewID"])))
                        {
                            return instanceParent;
                        }
                    }

                    return _findReference.FindView(Guid.Parse(instance.Properties["ViewID"]));
                }

                if (!string.IsNullOrEmpty(instance.Properties["FormID"]))
                {
                    if (instanceParent is Form)
                    {
                        if (instanceParent.Guid.Equals(Guid.Parse(instance.Properties["FormID"])))
                        {
                            return instanceParent;
                        }
                    }

                    return _findReference.FindForm(Guid.Parse(instance.Properties["FormID"]));
                }

                return instanceParent;
            }

            return null;
        }

        /// <summary>
        /// On the first call, clears every imported dependency and the inherited Logger. After
        /// that, Generate and ApplyChanges throw ObjectDisposedException. Base disposal runs on
        /// every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _findReference = null;
                Logger = null;
                _resultsFactory = null;
                _parametersFactory = null;
                _expressionFactory = null;
                _handlersFactory = null;
                _formsSessionData = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
