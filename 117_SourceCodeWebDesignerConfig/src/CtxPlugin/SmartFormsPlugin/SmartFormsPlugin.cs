/*
 * Builds the JSON trees that a designer context browser shows for SmartForms: forms by GUID, the
 * SmartObjects behind a form's views, a SmartObject's read and list methods with their return
 * properties, a form's system values, controls and parameters, a form's view names, and a view's
 * controls, parameters and source fields. Each public method fills an item tree, opens a
 * FormsManager and/or SmartObjectClientServer connection inside nested using blocks, and hands the
 * root node as "update" to the shared serializer in the general field. Failures inside a try
 * become an error string from the exception field, so callers always get a string back unless an
 * argument check throws first.
 */
using Newtonsoft.Json;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Config.CtxPlugin.SmartFormsPlugin
{
    /// <summary>
    /// Holds no per-call state; the only fields are the serializer and error builder, which every
    /// method reuses.
    /// </summary>
    public class SmartFormsPlugin
    {
        /// <summary>
        /// Returns one "SmartForms" category with a child per distinct form GUID in formGuid, each
        /// carrying the form's name, display name and GUID; repeated GUIDs yield a single child.
        /// </summary>
        public string GetSmartObjectForms(string[] formGuid)
        {
            // Root node settings are the same across the three SmartFormsItem methods, including
            // componentId 10006 and the smartForms default type given to children.
            SmartFormsItem category = new SmartFormsItem();
            category.name = Properties.Resources.SmartForms;
            category.title = Properties.Resources.SmartForms;
            category.isCategory = true;
            category.isDraggable = false;
            category.componentId = 10006;
            category.defaultIsDraggable = true;
            category.defaultType = WorkflowContextBrowserItemTypes.smartForms;

            // update refers to the same object as category, so children added to category below
            // are what gets serialized.
            SmartFormsItem update = category;
            // Tracks GUID strings already turned into nodes; matching is exact string comparison,
            // so two spellings of one GUID (different case) both get added.
            List<string> addedFormGuids = new List<string>();

            try
            {
                // The using blocks dispose the manager and its connection in reverse order once
                // every GUID has been handled or an exception escapes.
                using (FormsManager fm = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (fm.Connection)
                    {
                        foreach(string singleFormGuid in formGuid)
                        {
                            // The definition is fetched, and the GUID parsed, before the repeat
                            // check, so a repeated GUID still costs a server call, and a malformed
                            // GUID throws FormatException that the catch turns into an error
                            // string.
                            string formDefinition = fm.GetFormDefinition(Guid.Parse(singleFormGuid));
                            if (!addedFormGuids.Contains(singleFormGuid))
                            {
                                // Form is parsed from the definition XML only to read its name,
                                // display name and GUID, then disposed.
                                using (Form form = new Form(formDefinition))
                                {
                                    var item = new SmartFormsItem();
                                    item.name = form.Name;
                                    item.title = form.DisplayName;
                                    item.formGuid = form.Guid.ToString();
                                    category.items.Add(item);
                                }
                                addedFormGuids.Add(singleFormGuid);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure discards the partly built category; the caller gets only the error
                // string, never a partial tree.
                return exception.BuildErrorFromException(ex);
            }

            // Reached only when the whole loop succeeded.
            var result = new ItemProviderResult<SmartFormsItem>();
            result.update = update;
            return general.SerializeObject(result);
        }

        /// <summary>
        /// Returns a "SmartForms" category listing every SmartObject used by any view placed on the
        /// given form, as flat children carrying name, display name and SmartObject GUID.
        /// </summary>
        public string GetSmartObjectsFromViews(string formGuid)
        {
            SmartFormsItem category = new SmartFormsItem();
            category.name = Properties.Resources.SmartForms;
            category.title = Properties.Resources.SmartForms;
            category.isCategory = true;
            category.isDraggable = false;
            category.componentId = 10006;
            category.defaultIsDraggable = true;
            category.defaultType = WorkflowContextBrowserItemTypes.smartForms;

            SmartFormsItem update = category;

            try
            {
                // The SmartObject client is fetched before the forms manager; only its connection
                // is placed in a using block here.
                SmartObjectClientServer soClient = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                using (FormsManager fm = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (fm.Connection)
                    {
                        using (soClient.Connection)
                        {
                            // FormsHelper is built over the forms manager's connection and is used
                            // only to list the views on the form.
                            FormsHelper formsHelper = new FormsHelper(fm.Connection, null);
                            
                            // Asks for the views related to the form; an empty result leaves the
                            // category with no children.
                            var list = formsHelper.GetItems(TargetType.Form, Guid.Parse(formGuid), ResultTypes.Views);

                            if (list.Count > 0)
                            {
                                // The item list is read through its XML form; views are expected
                                // as child elements of Item/Items, each with a Guid attribute.
                                XElement doc = XElement.Parse(list.ToXml());

                                // A result without an Item/Items element adds nothing and still
                                // returns the empty category.
                                if (doc.XPathSelectElement("Item/Items") != null)
                                {
                                    foreach (XElement e in doc.XPathSelectElement("Item/Items").Elements())
                                    {
                                        // A view element without a Guid attribute throws here, and
                                        // the catch turns it into an error string.
                                        var viewGuid = new Guid(e.Attribute("Guid").Value);

                                        // Views bound to no SmartObject return an empty array and
                                        // are skipped, so GetSmartObjects is only called with at
                                        // least one GUID.
                                        Guid[] smoGuids = fm.GetObjectsForView(viewGuid);

                                        if (smoGuids.Length > 0)
                                        {
                                            // Nodes are appended per view with no check for
                                            // repeats, so a SmartObject used by two views appears
                                            // twice.
                                            foreach (var smo in soClient.GetSmartObjects(smoGuids))
                                            {
                                                var subItem = new SmartFormsItem();
                                                subItem.name = smo.Name;
                                                subItem.title = smo.Metadata.DisplayName;
                                                subItem.smoGuid = smo.Guid.ToString();
                                                category.items.Add(subItem);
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

            var result = new ItemProviderResult<SmartFormsItem>();
            result.update = update;
            return general.SerializeObject(result);
        }


        /// <summary>
        /// Returns a "SmartForms" category whose children are the SmartObject's list methods
        /// followed by its read methods, each holding its return properties except File and Image
        /// ones.
        /// </summary>
        public string GetSmartObjectListReadMethodsAndReturnProperties(string smoGuid)
        {
            SmartFormsItem category = new SmartFormsItem();
            category.name = Properties.Resources.SmartForms;
            category.title = Properties.Resources.SmartForms;
            category.isCategory = true;
            category.isDraggable = false;
            category.componentId = 10006;
            category.defaultIsDraggable = true;
            category.defaultType = WorkflowContextBrowserItemTypes.smartForms;

            SmartFormsItem update = category;

            try
            {
                SmartObjectClientServer soClient = ServerConnectionClass.GetBaseApi<SmartObjectClientServer>();
                using (soClient.Connection)
                {
                    // These two variables are reused across iterations; each assignment points at
                    // a fresh node, so earlier nodes already added to the tree are unaffected.
                    SmartFormsItem methodItem = null;
                    SmartFormsItem propertyItem = null;

                    // If the SmartObject is not found (null), the method returns the bare category
                    // with no children.
                    var smartObject = soClient.GetSmartObject(Guid.Parse(smoGuid));                    

                    if (smartObject != null)
                    {
                        // List methods come first in the output, in the order the SmartObject
                        // exposes them.
                        foreach (var lm in smartObject.ListMethods)
                        {
                            var methodSubItem = new SmartFormsItem();
                            methodSubItem.name = lm.Name;
                            methodSubItem.title = lm.Metadata.DisplayName;
                            methodItem = methodSubItem;

                            foreach (var rp in lm.ReturnProperties)
                            {
                                var propertyType = rp.Type;
                                // The type name is lowercased before comparing, so File or FILE
                                // are excluded just like file; for example a list method with
                                // properties ID (Number), Photo (Image) and Name (Text) yields
                                // children ID and Name.
                                string sType = propertyType.ToString().ToLower();
                                if (sType != "file" && sType != "image") // Exclude file and image types where inline btns are not supported.
                                {
                                    var propertySubItem = new SmartFormsItem();
                                    propertySubItem.name = rp.Name;
                                    propertySubItem.title = rp.Metadata.DisplayName;
                                    propertyItem = propertySubItem;

                                    methodItem.items.Add(propertyItem);
                                }
                            }
                            // The method node is added even when every return property was
                            // filtered out, giving a method with no children.
                            category.items.Add(methodItem);
                        }

                        //Only support read as a smartobject also supports create and delete
                        foreach (var m in smartObject.Methods)
                        {
                            // Only read-typed entries of the general method list are taken;
                            // create, update, delete and other types are left out of the tree.
                            if (m.Type == MethodType.Read)
                            {
                                var readMethodSubItem = new SmartFormsItem();
                                readMethodSubItem.name = m.Name;
                                readMethodSubItem.title = m.Metadata.DisplayName;
                                // Each read method gets its own node, added once its
                                // properties have been read.
                                methodItem = readMethodSubItem;

                                foreach (var rp in m.ReturnProperties)
                                {
                                    var propertyType = rp.Type;
                                    string sType = propertyType.ToString().ToLower();
                                    if (sType != "file" && sType != "image") // Exclude file and image types where inline btns are not supported.
                                    {
                                        var propertySubItem = new SmartFormsItem();
                                        propertySubItem.name = rp.Name;
                                        propertySubItem.title = rp.Metadata.DisplayName;
                                        propertyItem = propertySubItem;

                                        methodItem.items.Add(propertyItem);
                                    }
                                }
                                // Read methods follow all list methods in the category's children.
                                category.items.Add(methodItem);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }

            var result = new ItemProviderResult<SmartFormsItem>();
            result.update = update;
            return general.SerializeObject(result);
        }


        /// <summary>
        /// Returns a "Form" tree for the named form: a fixed SystemValues branch (current date/time
        /// and current user fields), then a Controls branch of data-entry controls, then a
        /// Parameters branch, the last two only when the form has any controls or parameters.
        /// </summary>
        public string GetFormContextFields(string formName)
        {
            // This check sits outside the try, so a null, empty or whitespace name throws to the
            // caller instead of returning an error string.
            if (string.IsNullOrWhiteSpace(formName))
            {
                throw new ArgumentNullException("formName");
            }

            try
            {

                // The root is built before any server call, but if the form lookup later fails the
                // caller gets only the error string, not the system values.
                SmartFormContextItem category = new SmartFormContextItem();
                category.name = "Form";
                category.title = Properties.Resources.SmartFormContextItemForm;

                // SystemValues is always the first child of the root, ahead of Controls and
                // Parameters.
                SmartFormContextItem systemValues = new SmartFormContextItem();
                systemValues.name = "SystemValues";
                systemValues.title = Properties.Resources.SmartFormContextItemSystemValues;
                systemValues.isCategory = true;
                systemValues.isDraggable = false;
                systemValues.items = new VariantListCollection<SmartFormContextItem>();
                category.items.Add(systemValues);

                // CurrentDate is a non-draggable grouping node; only its three children carry
                // sourceID and sourceType values that identify the system variable to bind.
                SmartFormContextItem date = new SmartFormContextItem();
                date.name = "CurrentDate";
                date.title = Properties.Resources.SmartFormContextItemCurrentDate;
                date.isCategory = true;
                date.isDraggable = false;
                date.type = SmartFormContextItemTypes.Date;
                date.componentId = 10024;
                date.items = new VariantListCollection<SmartFormContextItem>();

                // lvDate refers to the same node as date, so assigning its items below replaces
                // the empty collection created just above.
                SmartFormContextItem lvDate = date;
                VariantListCollection<SmartFormContextItem> pValue = new VariantListCollection<SmartFormContextItem>();

                SmartFormContextItem currentDateTime = new SmartFormContextItem();
                currentDateTime.name = "CurrentDateaAndTime";
                currentDateTime.title = Properties.Resources.SmartFormContextItemCurrentDateAndTime;
                currentDateTime.sourceID = "CurrentDate";
                currentDateTime.sourceType = "SystemVariable";
                currentDateTime.type = SmartFormContextItemTypes.Date;
                pValue.Add(currentDateTime);

                SmartFormContextItem currentDate = new SmartFormContextItem();
                currentDate.name = "CurrentDate";
                currentDate.title = Properties.Resources.SmartFormContextItemCurrentDate;
                // The child named CurrentDate binds to CurrentDateOnly, while the parent also
                // named CurrentDate has no sourceID; sourceID, not name, is what separates
                // date-only from date-and-time.
                currentDate.sourceID = "CurrentDateOnly";
                currentDate.sourceType = "SystemVariable";
                currentDate.type = SmartFormContextItemTypes.Date;
                pValue.Add(currentDate);

                SmartFormContextItem currentTime = new SmartFormContextItem();
                currentTime.name = "CurrentTime";
                currentTime.title = Properties.Resources.SmartFormContextItemCurrentTime;
                currentTime.sourceID = "CurrentTime";
                currentTime.sourceType = "SystemVariable";
                currentTime.type = SmartFormContextItemTypes.Date;
                pValue.Add(currentTime);

                // Done before date is attached to SystemValues, though either order gives the same
                // tree since the node is shared by reference.
                lvDate.items = pValue;

                systemValues.items.Add(date);

                // Current user is a grouping node like CurrentDate, with six string children: FQN,
                // DisplayName, Name, Description, Email and Manager.
                SmartFormContextItem currentUser = new SmartFormContextItem();
                currentUser.name = "CurrentUser";
                currentUser.title = Properties.Resources.SmartFormContextItemCurrentUser;
                currentUser.isCategory = true;
                currentUser.isDraggable = false;
                currentUser.type = SmartFormContextItemTypes.String;
                currentUser.componentId = 10024;
                currentUser.items = new VariantListCollection<SmartFormContextItem>();

                SmartFormContextItem lvCurrentuser = currentUser;
                VariantListCollection<SmartFormContextItem> lpValues = new VariantListCollection<SmartFormContextItem>();

                SmartFormContextItem currentUserFQN = new SmartFormContextItem();
                currentUserFQN.name = "FQN";
                currentUserFQN.title = Properties.Resources.SmartFormContextItemFQN;
                currentUserFQN.sourceID = "CurrentUserFQN";
                currentUserFQN.sourceType = "SystemVariable";
                currentUserFQN.type = SmartFormContextItemTypes.String;
                lpValues.Add(currentUserFQN);

                SmartFormContextItem currentUserDisplayName = new SmartFormContextItem();
                currentUserDisplayName.name = "DisplayName";
                currentUserDisplayName.title = Properties.Resources.SmartFormContextItemDisplayName;
                currentUserDisplayName.sourceID = "CurrentUserDisplayName";
                currentUserDisplayName.sourceType = "SystemVariable";
                currentUserDisplayName.type = SmartFormContextItemTypes.String;
                lpValues.Add(currentUserDisplayName);

                SmartFormContextItem currentUserName = new SmartFormContextItem();
                currentUserName.name = "Name";
                currentUserName.title = Properties.Resources.SmartFormContextItemName;
                currentUserName.sourceID = "CurrentUserName";
                currentUserName.sourceType = "SystemVariable";
                currentUserName.type = SmartFormContextItemTypes.String;
                lpValues.Add(currentUserName);

                SmartFormContextItem currentUserDesc = new SmartFormContextItem();
                currentUserDesc.name = "Description";
                currentUserDesc.title = Properties.Resources.SmartFormContextItemDescription;
                currentUserDesc.sourceID = "CurrentUserDescription";
                currentUserDesc.sourceType = "SystemVariable";
                currentUserDesc.type = SmartFormContextItemTypes.String;
                lpValues.Add(currentUserDesc);

                SmartFormContextItem currentUserEmail = new SmartFormContextItem();
                currentUserEmail.name = "Email";
                currentUserEmail.title = Properties.Resources.SmartFormContextItemEmail;
                currentUserEmail.sourceID = "CurrentUserEmail";
                currentUserEmail.sourceType = "SystemVariable";
                currentUserEmail.type = SmartFormContextItemTypes.String;
                lpValues.Add(currentUserEmail);

                SmartFormContextItem currentUserManagerID = new SmartFormContextItem();
                currentUserManagerID.name = "Manager";
                currentUserManagerID.title = Properties.Resources.SmartFormContextItemManager;
                currentUserManagerID.sourceID = "CurrentUserManagerID";
                currentUserManagerID.sourceType = "SystemVariable";
                currentUserManagerID.type = SmartFormContextItemTypes.String;
                lpValues.Add(currentUserManagerID);

                lvCurrentuser.items = lpValues;

                systemValues.items.Add(currentUser);

                // Only this part talks to the server; everything above is fixed data.
                using (FormsManager fm = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (fm.Connection)
                    {
                        // The form is looked up by name here, unlike the GUID lookups in the
                        // SmartFormsItem methods.
                        string formDefinition = fm.GetFormDefinition(formName);

                        // An empty definition is raised as a plain Exception so the catch below
                        // reports it as an error string.
                        if (string.IsNullOrWhiteSpace(formDefinition))
                        {
                            throw new Exception("The form definition is empty.");
                        }

                        // Control types are loaded once so each control's category can be looked
                        // up by its type name.
                        ControlTypeExplorer cte = fm.GetControlTypes();
                        using (Form form = new Form(formDefinition))
                        {
                            ControlCollection cc = form.Controls;

                            // The Controls branch is added whenever the form has controls, even if
                            // none is data-entry, so it can be empty.
                            if (cc.Count > 0)
                            {
                                var controlsCategory = new SmartFormContextItem();
                                controlsCategory.name = "Controls";
                                controlsCategory.title = Properties.Resources.SmartFormContextItemControls;
                                controlsCategory.isCategory = true;
                                controlsCategory.isDraggable = false;
                                controlsCategory.componentId = 10010;
                                controlsCategory.items = new VariantListCollection<SmartFormContextItem>();

                                var lv = controlsCategory;
                                foreach (Control c in cc)
                                {
                                    // Indexed by the control's type name; a control whose type is
                                    // not in the explorer's collection would stop the whole call
                                    // with an error string.
                                    ControlType ct = cte.ControlTypes[c.Type];

                                    // Only data-entry controls become nodes; buttons, labels and
                                    // other categories are skipped, and the control's name serves
                                    // as both name and title.
                                    if (ct.Category == ControlTypeCategory.DataEntry)
                                    {
                                        var item = new SmartFormContextItem();
                                        item.name = c.Name;
                                        item.title = c.Name;
                                        item.controlType = c.Type;
                                        lv.items.Add(item);
                                    }
                                }
                                // Controls is added after SystemValues and before Parameters.
                                category.items.Add(lv);
                            }

                            
                            // Parameters are listed with their data type so the browser can show
                            // what each one holds.
                            FormParameterCollection pc = form.Parameters;
                            if (pc.Count > 0)
                            {
                                var parametersCategory = new SmartFormContextItem();
                                parametersCategory.name = "Parameters";
                                parametersCategory.title = Properties.Resources.SmartFormContextItemParameters;
                                parametersCategory.isCategory = true;
                                parametersCategory.isDraggable = false;
                                parametersCategory.componentId = 10023;
                                parametersCategory.items = new VariantListCollection<SmartFormContextItem>();

                                var lv = parametersCategory;
                                foreach(FormParameter p in pc)
                                {
                                    var lpValue = lv.items;

                                    SmartFormContextItem lvValue = new SmartFormContextItem();
                                    lvValue.name = p.Name;
                                    lvValue.title = p.Name;
                                    // The parameter's data type is copied as the node type.
                                    lvValue.type = p.DataType;

                                    lpValue.Add(lvValue);
                                }
                                category.items.Add(lv);
                            }
                        }
                    }
                }

                // Serialization happens inside the try, so a serialization failure is also
                // returned as an error string.
                var result = new ItemProviderResult<SmartFormContextItem>();
                result.update = category;
                return general.SerializeObject(result);
            }
            catch (Exception ex)
            {
               // Covers lookup, parsing and serialization failures; argument validation above is
               // not covered.
               return exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Returns a "Views" category with one non-draggable child per view on the form identified
        /// by guid, each holding only the view name and the ViewNames type.
        /// </summary>
        public string GetViewNames(string guid)
        {
            // Only null or empty is rejected here; a whitespace string passes and then fails in
            // Guid.Parse inside the try, so for example "  " produces an error string rather than
            // an exception.
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentNullException("guid");
            }

            try
            {
                SmartFormContextItem viewsCategory = new SmartFormContextItem();
                viewsCategory.name = "Views";
                viewsCategory.title = Properties.Resources.SmartFormContextItemViews;
                viewsCategory.items = new VariantListCollection<SmartFormContextItem>();
                var category = viewsCategory;

                using (FormsManager fm = ServerConnectionClass.GetBaseApi<FormsManager>())
                {
                    using (fm.Connection)
                    {
                        // A null explorer or an empty view collection both leave the Views
                        // category with no children.
                        ViewExplorer explorer = fm.GetViewsForForm(Guid.Parse(guid));
                        if (explorer != null)
                        {
                            ViewInfoCollection infoCollection = explorer.Views;
                            if (infoCollection.Count > 0)
                            {
                                foreach (ViewInfo info in infoCollection)
                                {
                                    var lv = category.items;

                                    // Children get no title or view GUID, only the name.
                                    var lvValue = new SmartFormContextItem();
                                    lvValue.name = info.Name;
                                    lvValue.type = SmartFormContextItemTypes.ViewNames;
                                    lvValue.isCategory = true;
                                    lvValue.isDraggable = false;

                                    lv.Add(lvValue);
                                }
                            }
                        }
                    }
                }

                // category is the Views node itself, so the serialized update is the list of
                // views.
                var result = new ItemProviderResult<SmartFormContextItem>();
                result.update = category;
                return general.SerializeObject(result);
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Takes a JSON-serialized context item naming a view by its viewGuid and returns a
        /// "ViewsDrillDown" node with the view's data-entry Controls, its Parameters and its data
        /// Source fields, each branch present only when non-empty or non-null.
        /// </summary>
        public string GetViewContextFields(string sourceItem)
        {
            // Runs outside the try, so a blank argument throws to the caller rather than returning
            // an error string.
            if (string.IsNullOrWhiteSpace(sourceItem))
            {
                throw new ArgumentNullException("guid");
            }

            try
            {
                // Malformed JSON throws inside the try and comes back as an error string; the item
                // must carry a viewGuid that Guid.Parse accepts.
                var viewItem = JsonConvert.DeserializeObject<SmartFormContextItem>(sourceItem);

                SmartFormContextItem category = null;

                // If deserialization yields null (for example the JSON text null), category stays
                // null and the result is serialized with a null update.
                if (viewItem != null)
                {
                    category = new SmartFormContextItem();
                    category.name = "ViewsDrillDown";


                    using (FormsManager fm = ServerConnectionClass.GetBaseApi<FormsManager>())
                    {
                        using (fm.Connection)
                        {

                            // A missing or unparsable viewGuid throws here and is reported through
                            // the catch.
                            string viewDefinition = fm.GetViewDefinition(Guid.Parse(viewItem.viewGuid));

                            if (string.IsNullOrWhiteSpace(viewDefinition))
                            {
                                throw new Exception("The view definition is empty.");
                            }

                            ControlTypeExplorer cte = fm.GetControlTypes();
                            // The view definition is parsed once and used for all three sections
                            // below, in the order Controls, Parameters, Source.
                            using (View view = new View(viewDefinition))
                            {
                                #region Build View Controls
                                ControlCollection cc = view.Controls;

                                // As in GetFormContextFields, the Controls branch appears whenever
                                // the view has controls, even if none of them is data-entry.
                                if (cc.Count > 0)
                                {
                                    var controlsCategory = new SmartFormContextItem();
                                    controlsCategory.name = "Controls";
                                    controlsCategory.title = Properties.Resources.SmartFormContextItemControls;
                                    controlsCategory.isCategory = true;
                                    controlsCategory.isDraggable = false;
                                    controlsCategory.componentId = 10010;
                                    controlsCategory.items = new VariantListCollection<SmartFormContextItem>();

                                    var lv = controlsCategory;
                                    foreach (Control c in cc)
                                    {
                                        ControlType ct = cte.ControlTypes[c.Type];

                                        if (ct.Category == ControlTypeCategory.DataEntry)
                                        {
                                            var item = new SmartFormContextItem();
                                            item.name = c.Name;
                                            item.title = c.Name;
                                            item.controlType = c.Type;
                                            lv.items.Add(item);
                                        }
                                    }
                                    category.items.Add(lv);
                                }     
                                
                                #endregion

                                #region Build Parameters
                                // View parameters are listed by name with their data type, as form
                                // parameters are.
                                ViewParameterCollection pc = view.Parameters;
                                if (pc.Count > 0)
                                {
                                    var parametersCategory = new SmartFormContextItem();
                                    parametersCategory.name = "Parameters";
                                    parametersCategory.title = Properties.Resources.SmartFormContextItemParameters;
                                    parametersCategory.isDraggable = false;
                                    parametersCategory.isCategory = true;
                                    parametersCategory.componentId = 10023;
                                    parametersCategory.items = new VariantListCollection<SmartFormContextItem>();

                                    var lv = parametersCategory;
                                    foreach (ViewParameter p in pc)
                                    {
                                        var lpValue = lv.items;

                                        SmartFormContextItem lvValue = new SmartFormContextItem();
                                        lvValue.name = p.Name;
                                        lvValue.title = p.Name;
                                        lvValue.type = p.DataType;

                                        lpValue.Add(lvValue);
                                    }
                                    category.items.Add(lv);
                                }    
                                #endregion

                                #region Build Source
                                // The source branch is named and titled after the source itself,
                                // so its label varies per view; it is omitted when the view has no
                                // source.
                                Source source = view.Source;
                                if (source != null)
                                {
                                    var sourceCategory = new SmartFormContextItem();
                                    sourceCategory.name = source.Name;
                                    sourceCategory.title = source.Name;
                                    sourceCategory.componentId = 10005;
                                    sourceCategory.isCategory = true;
                                    sourceCategory.isDraggable = false;
                                    sourceCategory.items = new VariantListCollection<SmartFormContextItem>();

                                    var lv = sourceCategory;
                                    // Each source field becomes a leaf typed with the field's data
                                    // type; a source with no fields still adds an empty branch.
                                    foreach (Field field in source.Fields)
                                    {
                                        var lvValue = lv.items;

                                        SmartFormContextItem lvItems = new SmartFormContextItem();
                                        lvItems.name = field.Name;
                                        lvItems.title = field.Name;
                                        lvItems.type = field.DataType;
                                        lvValue.Add(lvItems);
                                    }
                                    category.items.Add(lv);
                                }
                                #endregion
                            }
                        }
                    }
                }


                // Serializes the drill-down node, or null when the input item was null.
                var result = new ItemProviderResult<SmartFormContextItem>();
                result.update = category;
                return general.SerializeObject(result);
            }
            catch (Exception ex)
            {
                return exception.BuildErrorFromException(ex);
            }
        }

        /// <summary>
        /// Shared serializer that turns each result wrapper into the returned JSON string.
        /// </summary>
        private CtxPluginGeneral general = new CtxPluginGeneral();
        /// <summary>
        /// Shared builder that converts a caught exception into the error string returned instead
        /// of a tree.
        /// </summary>
        private CtxPluginException exception = new CtxPluginException();
    }
}
