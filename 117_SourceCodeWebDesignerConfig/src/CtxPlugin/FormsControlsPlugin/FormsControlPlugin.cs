/*
 * Builds parts of a forms tree for a context browser and returns it as a string, through three
 * on-demand queries keyed by form, view or view instance. Each method opens a FormsManager through
 * ServerConnectionClass, reads form, view or item definitions, and gathers names under a root
 * FormsControlItem that is a non-draggable category with componentId 10006. On success the root
 * becomes the update of an ItemProviderResult, which the shared CtxPluginGeneral serializes. Any
 * exception, including a malformed GUID string, is turned into an error string by the shared
 * CtxPluginException and returned in place of that result.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Config.CtxPlugin.FormsControlsPlugin
{
    public class FormsControlPlugin
    {
        /// <summary>
        /// Serializes the ItemProviderResult that each method returns on success.
        /// </summary>
        private CtxPluginGeneral general = new CtxPluginGeneral();
        /// <summary>
        /// Turns any exception caught in a method into the string returned in place of the result.
        /// </summary>
        private CtxPluginException exception = new CtxPluginException();

        /// <summary>
        /// Returns one category per child element under the first Item/Items node of the form's
        /// item listing, each holding a single ListControls entry, followed by a FormControls
        /// category listing the form's controls. For example, two such child elements and three
        /// controls of category Control give the root three children: two list categories with one
        /// entry each, then FormControls with three entries.
        /// </summary>
        public string OnDemandListFormsCaseForm(string formGuid)
        {
            FormsControlItem item = new FormsControlItem() { name = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.LookupTypes.Forms.ToString(), title = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.LookupTypes.Forms.ToString(), isCategory = true, isDraggable = false, componentId = 10006, defaultIsDraggable = true, defaultType = WorkflowContextBrowserItemTypes.Field };

            try
            {
                // The using on the manager and the nested using on its Connection release both
                // when the block ends, including when an exception jumps to the catch.
                using (SourceCode.Forms.Management.FormsManager formsManager = ServerConnectionClass.GetBaseApi<SourceCode.Forms.Management.FormsManager>())
                {
                    using (formsManager.Connection)
                    {
                        FormsControlItem cItem = null;
                        FormsControlItem subItemProperty = null;

                        // List Controls
                        Guid guid = Guid.Parse(formGuid);
                        // formGuid was parsed just above; a malformed string throws
                        // FormatException there, and the catch returns it as an error string.
                        SourceCode.Forms.Utilities.FormsHelper f = new SourceCode.Forms.Utilities.FormsHelper(formsManager.Connection);
                        // The ResultTypes flags are combined with a bitwise OR, so one GetItems
                        // call asks for both the items and their result type.
                        SourceCode.Forms.Utilities.ItemCollection items = f.GetItems(SourceCode.Forms.Utilities.TargetType.Form, guid, SourceCode.Forms.Utilities.ResultTypes.Items | SourceCode.Forms.Utilities.ResultTypes.ResultType);
                        // An empty collection skips the list categories, but the form's controls
                        // are still listed below.
                        if (items.Count > 0)
                        {
                            // There is a list in this form

                            XElement xlist = XElement.Parse(items.ToXml());

                            // XPathSelectElement returns only the first match, so only the Items
                            // under the first Item element are read; if the node is missing, the
                            // loop is skipped.
                            if (xlist.XPathSelectElement("Item/Items") != null)
                            {
                                // list form forms
                                foreach (XElement el in xlist.XPathSelectElement("Item/Items").Elements())
                                {
                                    // Each child element needs Name and DisplayName children; if
                                    // either is missing, Value is read from null and the call ends
                                    // in the catch.
                                    FormsControlItem newcItem = new FormsControlItem() { name = el.Element("Name").Value, title = el.Element("DisplayName").Value, isCategory = true, isDraggable = false, items = new VariantListCollection<FormsControlItem>() };
                                    cItem = newcItem;

                                    FormsControlItem newSubItemProperty = new FormsControlItem() { name = Resources.ListControls, title = Resources.ListControls };
                                    subItemProperty = newSubItemProperty;

                                    // Each list category gets exactly one child, the ListControls
                                    // entry, and no individual list controls.
                                    cItem.items.Add(subItemProperty);

                                    item.items.Add(cItem);
                                }
                            }
                        }

                        // The form is loaded from its definition whether or not the listing above
                        // was empty, and FormControls is added after all list categories, so it is
                        // the last child of the root.
                        using (SourceCode.Forms.Authoring.Form form = new SourceCode.Forms.Authoring.Form(formsManager.GetFormDefinition(guid)))
                        {
                            SourceCode.Forms.Management.ControlTypeExplorer ct = formsManager.GetControlTypes();
                            FormsControlItem newcItem = new FormsControlItem() { name = Resources.FormControls, title = Resources.FormControls, isCategory = true, isDraggable = false, items = new VariantListCollection<FormsControlItem>() };
                            cItem = newcItem;

                            foreach (SourceCode.Forms.Authoring.Control c in form.Controls)
                            {
                                // Only controls whose type, looked up by c.Type in the control
                                // type explorer, falls in the Control category are listed; others
                                // are skipped.
                                if (ct.ControlTypes[c.Type].Category == SourceCode.Forms.Management.ControlTypeCategory.Control)
                                {
                                    FormsControlItem newSubItemProperty = new FormsControlItem() { name = c.Name, title = c.Name };
                                    subItemProperty = newSubItemProperty;

                                    cItem.items.Add(subItemProperty);
                                }
                            }

                            item.items.Add(cItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            // Reached only when no exception occurred; the root goes out as the update of the
            // result.
            ItemProviderResult<FormsControlItem> result = new ItemProviderResult<FormsControlItem>();
            result.update = item;

            // Serializes the wrapping result, as the other two methods do.
            return general.SerializeObject(result);
        }

        /// <summary>
        /// Returns a flat list of field names from the view's SmartObject sources whose SourceID
        /// matches sourceId, ignoring case under the current culture. The fields are added straight
        /// under the root, with no category level between.
        /// </summary>
        public string OnDemandListFormsCaseViewField(string viewGuid, string sourceId)
        {
            FormsControlItem item = new FormsControlItem() { name = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.LookupTypes.Forms.ToString(), title = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.LookupTypes.Forms.ToString(), isCategory = true, isDraggable = false, componentId = 10006, defaultIsDraggable = true, defaultType = WorkflowContextBrowserItemTypes.Field, items = new VariantListCollection<FormsControlItem>() };

            try
            {
                using (SourceCode.Forms.Management.FormsManager formsManager = ServerConnectionClass.GetBaseApi<SourceCode.Forms.Management.FormsManager>())
                {
                    using (formsManager.Connection)
                    {
                        FormsControlItem subItemProperty = null;

                        // Guid.Parse throws for a malformed viewGuid, and the catch returns that
                        // as an error string.
                        using (SourceCode.Forms.Authoring.View view = new SourceCode.Forms.Authoring.View(formsManager.GetViewDefinition(Guid.Parse(viewGuid))))
                        {
                            List<string> properties = new List<string>();

                            foreach (SourceCode.Forms.Authoring.Source source in view.Sources)
                            {
                                // SourceID is compared through its string form, so sourceId must
                                // be written in that same textual form, apart from letter case.
                                if (source.SourceType == SourceCode.Forms.Authoring.ViewSourceType.SmartObject && source.SourceID.ToString().Equals(sourceId, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    foreach (SourceCode.Forms.Authoring.Field f in source.Fields)
                                    {
                                        if (!properties.Contains(f.FieldName))
                                        {
                                            // Each entry takes the field's Name as both its name
                                            // and its title.
                                            FormsControlItem newSubItemProperty = new FormsControlItem() { name = f.Name, title = f.Name };
                                            subItemProperty = newSubItemProperty;

                                            item.items.Add(subItemProperty);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            ItemProviderResult<FormsControlItem> result = new ItemProviderResult<FormsControlItem>();
            result.update = item;

            return general.SerializeObject(result);
        }

        /// <summary>
        /// Returns a flat list of control names for one view instance on a form. The form's item
        /// listing is read, each view element whose InsatnceID matches viewInstanceId (ignoring
        /// case) is selected, and that view's child items that are controls of category Control are
        /// added straight under the root.
        /// </summary>
        public string OnDemandListFormsCaseControl(string viewInstanceId, string formGuid)
        {
            FormsControlItem item = new FormsControlItem() { name = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.LookupTypes.Forms.ToString(), title = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.LookupTypes.Forms.ToString(), isCategory = true, isDraggable = false, componentId = 10006, defaultIsDraggable = true, defaultType = WorkflowContextBrowserItemTypes.Field, items = new VariantListCollection<FormsControlItem>() };

            try
            {
                using (SourceCode.Forms.Management.FormsManager formsManager = ServerConnectionClass.GetBaseApi<SourceCode.Forms.Management.FormsManager>())
                {
                    using (formsManager.Connection)
                    {
                        FormsControlItem subItemProperty = null;

                        Guid guid = Guid.Parse(formGuid);
                        SourceCode.Forms.Utilities.FormsHelper f = new SourceCode.Forms.Utilities.FormsHelper(formsManager.Connection);
                        // Requests InstanceGuid along with the two flags used for the form
                        // listing; the loop below reads each view element's InsatnceID child.
                        SourceCode.Forms.Utilities.ItemCollection items = f.GetItems(SourceCode.Forms.Utilities.TargetType.Form, guid, SourceCode.Forms.Utilities.ResultTypes.Items | SourceCode.Forms.Utilities.ResultTypes.ResultType | SourceCode.Forms.Utilities.ResultTypes.InstanceGuid);

                        // An empty listing, or one without Item/Items, returns the root with no
                        // children rather than an error.
                        if (items.Count > 0)
                        {
                            // There is a list in this form

                            XElement xlist = XElement.Parse(items.ToXml());


                            if (xlist.XPathSelectElement("Item/Items") != null)
                            {
                                // list form forms
                                foreach (XElement view in xlist.XPathSelectElement("Item/Items").Elements())
                                {
                                    // Every view whose InsatnceID matches is processed, so two
                                    // matching views add their controls one after the other; a
                                    // view element without InsatnceID makes Value throw and ends
                                    // in the catch.
                                    if (string.Compare(view.Element("InsatnceID").Value, viewInstanceId, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        // The control type explorer is fetched only once a view
                                        // matches, and again for each matching view.
                                        SourceCode.Forms.Management.ControlTypeExplorer ct = formsManager.GetControlTypes();

                                        if (view.XPathSelectElement("Items") != null)
                                        {
                                            foreach (XElement control in view.XPathSelectElement("Items").Elements())
                                            {
                                                // The null check on ItemType comes first, so
                                                // short-circuit evaluation never reads Value from a
                                                // missing attribute. An ItemType of "Control"
                                                // lowercases to "control" and passes; the
                                                // ControlType text is then looked up to check its
                                                // category.
                                                if (control.Attribute("ItemType") != null && control.Attribute("ItemType").Value.ToString().ToLower() == "control" && ct.ControlTypes[control.Element("ControlType").Value].Category == SourceCode.Forms.Management.ControlTypeCategory.Control)
                                                {
                                                    FormsControlItem newSubItemProperty = new FormsControlItem() { name = control.Element("Name").Value, title = control.Element("Name").Value };
                                                    subItemProperty = newSubItemProperty;

                                                    item.items.Add(subItemProperty);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            // As in the other methods, a successful run returns the serialized result, while a
            // caught exception has already returned the error string.
            ItemProviderResult<FormsControlItem> result = new ItemProviderResult<FormsControlItem>();
            result.update = item;

            return general.SerializeObject(result);
        }
    }
}
