/*
 * Serves designer requests from the AJAXCall handler to delete, check in, check out, undo
 * check-outs of and move forms, views, style profiles, categories and workflows. Each entry point
 * takes either a dictionary keyed by a tuple, whose first item is an id string and whose value is
 * a lower-case type name, or a ContextCollection. It calls FormsManager, FormsAnalyzer or
 * CategoryClient and returns an XML string for the client. Check-in adds to the selection and
 * commits only when its gate conditions pass; otherwise it explains each failed gate in
 * ErrorMessage elements. Moving tests every permission before it moves anything. Output goes
 * through XmlHelper.CreateXmlWriter into a StringBuilder that is read only after the using block
 * has disposed the writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Forms.Utilities;
using RenderUtilities = SourceCode.Forms.Utilities.Rendering;
using FormUtilities = SourceCode.Forms.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.AppFramework;

#pragma warning disable 618

namespace SourceCode.Forms.AppStudio
{
    public partial class AJAXCall : IHttpHandler
    {
        #region Delete Association methods

        /// <summary>
        /// Gets the message to be displayed when a checked in form or view is deleted.
        /// </summary>
        /// <param name="objects">Dictionary of the objects (namely forms, workflows and views) selected for deletion</param>
        /// <returns>Message to be displayed..</returns>
        private string ValidateDeleteObjects(Dictionary<Tuple<string, string, bool>, string> objects)
        {
            // Maps each form or view, keyed by its id string and item type, to the names of the
            // workflows that depend on it. Only items with at least one such workflow are added.
            // Whether this map is empty decides between a plain confirmation and a warning that
            // lists the dependants.
            Dictionary<KeyValuePair<string, FormUtilities.ItemType>, Dictionary<string, FormUtilities.ItemType>> associations = new Dictionary<KeyValuePair<string, FormUtilities.ItemType>, Dictionary<string, FormUtilities.ItemType>>();
            foreach (KeyValuePair<Tuple<string, string, bool>, string> o in objects)
            {
                // Stays Unknown for style profiles, links, any other type, and for forms or views
                // that no longer exist, so those entries never produce associations.
                FormUtilities.ItemType parentalItemType = FormUtilities.ItemType.Unknown;
                Dictionary<string, FormUtilities.ItemType> contxts = new Dictionary<string, FormUtilities.ItemType>();

                switch (o.Value)
                {
                    case "form":
                        // Guid.Parse throws a FormatException when Item1 is not a Guid string, so
                        // "form" and "view" entries must carry a Guid in Item1.
                        Guid guidFormCheck = Guid.Parse(o.Key.Item1);
                        if (FormsManager.CheckFormExists(guidFormCheck) == true)
                        {
                            parentalItemType = FormUtilities.ItemType.SmartForm;
                            List<string> workflows = FormsManager.GetProcessesForForm(guidFormCheck).ToList();
                            foreach (string wf in workflows)
                            {
                                // Workflows are tagged ItemType.Method, the only child type the
                                // HTML builder below renders. Dictionary.Add throws on a repeated
                                // key, so each returned workflow name must be distinct.
                                contxts.Add(wf, FormUtilities.ItemType.Method);
                            }
                        }
                        break;
                    case "view":
                        Guid guidViewCheck = Guid.Parse(o.Key.Item1);
                        if (FormsManager.CheckViewExists(guidViewCheck) == true)
                        {
                            parentalItemType = FormUtilities.ItemType.SmartView;
                            var workflows = FormsManager.GetProcessesForView(guidViewCheck).ToList();
                            foreach (var wf in workflows)
                            {
                                contxts.Add(wf, FormUtilities.ItemType.Method);
                            }
                        }
                        break;
                    default:
                        break;
                }

                //Dependants! Only get dependants for a form or view (not style profile or HyperLink)!
                if (parentalItemType != FormUtilities.ItemType.Unknown && contxts.Count > 0)
                {
                    // The key pairs the id with SmartForm or SmartView. The rendering switch below
                    // relies on those being the only parent types stored here.
                    associations.Add(new KeyValuePair<string, FormUtilities.ItemType>(o.Key.Item1, parentalItemType), contxts);
                }
            }

            //Get the default generic object 'name' to be used in the deletion confirmation or error
            List<string> deleteTypes = objects.Select(s => s.Value).Distinct().ToList();
            string deleteObjectName;
            // A single distinct type name becomes the noun. For example, two forms give "form",
            // while a form plus a view give "multitypes".
            if (deleteTypes.Count == 1)
            {
                deleteObjectName = deleteTypes.First();
            }
            else
            {
                deleteObjectName = "multitypes";
            }

            //Format for display, if a specific item (eg. Form, View, StyleProfile, HyperLink) then replace with object specific text - 'form','view' etc
            switch (deleteObjectName)
            {
                case "form":
                    // Singular or plural follows the total number of selected objects. For
                    // example, three forms give SmartFormPlural.
                    deleteObjectName = objects.Count == 1 ? Resources.ObjectNames.SmartFormSingular : Resources.ObjectNames.SmartFormPlural;
                    break;
                case "view":
                    deleteObjectName = objects.Count == 1 ? Resources.ObjectNames.SmartViewSingular : Resources.ObjectNames.SmartViewPlural;
                    break;
                case "styleprofile":
                    deleteObjectName = objects.Count == 1 ? Resources.ObjectNames.StyleProfileSingular : Resources.ObjectNames.StyleProfilePlural;
                    break;
                case "link":
                    deleteObjectName = objects.Count == 1 ? Resources.ObjectNames.HyperLinkSingular : Resources.ObjectNames.HyperLinkPlural;
                    break;
                case "multitypes":
                default:
                    // Mixed selections, and types such as "category" or "workflow", get the
                    // generic item wording, lower-cased before it is formatted into the message.
                    deleteObjectName = (objects.Count == 1 ? Resources.ObjectNames.ItemSingular : Resources.ObjectNames.ItemsPlural).ToLower();
                    break;
            }

            StringBuilder resultBuilder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(resultBuilder))
            {
                // The result element carries type, header and message attributes. The warning form
                // adds extendedmessagetype and details.
                writer.WriteStartElement("result");

                // No selected form or view has a dependent workflow, so only a confirmation is
                // returned, with the noun formatted into ObjectDeletionConfirmationText.
                if (associations.Count == 0)
                {
                    writer.WriteAttributeString("type", "confirmation");
                    writer.WriteAttributeString("header", Resources.MessageBox.Confirmation);
                    writer.WriteAttributeString("message", string.Format(Resources.AppStudio.ObjectDeletionConfirmationText, deleteObjectName));
                }
                else
                {
                    // Collects an HTML fragment: a heading, then a list with one entry per form or
                    // view and nested entries for its workflows. It is written as an attribute
                    // value, so the XmlWriter escapes the markup inside the XML.
                    string tooltipString = "";
                    writer.WriteAttributeString("type", "extendedmessage");
                    writer.WriteAttributeString("header", Resources.MessageBox.Warning);
                    // Singular or plural wording follows the total selection count, not the number
                    // of items that have dependants.
                    if (objects.Count == 1)
                    {
                        writer.WriteAttributeString("message", string.Format(Resources.AppStudio.WorkflowDeletionDepWarningTextSingular, deleteObjectName));
                        tooltipString += string.Format("{0}<br>", string.Format(Resources.AppStudio.ObjectDependancyHeadingSingular, deleteObjectName));
                    }
                    else
                    {
                        writer.WriteAttributeString("message", string.Format(Resources.AppStudio.WorkflowDeletionDepWarningTextPlural, deleteObjectName));
                        tooltipString += string.Format("{0}<br>", string.Format(Resources.AppStudio.ObjectDependancyHeadingPlural, deleteObjectName));
                    }
                    writer.WriteAttributeString("extendedmessagetype", "warning");
                    tooltipString += "<ul>";
                    foreach (KeyValuePair<KeyValuePair<string, FormUtilities.ItemType>, Dictionary<string, FormUtilities.ItemType>> category in associations)
                    {
                        // The placeholders are {0} for the CSS class, {1} for the HTML-encoded
                        // display name and {2} for the title tooltip. Because associations only
                        // holds SmartForm or SmartView keys, one of the two cases below always
                        // fills the template.
                        string parentHtml = "<li class=\"{0} children open\"><a class=\"{0}\" title=\"{2}\">{1}</a><ul>";

                        switch (category.Key.Value)
                        {
                            case FormUtilities.ItemType.SmartForm:
                                // Loads the form again by its id to get the display name, system
                                // name and description for the entry.
                                var formInfo = FormsManager.GetForm(Guid.Parse(category.Key.Key));
                                parentHtml = string.Format(parentHtml, "form", HttpUtility.HtmlEncode(formInfo.DisplayName), getFormattedTooltipTextForItemName(Resources.AppStudio.SystemName, formInfo.Name, formInfo.Description));
                                break;
                            case FormUtilities.ItemType.SmartView:
                                var viewInfo = FormsManager.GetView(Guid.Parse(category.Key.Key));
                                parentHtml = string.Format(parentHtml, "view", HttpUtility.HtmlEncode(viewInfo.DisplayName), getFormattedTooltipTextForItemName(Resources.AppStudio.SystemName, viewInfo.Name, viewInfo.Description));
                                break;
                            default:
                                break;

                        }

                        tooltipString += parentHtml;

                        foreach (KeyValuePair<string, FormUtilities.ItemType> item in category.Value)
                        {
                            string childHtml = "<li class=\"{0}\"><a class=\"{0}\" title=\"{2}\">{1}</a></li>";
                            switch (item.Value)
                            {
                                case FormUtilities.ItemType.Method:
                                    // Shows only the text after the last backslash. For example,
                                    // "Folder\Approval" is displayed as "Approval", while the full
                                    // name goes into the tooltip. When there is no backslash,
                                    // LastIndexOf returns -1, and -1 + 1 = 0 keeps the whole name.
                                    childHtml = string.Format(childHtml, "workflow", HttpUtility.HtmlEncode(item.Key.Substring(item.Key.LastIndexOf("\\") + 1)), getFormattedTooltipTextForItemName(Resources.AppStudio.FullyQualifiedName, item.Key, ""));
                                    break;
                                default:
                                    break;
                            }
                            tooltipString += childHtml;
                        }
                        tooltipString += "</ul></li>";
                    }
                    // Closes the outer list that was opened before the loop.
                    writer.WriteAttributeString("details", tooltipString + "</ul>");
                }
                writer.WriteEndElement();
            }
            return resultBuilder.ToString();
        }

        #endregion

        #region Checking Constructs

        /// <summary>
        /// Checks check-in constructs in or out
        /// </summary>
        /// <param name="objects">Object to be checked in</param>
        /// <param name="analysisOnCheckin">Check if the analysis on checkin is enabled or not from the system settings</param>
        /// <param name="overrideChecks">Override checks and publish the objecs just like the way VS works in other environments</param>
        /// <param name="allowCheckInWithDependencyErrors">Check if the objects have to be checked in with errors</param>
        /// <returns>Error if any occured. Or it will save the object and return a success message.</returns>
        internal string CheckInObjects(Dictionary<Tuple<string, string, bool>, string> objects, bool overrideChecks = false, bool analysisOnCheckin = true, bool allowCheckInWithDependencyErrors = false)
        {
            // contexts keeps the user's original selection. checkedInContexts starts as a copy and
            // grows with related child objects, and it is the set that is analysed and committed.
            var contexts = ConvertToContextCollection(objects);
            // Dependency errors can be accepted only when analysis actually runs. With
            // analysisOnCheckin false, this flag is forced to false.
            allowCheckInWithDependencyErrors = allowCheckInWithDependencyErrors && analysisOnCheckin;
            ContextCollection checkedInContexts = new ContextCollection();
            checkedInContexts.AddRange(contexts);

            // Checking and Updating Check in status for Style profiles in forms.
            var styleProfileGuids = checkedInContexts.Where(c => c.ContextType == ContextType.StyleProfile).Select(c => c.Guid).ToList();
            FormsManager.GetStyleProfiles(styleProfileGuids);
            // Style profile checking ends here

            var formGuids = checkedInContexts.Where(c => c.ContextType == ContextType.Form).Select(c => c.Guid).ToList();

            // True only when none of the selected forms has RenderVersion 2. One such form makes
            // it false, which blocks a non-override check-in and adds a "customcodes" warning.
            bool allFormsAreTouchDevice = FormsManager.GetForms(formGuids).Forms.Where(c => c.RenderVersion == 2).ToList().Count == 0;

            // Only when forms are selected: the views the current user has checked out for those
            // forms, and the style profile contexts returned for them, are added so they are
            // checked in together.
            if (formGuids.Count > 0)
            {
                foreach (var viewContext in GetFormViewContextsForCurrentUser(formGuids))
                {
                    // Contains is tested by Guid, so a view the user already selected is not added
                    // twice.
                    if (!checkedInContexts.Contains(viewContext.Guid))
                        checkedInContexts.Add(viewContext);
                }

                foreach (var viewContext in GetFormStyleProfileContextsForCurrentUser(formGuids?.ToArray()))
                {
                    if (!checkedInContexts.Contains(viewContext.Guid))
                        checkedInContexts.Add(viewContext);
                }
            }

            // Computed after the expansion, so views pulled in through their forms are included in
            // the RenderVersion test below.
            var viewGuids = checkedInContexts.Where(c => c.ContextType == ContextType.View).Select(c => c.Guid).ToList();

            SourceCode.Forms.Management.ViewExplorer viewExplorer = FormsManager.GetViews(viewGuids);
            // Views with RenderVersion 2 also clear the flag, even when only their form was
            // selected.
            allFormsAreTouchDevice = allFormsAreTouchDevice && viewExplorer.Views.Where(c => c.RenderVersion == 2).ToList().Count == 0;

            // If user tries to publish a checked out form while children such as views and style profiles 
            // are checked out user must be prompted with an user consent before doing so.
            FormUtilities.Design.ReferenceCollection childObjectCheckedIn = FindCheckedoutObjectsBelongToTheForms(contexts);
            // Starts empty so the count checks below still work when analysis is skipped.
            FormUtilities.Design.ReferenceCollection dependencyErrors = new FormUtilities.Design.ReferenceCollection();
            // Analysis covers the expanded set, so errors in child views are reported too.
            if (analysisOnCheckin && checkedInContexts.Count > 0)
            {
                dependencyErrors = FormsAnalyzer.Analyze(checkedInContexts);
            }

            var success = false;
            if (checkedInContexts.Count > 0)
            {
                // Normal path: success needs no checked-out child objects, no RenderVersion 2 form
                // or view, and no dependency errors.
                if ((!overrideChecks) && childObjectCheckedIn.Count == 0 && allFormsAreTouchDevice && dependencyErrors.Count == 0)
                {
                    success = true;
                }
                else if (overrideChecks && (dependencyErrors.Count == 0 || (dependencyErrors.Count > 0 && allowCheckInWithDependencyErrors)))
                {
                    // Override path: child objects and render version are ignored, and dependency
                    // errors pass only when allowed. For example, overrideChecks true, two errors
                    // and allow false leave success false.
                    success = true;
                }

                if (success)
                {
                    // The whole expanded set is checked in through a single call. When any gate
                    // fails, nothing is checked in.
                    FormsManager.CheckInContexts(checkedInContexts);
                }
            }

            StringBuilder resultBuilder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(resultBuilder))
            {
                writer.WriteStartElement("Result");
                if (success)
                {
                    writer.WriteAttributeString("type", "success");
                    // Lists every committed context, including the views and style profiles added
                    // through their forms, so the client can refresh them all.
                    foreach (var context in checkedInContexts)
                    {
                        writer.WriteStartElement("Item");
                        writer.WriteAttributeString("type", context.ContextType.ToString().ToLowerInvariant());
                        writer.WriteAttributeString("guid", context.Guid.ToString());
                        writer.WriteEndElement();
                    }
                }
                else
                {
                    writer.WriteAttributeString("type", "error");

                    // Write the messages related to constructs and child objects and dependency errors
                    if (!overrideChecks)
                    {
                        // These warnings are written only without override, matching the gate,
                        // which ignores them when overriding.
                        if (childObjectCheckedIn.Count > 0)
                        {
                            writer.WriteStartElement("ErrorMessage");
                            writer.WriteAttributeString("type", "warning");
                            writer.WriteAttributeString("validationtype", "associateditems");
                            writer.WriteElementString("Header", _resourceProvider.GetGlobalResourceValue<string>("MessageBox", "Warning"));
                            writer.WriteElementString("OverrideLabel", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "CheckInCheckedOutFormChildren"));
                            if (contexts.Count == 1)
                            {
                                // With a single selected item, the message names the first
                                // checked-out child object that was found.
                                writer.WriteElementString("Message", string.Format(_resourceProvider.GetGlobalResourceValue<string>("AppStudio", "FormCheckInConfirmationText"), childObjectCheckedIn[0].DisplayName));
                            }
                            else
                            {
                                writer.WriteElementString("Message", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "FormsCheckInConfirmationText"));
                            }
                            writer.WriteStartElement("Details");
                            // WriteRaw inserts the ToXml output unescaped, so it has to be
                            // well-formed XML for the result to stay valid.
                            writer.WriteRaw(childObjectCheckedIn.ToXml());
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }

                        if (!allFormsAreTouchDevice)
                        {
                            writer.WriteStartElement("ErrorMessage");
                            writer.WriteAttributeString("type", "warning");
                            writer.WriteAttributeString("validationtype", "customcodes");
                            writer.WriteEndElement();
                        }
                    }

                    // Dependency errors are reported with or without override. Their severity is
                    // "warning" when the user may accept them, otherwise "error".
                    if (dependencyErrors.Count > 0)
                    {
                        writer.WriteStartElement("ErrorMessage");
                        writer.WriteAttributeString("type", allowCheckInWithDependencyErrors ? "warning" : "error");
                        writer.WriteAttributeString("validationtype", "dependencyerrors");
                        writer.WriteElementString("Header", allowCheckInWithDependencyErrors ? _resourceProvider.GetGlobalResourceValue<string>("MessageBox", "Warning") : _resourceProvider.GetGlobalResourceValue<string>("MessageBox", "Error"));
                        if (allowCheckInWithDependencyErrors) { writer.WriteElementString("OverrideLabel", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "IgnoreAnalysisOnCheckinErrors")); }
                        // Counts the expanded set. With exactly one context, the message names the
                        // first error. A context that is neither a form nor a view writes no
                        // Message element, and no Details are written in this branch.
                        if (checkedInContexts.Count == 1)
                        {
                            switch (checkedInContexts[0].ContextType)
                            {
                                case ContextType.Form:
                                    writer.WriteElementString("Message", string.Format(_resourceProvider.GetGlobalResourceValue<string>("AppStudio", "FormAnalysisOnCheckinErrorText"), dependencyErrors[0].DisplayName));
                                    break;
                                case ContextType.View:
                                    writer.WriteElementString("Message", string.Format(_resourceProvider.GetGlobalResourceValue<string>("AppStudio", "ViewAnalysisOnCheckinErrorText"), dependencyErrors[0].DisplayName));
                                    break;
                            }
                        }
                        else
                        {
                            writer.WriteElementString("Message", _resourceProvider.GetGlobalResourceValue<string>("AppStudio", "ItemsAnalysisOnCheckinErrorText"));
                            writer.WriteStartElement("Details");
                            writer.WriteRaw(dependencyErrors.ToXml());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            return resultBuilder.ToString();
        }

        #endregion

        #region Check Out Constructs and Undo Checkouts

        /// <summary>
        /// Checkout objects
        /// </summary>
        /// <param name="objects">objects to be checked out.</param>
        /// <returns>List of checked out objects</returns>
        public string CheckOutObjects(ContextCollection objects)
        {
            // Splits the selection by type. Contexts of other types are not passed to any
            // check-out call but still appear in the result.
            var viewGuids = objects.Where(o => o.ContextType == ContextType.View).Select(o => o.Guid).ToList();
            var formGuids = objects.Where(o => o.ContextType == ContextType.Form).Select(o => o.Guid).ToList();
            var styleGuids = objects.Where(o => o.ContextType == ContextType.StyleProfile).Select(o => o.Guid).ToList();

            if (viewGuids.Count > 0)
                CheckOutSmartViews(viewGuids);
            // Views, forms and style profiles are each handled by their own call, and only when
            // that type is present in the selection.
            if (formGuids.Count > 0)
                CheckOutSmartForms(formGuids);
            if (styleGuids.Count > 0)
                CheckOutStyleProfiles(styleGuids);

            StringBuilder resultBuilder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(resultBuilder))
            {
                writer.WriteStartElement("Result");
                // The result reports success and echoes every input context once the check-out
                // calls return. Errors from those calls propagate as exceptions instead of an
                // error result.
                writer.WriteAttributeString("type", "success");
                foreach (var context in objects)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("type", context.ContextType.ToString().ToLowerInvariant());
                    writer.WriteAttributeString("guid", context.Guid.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return resultBuilder.ToString();
        }

        /// <summary>
        /// Undo check out objects
        /// </summary>
        /// <param name="objects">objects to be undo checkedout.</param>
        /// <returns>List of checked out objects</returns>
        public string UndoCheckOutObjects(ContextCollection objects)
        {
            // Same split as check-out: each type's undo call runs only when that type is present.
            var viewGuids = objects.Where(o => o.ContextType == ContextType.View).Select(o => o.Guid).ToList();
            var formGuids = objects.Where(o => o.ContextType == ContextType.Form).Select(o => o.Guid).ToList();
            var styleGuids = objects.Where(o => o.ContextType == ContextType.StyleProfile).Select(o => o.Guid).ToList();

            if (viewGuids.Count > 0)
                UndoCheckOutSmartViews(viewGuids);
            if (formGuids.Count > 0)
                UndoCheckOutSmartForms(formGuids);
            if (styleGuids.Count > 0)
                UndoCheckOutStyleProfiles(styleGuids);

            StringBuilder resultBuilder = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(resultBuilder))
            {
                writer.WriteStartElement("Result");
                // Every input context is echoed back as undone once the calls return without
                // throwing.
                writer.WriteAttributeString("type", "success");
                foreach (var context in objects)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("type", context.ContextType.ToString().ToLowerInvariant());
                    writer.WriteAttributeString("guid", context.Guid.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return resultBuilder.ToString();
        }

        #endregion

        #region Move Methods

        /// <summary>
        /// Moves the given objects and assigns them to the selected category
        /// </summary>
        /// <param name="objects">Object(s) to be moved to the associated category.</param>
        /// <param name="catid">Category id of the category to which the objects should be moved.</param>
        /// <returns>A message upon success or error</returns>
        private string MoveObjects(Dictionary<Tuple<string, string, bool>, string> objects, int catid)
        {
            // True when any selected entry is not a category. It is passed to GetCategoryManager,
            // and the non-category branch below searches each category's DataList for the selected
            // items.
            bool needItems = objects.Any(o => o.Value.ToLower() != "category");
            var categoryManager = CategoryClient.GetCategoryManager(1, needItems, true);
            var target = categoryManager.Categories.GetCategoryById(catid);

            //Check Permissions
            //See if the user has create rights on the target category
            if ((target.ObjectRights & (long)SourceCode.Authorization.Interfaces.GeneralRights.CreateChild) <= 0)
            {
                // ObjectRights is a bit mask. A target without the CreateChild bit rejects the
                // whole move before any item is examined.
                throw new SourceCode.Authorization.Interfaces.UnauthorizedActionException(IdentityReference.ID, IdentityReference.FullyQualifiedName.FQN, SourceCode.Authorization.Interfaces.GeneralRights.CreateChild, target.Metadata.DisplayName, SourceCode.Categories.Client.CategoryServer.dataType.Category.ToString());
            }

            //See if the user has write rights on the associated items
            SourceCode.Authorization.Interfaces.GeneralRights rights = SourceCode.Authorization.Interfaces.GeneralRights.None;
            // rights stays None until the first failing check records the missing right, the
            // item's name and its type. It is then thrown as one exception after the loop.
            string itemName = null;
            SourceCode.Categories.Client.CategoryServer.dataType type = SourceCode.Categories.Client.CategoryServer.dataType.Category;
            string itemType = type.ToString();
            foreach (var kvp in objects)
            {
                if (kvp.Value.ToLower() == "category")
                {
                    // Moving a category into itself or into one of its descendants returns an
                    // error string instead of throwing. For example, moving category 5 to 5, or to
                    // a child of 5, is refused.
                    if (Convert.ToInt32(kvp.Key.Item1) == catid || IsDescendentCategory(categoryManager, Convert.ToInt32(kvp.Key.Item1), catid))
                    {
                        return "<error>" + Resources.AppStudio.MoveCategoryDescendantErrorMessage + "</error>";
                    }

                    var currentCat = categoryManager.Categories.GetCategoryById(Convert.ToInt32(kvp.Key.Item1));
                    var currentParent = categoryManager.Categories.GetCategoryById(currentCat.ParentCatId);

                    //Clone the current cat & move to new parent to check duplicates
                    var duplicateCheck = categoryManager.NewCategory();
                    // A new, unsaved category with the same name and display name is placed under
                    // the target, so validation can detect a name clash at the destination.
                    duplicateCheck.Name = currentCat.Name;
                    duplicateCheck.Metadata.DisplayName = currentCat.Metadata.DisplayName;
                    duplicateCheck.SetParentCategory(target);

                    //Check for duplicates
                    bool validationSuccess = CategoryClient.ValidateCategory(duplicateCheck, currentCat.Metadata.DisplayName);

                    // A true result from ValidateCategory is treated as a clash, and the move is
                    // refused with the category's display name.
                    if (validationSuccess)
                    {
                        return "<error><Message>" + XmlHelper.XmlEncode(string.Format(Resources.Categories.CategoryMovingErrorText, currentCat.Metadata.DisplayName)) + "</Message></error>";
                    }

                    //Not updateable
                    if ((currentCat.ObjectRights & (long)SourceCode.Authorization.Interfaces.GeneralRights.Update) <= 0)
                    {
                        // A break in this branch leaves the loop over the selected objects
                        // directly, so only the first failure is reported.
                        rights = SourceCode.Authorization.Interfaces.GeneralRights.Update;
                        itemName = currentCat.Metadata.DisplayName;
                        type = SourceCode.Categories.Client.CategoryServer.dataType.Category;
                        itemType = type.ToString();
                        break;
                    }

                    //Current parent not assignable
                    if ((currentParent.ObjectRights & (long)SourceCode.Authorization.Interfaces.GeneralRights.AssignChild) <= 0)
                    {
                        // Detaching from the current parent needs AssignChild on that parent, in
                        // addition to Update on the category itself.
                        rights = SourceCode.Authorization.Interfaces.GeneralRights.AssignChild;
                        itemName = currentParent.Metadata.DisplayName;
                        type = SourceCode.Categories.Client.CategoryServer.dataType.Category;
                        itemType = type.ToString();
                        break;
                    }
                }
                else
                {
                    // A selected item can be found in more than one category. Each match is
                    // checked against its own category's rights.
                    foreach (var currentCat in categoryManager.Categories)
                    {
                        // Matches by the data string and by the data type name, ignoring case in
                        // the type name. Only the first match within each category is used.
                        var item = currentCat.DataList.Where(d => d.Data.Equals(kvp.Key.Item1) && d.DataType.ToString().Equals(kvp.Value, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        if (item != null)
                        {

                            //Not updateable
                            if ((item.ObjectRights & (long)SourceCode.Authorization.Interfaces.GeneralRights.Update) <= 0)
                            {
                                rights = SourceCode.Authorization.Interfaces.GeneralRights.Update;
                                itemName = item.Name;
                                // Only the type string is updated here; the dataType variable
                                // keeps its earlier value.
                                itemType = item.DataType.ToString();
                                // This break only leaves the loop over categories. The check after
                                // it ends the loop over the selected objects.
                                break;
                            }

                            //Current parent not assignable
                            if ((currentCat.ObjectRights & (long)SourceCode.Authorization.Interfaces.GeneralRights.AssignChild) <= 0)
                            {
                                rights = SourceCode.Authorization.Interfaces.GeneralRights.AssignChild;
                                itemName = currentCat.Metadata.DisplayName;
                                type = SourceCode.Categories.Client.CategoryServer.dataType.Category;
                                itemType = type.ToString();
                                break;
                            }
                        }
                    }
                }
                // Stops scanning at the first recorded failure, so the exception names a single
                // item and right.
                if (rights != SourceCode.Authorization.Interfaces.GeneralRights.None)
                    break;
            }

            if (rights != SourceCode.Authorization.Interfaces.GeneralRights.None)
            {
                // Throwing here happens before any move, so a refused request leaves every item
                // where it was.
                throw new SourceCode.Authorization.Interfaces.UnauthorizedActionException(IdentityReference.ID, IdentityReference.FullyQualifiedName.FQN, rights, itemName, itemType.ToString());
            }

            //If we're here we have permission on everything so we can actually do the move.
            foreach (var kvp in objects)
            {
                // Second pass: every permission has passed, so each entry is moved to catid
                // according to its type.
                if (kvp.Value.ToLower() == "category")
                {
                    MoveCategory(Convert.ToInt32(kvp.Key.Item1), catid);
                }
                else if (kvp.Value.ToLower() == "workflow")
                {
                    int processID = 0;
                    // A positive numeric Item1 is used as a process id. Otherwise Item2 is passed
                    // to GetProcess instead. For example, "0" or a non-numeric Item1 falls back to
                    // Item2.
                    if (int.TryParse(kvp.Key.Item1, out processID) && processID > 0)
                    {
                        MoveProcess(Framework.GetProcess(Convert.ToInt32(kvp.Key.Item1)),catid);
                    }
                    else
                    {
                        MoveProcess(Framework.GetProcess(kvp.Key.Item2),catid);
                    }                    
                }
                else
                {
                    // Any other type must carry a Guid in Item1. The lower-cased type name tells
                    // MoveObject what kind of object it is moving.
                    MoveObject(new Guid(kvp.Key.Item1), catid, kvp.Value.ToLower());
                }
            }

            // An empty success element is returned only after every move has been issued.
            return "<success />";
        }

        #endregion

        #region Private processing functions
        
        /// <summary>
        /// Gets all platform sepecific views for the selected forms. For checking associations
        /// </summary>
        /// <param name="formGuids">list of form guids</param>
        /// <returns>Context collection with forms and check-in status</returns>
        private ContextCollection GetFormViewContextsForCurrentUser(IEnumerable<Guid> formGuids)
        {
            // Collects the views of the given forms that are checked out by the current user, so
            // check-in can commit them together with their forms.
            ContextCollection viewContexts = new ContextCollection();
            foreach (var view in FormsManager.GetViewsForForms(formGuids).Views)
            {
                // A null or empty CheckedOutBy becomes an empty string, so the comparison below
                // needs no null handling.
                var loggedInUser = string.IsNullOrEmpty(view.CheckedOutBy) ? string.Empty : view.CheckedOutBy.ToLower();
                // Both conditions are needed: the view must be checked out, and the user name must
                // match, ignoring case.
                if (view.IsCheckedOut && CurrentUser.Equals(loggedInUser, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The new context carries only the view's Guid and Name; its check-in status
                    // is read later through FormsManager.
                    viewContexts.Add(new Context(ContextType.View, view.Guid, view.Name));
                }
            }
            return viewContexts;
        }

        #endregion
    }
}
