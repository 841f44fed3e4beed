/*
 * Builds trees of FormsItem nodes that describe a SmartForms form, its views, view sources and
 * input or list controls, and returns each tree as a serialized string. Every building method
 * starts from a fixed root node, opens a FormsManager through ServerConnectionClass, and reads
 * form and view definitions from it. It then walks either the typed Form and View objects or the
 * XML that FormsHelper returns, and attaches child nodes under the root. The filled root is put
 * into the update field of an ItemProviderResult and serialized by the shared CtxPluginGeneral
 * instance. Exceptions thrown while reading are caught and turned into an error string by the
 * shared CtxPluginException instance, so callers get a string in both cases.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Config.CtxPlugin.FormsPlugin
{
    /// <summary>
    /// Holds no per-call state beyond its two helper instances, so its methods can be called in any
    /// order and each one builds its tree from scratch.
    /// </summary>
    public class FormsPlugin
    {
        /// <summary>
        /// Shared serializer, used to turn each finished ItemProviderResult into the string that
        /// each method returns.
        /// </summary>
        private CtxPluginGeneral general = new CtxPluginGeneral();
        /// <summary>
        /// Shared error formatter; every catch block returns its output instead of rethrowing, so
        /// failures reach the caller as a string rather than an exception.
        /// </summary>
        private CtxPluginException exception = new CtxPluginException();

        /// <summary>
        /// Returns a root node with at most one child, a category for the form itself that carries
        /// its name, display name and GUID, or an error string if the GUID cannot be parsed or the
        /// form is missing.
        /// </summary>
        public string GetForm(string formGuid)
        {
            // Root category node; child items are only added through its items collection, which
            // is created here so the Add call below has a list to use.
            var mainItem = new FormsItem
            {
                name = Resources.SmartForms,
                title = Resources.SmartForms,
                isCategory = true,
                isDraggable = false,
                componentId = 10006,
                defaultIsDraggable = true,
                defaultType = WorkflowContextBrowserItemTypes.RULE,
                items = new VariantListCollection<FormsItem>()
            };

            try
            {
                // Both the manager and its connection are disposed when the block exits, the
                // connection first because its using is nested inside.
                using (var formsManager = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (var connection = formsManager.Connection)
                    {
                        FormsItem subItem = null;
                        // Guid.Parse throws FormatException for a malformed formGuid; that
                        // exception lands in the catch below and becomes an error string.
                        var formDefinition = formsManager.GetFormDefinition(Guid.Parse(formGuid));
                        if (!string.IsNullOrEmpty(formDefinition))
                        {
                            using (var form = new Form(formDefinition))
                            {
                                var formItem = new FormsItem
                                {
                                    name = form.Name,
                                    title = form.DisplayName,
                                    isCategory = true,
                                    isDraggable = false,
                                    formGuid = form.Guid.ToString()
                                };
                                subItem = formItem;
                                mainItem.items.Add(subItem);
                            }
                        }
                        else
                        {
                            // Turning an empty definition into an exception routes the
                            // missing-form case through the same error path as connection or parse
                            // failures.
                            throw new Exception(Resources.FormNotExist);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return this.exception.BuildErrorFromException(ex);
            }

            // Reached only when the try block completed, so the serialized root always holds the
            // form node at this point.
            var result = new ItemProviderResult<FormsItem>();
            result.update = mainItem;
            return this.general.SerializeObject(result);
        }

        /// <summary>
        /// Builds a root with one category per view on the form and an optional form-level controls
        /// category. Each view category holds its SourceNode sources and, if the view has an input
        /// or list control, one draggable controls node. Views are added first, then the
        /// form-controls category.
        /// </summary>
        public string GetFormViewsFormControls(string formGuid)
        {
            var mainItem = new FormsItem
            {
                name = Resources.SmartForms,
                title = Resources.SmartForms,
                isCategory = true,
                isDraggable = false,
                componentId = 10006,
                defaultIsDraggable = true,
                defaultType = WorkflowContextBrowserItemTypes.RULE,
                items = new VariantListCollection<FormsItem>()
            };

            // Any failure in this block, including a missing form found after the views were read,
            // discards the partly built tree and returns only the error string.
            try
            {
                using (var formsManager = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (var connection = formsManager.Connection)
                    {
                        FormsItem subItem = null;
                        FormsItem innerSubItem = null;

                        // Find Views
                        var helper = new FormsHelper(connection);
                        // The flags are OR-ed together so one call returns views together with
                        // their controls, fields and properties; the XML parsed below depends on
                        // these nested result types.
                        var collection = helper.GetItems(TargetType.Form, Guid.Parse(formGuid), ResultTypes.View |
                                                                                                ResultTypes.ViewControl |
                                                                                                ResultTypes.ViewControlField |
                                                                                                ResultTypes.ViewControlFieldType |
                                                                                                ResultTypes.ViewControlProperty |
                                                                                                ResultTypes.ViewControlPropertyType);

                        // Control types are read once and reused to check the category of every
                        // control, in both the view pass and the form pass.
                        var controlTypes = formsManager.GetControlTypes();

                        // If collection is 0, just return no views
                        if (collection.Count != 0)
                        {
                            // The collection's XML is expected to have view elements under
                            // Item/Items, each with a Name element, a Guid attribute and its own
                            // Items child listing controls.
                            var xml = XElement.Parse(collection.ToXml());
                            // Without an Item/Items element no view nodes are built, and the
                            // method goes straight on to the form-level controls.
                            if (xml.XPathSelectElement("Item/Items") != null)
                            {
                                // Kept in document order so the second pass can match view
                                // elements to these nodes by position.
                                var viewItems = new List<FormsItem>();
                                // Loop around Views
                                foreach (var xElement in xml.XPathSelectElement("Item/Items").Elements())
                                {
                                    {
                                        // Name and title both come from the Name element; a view
                                        // element without Name throws here and the whole call
                                        // returns an error.
                                        var viewItem = new FormsItem
                                        {
                                            name = xElement.Element("Name").Value,
                                            title = xElement.Element("Name").Value,
                                            isCategory = true,
                                            isDraggable = false,
                                            items = new VariantListCollection<FormsItem>()
                                        };

                                        subItem = viewItem;
                                        viewItems.Add(viewItem);

                                        // First do Sources
                                        using (var view = new View(formsManager.GetViewDefinition(Guid.Parse(xElement.Attribute("Guid").Value))))
                                        {
                                            foreach (Source source in view.Sources)
                                            {
                                                // Only SourceNode sources become draggable leaves;
                                                // sources of any other type are left out of the
                                                // tree.
                                                if (source.SourceType == ViewSourceType.SourceNode)
                                                {
                                                    var eleItem = new FormsItem
                                                    {
                                                        name = source.Name,
                                                        title = source.Name,
                                                        isCategory = false,
                                                        isDraggable = true
                                                    };
                                                    innerSubItem = eleItem;
                                                    subItem.items.Add(innerSubItem);
                                                }
                                            }
                                        }
                                    }
                                }


                                // Now do the form controls
                                var viewIndex = 0;
                                // Walks the same Item/Items element sequence as the first pass, so
                                // viewIndex always lines up with viewItems. With three view
                                // elements, indexes 0, 1 and 2 map back to the nodes made for
                                // them.
                                foreach (var xElement in xml.XPathSelectElement("Item/Items").Elements())
                                {
                                    subItem = viewItems[viewIndex++];
                                    // Each view element must have an Items child; if it does not,
                                    // the exception goes to the catch and the call returns an
                                    // error string.
                                    foreach (var itemElement in xElement.XPathSelectElement("Items").Elements())
                                    {
                                        // The ItemType check is case-insensitive and skips
                                        // elements that have no ItemType attribute, so only
                                        // control items reach the category test.
                                        if (itemElement.Attribute("ItemType") != null && itemElement.Attribute("ItemType").Value.ToLower() == "control")
                                        {
                                            // Only Basic and List category controls count; other
                                            // categories never cause a controls node.
                                            if (controlTypes.ControlTypes[itemElement.Element("ControlType").Value].Category == ControlTypeCategory.Basic
                                                || controlTypes.ControlTypes[itemElement.Element("ControlType").Value].Category == ControlTypeCategory.List)
                                            {
                                                var controlNode = new FormsItem
                                                {
                                                    name = Resources.Controls,
                                                    title = Resources.Controls,
                                                    isCategory = false,
                                                    isDraggable = true
                                                };
                                                innerSubItem = controlNode;
                                                subItem.items.Add(innerSubItem);
                                                // Stops at the first qualifying control, so a view
                                                // gets at most one controls node. A view listing a
                                                // non-control item, then a Basic control, then a
                                                // List control gets exactly one node, added when the
                                                // Basic control is reached.
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Views are attached to the root only after both passes, so each
                                // view node already holds its sources followed by its optional
                                // controls node.
                                foreach (var viewItem in viewItems)
                                {
                                    mainItem.items.Add(viewItem);
                                }
                            }
                        }

                        // now get the form controls (Not via views)
                        subItem = null;
                        // The form definition is read separately from the views; an empty one is
                        // reported as a missing form even when views were found.
                        var formDefinition = formsManager.GetFormDefinition(Guid.Parse(formGuid));
                        if (string.IsNullOrEmpty(formDefinition))
                        {
                            throw new Exception(Resources.FormNotExist);
                        }

                        using (var form = new Form(formDefinition))
                        {
                            // First pass only decides whether any Basic or List control exists, so
                            // the form-controls category is created only when it will have
                            // children.
                            foreach (Control control in form.Controls)
                            {
                                if (controlTypes.ControlTypes[control.Type].Category == ControlTypeCategory.Basic ||
                                    controlTypes.ControlTypes[control.Type].Category == ControlTypeCategory.List)
                                {
                                    var controlNode = new FormsItem
                                    {
                                        name = Resources.FormControls,
                                        title = Resources.FormControls,
                                        isDraggable = false,
                                        isCategory = true,
                                        items = new VariantListCollection<FormsItem>()
                                    };

                                    subItem = controlNode;
                                    break;
                                }
                            }

                            if (subItem != null)
                            {
                                // Second pass adds one plain node per qualifying control, in form
                                // order. A form with two Basic controls and one control of another
                                // category gets a category with two children.
                                foreach (Control control in form.Controls)
                                {
                                    if (controlTypes.ControlTypes[control.Type].Category == ControlTypeCategory.Basic ||
                                        controlTypes.ControlTypes[control.Type].Category == ControlTypeCategory.List)
                                    {
                                        var controlNode = new FormsItem
                                        {
                                            name = control.Name,
                                            title = control.Name
                                        };

                                        innerSubItem = controlNode;
                                        subItem.items.Add(innerSubItem);
                                    }
                                }

                                // Added last, so this category, when present, always follows the
                                // view nodes in the root.
                                mainItem.items.Add(subItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return this.exception.BuildErrorFromException(ex);
            }

            var result = new ItemProviderResult<FormsItem>();
            result.update = mainItem;
            return this.general.SerializeObject(result);
        }

        /// <summary>
        /// Returns a root whose direct children are the Basic and List controls of one placed view,
        /// which is picked by its instance ID rather than by its view GUID.
        /// </summary>
        public string GetInputAndListControlsForView(string formGuid, string viewGuid, string viewInstanceID)
        {
            var mainItem = new FormsItem
            {
                name = Resources.SmartForms,
                title = Resources.SmartForms,
                isCategory = true,
                isDraggable = false,
                componentId = 10006,
                defaultIsDraggable = true,
                defaultType = WorkflowContextBrowserItemTypes.RULE
            };

            try
            {
                using (var formsManager = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (var connection = formsManager.Connection)
                    {
                        FormsItem subItem = null;

                        // Find Views
                        var helper = new FormsHelper(connection);
                        var collection = helper.GetItems(TargetType.Form, Guid.Parse(formGuid), ResultTypes.View |
                                                                                                ResultTypes.ViewControl |
                                                                                                ResultTypes.ViewControlField |
                                                                                                ResultTypes.ViewControlFieldType |
                                                                                                ResultTypes.ViewControlProperty |
                                                                                                ResultTypes.ViewControlPropertyType);

                        // If collection is 0, just return no views
                        if (collection.Count != 0)
                        {
                            // The view definition is loaded once, by viewGuid, before the XML is
                            // scanned, and is used below to resolve each control's bound field by
                            // name.
                            using (var view = new View(formsManager.GetViewDefinition(Guid.Parse(viewGuid))))
                            {
                                var xml = XElement.Parse(collection.ToXml());
                                if (xml.XPathSelectElement("Item/Items") != null)
                                {
                                    // Loop around Views checking the GUID
                                    foreach (var xElement in xml.XPathSelectElement("Item/Items").Elements())
                                    {
                                        // The instance ID match is case-insensitive under the
                                        // current culture, and every view element needs an
                                        // InstanceID child or the lookup throws into the catch.
                                        if (String.Compare(xElement.Element("InstanceID").Value, viewInstanceID,
                                                StringComparison.CurrentCultureIgnoreCase) == 0)
                                        {
                                            // Control types are fetched inside the match, so they
                                            // are only read for a view element whose instance ID
                                            // matches.
                                            var controlTypes = formsManager.GetControlTypes();
                                            if (xElement.XPathSelectElement("Items") != null)
                                            {
                                                foreach (var itemElement in xElement.XPathSelectElement("Items").Elements())
                                                {
                                                    // Same case-insensitive control filter as in the
                                                    // form-and-views method; items without an ItemType
                                                    // attribute are skipped.
                                                    if (itemElement.Attribute("ItemType") != null && itemElement.Attribute("ItemType").Value.ToString().ToLower() == "control")
                                                    {
                                                        if (controlTypes.ControlTypes[itemElement.Element("ControlType").Value].Category == ControlTypeCategory.Basic
                                                            || controlTypes.ControlTypes[itemElement.Element("ControlType").Value].Category == ControlTypeCategory.List)
                                                        {
                                                            // Each qualifying control becomes a leaf whose name
                                                            // and title are its Name element; no category or
                                                            // draggable flags are set here.
                                                            var controlNode = new FormsItem
                                                            {
                                                                name = itemElement.Element("Name").Value,
                                                                title = itemElement.Element("Name").Value
                                                            };

                                                            subItem = controlNode;

                                                            Field controlField = null;
                                                            string field = Resources.String;

                                                            var dataTypeElement = itemElement.Element("ControlField");
                                                            if (dataTypeElement != null)
                                                            {
                                                                var fieldValue = dataTypeElement.Value;
                                                                // At least one underscore is required, and the field
                                                                // name is everything after the first one. For
                                                                // "abc_First_Name", Split gives an upper bound of 2
                                                                // and fieldName becomes "First_Name".
                                                                if (fieldValue.Split('_').GetUpperBound(0) > 0)
                                                                {
                                                                    string fieldName = fieldValue.Substring(fieldValue.IndexOf('_') + 1);
                                                                    // The chain of null checks lets views with no source
                                                                    // or no fields leave controlField null instead of
                                                                    // throwing.
                                                                    if (view != null &&
                                                                        view.Source != null &&
                                                                        view.Source.Fields != null)
                                                                    {
                                                                        controlField = view.Source.Fields.GetItemByFieldName(fieldName);
                                                                    }
                                                                }
                                                            }

                                                            if (controlField != null && controlField.Source.IsPrimary)
                                                            {
                                                                general.GetDotNetType(controlField.DataType.ToString());
                                                            }
                                                            else
                                                            {
                                                                var dotNetDataTypeElement = itemElement.Element("DataType");
                                                                if (dotNetDataTypeElement != null)
                                                                {
                                                                    var dotNetDataType = general.GetDotNetType(dotNetDataTypeElement.Value);
                                                                }
                                                            }

                                                            // Controls are attached straight to the root in the
                                                            // order of the view element's Items, with no view or
                                                            // category level between them.
                                                            mainItem.items.Add(subItem);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Serialized inside the using blocks; the return still disposes the
                        // connection and manager before the string reaches the caller.
                        var result = new ItemProviderResult<FormsItem>();
                        result.update = mainItem;
                        return this.general.SerializeObject(result);
                    }
                }
            }
            catch (Exception ex)
            {
                return this.exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// The return of string.Empty sits inside a try whose catch would format any exception into
        /// an error string, as the other methods do.
        /// </summary>
        public string GetSmartObjectProperties(string formId, string viewGuid, string smoGuid)
        {
            try
            {
                return string.Empty;
            }
            catch (Exception ex)
            {
                return this.exception.BuildErrorFromException(ex);
            }
        }
    }
}
