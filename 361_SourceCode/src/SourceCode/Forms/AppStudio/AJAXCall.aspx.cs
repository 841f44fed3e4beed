/*
 * Builds the XML context menu for one or more selected designer objects, choosing the actions to
 * offer from the items' kinds, system flags, check-out states, categories and the current user's
 * rights. A single selection is passed straight to GetObjectContextMenu. For several items, the
 * method first collects Guids for every non-workflow item (categories through their category Guid)
 * and fetches all their rights masks in one call. It then runs exactly one branch, picked by
 * whether every item is a SmartObject, a view, a form, a style profile or a workflow, a mix of
 * views, forms and workflows, or any other mix. Each branch clears the shared flags editAll,
 * deleteAll and actionsAll as soon as one item lacks the matching right, and appends action keys
 * and "seperator" entries to a list that the last step writes out as item elements with localized
 * text and tooltips.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Resources;
using System.Web;

using SourceCode.Categories.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web;
using SourceCode.Forms.Common;
using Newtonsoft.Json;

using SourceCode.Forms.Extensibility;
using SourceCode.Forms.Security;
using SourceCode.WebDesigner.Integration;
using SourceCode.Security.Claims.Web;
using SourceCode.SmartObjects.Management;
using SourceCode.Authorization.Management.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

using UserRight = SourceCode.Authorization.Management.Client.UserRight;
using CreateRightsProvider = SourceCode.Forms.Security.CreateRightsProvider;
using GeneralRights = SourceCode.Authorization.Interfaces.GeneralRights;
using ModelRights = SourceCode.Forms.Management.ModelRights;

namespace SourceCode.Forms.AppStudio
{
    public partial class AJAXCall : IHttpHandler
    {
        /// <summary>
        /// Item1 of each key holds the object id as text: it is parsed as an integer for categories
        /// and as a Guid for the other kinds. Only Item1 and the value, which is the object's kind
        /// such as "view" or "category", are read here. context is passed on only for a single
        /// selection. The result is the menu as an XML string.
        /// </summary>
        internal string GetObjectsContextMenu(Dictionary<Tuple<string, string, bool>, string> objects, string context)
        {
            // Ordered list of action keys; the order here becomes the menu order. A separator is
            // added only when something is already in the list, so no branch can start the menu
            // with one.
            var rights = new List<string>(0);

            // One category manager serves every lookup below, both to turn category ids into Guids
            // and to find the category that holds each object.
            var categoryManager = GetCategoryManagerWithoutCatData(true);

            // Plural display name of the selected kind, put in place of {0} in the tooltips. It
            // stays empty on the single-item path, which returns before the menu is written here.
            string type = "";
            // A single selection is delegated: the int overload is used when the id parses as an
            // integer, the Guid overload otherwise, and the kind is lower-cased first in both
            // cases. new Guid throws FormatException for text that is neither form.
            if (objects.Count == 1)
            {
                if (int.TryParse(objects.ElementAt(0).Key.Item1, out int id))
                {
                    return GetObjectContextMenu(id, objects.ElementAt(0).Value.ToLower(), context, "");
                }
                else
                {
                    return GetObjectContextMenu(new Guid(objects.ElementAt(0).Key.Item1), objects.ElementAt(0).Value.ToLower(), context, "");
                }
            }
            else
            {
                // These start true and can only be cleared. editAll gates moveto, deleteAll gates
                // delete and actionsAll gates checkin and checkout, so one item without the right
                // removes the action for the whole selection.
                bool editAll = true;
                bool deleteAll = true;
                bool actionsAll = true;

                // CurrentUser is used for check-out comparisons and category checks, while the
                // bulk rights call below uses ConnectionClass.GetCurrentUser() instead.
                var currentUser = CurrentUser;

                // checkedOut counts items checked out by the current user, and checkedIn counts
                // items not checked out at all. An item checked out by another user counts in
                // neither, so when such an item is selected, neither total can reach objects.Count
                // and no check-in or check-out action is offered.
                var checkedOut = 0;
                var checkedIn = 0;

                // Kinds that can be mixed in one selection and still get check-in/out handling; a
                // selection that adds any other kind falls to the final else branch.
                var sftypes = new string[] { "view", "form", "workflow" };

                var guids = new List<Guid>();
                // Gathers Guids for the bulk rights lookup. Workflows are skipped, so they never
                // get an entry in objectsRights. Category entries carry an integer id and are
                // turned into the category's Guid; a category whose id does not parse is left out.
                foreach (var v in objects)
                {
                    if (v.Value != "workflow")
                    {
                        if (v.Value != "category")
                        {
                            var guid = new Guid(v.Key.Item1);
                            guids.Add(guid);
                        }
                        else
                        {
                            if (int.TryParse(v.Key.Item1, out int id))
                            {
                                var category = categoryManager.Categories.GetCategoryById(id);
                                var guid = category.Guid;
                                guids.Add(guid);
                            }
                        }
                    }
                }

                // objectsRights maps a Guid to a bit mask of rights. The branches test a right by
                // masking and comparing the result with the flag, so every bit of the flag must be
                // set: with a mask of 0b0110, a flag of 0b0100 passes while a flag of 0b1100
                // fails.
                var objectsRights = GetUserObjectsRights(ConnectionClass.GetCurrentUser(), guids);

                // Set when any selected item is a system object. It always removes delete. In the
                // SmartObject branch it affects nothing else, while the view, form, style profile
                // and mixed branches also withhold check-in/out and moveto.
                var systemObject = false;

                // The conditions are tested in this order and only the first one that holds for
                // every item runs. All compares the lower-cased kind, so a selection made only of
                // SmartObjects lands here.
                if (objects.All(obj => obj.Value.ToLower() == "smartobject"))
                {
                    var moveToSupported = true;

                    // Plural SmartObject name, used in the delete and moveto tooltips.
                    type = Common.Resources.ObjectNames.SmartObjectPlural;

                    // Fetches all selected SmartObjects in one call. Each returned object is
                    // matched to its rights by the Guid it reports, not by its position in the
                    // selection.
                    var guids1 = objects.Where(o => o.Value.ToLowerInvariant() == "smartobject").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
                    foreach (var smartObject in SmartObjectManager.GetSmartObjects(guids1).SmartObjects)
                    {
                        // An item is a system object when any of its types prints as "system",
                        // ignoring case. The break only stops scanning this item's types; the
                        // outer loop goes on with the next SmartObject, so rights are still
                        // gathered for every item.
                        foreach (var type1 in smartObject.Types)
                        {
                            if (type1.ToString().ToLower() == "system")
                            {
                                systemObject = true;
                                break;
                            }
                        }

                        // moveto needs every item to sit in a category the manager can resolve; a
                        // single unresolved category turns it off for the whole selection.
                        var categoryId = CategoryHelper.GetCategoryId(smartObject.Guid, CategoryServer.dataType.SmartObject);
                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                        if (category == null)
                        {
                            moveToSupported = false;
                        }

                        // Items missing from objectsRights are skipped here and leave editAll and
                        // deleteAll as they were.
                        if (objectsRights.ContainsKey(smartObject.Guid))
                        {
                            // Editing, and with it moveto, needs the item's
                            // CanViewRelatedCategories bit and a true result from
                            // CheckUserObjectRight on the containing category. A null category
                            // gives a null result, which also counts as a refusal.
                            bool canViewCategory = (objectsRights[smartObject.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                            bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                            if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                            {
                                editAll = false;
                            }
                            // Clears deleteAll when the mask lacks any bit of the CanDelete flag.
                            if (!((objectsRights[smartObject.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                            {
                                deleteAll = false;
                            }
                        }
                    }

                    // Example: two non-system SmartObjects that both have CanDelete, with
                    // ViewDesignerEnabled set to "true", give delete, seperator, autogenviews,
                    // seperator, and then moveto if editing is allowed for both.
                    if (!systemObject && deleteAll)
                    {
                        rights.Add("delete");
                    }

                    // The app setting is compared with "true" ignoring case. View generation
                    // depends only on this setting, not on rights or system status.
                    if (ConfigurationManager.AppSettings["ViewDesignerEnabled"].ToLower() == "true")
                    {
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }
                        rights.Add("autogenviews");
                    }

                    // This separator comes before moveto whenever something is already listed;
                    // with an empty list nothing is added.
                    if (rights.Count > 0)
                    {
                        rights.Add("seperator");
                    }

                    if (moveToSupported && editAll)
                    {
                        rights.Add("moveto");
                    }
                }
                else if (objects.All(obj => obj.Value.ToLower() == "view"))
                {
                    // Views also track check-out state and execute rights. Unlike the SmartObject
                    // branch, here a system view removes every action, including form generation.
                    type = Common.Resources.ObjectNames.SmartViewPlural;

                    var moveToSupported = true;

                    // All selected views are fetched in one call.
                    var guids1 = objects.Where(o => o.Value.ToLowerInvariant() == "view").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
                    foreach (var view in FormsManager.GetViews(guids1).Views)
                    {
                        // CheckedOutBy is compared with the current user ignoring case; a view
                        // checked out by someone else increments neither counter.
                        if (view.IsCheckedOut && view.CheckedOutBy.ToLower() == currentUser.ToLower())
                        {
                            checkedOut++;
                        }
                        else if (!view.IsCheckedOut)
                        {
                            checkedIn++;
                        }

                        // A system view does not stop the loop, so the counters and flags are
                        // still gathered for the remaining views.
                        if (view.IsSystem)
                        {
                            systemObject = true;
                        }

                        // Same category rule as for SmartObjects: one view without a resolvable
                        // category turns off moveto for the whole selection.
                        var categoryId = CategoryHelper.GetCategoryId(view.Guid, CategoryServer.dataType.View);
                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                        if (category == null)
                        {
                            moveToSupported = false;
                        }

                        if (objectsRights.ContainsKey(view.Guid))
                        {
                            bool canViewCategory = (objectsRights[view.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                            // canViewCategoryRelation is null when the view has no resolvable
                            // category, which clears editAll as well.
                            bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                            if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                            {
                                editAll = false;
                            }
                            // actionsAll needs the full ModelRights.CanExecute flag on every view
                            // found in the rights result. It decides whether checkin and checkout
                            // are offered; undocheckout does not depend on it.
                            if (!((objectsRights[view.Guid] & (long)ModelRights.CanExecute) == (long)ModelRights.CanExecute))
                            {
                                actionsAll = false;
                            }

                            if (!((objectsRights[view.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                            {
                                deleteAll = false;
                            }
                        }
                    }

                    if (!systemObject && deleteAll)
                    {
                        rights.Add("delete");
                    }

                    // Form generation from the selected views needs no system view and the
                    // FormDesignerEnabled setting equal to "true", ignoring case; rights are not
                    // checked for it.
                    if (!systemObject && ConfigurationManager.AppSettings["FormDesignerEnabled"].ToLower() == "true")
                    {
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }

                        rights.Add("autogenform");
                    }

                    if (!systemObject)
                    {
                        // Check-in/out actions need a uniform selection. If every item is checked
                        // out by the current user, undocheckout is offered, plus checkin when
                        // actionsAll holds. If every item is checked in, checkout is offered only
                        // when actionsAll holds. Any mix offers neither: two views checked out by
                        // the user and one checked in give checkedOut 2 and checkedIn 1, and
                        // neither equals 3.
                        if (checkedOut == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("checkin");
                                rights.Add("undocheckout");
                            }
                            else
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("undocheckout");
                            }
                        }
                        else if (checkedIn == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }

                                rights.Add("checkout");
                            }
                        }
                    }

                    // moveto needs no system view, a resolvable category for every view and
                    // editAll. It is always the last entry in this branch.
                    if (!systemObject && moveToSupported && editAll)
                    {
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }

                        rights.Add("moveto");
                    }
                }
                else if (objects.All(obj => obj.Value.ToLower() == "form"))
                {
                    // Forms follow the same rules as views, except that no generation action is
                    // offered.
                    type = Common.Resources.ObjectNames.SmartFormPlural;

                    var moveToSupported = true;

                    var guids1 = objects.Where(o => o.Value.ToLowerInvariant() == "form").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
                    // All selected forms are fetched in one call, and each is matched to its
                    // rights by its own Guid.
                    foreach (var form in FormsManager.GetForms(guids1).Forms)
                    {
                        if (form.IsCheckedOut && form.CheckedOutBy.ToLower() == currentUser.ToLower())
                        {
                            checkedOut++;
                        }
                        else if (!form.IsCheckedOut)
                        {
                            checkedIn++;
                        }

                        if (form.IsSystem)
                        {
                            systemObject = true;
                        }

                        // The category lookup uses the Form data type so that each form's
                        // containing category is found.
                        var categoryId = CategoryHelper.GetCategoryId(form.Guid, CategoryServer.dataType.Form);
                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                        if (category == null)
                        {
                            moveToSupported = false;
                        }

                        if (objectsRights.ContainsKey(form.Guid))
                        {
                            bool canViewCategory = (objectsRights[form.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                            bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                            if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                            {
                                editAll = false;
                            }
                            // Same execute rule as for views: any form in the rights result
                            // without CanExecute withholds checkin and checkout for all of them.
                            if (!((objectsRights[form.Guid] & (long)ModelRights.CanExecute) == (long)ModelRights.CanExecute))
                            {
                                actionsAll = false;
                            }

                            if (!((objectsRights[form.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                            {
                                deleteAll = false;
                            }
                        }
                    }

                    if (!systemObject && deleteAll)
                    {
                        rights.Add("delete");
                    }

                    // Same check-in/out table as in the view branch, driven by the counters
                    // gathered over the forms.
                    if (!systemObject)
                    {
                        if (checkedOut == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("checkin");
                                rights.Add("undocheckout");
                            }
                            else
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("undocheckout");
                            }
                        }
                        else if (checkedIn == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }

                                rights.Add("checkout");
                            }
                        }
                    }

                    if (!systemObject && moveToSupported && editAll)
                    {
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }

                        rights.Add("moveto");
                    }
                }
                else if (objects.All(obj => obj.Value.ToLower() == "styleprofile"))
                {
                    // Style profiles are fetched through FormsManager and their categories are
                    // looked up as StyleProfile. Check-out, system and delete handling match the
                    // form branch.
                    type = Common.Resources.ObjectNames.StyleProfilePlural;

                    var moveToSupported = true;

                    var guids1 = objects.Where(o => o.Value.ToLowerInvariant() == "styleprofile").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
                    // All selected style profiles are fetched in one call.
                    foreach (var styleProfile in FormsManager.GetStyleProfiles(guids1).StyleProfiles)
                    {
                        if (styleProfile.IsCheckedOut && styleProfile.CheckedOutBy.ToLower() == currentUser.ToLower())
                        {
                            checkedOut++;
                        }
                        else if (!styleProfile.IsCheckedOut)
                        {
                            checkedIn++;
                        }

                        if (styleProfile.IsSystem)
                        {
                            systemObject = true;
                        }

                        // One style profile without a resolvable category turns off moveto for the
                        // whole selection.
                        var categoryId = CategoryHelper.GetCategoryId(styleProfile.Guid, CategoryServer.dataType.StyleProfile);
                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                        if (category == null)
                        {
                            moveToSupported = false;
                        }

                        // For style profiles, editAll is cleared whenever rights are found, so
                        // "moveto" appears only if no style profile appears in the rights result.
                        // The category check's return value is ignored, and it is skipped for a null
                        // category.
                        if (objectsRights.ContainsKey(styleProfile.Guid))
                        {
                            if (category != null) CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser);

                            editAll = false;

                            // actionsAll and deleteAll follow the same mask tests as for forms.
                            if (!((objectsRights[styleProfile.Guid] & (long)ModelRights.CanExecute) == (long)ModelRights.CanExecute))
                            {
                                actionsAll = false;
                            }

                            if (!((objectsRights[styleProfile.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                            {
                                deleteAll = false;
                            }
                        }
                    }

                    if (!systemObject && deleteAll)
                    {
                        rights.Add("delete");
                    }

                    if (!systemObject)
                    {
                        // Same check-in/out table as in the view branch.
                        if (checkedOut == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("checkin");
                                rights.Add("undocheckout");
                            }
                            else
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("undocheckout");
                            }
                        }
                        else if (checkedIn == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }

                                rights.Add("checkout");
                            }
                        }
                    }

                    if (!systemObject && moveToSupported && editAll)
                    {
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }

                        rights.Add("moveto");
                    }
                }
                else if (objects.All(obj => obj.Value.ToLowerInvariant() == "workflow"))
                {
                    type = Common.Resources.ObjectNames.SmartObjectPlural;

                    // Workflows have no rights entry and are not looked up. delete and moveto are
                    // offered together unless any selected workflow's id is the text "0", in which
                    // case the list stays empty. Because delete has just been added, the separator
                    // before moveto is always written.
                    if (!objects.Any(obj => obj.Key.Item1 == "0"))
                    {
                        rights.Add("delete");
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }

                        rights.Add("moveto");
                    }
                }
                else if ((objects.All(obj => sftypes.Contains(obj.Value.ToLowerInvariant()))))
                {
                    // Reached when every kind is view, form or workflow but not all of one kind,
                    // since single-kind selections matched an earlier branch. The tooltips use the
                    // generic plural item name.
                    type = Common.Resources.ObjectNames.ItemPlural;

                    var moveToSupported = true;

                    // Each kind is processed in turn with one fetch for all of its Guids. The
                    // workflow pass always yields an empty array because of the sftype check, so
                    // workflows affect only the count compared below.
                    foreach (var sftype in sftypes)
                    {
                        var sftypeGuids = objects.Where(o => o.Value.ToLowerInvariant() == sftype && sftype != "workflow").Select(o => Guid.Parse(o.Key.Item1)).ToArray();

                        // The switch runs only for a kind that has at least one Guid in the
                        // selection.
                        if (sftypeGuids.Length > 0)
                        {
                            switch (sftype)
                            {
                                case "view":

                                    // Same per-view checks as in the view-only branch, accumulated
                                    // into the shared counters and flags so that the result covers
                                    // views and forms together.
                                    foreach (var view in FormsManager.GetViews(sftypeGuids).Views)
                                    {
                                        if (view.IsCheckedOut && view.CheckedOutBy.ToLower() == currentUser.ToLower())
                                        {
                                            checkedOut++;
                                        }
                                        else if (!view.IsCheckedOut)
                                        {
                                            checkedIn++;
                                        }

                                        if (view.IsSystem)
                                        {
                                            systemObject = true;
                                        }

                                        var categoryId = CategoryHelper.GetCategoryId(view.Guid, CategoryServer.dataType.View);
                                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                                        if (category == null)
                                        {
                                            moveToSupported = false;
                                        }

                                        if (objectsRights.ContainsKey(view.Guid))
                                        {
                                            bool canViewCategory = (objectsRights[view.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                                            bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                                            if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                                            {
                                                editAll = false;
                                            }

                                            if (!((objectsRights[view.Guid] & (long)ModelRights.CanExecute) == (long)ModelRights.CanExecute))
                                            {
                                                actionsAll = false;
                                            }

                                            if (!((objectsRights[view.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                                            {
                                                deleteAll = false;
                                            }
                                        }
                                    }

                                    break;
                                case "form":

                                    // Same per-form checks as in the form-only branch, adding to
                                    // the same counters and flags the view pass used.
                                    foreach (var form in FormsManager.GetForms(sftypeGuids).Forms)
                                    {
                                        if (form.IsCheckedOut && form.CheckedOutBy.ToLower() == currentUser.ToLower())
                                        {
                                            checkedOut++;
                                        }
                                        else if (!form.IsCheckedOut)
                                        {
                                            checkedIn++;
                                        }

                                        if (form.IsSystem)
                                        {
                                            systemObject = true;
                                        }

                                        var categoryId = CategoryHelper.GetCategoryId(form.Guid, CategoryServer.dataType.Form);
                                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                                        if (category == null)
                                        {
                                            moveToSupported = false;
                                        }

                                        if (objectsRights.ContainsKey(form.Guid))
                                        {
                                            bool canViewCategory = (objectsRights[form.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                                            bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                                            if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                                            {
                                                editAll = false;
                                            }

                                            if (!((objectsRights[form.Guid] & (long)ModelRights.CanExecute) == (long)ModelRights.CanExecute))
                                            {
                                                actionsAll = false;
                                            }

                                            if (!((objectsRights[form.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                                            {
                                                deleteAll = false;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // delete needs no system item and CanDelete on every view and form in the
                    // rights result.
                    if (!systemObject && deleteAll)
                    {
                        rights.Add("delete");
                    }

                    if (!systemObject)
                    {
                        // objects.Count includes the workflow entries, which are never counted as
                        // checked in or out. A selection that contains a workflow therefore never
                        // satisfies either equality and gets no check-in/out actions: two views
                        // checked out by the user plus one workflow give checkedOut 2 against a
                        // count of 3.
                        if (checkedOut == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("checkin");
                                rights.Add("undocheckout");
                            }
                            else
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }
                                rights.Add("undocheckout");
                            }
                        }
                        else if (checkedIn == objects.Count)
                        {
                            if (actionsAll)
                            {
                                if (rights.Count > 0)
                                {
                                    rights.Add("seperator");
                                }

                                rights.Add("checkout");
                            }
                        }
                    }

                    // moveto needs no system item, a resolvable category for every view and form,
                    // and editAll.
                    if (!systemObject && moveToSupported && editAll)
                    {
                        if (rights.Count > 0)
                        {
                            rights.Add("seperator");
                        }

                        rights.Add("moveto");
                    }
                }
                else
                {
                    // Any other mix, for example SmartObjects with views or with categories. Items
                    // are handled one at a time with separate lookups, check-in/out is not
                    // considered, and the only possible actions are delete and moveto.
                    type = Common.Resources.ObjectNames.ItemPlural;

                    var moveToSupported = true;

                    foreach (var v in objects)
                    {
                        // Once an earlier item has turned out to be a system object, the loop
                        // exits and the remaining items are not fetched; the final check then adds
                        // nothing.
                        if (systemObject)
                        {
                            break;
                        }

                        // The kind is matched exactly, without lower-casing, and there is no case
                        // for workflow or style profile, so such entries leave the flags as they
                        // were.
                        switch (v.Value)
                        {
                            case "smartobject":

                                var smartobjects = SmartObjectManager.GetSmartObjects(new[] { new Guid(v.Key.Item1) });
                                // Only the first returned SmartObject is read. The category and
                                // rights checks sit inside the loop over its types, so they run
                                // once for each type listed before a "system" type; a system type
                                // sets systemObject and stops that loop.
                                foreach (var type1 in smartobjects.SmartObjects[0].Types)
                                {
                                    if (type1.ToString().ToLower() == "system")
                                    {
                                        systemObject = true;
                                        break;
                                    }
                                    else
                                    {
                                        var categoryId = CategoryHelper.GetCategoryId(smartobjects.SmartObjects[0].Guid, CategoryServer.dataType.SmartObject);
                                        var category = categoryManager.Categories.GetCategoryById(categoryId);

                                        if (category == null)
                                        {
                                            moveToSupported = false;
                                        }

                                        // The mask is read through the indexer with no ContainsKey
                                        // test here.
                                        bool canViewCategory = (objectsRights[smartobjects.SmartObjects[0].Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                                        bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                                        if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                                        {
                                            editAll = false;
                                        }

                                        if (!((objectsRights[smartobjects.SmartObjects[0].Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                                        {
                                            deleteAll = false;
                                        }
                                    }
                                }
                                break;
                            case "view":

                                foreach (var view in FormsManager.GetViews(new[] { new Guid(v.Key.Item1) }).Views)
                                {
                                    // A system view sets systemObject and stops this inner loop;
                                    // the outer loop then stops at its next pass.
                                    if (view.IsSystem)
                                    {
                                        systemObject = true;
                                        break;
                                    }

                                    var categoryId = CategoryHelper.GetCategoryId(view.Guid, CategoryServer.dataType.View);
                                    var category = categoryManager.Categories.GetCategoryById(categoryId);

                                    if (category == null)
                                    {
                                        moveToSupported = false;
                                    }

                                    // Same edit rule as above: the CanViewRelatedCategories bit
                                    // plus a true category check, where a missing category counts
                                    // as a refusal.
                                    bool canViewCategory = (objectsRights[view.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                                    bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                                    if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                                    {
                                        editAll = false;
                                    }

                                    if (!((objectsRights[view.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                                    {
                                        deleteAll = false;
                                    }
                                }
                                break;
                            case "form":

                                foreach (var form in FormsManager.GetForms(new[] { new Guid(v.Key.Item1) }).Forms)
                                {
                                    // A system form sets systemObject and ends this inner loop,
                                    // and the outer loop stops at its next pass.
                                    if (form.IsSystem)
                                    {
                                        systemObject = true;
                                        break;
                                    }

                                    var categoryId = CategoryHelper.GetCategoryId(form.Guid, CategoryServer.dataType.Form);
                                    var category = categoryManager.Categories.GetCategoryById(categoryId);

                                    if (category == null)
                                    {
                                        moveToSupported = false;
                                    }

                                    // Same edit and delete tests as for views, using the form's
                                    // own Guid.
                                    bool canViewCategory = (objectsRights[form.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                                    bool? canViewCategoryRelation = category != null ? CheckUserObjectRight(category.Guid, GeneralRights.CanViewSmartObject, currentUser) : (bool?)null;

                                    if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                                    {
                                        editAll = false;
                                    }

                                    if (!((objectsRights[form.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                                    {
                                        deleteAll = false;
                                    }
                                }
                                break;
                            case "category":
                                // A category id that does not parse as an integer is skipped.
                                // Categories never change moveToSupported.
                                if (int.TryParse(v.Key.Item1, out var id))
                                {
                                    var category = categoryManager.Categories.GetCategoryById(id);

                                    // A category is tested against its own rights mask, which the
                                    // bulk lookup fetched under the category Guid gathered at the
                                    // start.
                                    bool canViewCategory = (objectsRights[category.Guid] & (long)UserRight.Right.CanViewRelatedCategories) == (long)UserRight.Right.CanViewRelatedCategories;

                                    // The relation check is made on the parent category's Guid,
                                    // not on a category found through CategoryHelper as for the
                                    // other kinds.
                                    bool? canViewCategoryRelation = CheckUserObjectRight(category.ParentCategory.Guid, GeneralRights.CanViewSmartObject, currentUser);

                                    if (!canViewCategory || !canViewCategoryRelation.HasValue || !canViewCategoryRelation.Value)
                                    {
                                        editAll = false;
                                    }

                                    if (!((objectsRights[category.Guid] & (long)UserRight.Right.CanDelete) == (long)UserRight.Right.CanDelete))
                                    {
                                        deleteAll = false;
                                    }
                                }
                                break;
                        }
                    }

                    // With no system object, delete follows deleteAll, and moveto needs every
                    // object's category to resolve plus editAll. A system object anywhere in the
                    // processed items leaves the list empty.
                    if (!systemObject)
                    {
                        if (deleteAll)
                        {
                            rights.Add("delete");
                        }

                        if (moveToSupported && editAll)
                        {
                            if (rights.Count > 0)
                            {
                                rights.Add("seperator");
                            }

                            rights.Add("moveto");
                        }
                    }
                }
            }

            // The menu is written as XML into doc, and doc is read only after the using block has
            // disposed the writer.
            var doc = new StringBuilder();

            using (var writer = XmlHelper.CreateXmlWriter(doc))
            {
                // One contextmenu root holds an item element for each entry in rights, in list
                // order; an empty list gives an empty root.
                writer.WriteStartElement("contextmenu");

                foreach (var r in rights)
                {
                    // Keys are matched lower-cased, and a key not listed here writes nothing. Each
                    // action item carries the action key, an icon name, localized text and a
                    // tooltip.
                    switch (r.ToLower())
                    {
                        case "delete":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "delete");
                            writer.WriteAttributeString("icon", "delete");
                            writer.WriteAttributeString("text", Common.Resources.CommonActions.DeleteText);
                            // The delete, checkin, checkout, undocheckout and moveto tooltips get
                            // the plural type name from the chosen branch in place of {0}.
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.DeleteSelectedObjectsTooltip.Replace("{0}", type));
                            writer.WriteEndElement();
                            break;
                        case "checkin":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "checkin");
                            writer.WriteAttributeString("icon", "checkin");
                            writer.WriteAttributeString("text", Common.Resources.CommonActions.CheckInText);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.CheckInObjectsTooltip.Replace("{0}", type));
                            writer.WriteEndElement();
                            break;
                        case "checkout":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "checkout");
                            writer.WriteAttributeString("icon", "checkout");
                            writer.WriteAttributeString("text", Common.Resources.CommonActions.CheckOutText);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.CheckOutObjectsTooltip.Replace("{0}", type));
                            writer.WriteEndElement();
                            break;
                        case "undocheckout":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "undocheckout");
                            writer.WriteAttributeString("icon", "undocheckout");
                            writer.WriteAttributeString("text", Common.Resources.CommonActions.UndoCheckOutText);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.UndoCheckOutOnObjectsTooltip.Replace("{0}", type));
                            writer.WriteEndElement();
                            break;
                        // Both generation items use fixed texts and tooltips, with no type
                        // substitution.
                        case "autogenform":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "autogenform");
                            writer.WriteAttributeString("icon", "generate-form");
                            writer.WriteAttributeString("text", Common.Resources.AppStudio.AutoGenTextSmartFormPlural);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.GenerateFormFromSelectedViewsTooltip);
                            writer.WriteEndElement();
                            break;
                        case "autogenviews":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "autogenviews");
                            writer.WriteAttributeString("icon", "generate-view");
                            writer.WriteAttributeString("text", Common.Resources.AppStudio.AutoGenTextSmartViewPlural);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.GenerateViewsFromSelectedSmartObjects);
                            writer.WriteEndElement();
                            break;
                        case "moveto":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "moveto");
                            writer.WriteAttributeString("icon", "moveto");
                            writer.WriteAttributeString("text", Common.Resources.CommonActions.MoveToText);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.MoveToTooltip.Replace("{0}", type));
                            writer.WriteEndElement();
                            break;
                        case "analyze":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "analyze");
                            writer.WriteAttributeString("icon", "analyze");
                            writer.WriteAttributeString("text", Common.Resources.CommonActions.AnalyzeText);
                            writer.WriteAttributeString("description", Common.Resources.AppStudio.AnalyzeTooltipPlural);
                            writer.WriteEndElement();
                            break;
                        // A separator is an item whose only attribute is action "seperator", with
                        // no icon, text or description.
                        case "seperator":
                            writer.WriteStartElement("item");
                            writer.WriteAttributeString("action", "seperator");
                            writer.WriteEndElement();
                            break;
                    }
                }

                // Closes the contextmenu root before the writer is disposed.
                writer.WriteEndElement();
            }

            // The XML text returned to the caller.
            return doc.ToString();
        }
    }
}
