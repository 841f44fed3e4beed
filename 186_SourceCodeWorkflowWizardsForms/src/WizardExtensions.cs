/*
 * Turns server-side form mapping definitions into workflow field objects and loads a wizard's
 * form, states, parameters, rules, mappings and view choices from the forms server. Each source or
 * target mapping becomes a K2Field made of typed parts. The identifiers in the mapping are
 * resolved through a ViewSourceLookup and the current Form, and ValidateMapping later removes
 * parts whose controls, fields, parameters or item references no longer resolve. The wizard
 * helpers share state through IFormsWizard: RefreshForm and InitFormAndStates fill ServerForm,
 * IsLatest and States, and the Init overloads then read ServerForm and StateName, so the form must
 * be loaded first. Server connections are opened inside each call and closed or disposed before it
 * returns.
 */
using System;

namespace SourceCode.Workflow.Wizards.Forms
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using SourceCode.Categories.Client;
    using SourceCode.EnvironmentSettings.Client;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Eventing;
    using SourceCode.Forms.Client;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Utilities;
    using SourceCode.Framework;
    using SourceCode.SmartObjects.Client;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.Forms;
    using SourceCode.Workflow.Design.Forms.FieldParts;
    using SourceCode.Workflow.Design.Forms.Interfaces;
    using SourceCode.Workflow.ItemReferences.SmartObjectItem;
    using SourceCode.Workflow.Plugins.Forms.Environment;
    using SourceCode.Workflow.Wizards.Forms.Controls;
    using SourceCode.Workflow.Wizards.Forms.Interfaces;
    using SourceCode.Workflow.Wizards.Forms.ViewModels;

    /// <summary>
    /// Extension methods that both convert mappings and drive wizard initialisation; most of them
    /// read or write shared wizard properties rather than returning new objects.
    /// </summary>
    public static class WizardExtensions
    {
        /// <summary>
        /// Builds each side independently, so an unresolvable source still leaves a usable target
        /// and the reverse; either side may come back as a field with no parts.
        /// </summary>
        internal static WorkflowMapping ToWorkflowMapping(this Mapping mapping, ViewSourceLookup lookup, Form form, IWizardHostService host)
        {
            return new WorkflowMapping { Source = SourceToK2Field(mapping, form, lookup), Target = TargetToK2Field(mapping, form, lookup)};
        }

        //converts the server SourceMapping to a k2field
        internal static K2Field SourceToK2Field(this Mapping mapping, Form form, ViewSourceLookup lookup)
        {
            // A fresh field is returned on every path, so a mapping that cannot be resolved gives
            // an empty field rather than null.
            var k2Field = new K2Field();
            // A null mapping yields the empty field; lookup is not read in that case.
            if (mapping != null)
            {
                if (mapping.SourceType == MappingSourceType.ItemReference)
                {
                    // The item reference is found by the mapping's SourceID; a null result means
                    // no registered reference, and no part is added.
                    var itemReference = lookup.ItemReferenceManager.GetSmartObjectItemReference(mapping.SourceID);
                    if (itemReference != null)
                    {
                        // The parsed settings supply the SmartObject name and method name stored
                        // alongside the reference name and display name in the part.
                        var itemRefSettings = new SOSettings(itemReference.Settings);
                        if (itemRefSettings != null)
                        {
                            k2Field.Parts.Add(new FormsItemReferencePart(itemReference.Name, itemReference.DisplayName, itemRefSettings.Method.ObjectName, itemRefSettings.Method.MethodName));
                        }
                    }
                }
                else if (mapping.SourceType == MappingSourceType.ViewDataSource)
                {
                    // The view instance is found by the mapping's instance GUID, while SourceID
                    // carries the data source GUID as text.
                    var viewInstance = lookup.ViewInstances[mapping.SourceInstanceGuid];
                    if (viewInstance != null && !String.IsNullOrEmpty(mapping.SourceID))
                    {
                        var view = viewInstance.View;
                        Guid sourceGuid;

                        // A SourceID that is not a GUID leaves the field empty instead of
                        // throwing.
                        if (GuidHelper.TryParse(mapping.SourceID, out sourceGuid))
                        {
                            // The part records source, view and instance identity, so the same
                            // view placed twice on a form gives two distinguishable parts through
                            // the instance GUID.
                            var source = view.Sources[sourceGuid];
                            k2Field.Parts.Add(new ViewSourcePart(source.Name, source.Guid, view.Name, view.DisplayName, view.Guid, viewInstance.Guid));
                        }
                    }
                }
                else if (mapping.SourceType == MappingSourceType.WorkflowProcessDataFieldSource)
                {
                    // The scope string "Process" or "Destination" separates process-level from
                    // destination-level data fields, and SourceID is the field name.
                    k2Field.Parts.Add(new DataFieldPart("Process", mapping.SourceID));
                }
                else if (mapping.SourceType == MappingSourceType.WorkflowProcessXmlFieldSource)
                {
                    // XML fields also carry SourcePath, the location inside the XML field; the
                    // same scope strings are used as for data fields.
                    k2Field.Parts.Add(new XmlFieldPart("Process", mapping.SourceID, mapping.SourcePath));
                }
                else if (mapping.SourceType == MappingSourceType.WorkflowDestinationDataFieldSource)
                {
                    k2Field.Parts.Add(new DataFieldPart("Destination", mapping.SourceID));
                }
                else if (mapping.SourceType == MappingSourceType.WorkflowDestinationXmlFieldSource)
                {
                    k2Field.Parts.Add(new XmlFieldPart("Destination", mapping.SourceID, mapping.SourcePath));
                }
                else if (mapping.SourceType == MappingSourceType.Control)
                {
                    // SourceID must be GUID text here; the Guid constructor throws on null or
                    // badly formatted input.
                    var controlguid = new Guid(mapping.SourceID);
                    // Controls on the current form are checked first and produce a part without an
                    // instance GUID.
                    if (form != null && form.Controls.Contains(controlguid))
                    {
                        // this is another control on this form.
                        var control = form.Controls[controlguid];
                        k2Field.Parts.Add(new ControlPart(control.Form.Name, control.Form.Guid, control.Name, control.Guid));
                    }
                    else
                    {
                        // this is a control on another form.
                        var viewInstance = lookup.ViewInstances[mapping.SourceInstanceGuid];
                        SourceCode.Forms.Client.Control control = null;
                        if (viewInstance != null)
                        {
                            control = viewInstance.View.Controls[controlguid];
                        }
                        else
                        {
                            // When the instance GUID does not resolve, the first view instance
                            // whose view holds the control GUID is used, so with the same view
                            // placed twice the earlier instance in the lookup wins.
                            foreach (var vi in lookup.ViewInstances)
                            {
                                control = vi.View.Controls[controlguid];
                                if (control != null)
                                {
                                    viewInstance = vi;
                                    break;
                                }
                            }
                        }

                        // A control found in no view adds nothing, so the field stays empty.
                        if (control != null)
                        {
                            k2Field.Parts.Add(new ControlPart(control.View.Name, control.View.Guid, control.Name, control.Guid, viewInstance.Guid));
                        }
                    }
                }
                else if (mapping.SourceType == MappingSourceType.ViewField)
                {
                    // ViewFields is keyed by the field ID string; the field and the view instance
                    // must both resolve before a part is added.
                    if (lookup.ViewFields.ContainsKey(mapping.SourceID))
                    {
                        var viewInstance = lookup.ViewInstances[mapping.SourceInstanceGuid];
                        var field = lookup.ViewFields[mapping.SourceID];
                        if (field != null && viewInstance != null)
                        {
                            // View name and GUID come from the resolved instance's view, not from
                            // the field object.
                            k2Field.Parts.Add(new ViewFieldPart(field.Name, field.Guid, viewInstance.View.Name, viewInstance.View.Guid, viewInstance.Guid));
                        }
                    }
                }
                else if (mapping.SourceType == MappingSourceType.FormParameter)
                {
                    // For form parameters SourceID is the parameter name itself.
                    k2Field.Parts.Add(new FormParameterPart(mapping.SourceID));
                }
                else if (mapping.SourceType == MappingSourceType.Unknown)
                {
                    // For this type SourceValue holds an XML fragment that may mix literal text
                    // with Source elements, so it is wrapped in one root element to be read as a
                    // document. For example, "Dear <Source SourceType="FormParameter"
                    // SourceID="Name"/>" yields a ValueTypePart "Dear " followed by a
                    // FormParameterPart "Name".
                    using (var builder = new StringReader(string.Format("<Wrapper>{0}</Wrapper>", mapping.SourceValue)))
                    using (XmlReader reader = new XmlTextReader(builder))
                    {
                        if (reader.IsEmptyElement)
                        {
                            return k2Field;
                        }

                        // Nodes are read in document order, so parts come out in the same order as
                        // the text and Source elements in the fragment.
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    // Only Source elements produce parts; the wrapper and any
                                    // other element are passed over.
                                    if (reader.Name == "Source")
                                    {
                                        string sourceType = reader.GetAttribute("SourceType");
                                        string sourceId = reader.GetAttribute("SourceID");
                                        string instanceId = reader.GetAttribute("SourceInstanceID");
                                        string path = reader.GetAttribute("SourcePath");
                                        // Both GUIDs stay Guid.Empty when the matching attribute
                                        // is missing or empty.
                                        Guid guid = Guid.Empty;
                                        Guid nstanceGuid = Guid.Empty;

                                        switch (sourceType)
                                        {
                                            // continue here resumes the outer read loop, so a
                                            // Value source element adds no part of its own.
                                            case "Value":
                                                continue;
                                            // Embedded control references follow the same
                                            // form-then-view order as the typed Control branch,
                                            // but read the IDs from attributes.
                                            case "Control":
                                                if (!String.IsNullOrEmpty(sourceId))
                                                {
                                                    guid = new Guid(sourceId);
                                                }

                                                SourceCode.Forms.Authoring.Control control;
                                                // form is read without a null check on this path, so
                                                // this case needs a non-null form.
                                                if (form.Controls.Contains(guid))
                                                {
                                                    control = form.Controls[guid];
                                                    // The part stores the GUID parsed from the attribute
                                                    // rather than the control's own GUID.
                                                    k2Field.Parts.Add(new ControlPart(control.Form.Name, control.Form.Guid, control.Name, guid));
                                                }
                                                else
                                                {
                                                    if (!String.IsNullOrEmpty(instanceId))
                                                    {
                                                        nstanceGuid = new Guid(instanceId);
                                                    }

                                                    // With no SourceInstanceID attribute the lookup key
                                                    // is Guid.Empty, which falls through to the scan
                                                    // over all view instances below.
                                                    var viewInstance = lookup.ViewInstances[nstanceGuid];
                                                    SourceCode.Forms.Client.Control viewControl = null;
                                                    if (viewInstance != null)
                                                    {
                                                        viewControl = viewInstance.View.Controls[guid];
                                                    }
                                                    else
                                                    {
                                                        foreach (var vi in lookup.ViewInstances)
                                                        {
                                                            viewControl = vi.View.Controls[guid];
                                                            if (viewControl != null)
                                                            {
                                                                viewInstance = vi;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // This break only leaves the inner switch; the
                                                    // unresolved control adds nothing and reading
                                                    // continues with the next node.
                                                    if (viewControl == null)
                                                    {
                                                        break;
                                                    }

                                                    k2Field.Parts.Add(new ControlPart(viewControl.View.Name, viewControl.View.Guid, viewControl.Name, viewControl.Guid, viewInstance.Guid));
                                                }

                                                break;
                                            case "ViewField":
                                                if (!String.IsNullOrEmpty(sourceId))
                                                {
                                                    guid = new Guid(sourceId);
                                                }

                                                if (!String.IsNullOrEmpty(instanceId))
                                                {
                                                    nstanceGuid = new Guid(instanceId);
                                                }

                                                // The lookup uses the raw attribute string, so the
                                                // GUID text must match the key's format exactly for
                                                // the field to be found.
                                                if (lookup.ViewFields.ContainsKey(sourceId))
                                                {
                                                    var viewField = lookup.ViewFields[sourceId];
                                                    if (viewField != null)
                                                    {
                                                        // Unlike the typed ViewField branch, the view comes
                                                        // from the field's own source view and the instance
                                                        // GUID from the attribute, which may be Guid.Empty.
                                                        k2Field.Parts.Add(new ViewFieldPart(viewField.Name, viewField.Guid, viewField.Source.View.Name, viewField.Source.View.Guid, nstanceGuid));
                                                    }
                                                }

                                                break;
                                            case "FormParameter":
                                                k2Field.Parts.Add(new FormParameterPart(sourceId));
                                                break;
                                            case "WorkflowProcessDataField":
                                                k2Field.Parts.Add(new DataFieldPart("Process", sourceId));
                                                break;
                                            case "WorkflowProcessXmlField":
                                                k2Field.Parts.Add(new XmlFieldPart("Process", sourceId, path));
                                                break;
                                        }
                                    }

                                    break;
                                // Literal text between Source elements becomes a value part
                                // holding that text unchanged, including surrounding spaces.
                                case XmlNodeType.Text:
                                    k2Field.Parts.Add(new ValueTypePart(reader.Value));
                                    break;
                            }
                        }
                    }
                }
            }

            // Every typed branch falls through to here, so the field holds at most one part except
            // in the XML-fragment case.
            return k2Field;
        }

        //converts the server TargetMapping to a k2field
        internal static K2Field TargetToK2Field(this Mapping mapping, Form form, ViewSourceLookup lookup)
        {
            // Mirrors the source conversion for targets; target types with no case below, such as
            // FormParameter, leave the field empty.
            var k2Field = new K2Field();
            if (mapping != null)
            {
                switch (mapping.TargetType)
                {
                    case MappingTargetType.ItemReference:
                        // TargetID names the item reference; a null result means the reference is
                        // not registered and no part is added.
                        var itemReference = lookup.ItemReferenceManager.GetSmartObjectItemReference(mapping.TargetID);
                        if (itemReference != null)
                        {
                            var itemRefSettings = new SOSettings(itemReference.Settings);
                            if (itemRefSettings != null)
                            {
                                k2Field.Parts.Add(new FormsItemReferencePart(itemReference.Name, itemReference.DisplayName, itemRefSettings.Method.ObjectName, itemRefSettings.Method.MethodName));
                            }
                        }

                        break;
                    case MappingTargetType.ViewDataSource:
                        // The instance is found by TargetInstanceGuid while TargetID carries the
                        // data source GUID text.
                        var viewInstance = lookup.ViewInstances[mapping.TargetInstanceGuid];
                        if (viewInstance != null && !String.IsNullOrEmpty(mapping.TargetID))
                        {
                            var view = viewInstance.View;
                            Guid sourceGuid;
                            // A TargetID that is not a GUID leaves the field empty rather than
                            // throwing.
                            if (GuidHelper.TryParse(mapping.TargetID, out sourceGuid))
                            {
                                var source = view.Sources[sourceGuid];
                                k2Field.Parts.Add(new ViewSourcePart(source.Name, source.Guid, view.Name, view.DisplayName, view.Guid, viewInstance.Guid));
                            }
                        }

                        break;
                    case MappingTargetType.WorkflowProcessDataField:
                        // TargetID is the data field name; the scope string separates process from
                        // destination fields.
                        k2Field.Parts.Add(new DataFieldPart("Process", mapping.TargetID));
                        break;
                    case MappingTargetType.WorkflowProcessXmlField:
                        // The XML target also carries TargetPath, its location inside the XML
                        // field.
                        k2Field.Parts.Add(new XmlFieldPart("Process", mapping.TargetID, mapping.TargetPath));
                        break;
                    case MappingTargetType.WorkflowDestinationDataField:
                        k2Field.Parts.Add(new DataFieldPart("Destination", mapping.TargetID));
                        break;
                    case MappingTargetType.WorkflowDestinationXmlField:
                        k2Field.Parts.Add(new XmlFieldPart("Destination", mapping.TargetID, mapping.TargetPath));
                        break;
                    case MappingTargetType.Control:
                        // TargetID must be GUID text or the Guid constructor throws.
                        var controlGuid = new Guid(mapping.TargetID);
                        // Form controls win over view controls; a form control part carries no
                        // instance GUID.
                        if (form != null && form.Controls.Contains(controlGuid))
                        {
                            // this is another control on this form.
                            var control = form.Controls[controlGuid];
                            k2Field.Parts.Add(new ControlPart(control.Form.Name, control.Form.Guid, control.Name, control.Guid));
                        }
                        else
                        {
                            // this is a control on another form.
                            var viewInstance2 = lookup.ViewInstances[mapping.TargetInstanceGuid];
                            SourceCode.Forms.Client.Control control = null;
                            if (viewInstance2 != null)
                            {
                                control = viewInstance2.View.Controls[controlGuid];
                            }
                            else
                            {
                                // Same fallback as the source side: the first instance whose view
                                // holds the control GUID is used.
                                foreach (var vi in lookup.ViewInstances)
                                {
                                    control = vi.View.Controls[controlGuid];
                                    if (control != null)
                                    {
                                        viewInstance2 = vi;
                                        break;
                                    }
                                }
                            }

                            if (control != null)
                            {
                                k2Field.Parts.Add(new ControlPart(control.View.Name, control.View.Guid, control.Name, control.Guid, viewInstance2.Guid));
                            }
                        }

                        break;
                    case MappingTargetType.ViewField:
                        // Both the field and the target instance must resolve; otherwise the
                        // target stays empty.
                        if (lookup.ViewFields.ContainsKey(mapping.TargetID))
                        {
                            var fieldViewInstance = lookup.ViewInstances[mapping.TargetInstanceGuid];
                            var field = lookup.ViewFields[mapping.TargetID];
                            if (field != null && fieldViewInstance != null)
                            {
                                k2Field.Parts.Add(new ViewFieldPart(field.Name, field.Guid, fieldViewInstance.View.Name, fieldViewInstance.View.Guid, fieldViewInstance.Guid));
                            }
                        }

                        break;
                }
            }

            return k2Field;
        }

        /// <summary>
        /// Mutates both fields in place; source and target are checked independently, and part
        /// types with no rule are never removed.
        /// </summary>
        internal static void ValidateMapping(this WorkflowMapping mapping, Form form, ViewSourceLookup lookup)
        {
            ValidateParts(mapping.Source, form, lookup);
            ValidateParts(mapping.Target, form, lookup);
        }

        private static void ValidateParts(this K2Field k2Field, Form form, ViewSourceLookup lookup)
        {
            // Invalid parts are collected first and removed after the loop so Parts is not changed
            // while it is being enumerated.
            var toDelete = new List<K2FieldPart>();

            foreach (var part in k2Field.Parts)
            {
                if (part is ControlPart)
                {
                    var control = part as ControlPart;
                    // IsViewControl decides whether the control must exist in a view instance or
                    // on the form itself.
                    if (control.IsViewControl)
                    {
                        // A view control is kept only if its instance still resolves and that
                        // instance's view still contains the control ID.
                        if (lookup.ViewInstances[control.InstanceID] == null || !lookup.ViewInstances[control.InstanceID].View.Controls.Contains(control.ID))
                        {
                            toDelete.Add(part);
                        }
                    }
                    else
                    {
                        // form must be non-null when a form-level control part is present.
                        if (!form.Controls.Contains(control.ID))
                        {
                            toDelete.Add(part);
                        }
                    }
                }
                else if (part is ViewFieldPart)
                {
                    var viewField = part as ViewFieldPart;
                    // The key is built with Guid.ToString, the lowercase hyphenated form, so
                    // lookup keys in another format would drop the part.
                    if (!lookup.ViewFields.ContainsKey(viewField.ID.ToString()))
                    {
                        toDelete.Add(part);
                    }
                }
                else if (part is FormParameterPart)
                {
                    var parameter = part as FormParameterPart;
                    // Parameters are matched by name, so a renamed form parameter removes the
                    // mapped part.
                    if (!form.Parameters.Contains(parameter.Name))
                    {
                        toDelete.Add(part);
                    }
                }
                else if (part is FormsItemReferencePart)
                {
                    var itemRef = part as FormsItemReferencePart;
                    // Item references are matched by name through the lookup's reference manager.
                    if (!lookup.ItemReferenceManager.ItemReferenceExists(itemRef.Name))
                    {
                        toDelete.Add(part);
                    }
                }
                else if (part is ViewSourcePart)
                {
                    var viewSource = part as ViewSourcePart;
                    // A view source part is removed only when its instance still resolves and that
                    // view's source GUID differs; a missing instance keeps the part.
                    if (lookup.ViewInstances[viewSource.InstanceID] != null && lookup.ViewInstances[viewSource.InstanceID].View.Source.Guid != viewSource.ID)
                    {
                        toDelete.Add(part);
                    }
                }
            }

            foreach (var part in toDelete)
            {
                k2Field.Parts.Remove(part);
            }

            toDelete.Clear();
        }

        /// <summary>
        /// Reloads the server copy of the selected form, records whether the wizard data is newer,
        /// and then makes sure every state used by a client event exists on the in-memory form.
        /// </summary>
        internal static void RefreshForm(this IFormsWizard wizard)
        {
            var formPart = wizard.FormPart;
            // Without a form part or server field the server is not contacted, and only the state
            // sync below runs on whatever ServerForm already holds.
            if (formPart != null && wizard.FormsServerField != null)
            {
                var connectionString = wizard.FormsServerField.ConnectionString;
                // The using block disposes the manager on every path, including when a lookup
                // throws.
                using (FormsManager formManager = new FormsManager())
                {
                    if (!string.IsNullOrEmpty(connectionString))
                    {
                        // form might have been changed.
                        if (formManager.Connection == null)
                        {
                            formManager.Open(connectionString);
                        }

                        FormInfo info = null;
                        // Lookup by ID is preferred; when the ID is Guid.Empty or no longer
                        // exists, the form is looked up by name instead.
                        if (formPart.ID != Guid.Empty && formManager.CheckFormExists(formPart.ID))
                        {
                            var formDefinition = formManager.GetFormDefinition(formPart.ID);
                            if (!string.IsNullOrEmpty(formDefinition))
                            {
                                // An empty definition leaves the previous ServerForm in place
                                // while info is still refreshed.
                                wizard.ServerForm = new Form(formDefinition);
                            }

                            info = formManager.GetForm(formPart.ID);
                        }
                        else if (formManager.CheckFormExists(formPart.Name))
                        {
                            // In the name path the definition is fetched by the GUID from the
                            // returned info.
                            info = formManager.GetForm(formPart.Name);
                            var formDefinition = formManager.GetFormDefinition(info.Guid);
                            if (!string.IsNullOrEmpty(formDefinition))
                            {
                                wizard.ServerForm = new Form(formDefinition);
                            }
                        }

                        if (info != null)
                        {
                            // IsLatest is true only when the wizard data was modified strictly
                            // later than the server form; equal timestamps give false.
                            wizard.IsLatest = wizard.WizardData.ModifiedDate > info.ModifiedDate;
                        }
                    }
                }
            }

            if (wizard.ServerForm != null && wizard.WizardData != null && wizard.WizardData.CurrentProcess != null)
            {
                // Walks every event of every activity in the current process, not just the one
                // being edited.
                foreach (Activity activity in wizard.WizardData.CurrentProcess.Activities)
                {
                    foreach (SourceCode.Workflow.Authoring.Event evt in activity.Events)
                    {
                        if (evt is ClientEvent)
                        {
                            // The event item is treated as a client event item, and its Form field
                            // is expected to start with a FormPart.
                            K2Field form = ((ClientEventItem)(object)evt.EventItem).Form;
                            if (form != null && form.Parts.Count > 0 && form.Parts[0] is FormPart)
                            {
                                // add missing states to the server form
                                FormPart eventFormPart = (FormPart)(object)form.Parts[0];
                                // "_base" is the wizard's name for the base state and is never
                                // created; any other missing state becomes a substate of the base
                                // state. Only the in-memory ServerForm changes here; nothing is
                                // written back to the server.
                                if (!wizard.ServerForm.States.Contains(eventFormPart.StateName) && eventFormPart.StateName != "_base")
                                {
                                    wizard.ServerForm.BaseState.CreateSubState(eventFormPart.StateName);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads ServerForm from XML when given and marks it as not the latest; an empty string
        /// keeps the current ServerForm and only rebuilds States.
        /// </summary>
        internal static bool InitFormAndStates(this IFormsWizard wizard, String formXml)
        {
            if (!string.IsNullOrEmpty(formXml))
            {
                wizard.ServerForm = new Form(formXml);
                wizard.IsLatest = false;
            }

            // States is rebuilt only when the form has states, so a form with none leaves the
            // previous list untouched.
            if (wizard.ServerForm != null && wizard.ServerForm.States != null && wizard.ServerForm.States.Count > 0)
            {
                wizard.States.Clear();
                foreach (State state in wizard.ServerForm.States)
                {
                    // The base state is listed under "_base" whatever its real name, matching the
                    // "_base" checks in the Init methods.
                    var stateName = state.IsBase ? "_base" : state.Name;
                    wizard.States.Add(new StateModel(state.Guid, stateName, state.IsDefault, state.IsBase));
                }
            }

            // The result reports only whether a form is available, not whether new XML was parsed.
            return wizard.ServerForm!=null;
        }

        /// <summary>
        /// Same as the XML overload, but the form is loaded from the server through RefreshForm,
        /// which also sets IsLatest.
        /// </summary>
        internal static bool InitFormAndStates(this IFormsWizard wizard, FormPart formPart)
        {
            wizard.FormPart = formPart;
            RefreshForm(wizard);

            if (wizard.ServerForm != null && wizard.ServerForm.States != null && wizard.ServerForm.States.Count > 0)
            {
                wizard.States.Clear();
                foreach (State state in wizard.ServerForm.States)
                {
                    var stateName = state.IsBase ? "_base" : state.Name;
                    wizard.States.Add(new StateModel(state.Guid, stateName, state.IsDefault, state.IsBase));
                }
            }

            return wizard.ServerForm != null;
        }

        /// <summary>
        /// Fills the parameter list for the current state and returns the name of the form
        /// parameter that carries the serial number. Returns an empty string with an empty list
        /// when no server form is loaded.
        /// </summary>
        internal static string Init(this ObservableCollection<FormParameterModel> formParameters, IFormsWizard wizard)
        {
            string serialNoStr = string.Empty;
            // WizardData must implement IClientEventWizardData or this cast throws.
            var eventWizardData = (IClientEventWizardData)wizard.WizardData;

            formParameters.Clear();
            bool hasSerialField = false;
            if (wizard.ServerForm != null)
            {
                // "_base" is resolved by scanning for the state flagged IsBase, because the base
                // state is stored under its real name.
                if (wizard.ServerForm.States.Contains(wizard.StateName) || wizard.StateName == "_base")
                {
                    State state = null;
                    if (wizard.StateName == "_base")
                    {
                        foreach (State item in wizard.ServerForm.States)
                        {
                            if (item.IsBase)
                            {
                                state = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        state = wizard.ServerForm.States[wizard.StateName];
                    }

                    foreach (SourceCode.Forms.Authoring.Eventing.Event evt in state.Events)
                    {
                        foreach (Handler handler in evt.Handlers)
                        {
                            foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
                            {
                                // The serial parameter is found through a LoadProcess action whose
                                // ActivityFullName matches this event's activity; its mapping
                                // targeting "SerialNumber" names the form parameter in SourceID.
                                if (action.Method == "LoadProcess" && action.Properties.Contains("ActivityFullName") && action.Properties["ActivityFullName"] == eventWizardData.ActivityName)
                                {
                                    foreach (Mapping mapping in action.Parameters)
                                    {
                                        if (mapping.TargetID == "SerialNumber")
                                        {
                                            serialNoStr = mapping.SourceID;
                                            if (wizard.ServerForm.Parameters.Contains(mapping.SourceID))
                                            {
                                                // The two models differ only in the boolean passed,
                                                // which depends on whether the parameter is named
                                                // exactly "SerialNo".
                                                if (serialNoStr == "SerialNo")
                                                {
                                                    formParameters.Add(new FormParameterModel(wizard.ServerForm.Parameters[mapping.SourceID], new K2Field(new SerialNoFieldPart()), false, wizard.Host));
                                                }
                                                else
                                                {
                                                    formParameters.Add(new FormParameterModel(wizard.ServerForm.Parameters[mapping.SourceID], new K2Field(new SerialNoFieldPart()), true, wizard.Host));
                                                }
                                            }

                                            // hasSerialField is set even when the named parameter
                                            // is missing from the form, so the default below is
                                            // skipped and the closing check supplies the model
                                            // instead.
                                            hasSerialField = true;
                                            break;
                                        }
                                    }
                                }

                                // These three checks unwind the nested loops so only the first
                                // matching LoadProcess mapping is used.
                                if (hasSerialField)
                                {
                                    break;
                                }
                            }

                            if (hasSerialField)
                            {
                                break;
                            }
                        }

                        if (hasSerialField)
                        {
                            break;
                        }
                    }
                }

                // If user didn't select serial field, then use the default field of SerialNo.
                if (!hasSerialField)
                {
                    serialNoStr = "SerialNo";
                    var param = new FormParameter("SerialNo", ParameterDataType.Text, string.Empty);
                    formParameters.Add(new FormParameterModel(param, new K2Field(new SerialNoFieldPart()), false, wizard.Host));

                    if (!wizard.ServerForm.Parameters.Contains(param.Name))
                    {
                        wizard.ServerForm.Parameters.Add(param);
                    }
                }

                // These form parameters are the ones currently mapped for this event
                // prefill the mappings
                var existingParameters = new List<string>(); // currently mapped + state mapping
                // Every form parameter gets a model prefilled with any mapping stored on the form
                // part; the serial parameter is skipped because it was already modelled above.
                foreach (FormParameter parameter in wizard.ServerForm.Parameters)
                {
                    existingParameters.Add(parameter.Name);

                    FormParameterModel formModel = null;
                    // wizard.FormPart must be non-null here, as it is read without a check.
                    if (wizard.FormPart.FormParameters.ContainsKey(parameter.Name))
                    {
                        formModel = new FormParameterModel(parameter, wizard.FormPart.FormParameters[parameter.Name], true, wizard.Host);
                    }
                    else
                    {
                        formModel = new FormParameterModel(parameter, null, true, wizard.Host);
                    }

                    if (parameter.Name != serialNoStr)
                    {
                        formParameters.Add(formModel);
                    }
                }

                // remove the invalid parameter mappings
                var toRemove = new List<string>();
                // Stored mappings for parameters no longer on the form are removed from the form
                // part itself, so this call changes FormPart as well as the list.
                foreach (string name in wizard.FormPart.FormParameters.Keys)
                {
                    if (!existingParameters.Contains(name))
                    {
                        toRemove.Add(name);
                    }
                }

                foreach (var name in toRemove)
                {
                    wizard.FormPart.FormParameters.Remove(name);
                }

                // Covers a serial parameter named by LoadProcess but absent from the form. For
                // example, a mapping from "SN" with no "SN" parameter adds no model in the steps
                // above, so a new "SN" model is added here without adding the parameter to
                // ServerForm.
                bool found = false;
                foreach (var model in formParameters)
                {
                    if (model.Name == serialNoStr)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    var serialNo = new FormParameter(serialNoStr, ParameterDataType.Text, string.Empty);
                    if (serialNoStr == "SerialNo")
                    {
                        formParameters.Add(new FormParameterModel(serialNo, new K2Field(new SerialNoFieldPart()), false, wizard.Host));
                    }
                    else
                    {
                        formParameters.Add(new FormParameterModel(serialNo, new K2Field(new SerialNoFieldPart()), true, wizard.Host));
                    }
                }
            }

            return serialNoStr;
        }

        /// <summary>
        /// Replaces the rule list with the rule events of the current state, skipping any whose
        /// composite key is in excludes.
        /// </summary>
        internal static void Init(this ObservableCollection<RuleModel> rules, IFormsWizard wizard, params string[] excludes)
        {
            if (wizard.ServerForm != null && wizard.ServerForm.States != null && wizard.ServerForm.States.Count > 0)
            {
                if (wizard.ServerForm.States.Contains(wizard.StateName) || wizard.StateName == "_base")
                {
                    // "_base" is resolved to the state flagged IsBase, as in the parameter
                    // initialisation.
                    State state = null;
                    if (wizard.StateName == "_base")
                    {
                        foreach (State item in wizard.ServerForm.States)
                        {
                            if (item.IsBase)
                            {
                                state = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        state = wizard.ServerForm.States[wizard.StateName];
                    }

                    // The list is cleared only when the state has events; a state without events
                    // leaves the previous rules in place.
                    if (state.Events != null && state.Events.Count > 0)
                    {
                        rules.Clear();
                        // Without a form part, server field or connection string, the list stays
                        // cleared and empty.
                        if (wizard.FormPart != null && wizard.FormsServerField != null)
                        {
                            var connectionString = wizard.FormsServerField.ConnectionString;
                            using (FormsManager formManager = new FormsManager())
                            {
                                if (!string.IsNullOrEmpty(connectionString))
                                {
                                    if (formManager.Connection == null)
                                    {
                                        formManager.Open(connectionString);
                                    }

                                    // The rule helper is built on the manager's connection, which
                                    // ends when the using block disposes the manager.
                                    RuleHelper ruleHelper = new RuleHelper(formManager.Connection, new RuleInfoProvider(formManager.Connection));
                                    foreach (SourceCode.Forms.Authoring.Eventing.Event evt in state.Events)
                                    {
                                        // Events are keyed as "definition_instance_subform", for
                                        // example "d1_i1_s1"; callers must pass excludes in this
                                        // same format.
                                        var guid = string.Format("{0}_{1}_{2}", evt.DefinitionGuid, evt.InstanceGuid, evt.SubFormGuid);
                                        // Only events of type Rule become rule models; other event
                                        // types are ignored.
                                        if (evt.EventType == EventType.Rule && !excludes.Contains(guid))
                                        {
                                            rules.Add(new RuleModel(evt, ruleHelper));
                                        }
                                    }

                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a built-in workflow action to a handler and to the model list, choosing the handler
        /// for StartProcess and prefixing a process condition for other methods.
        /// </summary>
        internal static ActionModel CreateWorkflowActionInDefaultLocation(this ObservableCollection<IHandlerItem> actions, SourceCode.Forms.Authoring.Eventing.Event evt, Handler actionHandler, string actionMethod, string propertyName, string propertyValue, RuleHelper helper, string activityDisplayName = null)
        {
            // The display name falls back to the property value, for example the activity's full
            // name.
            if (string.IsNullOrEmpty(activityDisplayName))
            {
                activityDisplayName = propertyValue;
            }

            ActionModel actionModel = null;
            var action = new SourceCode.Forms.Authoring.Eventing.Action { ActionType = ActionType.BuiltIn, Method = actionMethod };
            action.Properties[propertyName] = propertyValue;
            // Every action created here is marked with the "State" location property.
            action.Properties.Add("Location", "State");

            // The method name is compared without regard to case.
            if ("StartProcess".Equals(actionMethod, StringComparison.InvariantCultureIgnoreCase))
            {
                if (actionHandler == null)
                {
                    // With no handler given, the last handler is reused when it is an
                    // unconditioned action handler, otherwise a new one is appended; evt must
                    // already have at least one handler.
                    var tmp = evt.Handlers[evt.Handlers.Count - 1];
                    if (tmp.HandlerType == HandlerType.Action && tmp.Conditions.Count == 0)
                    {
                        actionHandler = tmp;
                    }
                    else
                    {
                        actionHandler = new Handler();
                        evt.Handlers.Add(actionHandler);
                    }
                }

                actionHandler.Actions.Add(action);

                // The StartProcess model goes to the end of the list.
                actionModel = new ActionModel(action, helper, false, true);
                actions.Add(actionModel);
            }
            else
            {
                // For other methods actionHandler must be supplied, since it is used without a
                // null check.
                actionHandler.Actions.Add(action);
                // The display value goes on the ActivityFullName property, which is the one set
                // above when propertyName is "ActivityFullName".
                action.Properties.Get("ActivityFullName").DisplayValue = activityDisplayName;

                // Set it to be true, because We use RuleHelper.
                actionModel = new ActionModel(action, helper, false, true);
                // Both inserts go to index 0, so the list ends with the condition first and the
                // action second, matching the condition being checked before the action runs.
                actions.Insert(0, actionModel);

                // add checking to the handler of the action
                var condition = WizardHelper.CreateLoadProcessCondition(propertyValue, activityDisplayName);
                // The condition is added to the same handler, so that handler's actions run only
                // when the process check passes.
                actionHandler.Conditions.Add(condition);

                actions.Insert(0, new ConditionModel(condition, helper, false, true, 0)); // The path of the data is 0
            }

            return actionModel;
        }

        /// <summary>
        /// Matches a built-in action by method name and one property value, both compared without
        /// regard to case; methodName and propertyValue must be non-null.
        /// </summary>
        internal static bool IsWorkflowAction(this SourceCode.Forms.Authoring.Eventing.Action action, string methodName, string propertyName, string propertyValue)
        {
            return action.ActionType == ActionType.BuiltIn
                   && methodName.Equals(action.Method, StringComparison.InvariantCultureIgnoreCase)
                   && action.Properties.Contains(propertyName)
                   && propertyValue.Equals(action.Properties[propertyName], StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Lists the process action's parameter mappings; the Folio mapping is stored on the wizard
        /// instead of being listed.
        /// </summary>
        internal static void Init(this ObservableCollection<MappingModel> mappings, IFormsProcessWizard wizard, ActionModel actionModel, BaseControl control)
        {
            mappings.Clear();
            if (actionModel != null)
            {
                var action = (SourceCode.Forms.Authoring.Eventing.Action)actionModel.InnerItem;
                if (action.Parameters.Count > 0)
                {
                    foreach (Mapping parameterMapped in action.Parameters)
                    {
                        // The Folio match ignores case and requires a form parameter target.
                        if (parameterMapped.TargetType == MappingTargetType.FormParameter && "Folio".Equals(parameterMapped.TargetID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            wizard.Folio = parameterMapped;
                        }
                        else if (parameterMapped.TargetType == MappingTargetType.ItemReference)
                        {
                            // Item reference targets get false as the last argument and all other
                            // mappings get true.
                            mappings.Add(new MappingModel(parameterMapped, wizard.ServerForm, wizard.ViewSourceLookup, false, control, false));
                        }
                        else
                        {
                            mappings.Add(new MappingModel(parameterMapped, wizard.ServerForm, wizard.ViewSourceLookup, false, control, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists either the action's results, when the form receives data, or its parameters, when
        /// the form supplies data.
        /// </summary>
        internal static void Init(this ObservableCollection<MappingModel> mappings, IFormsClientEventWizard wizard, ActionModel actionModel, bool formIsTarget, BaseControl control)
        {
            mappings.Clear();
            if (actionModel != null)
            {
                var action = (SourceCode.Forms.Authoring.Eventing.Action)actionModel.InnerItem;

                if (formIsTarget)
                {
                    if (action.Results.Count > 0)
                    {
                        foreach (Mapping mapping in action.Results)
                        {
                            // Results whose source is "getworkflowactions" are left out of the
                            // list.
                            if (mapping.SourceID != "getworkflowactions")
                            {
                                // Since we have no way to know which parameter is target or child
                                // we have to restrict the type of target...
                                // And we get the mapping type by only one of them.
                                mappings.Add(new MappingModel(mapping, wizard.ServerForm, wizard.ViewSourceLookup, formIsTarget, control, mapping.TargetType != MappingTargetType.ItemReference));
                            }
                        }
                    }
                }
                else
                {
                    if (action.Parameters.Count > 0)
                    {
                        foreach (Mapping mapping in action.Parameters)
                        {
                            // Folio, SerialNumber and ActionName parameters are left out with
                            // case-sensitive comparisons; the serial number is handled by the
                            // parameter initialisation instead.
                            if (mapping.TargetID != "Folio" && mapping.TargetID != "SerialNumber" && mapping.TargetID != "ActionName")
                            {
                                // The last argument is true for every mapping except one whose
                                // item reference side matches the direction being edited.
                                mappings.Add(new MappingModel(mapping, wizard.ServerForm, wizard.ViewSourceLookup, formIsTarget, control, mapping.SourceType != MappingSourceType.ItemReference));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand that always includes the form's category path.
        /// </summary>
        internal static string[] InitializeTreePath(this IFormsWizard wizard)
        {
            return InitializeTreePath(wizard, true);
        }

        /// <summary>
        /// Builds the tree path to the selected form, root first, for the designer's tree view.
        /// </summary>
        internal static string[] InitializeTreePath(this IFormsWizard wizard, bool findForm)
        {
            // Entries are pushed from the form upward and ToArray returns them top first. For
            // example, form "Leave" in category 5 under category 3 on field "SF" gives
            // FormsServerItem, "SmartForms Server(s)", "SF", category 3, category 5, "Leave".
            var path = new Stack<string>();
            // With findForm false, or no form part, only the two fixed root entries are returned.
            if (wizard.FormPart != null & findForm)
            {
                var formPart = wizard.FormPart;
                path.Push(formPart.DisplayName);
                CategoryServer server = new CategoryServer();
                server.CreateConnection();
                try
                {
                    // FormsServerField must be non-null here, as its connection string is read
                    // without a check.
                    server.Connection.Open(wizard.FormsServerField.ConnectionString);
                    // Categories are looked up by the form's GUID with the Folder data type, and
                    // only the first one is used.
                    var categoryIds = server.GetCategoriesByDataId(formPart.ID.ToString(), CategoryServer.dataType.Folder.ToString());
                    var catIds = new List<int>();
                    if (categoryIds.Count() > 0)
                    {
                        catIds.Add(categoryIds[0]);
                        if (categoryIds.Length > 0)
                        {
                            int catId = categoryIds[0];
                            // The walk climbs ParentCatId until it reaches category 1, which is
                            // the explorer's root and is not itself added to the path.
                            CategoryExplorer ce = server.GetCategoryExplorer(1, false, "");
                            while (catId != 1)
                            {
                                var cat = ce.Categories.GetCategoryById(catId);
                                path.Push(cat.Metadata.DisplayName);
                                catId = cat.ParentCatId;
                            }
                        }
                    }
                }
                finally
                {
                    // The category connection is closed even when a lookup throws.
                    if (server.Connection != null)
                    {
                        server.Connection.Close();
                    }
                }

                // The environment field name is added only when the form's server field is a
                // single artifact library part.
                if (formPart.FormsServerField != null && formPart.FormsServerField.Parts.Count == 1 && formPart.FormsServerField.Parts[0] is ArtifactLibraryFieldPart)
                {
                    ArtifactLibraryFieldPart artifactPart = (ArtifactLibraryFieldPart)(object)formPart.FormsServerField.Parts[0];
                    path.Push(artifactPart.FieldName);
                }
            }

            path.Push("SmartForms Server(s)");
            path.Push("SourceCode.Workflow.Plugins.Forms.FormsServerItem");

            return path.ToArray();
        }

        /// <summary>
        /// Resolves which forms server environment field a form part uses, falling back to the
        /// environment's default field.
        /// </summary>
        internal static FormsServerField InitializeFormsServerField(this FormPart formPart)
        {
            FormsServerField field = null;
            EnvironmentSettingsManager environmentSettingsManager = new EnvironmentSettingsManager(false);
            // Environment settings are read from the configured host server.
            environmentSettingsManager.ConnectionString = SourceCode.Configuration.ConfigurationManager.HostServer;
            environmentSettingsManager.InitializeSettingsManager(false);
            if (formPart != null && formPart.FormsServerField != null && formPart.FormsServerField.Parts.Count == 1 && formPart.FormsServerField.Parts[0] is ArtifactLibraryFieldPart)
            {
                ArtifactLibraryFieldPart artifactPart = (ArtifactLibraryFieldPart)(object)formPart.FormsServerField.Parts[0];
                // Templates are loaded from the server only when none are loaded yet, and the
                // connection is closed right after.
                if (!string.IsNullOrEmpty(environmentSettingsManager.ConnectionString) && environmentSettingsManager.EnvironmentTemplates.Count <= 0)
                {
                    environmentSettingsManager.ConnectToServer();
                    environmentSettingsManager.InitializeSettingsManager(true);
                    environmentSettingsManager.Disconnect();
                }

                // An empty field name means the default field; a named field that is not a
                // FormsServerField leaves the result null.
                if (string.IsNullOrEmpty(artifactPart.FieldName))
                {
                    field = (FormsServerField)(object)environmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(FormsServerField));
                }
                else
                {
                    EnvironmentField envField = environmentSettingsManager.CurrentEnvironment.EnvironmentFields.GetItemByName(artifactPart.FieldName);
                    if (envField is FormsServerField)
                    {
                        field = (FormsServerField)(object)envField;
                    }
                }
            }
            else
            {
                // Without a single artifact library part the default forms server field is used.
                field = (FormsServerField)(object)environmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(FormsServerField));
            }

            return field;
        }

        /// <summary>
        /// Checks by form ID only, unlike RefreshForm, which falls back to the name.
        /// </summary>
        internal static bool CheckFormExist(this IFormsWizard wizard)
        {
            var formPart = wizard.FormPart;
            if (formPart != null && wizard.FormsServerField != null)
            {
                var connectionString = wizard.FormsServerField.ConnectionString;
                using (FormsManager formManager = new FormsManager())
                {
                    if (!string.IsNullOrEmpty(connectionString))
                    {
                        // form might have been changed.
                        if (formManager.Connection == null)
                        {
                            formManager.Open(connectionString);
                        }

                        // Returns false when there is no form part, no server field or no
                        // connection string.
                        return formManager.CheckFormExists(formPart.ID);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches a SmartObject by GUID; null unless a form part, server field and non-empty
        /// connection string are all present.
        /// </summary>
        internal static SmartObject GetSmartObject(this IFormsWizard wizard, Guid smoGuid)
        {
            if (wizard.FormPart != null && wizard.FormsServerField != null)
            {
                var environmentServerConnectionString = wizard.FormsServerField.ConnectionString;
                var SmObjectServer = new SmartObjectClientServer();
                try
                {
                    if (!string.IsNullOrEmpty(environmentServerConnectionString))
                    {
                        SmObjectServer.CreateConnection();
                        SmObjectServer.Connection.Open(environmentServerConnectionString);
                        return SmObjectServer.GetSmartObject(smoGuid);
                    }
                }
                finally
                {
                    // The connection is closed after the return value has been computed, and also
                    // when the call throws.
                    if (SmObjectServer.Connection != null)
                    {
                        SmObjectServer.Connection.Close();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as the GUID overload but looks the SmartObject up by name.
        /// </summary>
        internal static SmartObject GetSmartObject(this IFormsWizard wizard, string smoName)
        {
            if (wizard.FormPart != null && wizard.FormsServerField != null)
            {
                var environmentServerConnectionString = wizard.FormsServerField.ConnectionString;
                var SmObjectServer = new SmartObjectClientServer();
                try
                {
                    if (!string.IsNullOrEmpty(environmentServerConnectionString))
                    {
                        SmObjectServer.CreateConnection();
                        SmObjectServer.Connection.Open(environmentServerConnectionString);
                        return SmObjectServer.GetSmartObject(smoName);
                    }
                }
                finally
                {
                    if (SmObjectServer.Connection != null)
                    {
                        SmObjectServer.Connection.Close();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True only for a field made of exactly one item reference part; null and empty fields
        /// give false.
        /// </summary>
        internal static bool IsItemRef(this K2Field field)
        {
            return field != null && field.Parts.Count == 1 && field.Parts[0] is FormsItemReferencePart;
        }

        /// <summary>
        /// Lists view instances whose view's SmartObject and method match an item reference's
        /// settings, adding the area name to tell apart a view placed more than once.
        /// </summary>
        internal static void Init(this ObservableCollection<ViewInstanceModel> viewInstances, IFormsWizard wizard, SOSettings itemRefSettings)
        {
            viewInstances.Clear();
            Dictionary<Guid, bool> viewNames = new Dictionary<Guid, bool>();
            foreach (var viewInstance in wizard.ViewSourceLookup.ViewInstances)
            {
                if (viewInstance.View.Source != null)
                {
                    // Each view instance with a source costs one SmartObject server call, because
                    // the source ID is resolved on every pass.
                    var smo = wizard.GetSmartObject(new Guid(viewInstance.View.Source.SourceID));
                    var isMatch = false;
                    if (itemRefSettings.Method.ObjectName == smo.Name)
                    {
                        // Method type is compared in lowercase; "list" requires a list view and a
                        // list method, "read" requires a read view and an ordinary method.
                        if (itemRefSettings.Method.MethodType.ToLower() == "list" &&
                            viewInstance.View.Type == ViewType.List && smo.ListMethods.Contains(itemRefSettings.Method.MethodName))
                        {
                            isMatch = true;
                        }

                        if (itemRefSettings.Method.MethodType.ToLower() == "read" &&
                            viewInstance.View.Type == ViewType.Read && smo.Methods.Contains(itemRefSettings.Method.MethodName))
                        {
                            isMatch = true;
                        }
                    }

                    if (isMatch)
                    {
                        // The first match of a view stores false and any further match of the same
                        // view sets true. For example, a view placed in two areas is shown as
                        // "View (Area A)" and "View (Area B)", while a single placement shows just
                        // "View".
                        if (viewNames.ContainsKey(viewInstance.View.Guid))
                        {
                            viewNames[viewInstance.View.Guid] = true;
                        }
                        else
                        {
                            viewNames.Add(viewInstance.View.Guid, false);
                        }
                    }
                }
            }

            // A second pass in lookup order builds the models only after every duplicate flag is
            // final.
            foreach (var viewInstance in wizard.ViewSourceLookup.ViewInstances)
            {
                if (viewNames.ContainsKey(viewInstance.View.Guid))
                {
                    string string2Dispaly = null;
                    if (viewNames[viewInstance.View.Guid])
                    {
                        string2Dispaly = string.Format("{0} ({1})", viewInstance.View.DisplayName, viewInstance.AreaItem.Name);
                    }
                    else
                    {
                        string2Dispaly = viewInstance.View.DisplayName;
                    }

                    viewInstances.Add(new ViewInstanceModel(viewInstance.View.Guid, viewInstance, string2Dispaly));
                }
            }
        }
    }
}
