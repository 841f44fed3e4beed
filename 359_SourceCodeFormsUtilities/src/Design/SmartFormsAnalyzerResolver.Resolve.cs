using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Translation;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;
using SourceCode.Framework.Management;
using SourceCode.Framework.ServiceManagement;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.SharedLibraries.Authentication;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Reporting;
using View = SourceCode.Forms.Authoring.View;

namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;
    using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;
    using ValidationPattern = SourceCode.Forms.Management.ValidationPattern;
    using ViewSourceType = SourceCode.Forms.Authoring.ViewSourceType;

    /// <summary>
    /// Provides accessor methods for obtaining specific item information.
    /// </summary>
    /// <remarks>
    /// Typically this object is instantiated and then <see cref="IResolver.Analyzer"/>
    /// is set to reference back to its parent <see cref="Analyzer"/> object. The <see cref="Analyzer"/>
    /// object then references this object as a resolver for specific item types.
    /// </remarks>
    public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
    {
        /// <summary>
        /// ResolveView
        /// </summary>
        /// <param name="reference">reference</param>
        private void ResolveView(Reference reference)
        {
            // Loads the view by the reference's GUID and name; when no definition comes back,
            // nothing is visited and Items is left as it was.
            View view = GetViewDefinition(reference.Guid, reference.Name);

            if (view != null)
            {
                // Unlike the Item-returning resolvers below, this method gives no return value;
                // whatever it resolves comes out through Visit.
                Visit(view);
            }
        }

        /// <summary>
        /// ResolveViewInstance
        /// </summary>
        /// <param name="reference">reference</param>
        private void ResolveViewInstance(Reference reference)
        {
            AreaItem areaItem;
            // GetViewInstance returns the underlying view definition and, through the out
            // parameter, the area item that hosts the instance; the code allows that area item to
            // be null even when a view is returned.
            View view = GetViewInstance(reference, out areaItem);

            if (view != null)
            {
                // Visit runs against the shared view definition, so the first entry in Items
                // starts out with the definition's identity; the block below relabels it for the
                // instance.
                Visit(view);

                // Change the item here to the instance data
                Item item = Items[0];

                // Only when the hosting area item is known is Items[0] relabelled. Its GUID
                // becomes the instance reference's GUID, its name comes from the area item, and
                // its display name comes from the area item's title property. Without an area
                // item, the entry keeps the view definition's GUID and names.
                if (areaItem != null)
                {
                    item.Guid = reference.Guid;
                    item.Name = areaItem.Name;
                    item.DisplayName = areaItem.Properties[TITLE_PROPERTY_NAME];
                }
            }
        }

        /// <summary>
        /// ResolveSubForm
        /// </summary>
        /// <param name="reference">reference</param>
        private void ResolveSubForm(Reference reference)
        {
            // GetSubItem yields the object behind a subform reference as IBaseNamedObject; the
            // checks below handle either a Form or a View.
            IBaseNamedObject value = GetSubItem(reference);

            if (value != null)
            {
                // The Form cast is tried first and the View cast second; a value that is neither
                // is not visited, but the GUID override after this block still applies to any
                // existing entry.
                var subForm = value as Form;

                if (subForm != null) Visit(subForm);
                else
                {
                    var subView = value as View;

                    if (subView != null) Visit(subView);
                }
            }

            // Use the actual GUID of the reference
            if (Items.Count > 0) Items[0].Guid = reference.Guid;
        }

        /// <summary>
        /// Resolves a control reference.
        /// </summary>
        /// <param name="reference">Control reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControl(Reference reference)
        {
            // The container is taken from the root of the reference tree, not from the immediate
            // parent, so a control nested under intermediate references is still searched for in
            // its top-level view or form.
            Reference rootReference = reference.Root;
            IControlContainer container = null;

            if (rootReference != null)
            {
                // Only View and Form roots are handled; any other root type, or a definition that
                // cannot be loaded, leaves container null and the method returns null.
                if (rootReference.ReferenceType == ReferenceType.View) container = GetViewDefinition(rootReference.Guid, rootReference.Name);
                else if (rootReference.ReferenceType == ReferenceType.Form) container = GetFormDefinition(rootReference.Guid, rootReference.Name);
            }

            if (container != null)
            {
                // A linear scan that compares GUIDs; the first control whose GUID equals the
                // reference GUID is returned.
                foreach (Control control in container.Controls)
                {
                    if (control.Guid.Equals(reference.Guid))
                    {
                        // When the control's Name is null, the name stored in its name property is
                        // used, and the display name falls back to that property's display value.
                        // For example, a control with a null Name whose property holds "txtFirst"
                        // resolves with Name "txtFirst".
                        string controlName = control.Name ?? control.Properties[CONTROL_NAME_PROPERTY_NAME];

                        string controlDisplayName = control.DisplayName ?? control.Properties.GetDisplayValue(CONTROL_NAME_PROPERTY_NAME);

                        // SubType is set to the control type. The event, method and property
                        // resolvers below read the control type name from a parent Control
                        // reference's SubType.
                        return new Item
                        {
                            Guid = control.Guid,
                            Name = controlName,
                            DisplayName = controlDisplayName,
                            SubType = control.Type,
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control event reference.
        /// </summary>
        /// <param name="reference">Control event reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlEvent(Reference reference)
        {
            // Events can only be resolved against a control type, and the type name is taken only
            // when the immediate parent is a Control reference; the "as string" cast yields null
            // for a SubType that is not a string.
            string controlTypeName = null;

            if (reference.Parent != null && reference.Parent.ReferenceType == ReferenceType.Control)
                controlTypeName = reference.Parent.SubType as string;

            // A missing or empty type name ends resolution with null and skips the catalogue
            // lookup.
            if (!string.IsNullOrEmpty(controlTypeName))
                return ResolveControlEvent(controlTypeName, reference.Guid, reference.Name);

            return null;
        }

        /// <summary>
        /// Resolves the control event reference.
        /// </summary>
        /// <param name="controlTypeName">Name of the control type.</param>
        /// <param name="eventGuid">GUID of the event to resolve.</param>
        /// <param name="eventName">Name of the event to resolve.</param>
        /// <param name="asType">The reference type override (this is used as a common method for ResolveFormEvent and ResolveViewEvent).</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlEvent(string controlTypeName, Guid eventGuid, string eventName, ReferenceType asType = null)
        {
            // Guards the catalogue indexer, which is looked up by control type name; FORM and VIEW
            // are passed here by the form-event and view-event resolvers.
            if (!string.IsNullOrEmpty(controlTypeName))
            {
                var controlType = ControlTypeExplorer.ControlTypes[controlTypeName];

                if (controlType != null)
                {
                    // Events are plain names in the catalogue. An empty eventName matches the
                    // first event of the type, so any type that has at least one event resolves.
                    // Otherwise names compare ignoring case.
                    foreach (string eventItem in controlType.Events)
                    {
                        if (string.IsNullOrEmpty(eventName) || eventItem.Equals(eventName, StringComparison.OrdinalIgnoreCase))
                        {
                            // The returned item carries the requested eventName, not the
                            // catalogue's spelling: "onclick" matched against "OnClick" gives Name
                            // "onclick". asType lets ResolveFormEvent and ResolveViewEvent tag the
                            // result as FormEvent or ViewEvent; otherwise it is tagged
                            // ControlEvent.
                            return new Item(@as: asType ?? ReferenceType.ControlEvent,
                                            guid: eventGuid,
                                            name: eventName);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a control context-sensitive method reference.
        /// </summary>
        /// <param name="reference">Control method reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlMethod(Reference reference)
        {
            // Resolution has two stages. First the name is checked as a core method of the
            // control's type. If that fails, it is resolved as a SmartObject method bound to the
            // control through its properties.
            Reference controlReference = reference.Parent;

            if (controlReference != null && controlReference.ReferenceType == ReferenceType.Control)
            {
                // Try and get core method details
                string controlTypeName = controlReference.SubType as string;
                if (!string.IsNullOrEmpty(controlTypeName))
                {
                    var controlType = ControlTypeExplorer.ControlTypes[controlTypeName];
                    // The null-conditional means an unknown control type gives a null method and
                    // falls through to the second stage. Names compare ignoring case, and the
                    // first match wins.
                    var method = controlType?.Methods.FirstOrDefault(x => string.Equals(x.Name, reference.Name, StringComparison.OrdinalIgnoreCase));
                    if (method != null)
                    {
                        // The core-method item takes its GUID, name and display name from the
                        // catalogue, not from the reference.
                        return new Item(ReferenceType.ControlMethod,
                            method.Guid,
                            method.Name,
                            method.DisplayName);
                    }
                }

                // Not a core method, now go find this control's definition to try and resolve it
                Reference parent = controlReference.Parent;
                // The second stage needs the control's parent to be a View or ViewInstance
                // reference; controls under forms or other parents end with null.
                if (parent != null)
                {
                    if (parent.ReferenceType == ReferenceType.View ||
                        parent.ReferenceType == ReferenceType.ViewInstance)
                    {
                        View definition = null;

                        if (parent.ReferenceType == ReferenceType.View)
                        {
                            definition = GetViewDefinition(parent.Guid, parent.Name);
                        }
                        else if (parent.ReferenceType == ReferenceType.ViewInstance)
                        {
                            AreaItem areaItem;
                            definition = GetViewInstance(parent, out areaItem);
                        }

                        // referenceGuid stays Empty unless a SmartObject GUID is found in the
                        // control's properties, and Empty means there is nothing to resolve
                        // against.
                        Guid referenceGuid = Guid.Empty;
                        // The control is found in the definition by the control reference's GUID;
                        // the null-conditional covers a view that could not be loaded.
                        Control control = definition?.Controls[controlReference.Guid];
                        if (control != null)
                        {
                            // If the control that contains this method is a table, then we want to bind it's methods to the object instances,
                            // so we need to set the referenceGuid to the DisplaySO that is in this expression context/condition

                            // See if the method is within a condition
                            if (control.Properties.GetBoolean("ISCOMPOSITE", false))
                            {
                                // For composite controls, each item linked to the method reference
                                // is checked for an Action: either its target is itself an Action,
                                // or the code looks for the nearest containing Action. Only the
                                // first Action found is considered.
                                foreach (ReferenceItem referenceItem in reference.Items)
                                {
                                    var obj = referenceItem?.Item?.Target as BaseObject;
                                    if (obj != null)
                                    {
                                        var action = obj as SourceCode.Forms.Authoring.Eventing.Action ?? obj.FindContainerOfType<SourceCode.Forms.Authoring.Eventing.Action>();
                                        if (action != null)
                                        {
                                            // An Action whose ItemState is not Under stops the
                                            // scan without picking DISPLAYSO, so the ASSOCIATIONSO
                                            // fallback below applies instead.
                                            if (action.ItemState != SourceCode.Forms.Authoring.Eventing.ActionItemState.Under) break;
                                            // The GUID is read from the DISPLAYSO property with
                                            // Empty as the default, so a missing property also
                                            // leads to the fallback below.
                                            referenceGuid = control.Properties.GetGuid("DISPLAYSO", Guid.Empty);

                                            break;
                                        }
                                    }
                                }
                            }

                            // This fallback covers non-composite controls, composite controls with
                            // no qualifying Action, and a DISPLAYSO that is missing or Empty.
                            if (referenceGuid == Guid.Empty)
                            {
                                referenceGuid = control.Properties.GetGuid("ASSOCIATIONSO", Guid.Empty);
                            }
                        }

                        if (referenceGuid != Guid.Empty)
                        {
                            // isPrimarySource is false, so only non-primary sources are
                            // considered. The control's GUID must match the source's ContextID and
                            // the chosen SmartObject GUID must match its SourceID.
                            return ResolveSourceMethod(definition, controlReference.Parent, reference, false, controlReference.Guid, referenceGuid);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves a control type reference.
        /// </summary>
        /// <param name="reference">Control type reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlType(Reference reference)
        {
            // A missing or empty name skips the catalogue lookup and produces null.
            ControlTypeInfo controlTypeInfo = null;

            if (!string.IsNullOrEmpty(reference.Name))
                controlTypeInfo = ControlTypeExplorer.ControlTypes[reference.Name];

            if (controlTypeInfo != null)
            {
                // Only the reference type, GUID and name are filled in; no display name is set.
                return new Item
                {
                    ReferenceType = ReferenceType.ControlType,
                    Guid = controlTypeInfo.Guid,
                    Name = controlTypeInfo.Name,
                };
            }

            return null;
        }

        /// <summary>
        /// Resolves the control property reference.
        /// </summary>
        /// <param name="reference">Control property reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlProperty(Reference reference)
        {
            // Unlike the Reference overload of ResolveControlTypeProperty, this method does not
            // check the parent's ReferenceType. Any parent with a non-null SubType is taken to
            // carry the control type name.
            if (!string.IsNullOrEmpty(reference.Name))
            {
                Reference parentReference = reference.Parent;
                if (parentReference != null)
                {
                    // The SubType is turned into text with ToString before the lookup.
                    if (reference.Parent.SubType != null)
                        return ResolveControlTypeProperty(reference.Parent.SubType.ToString(), reference.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control type property item.
        /// </summary>
        /// <param name="reference">Control type property reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlTypeProperty(Reference reference)
        {
            // Both the property name and a parent reference are required; without either, the
            // result is null.
            if (!string.IsNullOrEmpty(reference.Name))
            {
                Reference parentReference = reference.Parent;
                if (parentReference != null)
                {
                    // A Control parent supplies the control type through its SubType.
                    if (parentReference.ReferenceType == ReferenceType.Control)
                    {
                        if (parentReference.SubType != null)
                        {
                            // It is a Control reference, get the parent control type name
                            return ResolveControlTypeProperty(parentReference.SubType.ToString(), reference.Name);
                        }
                    }

                    // Any other parent, such as a ControlType reference, supplies the type through
                    // its own Name. A Control parent with a null SubType also reaches this branch
                    // and uses its Name.
                    if (!string.IsNullOrEmpty(parentReference.Name))
                        return ResolveControlTypeProperty(parentReference.Name, reference.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control type property item.
        /// </summary>
        /// <param name="controlTypeName">Name of the control type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlTypeProperty(string controlTypeName, string propertyName)
        {
            // Both names must be non-empty before the catalogue is consulted.
            if (!string.IsNullOrEmpty(controlTypeName) && !string.IsNullOrEmpty(propertyName))
            {
                var controlType = ControlTypeExplorer.ControlTypes[controlTypeName];

                // The control type's Properties text must be non-empty before
                // ControlTypeProperties is enumerated; otherwise the result is null.
                if (controlType != null && !string.IsNullOrEmpty(controlType.Properties))
                {
                    foreach (var property in controlType.ControlTypeProperties)
                    {
                        // Property IDs compare ignoring case. The item uses the catalogue's ID
                        // spelling, has an Empty GUID, and carries the property object as its
                        // data.
                        if (property.ID.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                        {
                            return new Item(ReferenceType.ControlTypeProperty,
                                Guid.Empty,
                                property.ID,
                                property.DisplayName,
                                property);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control type method parameter reference.
        /// </summary>
        /// <param name="reference">Control type method parameter reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveControlTypeMethodParameter(Reference reference)
        {
            // Parameter references sit under a ControlMethod reference, which itself sits under
            // the Control. The control type therefore comes from the grandparent's SubType.
            if (!string.IsNullOrEmpty(reference.Name))
            {
                Reference parentReference = reference.Parent;
                if (parentReference != null)
                {
                    if (parentReference.ReferenceType == ReferenceType.ControlMethod)
                    {
                        // we must get the name of the parent control
                        if (parentReference.Parent != null && parentReference.Parent.SubType != null)
                        {
                            return ResolveControlTypeMethodParameter(parentReference.Parent.SubType.ToString(), parentReference.Name, reference.Name);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control type method parameter reference.
        /// </summary>
        /// <param name="controlTypeName">Name of the control type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveControlTypeMethodParameter(string controlTypeName, string methodName, string parameterName)
        {
            // Only the control type and method names are checked for empty here; the parameter
            // name goes straight into the comparison.
            if (!string.IsNullOrEmpty(controlTypeName) && !string.IsNullOrEmpty(methodName))
            {
                var controlType = ControlTypeExplorer.ControlTypes[controlTypeName];

                if (controlType != null)
                {
                    // Every method whose name matches is searched, so a parameter defined on any
                    // same-named method of the type is found, not just one on the first match.
                    foreach (var method in controlType.Methods)
                    {
                        if (method.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (var parameter in method.Parameters)
                            {
                                if (parameter.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The item has an Empty GUID and the catalogue's spelling of
                                    // the parameter name, and it carries the parameter object.
                                    return new Item(ReferenceType.ControlTypeMethodParameter,
                                        Guid.Empty,
                                        parameter.Name,
                                        parameter.DisplayName,
                                        parameter);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control type method result reference.
        /// </summary>
        /// <param name="reference">Control type method result reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveControlTypeMethodResult(Reference reference)
        {
            if (reference.Parent != null)
            {
                Reference parentReference = reference.Parent;
                // Two parent shapes are accepted: a ControlMethod under a Control, and a
                // ControlTypeMethod under a ControlType.
                if (parentReference.ReferenceType == ReferenceType.ControlMethod || parentReference.ReferenceType == ReferenceType.ControlTypeMethod)
                {
                    // we must get the name of the parent control
                    if (parentReference.Parent != null && parentReference.Parent.SubType != null)
                    {
                        // The control type name comes from the grandparent's SubType for a
                        // ControlMethod and from the grandparent's Name for a ControlTypeMethod.
                        // For example, a ControlTypeMethod under a ControlType named "Button"
                        // resolves its type as "Button".
                        string controlTypeName = parentReference.ReferenceType == ReferenceType.ControlMethod ? parentReference.Parent.SubType.ToString() : parentReference.Parent.Name;
                        string methodName = parentReference.Name;

                        return ResolveControlTypeMethodResult(controlTypeName, methodName);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control type method result.
        /// </summary>
        /// <param name="controlTypeName">Name of the control type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveControlTypeMethodResult(string controlTypeName, string methodName)
        {
            if (!string.IsNullOrEmpty(controlTypeName) && !string.IsNullOrEmpty(methodName))
            {
                var controlType = ControlTypeExplorer.ControlTypes[controlTypeName];

                if (controlType != null)
                {
                    foreach (var method in controlType.Methods)
                    {
                        // Methods whose ReturnType is None never match, so a method that returns
                        // nothing has no result item and the lookup gives null.
                        if (method.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase) && method.ReturnType != MethodReturnType.None)
                        {
                            // The name is the fixed CONTROL_METHOD_RESULT and the GUID is the
                            // method's own, the same shape BuildControlTypeItems produces for
                            // result children. The return type is attached as the item's data.
                            return new Item(ReferenceType.ControlTypeMethodResult,
                                method.Guid,
                                CONTROL_METHOD_RESULT,
                                method.DisplayName,
                                method.ReturnType);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the control expression reference.
        /// </summary>
        /// <param name="reference">Control expression reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveControlExpression(Reference reference)
        {
            // Parents whose ReferenceStatus is Missing are not loaded, and the result is null.
            if (reference.Parent != null && reference.Parent.ReferenceStatus != ReferenceStatus.Missing)
            {
                IExpressionContainer container;
                Reference parentReference = reference.Parent;

                // A Form parent loads a form definition; every other parent type is treated as a
                // view.
                if (parentReference.ReferenceType == ReferenceType.Form)
                {
                    container = GetFormDefinition(parentReference.Guid, parentReference.Name);
                }
                else
                {
                    container = GetViewDefinition(parentReference.Guid, parentReference.Name);
                }

                if (container != null)
                {
                    // The expression is looked up in the container by the reference's GUID.
                    ControlExpression expression = container.Expressions[reference.Guid];
                    if (expression != null)
                    {
                        return new Item(ReferenceType.ControlExpression, expression.Guid, expression.Name, expression.DisplayName, expression);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves a form event reference.
        /// </summary>
        /// <param name="reference">Form reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveFormEvent(Reference reference)
        {
            // Check to see if it is a supported form event
            Item item = ResolveControlEvent(FORM, reference.Guid, reference.Name, ReferenceType.FormEvent);

            // If no item was found, see if it is a custom event
            if (item == null)
            {
                // Custom events are checked only after the catalogue lookup for the FORM type has
                // failed.
                Reference parentReference = reference.Parent;
                if (parentReference != null && parentReference.ReferenceType == ReferenceType.Form)
                {
                    Form form = GetFormDefinition(parentReference.Guid, parentReference.Name);
                    // Contains is checked before the indexer, so an unknown event GUID leaves item
                    // null.
                    if (form != null && form.Events.Contains(reference.Guid))
                    {
                        Authoring.Eventing.Event eventInstance = form.Events[reference.Guid];
                        // A custom event item gets only a GUID and a name; its ReferenceType is
                        // not set here, unlike the catalogue branch.
                        item = new Item
                        {
                            Guid = eventInstance.Guid,
                            Name = eventInstance.Name,
                        };
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Resolves the function reference.
        /// </summary>
        /// <param name="reference">Function reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveFunction(Reference reference)
        {
            // The function list is loaded from FormsManager on first use and reused by later calls
            // on this resolver.
            if (_functions == null)
            {
                _functions = this.Analyzer.FormsManager.GetFunctions();
            }

            Function functionItem = null;
            if (!string.IsNullOrEmpty(reference.Name))
            {
                // Functions are looked up by name only; the reference's GUID plays no part.
                functionItem = _functions.Functions[reference.Name];
            }
            if (functionItem != null)
            {
                return new Item
                {
                    ReferenceType = ReferenceType.Function,
                    Guid = functionItem.Guid,
                    Name = functionItem.Name,
                };
            }
            return null;
        }

        /// <summary>
        /// Resolves the source field reference.
        /// </summary>
        /// <param name="reference">Source field reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveSourceField(Reference reference)
        {
            // The walk goes up the parent chain and stops at the first view or view instance whose
            // sources contain a field with the reference's GUID.
            Reference parentReference = reference.Parent;
            View view = null;
            while (parentReference != null)
            {
                if (parentReference.ReferenceType == ReferenceType.View)
                {
                    view = GetViewDefinition(parentReference.Guid, parentReference.Name);
                }
                else if (parentReference.ReferenceType == ReferenceType.ViewInstance)
                {
                    AreaItem areaItem;
                    view = GetViewInstance(parentReference, out areaItem);
                }

                // Ancestors that are neither View nor ViewInstance leave the view variable
                // unchanged, so the search just continues upward until the chain ends.
                if (view != null && view.Sources != null)
                {
                    foreach (Source source in view.Sources)
                    {
                        foreach (Field field in source.Fields)
                        {
                            Guid guid = field.Guid;
                            // Fields are matched on GUID alone, across every source of the view.
                            if (guid.Equals(reference.Guid))
                            {
                                // If we have a valid reference, then add it as a valid item
                                return new Item
                                {
                                    Guid = field.Guid,
                                    Name = field.Name,
                                    DisplayName = field.FieldDisplayName,
                                    SubType = field.DataType,
                                };
                            }
                        }
                    }
                }

                parentReference = parentReference.Parent;
            }

            return null;
        }

        /// <summary>
        /// Resolves the system variable reference.
        /// </summary>
        /// <param name="reference">System variable reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveSystemVariable(Reference reference)
        {
            // System variables are keyed by name. The item has an Empty GUID and carries the
            // variable's data type.
            Item item = null;

            if (!string.IsNullOrEmpty(reference.Name))
            {
                SystemVariable systemVariable = SystemVariables[reference.Name];
                if (systemVariable != null)
                {
                    item = new Item(ReferenceType.SystemVariable,
                        Guid.Empty,
                        systemVariable.Name,
                        systemVariable.DisplayName,
                        dataType: systemVariable.DataType);
                }
            }

            return item;
        }

        /// <summary>
        /// Resolves the theme reference.
        /// </summary>
        /// <param name="reference">Theme reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveTheme(Reference reference)
        {
            // Themes are loaded from FormsManager once and cached, in the same way as functions.
            if (_themes == null)
            {
                _themes = this.Analyzer.FormsManager.GetThemes();
            }

            Theme theme;
            // A non-empty GUID is used alone. If no theme has that GUID, the name is not tried as
            // a fallback, unlike the validation-pattern lookup below.
            if (reference.Guid != Guid.Empty)
            {
                theme = _themes.Themes[reference.Guid];
            }
            else
            {
                theme = _themes.Themes[reference.Name];
            }

            if (theme != null)
            {
                return new Item
                {
                    ReferenceType = ReferenceType.Theme,
                    Guid = theme.Guid,
                    Name = theme.Name,
                };
            }

            return null;
        }

        /// <summary>
        /// Resolves the validation pattern reference.
        /// </summary>
        /// <param name="reference">Validation pattern reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveValidationPattern(Reference reference)
        {
            if (_validationPatterns == null)
            {
                _validationPatterns = this.Analyzer.FormsManager.GetValidationPatterns();
            }

            ValidationPattern pattern = null;
            // The GUID is tried first, and the name is tried only when the GUID is Empty or finds
            // nothing. For example, an Empty GUID with Name "Email" is looked up by name.
            if (reference.Guid != Guid.Empty)
            {
                pattern = _validationPatterns.ValidationPatterns[reference.Guid];
            }
            if (pattern == null && !string.IsNullOrEmpty(reference.Name))
            {
                pattern = _validationPatterns.ValidationPatterns[reference.Name];
            }

            if (pattern != null)
            {
                return new Item
                {
                    ReferenceType = ReferenceType.ValidationPattern,
                    Guid = pattern.Guid,
                    Name = pattern.Name,
                };
            }

            return null;
        }

        /// <summary>
        /// Resolves a view event reference.
        /// </summary>
        /// <param name="reference">View reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveViewEvent(Reference reference)
        {
            // Check to see if it is a supported view event
            Item item = ResolveControlEvent(VIEW, reference.Guid, reference.Name, ReferenceType.ViewEvent);

            // If no item was found, see if it is a custom event
            if (item == null)
            {
                // Custom and flyout events are checked only for a View parent; a ViewInstance
                // parent gets the catalogue result alone.
                Reference parentReference = reference.Parent;
                if (parentReference != null && parentReference.ReferenceType == ReferenceType.View)
                {
                    View view = GetViewDefinition(parentReference.Guid, parentReference.Name);
                    if (view != null)
                    {
                        // An event defined on the view itself is matched by GUID before the
                        // primary-source check.
                        if (view.Events.Contains(reference.Guid))
                        {
                            Authoring.Eventing.Event eventInstance = view.Events[reference.Guid];
                            item = new Item
                            {
                                Guid = eventInstance.Guid,
                                Name = eventInstance.Name,
                            };
                        }
                        else
                        {
                            // Check for primary source method flyout
                            Source primarySource = view.Source;
                            // If the event is not defined on the view and the primary source is a
                            // SmartObject with a SourceID that parses as a GUID, the event name is
                            // tried as a method of that SmartObject.
                            if (primarySource != null && primarySource.SourceType == ViewSourceType.SmartObject && GuidHelper.TryParse(primarySource.SourceID, out Guid sourceGuid))
                            {
                                // A temporary Object reference carrying the source GUID is built
                                // to act as the parent of the method reference below.
                                Reference objectReference = new Reference();
                                objectReference.ReferenceType = ReferenceType.Object;
                                objectReference.Guid = sourceGuid;

                                Reference objectMethodReference = new Reference() {
                                    ReferenceType = ReferenceType.ObjectMethod,
                                    Name = reference.Name,
                                };
                                // The method reference, which has only a type and a name, is
                                // attached as a child of the object reference that holds the
                                // SmartObject GUID.
                                objectReference.Children.Add(objectMethodReference);
                                // The lookup goes through the Analyzer rather than a resolver
                                // chosen here, and a null result leaves item null.
                                item = Analyzer.Resolve(objectMethodReference);
                            }
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Resolves a view method reference.
        /// </summary>
        /// <param name="reference">View method reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveViewMethod(Reference reference)
        {
            Item item = null;

            Reference viewReference = reference.Parent;

            if (viewReference != null)
            {
                if (viewReference.ReferenceType == ReferenceType.View ||
                    viewReference.ReferenceType == ReferenceType.ViewInstance)
                {
                    // System view items are checked first, through a new FormsHelper built on the
                    // analyzer's connection for each call; source methods are tried only when none
                    // matches.
                    Utilities.Item viewMethod = new FormsHelper(this.Analyzer.Connection).GetViewSystemItem(reference.Name);

                    if (viewMethod != null)
                    {
                        // This is a sys method such as InlineDelegatePrefix
                        item = new Item
                        {
                            Guid = Analyzer.NotApplicableGuid,
                            Name = reference.Name,
                            DisplayName = viewMethod.DisplayName,
                        };

                        foreach (var method in viewMethod.Items)
                        {
                            ReferenceType referenceType;
                            // Optional-property entries become ObjectMethodInput children, and
                            // every other entry becomes an ObjectMethodParameter child.
                            if (method.ItemType == ItemType.MethodOptionalProperty)
                                referenceType = ReferenceType.ObjectMethodInput;
                            else
                                referenceType = ReferenceType.ObjectMethodParameter;

                            item.Children.Add(
                                new Item
                                {
                                    ReferenceType = referenceType,
                                    Name = method.Name,
                                    DisplayName = method.DisplayName,
                                }
                            );
                        }
                    }
                    else
                    {
                        // See if it is a source method
                        item = ResolveSourceMethod(viewReference, reference);
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Resolves the source method reference.
        /// </summary>
        /// <param name="viewReference">Reference of the parent view.</param>
        /// <param name="methodReference">Source method reference to resolve.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        private Item ResolveSourceMethod(Reference viewReference, Reference methodReference)
        {
            // Both references are required; a null one throws instead of returning null.
            if (viewReference == null)
            {
                throw new ArgumentNullException(nameof(viewReference));
            }
            else if (methodReference == null)
            {
                throw new ArgumentNullException(nameof(methodReference));
            }

            View view = null;
            // View and ViewInstance references load a view. Any other type leaves view null, and
            // the overload below then returns null.
            if (viewReference.ReferenceType == ReferenceType.View)
            {
                view = GetViewDefinition(viewReference.Guid, viewReference.Name);
            }
            else if (viewReference.ReferenceType == ReferenceType.ViewInstance)
            {
                AreaItem areaItem;
                view = GetViewInstance(viewReference, out areaItem);
            }

            // With isPrimarySource true and both filter GUIDs Empty, the first primary source
            // whose SourceID parses as a GUID is used.
            return ResolveSourceMethod(view, viewReference, methodReference, true, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Resolves the source method reference.
        /// </summary>
        /// <param name="view">View instance to resolve source method from.</param>
        /// <param name="viewReference">Reference of the parent view.</param>
        /// <param name="methodReference">Source method reference to resolve.</param>
        /// <param name="isPrimarySource">if set to <c>true</c> method is asserted as primary.</param>
        /// <param name="sourceContextGuid">The source context unique identifier.</param>
        /// <param name="sourceGuid">The source unique identifier.</param>
        /// <returns>An Item instance; otherwise null.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// viewReference
        /// or
        /// methodReference
        /// </exception>
        private Item ResolveSourceMethod(View view, Reference viewReference, Reference methodReference, bool isPrimarySource, Guid sourceContextGuid, Guid sourceGuid)
        {
            // The null checks are repeated because ResolveControlMethod calls this overload
            // directly.
            if (viewReference == null)
            {
                throw new ArgumentNullException(nameof(viewReference));
            }
            else if (methodReference == null)
            {
                throw new ArgumentNullException(nameof(methodReference));
            }

            if (view != null)
            {
                Guid guid;
                foreach (Source source in view.Sources)
                {
                    // An Empty filter GUID matches every source. For example, with
                    // sourceContextGuid G, only sources whose ContextID parses to G match; a
                    // source with an unparseable ContextID does not.
                    bool isSourceContextMatch = sourceContextGuid == Guid.Empty || (sourceContextGuid != Guid.Empty && GuidHelper.TryParse(source.ContextID, out guid) && sourceContextGuid == guid);
                    bool isSourceMatch = sourceGuid == Guid.Empty || (sourceGuid != Guid.Empty && GuidHelper.TryParse(source.SourceID, out guid) && sourceGuid == guid);
                    // The final TryParse of SourceID sets guid for the object reference below. It
                    // is needed because the match tests may short-circuit or leave guid holding
                    // the parsed ContextID.
                    if ((source.IsPrimary == isPrimarySource) && isSourceContextMatch && isSourceMatch && GuidHelper.TryParse(source.SourceID, out guid))
                    {
                        // The registered Object resolver is used when there is one; otherwise a
                        // SmartObjectResolver is created and initialized with the analyzer for
                        // this call.
                        if (!Analyzer.ResolverInstances.TryGetValue(ReferenceType.Object, out IResolver resolver))
                        {
                            resolver = new SmartObjectResolver();
                            resolver.Initialize(Analyzer);
                        }

                        // The temporary object reference takes its GUID, name and display name
                        // from the matched view source.
                        Reference objectReference = new Reference();
                        objectReference.ReferenceType = ReferenceType.Object;
                        objectReference.Guid = guid;
                        objectReference.Name = source.SourceName;
                        objectReference.DisplayName = source.SourceDisplayName;

                        // The method reference copies the GUID and names of the original reference
                        // and is added as a child of the object reference.
                        Reference objectMethodReference = new Reference();
                        objectMethodReference.ReferenceType = ReferenceType.ObjectMethod;
                        objectMethodReference.Guid = methodReference.Guid;
                        objectMethodReference.Name = methodReference.Name;
                        objectMethodReference.DisplayName = methodReference.DisplayName;
                        objectReference.Children.Add(objectMethodReference);

                        Item item = resolver.Resolve(objectMethodReference);

                        if (item != null)
                        {
                            // The result is retagged with the caller's reference type, for example
                            // ViewMethod or ControlMethod, in place of the object resolver's type.
                            item.ReferenceType = methodReference.ReferenceType;
                        }

                        // The method returns after the first matching source, even when that
                        // resolver's result is null, so no later source is tried.
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the form method reference.
        /// </summary>
        /// <param name="reference">Form method reference to resolve.</param>
        /// <returns>An item; otherwise null.</returns>
        private Item ResolveFormMethod(Reference reference)
        {
            // Only system form methods are resolved; any other name returns null, and custom form
            // methods are not looked up.
            Item item = null;

            Reference formReference = reference.Parent;
            if (formReference != null && formReference.ReferenceType == ReferenceType.Form)
            {
                // Unlike the view branch, the system item comes from a static FormsHelper method
                // with no connection.
                Utilities.Item formMethod = FormsHelper.GetFormSystemItem(reference.Name);
                if (formMethod != null)
                {
                    // This is a sys method such as FormShow
                    item = new Item
                    {
                        Guid = Analyzer.NotApplicableGuid,
                        Name = reference.Name,
                        DisplayName = formMethod.DisplayName,
                    };

                    // Every entry of a system form method becomes an ObjectMethodParameter child;
                    // there is no input distinction as there is for view methods.
                    foreach (var method in formMethod.Items)
                    {
                        item.Children.Add(
                            new Item
                            {
                                ReferenceType = ReferenceType.ObjectMethodParameter,
                                Name = method.Name,
                                DisplayName = method.DisplayName,
                            }
                        );
                    }
                }
            }

            return item;
        }

        #region Shared

        /// <summary>
        /// Clears an object's validation status and messages before it is checked again; a null
        /// instance throws.
        /// </summary>
        internal void Reset(BaseObject instance)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            instance.Validation.Status = ValidationStatus.None;
            instance.Validation.Messages.Clear();
        }

        /// <summary>
        /// Expands the reference into the fields of the record overload below.
        /// </summary>
        internal static string BuildReferenceErrorMessage(ReferenceAsBase referenceAs, Reference reference)
            => BuildReferenceErrorMessage(referenceAs, reference.ReferenceType, reference.ReferenceStatus, reference.Guid, reference.Name, reference.DisplayName);

        internal static string BuildReferenceErrorMessage(ReferenceAsBase referenceAs, ReferenceTypeBase referenceType, ReferenceStatus referenceStatus, Guid referenceGuid, string referenceName, string referenceDisplayName)
        {
            // An Empty GUID and the analyzer's not-applicable name become empty CSV fields. The
            // record order is: reference-as, type, status, GUID, name, display name.
            string guidValue = referenceGuid == Guid.Empty ? string.Empty : referenceGuid.ToString();
            string nameValue = referenceName == Analyzer.NotApplicableName ? string.Empty : referenceName;
            string displayValue = referenceDisplayName == Analyzer.NotApplicableName ? string.Empty : referenceDisplayName;

            return CsvHelper.BuildRecord(new[] { (string)referenceAs, referenceType.ToString(), referenceStatus.ToString(), guidValue, nameValue, displayValue });
        }

        /// <summary>
        /// Produces a three-field CSV record: the validation token, then the property name, then
        /// the error state.
        /// </summary>
        internal static string BuildValidationErrorMessage(string propertyName, string errorState)
            => CsvHelper.BuildRecord(new[] { VALIDATION_ERROR_NAME_TOKEN, propertyName, errorState });

        /// <summary>
        /// Control-type item trees are cached per name. A name the catalogue does not know is also
        /// cached as an empty collection, so later requests skip ControlTypeExplorer.
        /// </summary>
        private ItemCollection BuildControlTypeItems(string name)
        {
            if (_controlTypeItems.TryGetValue(name, out ItemCollection items))
            {
                return items;
            }

            items = new ItemCollection();

            ControlTypeInfo controlType = ControlTypeExplorer.ControlTypes[name];

            if (controlType != null)
            {
                // The tree has one ControlType root whose children are properties, then methods
                // (each with parameters and an optional result), then events.
                Item item = new Item
                {
                    ReferenceType = ReferenceType.ControlType,
                    Guid = controlType.Guid,
                    Name = controlType.Name,
                };

                items.Add(item);

                foreach (var property in controlType.ControlTypeProperties)
                {
                    // Property children use the analyzer's not-applicable GUID, whereas
                    // ResolveControlTypeProperty returns property items with an Empty GUID.
                    Item itemSub = new Item(
                        ReferenceType.ControlTypeProperty,
                        Analyzer.NotApplicableGuid,
                        property.ID,
                        property.DisplayName
                    );
                    item.Children.Add(itemSub);
                }

                foreach (var method in controlType.Methods)
                {
                    Item itemSub = new Item(
                        ReferenceType.ControlTypeMethod,
                        method.Guid,
                        method.Name,
                        method.DisplayName
                    );

                    foreach (var parameter in method.Parameters)
                    {
                        itemSub.Children.Add(new Item(
                            ReferenceType.ControlTypeMethodParameter,
                            parameter.Guid,
                            parameter.Name,
                            parameter.DisplayName
                        ));
                    }

                    // A result child is added only for methods that return something, which
                    // matches ResolveControlTypeMethodResult.
                    if (method.ReturnType != MethodReturnType.None)
                    {
                        itemSub.Children.Add(new Item(
                            ReferenceType.ControlTypeMethodResult,
                            method.Guid,
                            CONTROL_METHOD_RESULT,
                            method.DisplayName,
                            dataType: method.ReturnType
                        ));
                    }

                    item.Children.Add(itemSub);
                }

                foreach (var eventName in controlType.Events)
                {
                    // Event children have an Empty GUID and no display name, because the catalogue
                    // lists events as plain names.
                    Item eventSub = new Item(
                        ReferenceType.ControlTypeEvent,
                        Guid.Empty,
                        eventName,
                        null
                    );

                    item.Children.Add(eventSub);
                }
            }

            // Stored under the requested name, whether or not the control type was found.
            _controlTypeItems[name] = items;

            return items;
        }

        /// <summary>
        /// Gets the object reference.
        /// </summary>
        /// <param name="viewReference">The view reference.</param>
        /// <returns>the reference of the root find</returns>
        /// <exception cref="ArgumentNullException">viewReference</exception>
        private Reference GetObjectReference(Reference viewReference)
        {
            // Looks for the SmartObject reference behind the view's primary source: first in the
            // cached _references, then by building one from the view definition.
            if (viewReference == null)
            {
                throw new ArgumentNullException(nameof(viewReference));
            }

            Reference objectReference = null;
            Reference childReference = null;
            foreach (Reference child in viewReference.Children)
            {
                // Only Source children whose SubType is the Primary view source context type
                // qualify, and the first one found is used.
                if (child.ReferenceType == ReferenceType.Source && child.SubType is ViewSourceContextType viewSourceContextType && viewSourceContextType == ViewSourceContextType.Primary)
                {
                    // Found primary view source reference
                    childReference = child;
                    break;
                }
            }

            if (childReference != null)
            {
                // Check for valid/cached object reference
                foreach (Reference objectItem in _references)
                {
                    // An Object reference matches when one of its items points to that primary
                    // source reference; the comparison is by reference identity.
                    if (objectItem.ReferenceType == ReferenceType.Object)
                    {
                        foreach (ReferenceItem referenceItem in objectItem.Items)
                        {
                            // Does it reference our source object?
                            if (referenceItem.Item != null && referenceItem.Item.Reference == childReference)
                            {
                                objectReference = objectItem;
                                break;
                            }
                        }
                    }

                    // Ends the outer loop as soon as the inner loop has found a match.
                    if (objectReference != null) break;
                }
            }

            if (objectReference == null)
            {
                // With no cached match, the view definition's primary Source is used instead; it
                // must be a SmartObject source whose SourceID parses as a GUID.
                View view = GetViewDefinition(viewReference.Guid, viewReference.Name);
                if (view != null)
                {
                    Source source = view.Source;
                    if (source != null && source.SourceType == ViewSourceType.SmartObject && GuidHelper.TryParse(source.SourceID, out Guid objectGuid))
                    {
                        // We'll create the object reference item/tree here to build the FLYOUT SMARTOBJECT
                        objectReference = Analyzer.ReferenceContext.Get(ReferenceType.Object, objectGuid);

                        // The ReferenceContext is checked by GUID first. A new reference is added
                        // to both _references and the ReferenceContext so that later GUID lookups
                        // reuse it.
                        if (objectReference == null)
                        {
                            objectReference = new Reference
                            {
                                ReferenceType = ReferenceType.Object,
                                Guid = objectGuid,
                                Name = source.SourceName,
                                DisplayName = source.SourceDisplayName
                            };
                            _references.Add(objectReference);
                            Analyzer.ReferenceContext.Set(objectReference);
                        }
                    }
                }
            }

            // Null when the view has no primary SmartObject source or cannot be loaded.
            return objectReference;
        }

        /// <summary>
        /// Climbs through consecutive Expression parents and returns the first ancestor that is not
        /// an Expression. For example, an item under Expression, under Expression, under Control
        /// resolves to the Control item. The code requires every Parent on that path to be
        /// non-null.
        /// </summary>
        private Item GetExpressionParent(Item item)
        {
            Item resultItem = item;
            while (resultItem.Parent.ReferenceType == ReferenceType.Expression)
            {
                resultItem = resultItem.Parent;
            }
            return resultItem.Parent;
        }


        /// <summary>
        /// Returns the Reference of the non-expression ancestor that GetExpressionParent finds.
        /// </summary>
        private Reference GetExpressionParentReference(Item item)
        {
            Item expressionItem = GetExpressionParent(item);

            // get its reference object
            return expressionItem.Reference;
        }
        /// <summary>
        /// A parent reference is produced only for Control, ControlExpression, FormParameter,
        /// Source and ViewParameter types, and only when an expression container is found; every
        /// other case returns null.
        /// </summary>
        private Reference GetExpressionParentReference(ReferenceType referenceType, Guid subFormGuid, Guid instanceGuid, Item item)
        {
            Reference parentReference = null;
            // try get the data object this expression belongs to, a form or a view
            IExpressionContainer parentObject = GetExpressionContainer(item);

            if (parentObject != null)
            {
                if (referenceType == ReferenceType.Control ||
                    referenceType == ReferenceType.ControlExpression ||
                    referenceType == ReferenceType.FormParameter ||
                    referenceType == ReferenceType.Source ||
                    referenceType == ReferenceType.ViewParameter)
                {
                    // At this point, it can be in 4 scenarios
                    // 1. inside control
                    // 2. inside source context
                    // 3. inside form or view expressions
                    // 4. inside subform/view instance
                    if (instanceGuid == Guid.Empty && subFormGuid == Guid.Empty)
                    {
                        if (parentObject is Form parentForm)
                            parentReference = Analyzer.ReferenceContext.Get(ReferenceType.Form, parentForm.Guid);
                        else
                            parentReference = Analyzer.ReferenceContext.Get(ReferenceType.View, ((View)parentObject).Guid);
                    }
                    else
                    {
                        // Guaranteed to find the EVMS reference
                        parentReference = EnsureViewInstanceOrSubformReference(SFReferenceAs.PropertyExpressionSource, item, subFormGuid, instanceGuid);
                    }
                }
            }

            return parentReference;
        }
        #endregion Shared
    }
}
