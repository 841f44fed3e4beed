/*
 * Builds the XML context menu shown when several workspace items are selected together, deciding
 * which bulk actions the current user may apply: delete, check in, check out, undo checkout,
 * generate views or forms, and move. A selection of one item is handed straight to
 * GetObjectContextMenu. Otherwise the method gathers the items' guids, fetches the user's rights
 * bitmask for each one, and branches on whether every item shares a type or the selection is
 * mixed. Each branch starts from "allowed on all" flags and clears them when any item lacks a
 * right, is a system item or sits in a category that cannot be resolved; it then appends action
 * names with separators between them. The collected actions are written as item elements under a
 * contextmenu root and returned as a string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Authorization.Interfaces;
using SourceCode.Categories.Client;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppStudio
{
  public partial class AJAXCall : IHttpHandler
  {
    #region "Workspace actions"

    /// <summary>
    /// Key Item1 is the item's id as text (an integer for categories, a guid otherwise) and the
    /// value is its type name; the other tuple members are not read here. context is only passed on
    /// in the single-item case. The result is a contextmenu XML fragment.
    /// </summary>
    internal string GetObjectsContextMenu(Dictionary<Tuple<string, string, bool>, string> objects, string context)
    {
      // Ordered action names; their order becomes the order of menu items, and "seperator" entries
      // mark visual breaks between groups.
      var actions = new List<string>(0);
      var categoryManager = GetCategoryManagerWithoutCatData(true);

      // The three OnAll flags start true and are only ever cleared, so an action stays available
      // only if no checked item fails it. Create means CreateSubObject on the item plus Checkout
      // on its parent category; Manage means Checkout on the item itself.
      bool hasRightsToCreateOnAll = true;
      bool hasRightsToDeleteOnAll = true;
      bool hasRightsToManageOnAll = true;
      string currentUser = CurrentUser;
      // countCheckedOut counts items checked out by the current user, and countNotCheckedOut
      // counts items not checked out at all. An item checked out by someone else counts in
      // neither. For example, three views with two checked out by me and one by another user give
      // 2 and 0, so no check-in or checkout entries appear.
      int countCheckedOut = 0;
      int countNotCheckedOut = 0;
      // Plural display name that is substituted for "{0}" in the item tooltips written at the end.
      var objectType = "";
      // Used by the mixed-selection branch to tell whether every item is a view, form or workflow.
      var templateTypes = new[] { "view", "form", "workflow" };
      // With exactly one item the single-object menu is used instead, and the id picks the
      // overload: "12" goes to the integer (category) form, a guid string to the Guid form, and
      // text that is neither throws a FormatException. An empty dictionary passes every All test
      // below and lands in the SmartObject branch.
      if (objects.Count == 1)
      {
        if (int.TryParse(objects.ElementAt(0).Key.Item1, out int categoryId))
        {
          return GetObjectContextMenu(categoryId, objects.ElementAt(0).Value.ToLower(), context, "");
        }
        return GetObjectContextMenu(new Guid(objects.ElementAt(0).Key.Item1), objects.ElementAt(0).Value.ToLower(), context, "");
      }

      // Guids whose rights are fetched in one call below. Workflows are left out, and categories
      // are converted from their integer id to the category's guid; a category whose id is not an
      // integer adds nothing. These type names are compared exactly, unlike the lowercased
      // comparisons in the branches.
      var objectsGuidList = new List<Guid>();
      foreach (var obj in objects)
      {
        if (obj.Value != "workflow")
        {
          if (obj.Value == "category")
          {
            if (int.TryParse(obj.Key.Item1, out int categoryId))
            {
              var guid = categoryManager.Categories.GetCategoryById(categoryId).Guid;
              objectsGuidList.Add(guid);
            }
          }
          else
          {
            var guid = new Guid(obj.Key.Item1);
            objectsGuidList.Add(guid);
          }
        }
      }

      // Rights come back keyed by guid as a long bitmask. A right is present when masking with its
      // GeneralRights value gives that value back, e.g. mask & Delete == Delete.
      var userObjectsRights = GetUserObjectsRights(ConnectionClass.GetCurrentUser(), objectsGuidList);

      // Set when any selected item is system-owned; in most branches this suppresses delete, check
      // in, check out and move.
      bool _systemType = false;

      // All-SmartObject selection. Here an unresolved parent category clears
      // hasRightsToCreateOnAll directly instead of a separate category flag.
      if (objects.All(obj => obj.Value.ToLower() == "smartobject"))
      {
        objectType = Resources.ObjectNames.SmartObjectPlural;
        // Guid.Parse throws on an id that is not a guid; all SmartObjects are fetched in one call.
        var smartObjectsGuids = objects.Where(o => o.Value.ToLowerInvariant() == "smartobject").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
        var smartObjects = SmartObjectManager.GetSmartObjects(smartObjectsGuids).SmartObjects;
        // The rights checks run only for SmartObjects that have an entry in userObjectsRights; one
        // with no entry leaves every flag as it was.
        foreach (var smartObject in smartObjects)
        {
          // A SmartObject counts as system when any of its Types renders as "system" in any letter
          // case; the break only leaves this inner loop.
          foreach (var t in smartObject.Types)
          {
            if (t.ToString().ToLower() == "system")
            {
              _systemType = true;
              break;
            }
          }
          // Resolves the SmartObject's parent category; a null category withholds move for the
          // whole selection.
          int parentId = CategoryHelper.GetCategoryId(smartObject.Guid, CategoryServer.dataType.SmartObject);
          Category category = categoryManager.Categories.GetCategoryById(parentId);
          if (category == null)
          {
            hasRightsToCreateOnAll = false;
          }

          if (userObjectsRights.ContainsKey(smartObject.Guid))
          {
            // Creating, and so moving, needs CreateSubObject on the object and Checkout on its
            // parent category. With no category the nullable stays null, which counts as a
            // failure.
            bool hasRightsToCreate = (userObjectsRights[smartObject.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
            bool? hasRightsToCreateOnRoot = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
            if (!hasRightsToCreate || !hasRightsToCreateOnRoot.HasValue || !hasRightsToCreateOnRoot.Value)
            {
              hasRightsToCreateOnAll = false;
            }
            if ((userObjectsRights[smartObject.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
            {
              hasRightsToDeleteOnAll = false;
            }
          }
        }

        // A system SmartObject hides only delete here; view generation and move are still judged
        // on their own conditions.
        if (!_systemType)
        {
          if (hasRightsToDeleteOnAll)
          {
            actions.Add("delete");
          }
        }
        // Generate-views is offered whenever the ViewDesignerEnabled app setting reads "true" in
        // any letter case, regardless of rights or system status.
        if (ConfigurationManager.AppSettings["ViewDesignerEnabled"].ToLower() == "true")
        {
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("autogenviews");
        }
        // The separator is added whenever something precedes it, before the create right for move
        // is tested.
        if (actions.Count > 0)
        {
          actions.Add("seperator");
        }
        if (hasRightsToCreateOnAll)
        {
          actions.Add("moveto");
        }
      }
      else if (objects.All(obj => obj.Value.ToLower() == "view"))
      {
        // All-view selection. Besides delete and move, views can be checked in, checked out or
        // have their checkout undone, and they can generate a form.
        objectType = Resources.ObjectNames.SmartViewPlural;
        // Cleared when any view's parent category cannot be resolved; move needs both this flag
        // and hasRightsToCreateOnAll.
        bool hasRightsToUseAllCategories = true;
        var viewsGuids = objects.Where(o => o.Value.ToLowerInvariant() == "view").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
        // Only the views the manager returns are counted and checked.
        var views = FormsManager.GetViews(viewsGuids).Views;
        foreach (var view in views)
        {
          // The checkout owner is compared with the current user name case-insensitively.
          if (view.IsCheckedOut && view.CheckedOutBy.ToLower() == currentUser.ToLower())
          {
            countCheckedOut++;
          }
          else if (!view.IsCheckedOut)
          {
            countNotCheckedOut++;
          }
          if (view.IsSystem)
          {
            _systemType = true;
          }

          int parentId = CategoryHelper.GetCategoryId(view.Guid, CategoryServer.dataType.View);
          Category category = categoryManager.Categories.GetCategoryById(parentId);
          if (category == null)
          {
            hasRightsToUseAllCategories = false;
          }

          // Views absent from userObjectsRights skip the rights checks, so they clear no flag.
          if (userObjectsRights.ContainsKey(view.Guid))
          {
            bool hasRightsToCreate = (userObjectsRights[view.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
            bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
            if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
            {
              hasRightsToCreateOnAll = false;
            }
            if ((userObjectsRights[view.Guid] & (long)GeneralRights.Checkout) != (long)GeneralRights.Checkout)
            {
              hasRightsToManageOnAll = false;
            }
            if ((userObjectsRights[view.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
            {
              hasRightsToDeleteOnAll = false;
            }
          }
        }
        if (!_systemType)
        {
          if (hasRightsToDeleteOnAll)
          {
            actions.Add("delete");
          }
        }
        // Form generation needs the FormDesignerEnabled setting and no system view anywhere in the
        // selection.
        if (!_systemType && ConfigurationManager.AppSettings["FormDesignerEnabled"].ToLower() == "true")
        {
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("autogenform");
        }

        // Checkout actions depend on the whole selection sharing one state. If every view is
        // checked out by the current user, undocheckout is always offered and checkin only with
        // Checkout rights on all. If none is checked out, checkout needs those rights. Any other
        // mix offers neither. Both counts are compared with the number of selected entries.
        if (!_systemType)
        {
          if (countCheckedOut == objects.Count)
          {
            if (hasRightsToManageOnAll)
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("checkin");
              actions.Add("undocheckout");
            }
            else
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("undocheckout");
            }
          }
          else
          {
            if (countNotCheckedOut == objects.Count)
            {
              if (hasRightsToManageOnAll)
              {
                if (actions.Count > 0)
                {
                  actions.Add("seperator");
                }
                actions.Add("checkout");
              }
            }
          }
        }
        // Move needs no system view, every parent category resolved, and create rights on every
        // view and its category.
        if (!_systemType && hasRightsToUseAllCategories && hasRightsToCreateOnAll)
        {
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("moveto");
        }
      }
      else if (objects.All(obj => obj.Value.ToLower() == "form"))
      {
        // All-form selection, following the same rules as views but without form generation.
        objectType = Resources.ObjectNames.SmartFormPlural;
        bool hasRightsToUseAllCategories = true;
        var formsGuids = objects.Where(o => o.Value.ToLowerInvariant() == "form").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
        var forms = FormsManager.GetForms(formsGuids).Forms;
        foreach (var
        form in forms)
        {
          if (form.IsCheckedOut && form.CheckedOutBy.ToLower() == currentUser.ToLower())
          {
            countCheckedOut++;
          }
          else if (!form.IsCheckedOut)
          {
            countNotCheckedOut++;
          }
          if (form.IsSystem)
          {
            _systemType = true;
          }

          int parentId = CategoryHelper.GetCategoryId(form.Guid, CategoryServer.dataType.Form);
          Category category = categoryManager.Categories.GetCategoryById(parentId);
          if (category == null)
          {
            hasRightsToUseAllCategories = false;
          }

          if (userObjectsRights.ContainsKey(form.Guid))
          {
            bool hasRightsToCreate = (userObjectsRights[form.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
            bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
            if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
            {
              hasRightsToCreateOnAll = false;
            }
            if ((userObjectsRights[form.Guid] & (long)GeneralRights.Checkout) != (long)GeneralRights.Checkout)
            {
              hasRightsToManageOnAll = false;
            }
            if ((userObjectsRights[form.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
            {
              hasRightsToDeleteOnAll = false;
            }
          }
        }
        if (!_systemType)
        {
          if (hasRightsToDeleteOnAll)
          {
            actions.Add("delete");
          }
        }
        if (!_systemType)
        {
          if (countCheckedOut == objects.Count)
          {
            if (hasRightsToManageOnAll)
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("checkin");
              actions.Add("undocheckout");
            }
            else
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("undocheckout");
            }
          }
          else
          {
            if (countNotCheckedOut == objects.Count)
            {
              if (hasRightsToManageOnAll)
              {
                if (actions.Count > 0)
                {
                  actions.Add("seperator");
                }
                actions.Add("checkout");
              }
            }
          }
        }
        if (!_systemType && hasRightsToUseAllCategories && hasRightsToCreateOnAll)
        {
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("moveto");
        }
      }
      else if (objects.All(obj => obj.Value.ToLower() == "styleprofile"))
      {
        // All-style-profile selection, handled with the same delete, checkout and move rules as
        // forms.
        objectType = Resources.ObjectNames.StyleProfilePlural;
        bool hasRightsToUseAllCategories = true;
        var stylesGuids = objects.Where(o => o.Value.ToLowerInvariant() == "styleprofile").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
        var styles = FormsManager.GetStyleProfiles(stylesGuids).StyleProfiles;
        foreach (var
        style in styles)
        {
          if (style.IsCheckedOut && style.CheckedOutBy.ToLower() == currentUser.ToLower())
          {
            countCheckedOut++;
          }
          else if (!style.IsCheckedOut)
          {
            countNotCheckedOut++;
          }
          if (style.IsSystem)
          {
            _systemType = true;
          }

          int parentId = CategoryHelper.GetCategoryId(style.Guid, CategoryServer.dataType.StyleProfile);
          Category category = categoryManager.Categories.GetCategoryById(parentId);
          if (category == null)
          {
            hasRightsToUseAllCategories = false;
          }

          if (userObjectsRights.ContainsKey(style.Guid))
          {
            bool hasRightsToCreate = (userObjectsRights[style.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
            bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
            if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
            {
              hasRightsToCreateOnAll = false;
            }
            if ((userObjectsRights[style.Guid] & (long)GeneralRights.Checkout) != (long)GeneralRights.Checkout)
            {
              hasRightsToManageOnAll = false;
            }
            if ((userObjectsRights[style.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
            {
              hasRightsToDeleteOnAll = false;
            }
          }
        }
        if (!_systemType)
        {
          if (hasRightsToDeleteOnAll)
          {
            actions.Add("delete");
          }
        }
        if (!_systemType)
        {
          if (countCheckedOut == objects.Count)
          {
            if (hasRightsToManageOnAll)
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("checkin");
              actions.Add("undocheckout");
            }
            else
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("undocheckout");
            }
          }
          else
          {
            if (countNotCheckedOut == objects.Count)
            {
              if (hasRightsToManageOnAll)
              {
                if (actions.Count > 0)
                {
                  actions.Add("seperator");
                }
                actions.Add("checkout");
              }
            }
          }
        }
        if (!_systemType && hasRightsToUseAllCategories && hasRightsToCreateOnAll)
        {
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("moveto");
        }
      }
      else if (objects.All(obj => obj.Value.ToLower() == "link"))
      {
        // All-link selection. Links carry no checkout or system state here, so only delete and
        // move are decided.
        objectType = Resources.ObjectNames.HyperLinkPlural;
        bool hasRightsToUseAllCategories = true;
        var linksGuids = objects.Where(o => o.Value.ToLowerInvariant() == "link").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
        var links = FormsManager.GetLinks(linksGuids).Links;
        foreach (var
        link in links)
        {
          int parentId = CategoryHelper.GetCategoryId(link.Guid, CategoryServer.dataType.Link);

          Category category = categoryManager.Categories.GetCategoryById(parentId);
          if (category == null)
          {
            hasRightsToUseAllCategories = false;
          }
          if (userObjectsRights.ContainsKey(link.Guid))
          {
            bool hasRightsToCreate = (userObjectsRights[link.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
            bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
            if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
            {
              hasRightsToCreateOnAll = false;
            }
            if ((userObjectsRights[link.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
            {
              hasRightsToDeleteOnAll = false;
            }
          }
        }

        // _systemType is never set in this branch, so this test always passes for links.
        if (!_systemType)
        {
          if (hasRightsToDeleteOnAll)
          {
            actions.Add("delete");
          }
        }

        if (!_systemType && hasRightsToUseAllCategories && hasRightsToCreateOnAll)
        {
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("moveto");
        }
      }
      else if (objects.All(obj => obj.Value.ToLowerInvariant() == "workflow"))
      {
        // A workflow selection reuses the SmartObject plural name in its tooltips.
        objectType = Resources.ObjectNames.SmartObjectPlural;
        // Any item whose id is "0" suppresses every action. Otherwise delete and move are added
        // without consulting userObjectsRights, and the separator is always added because delete
        // is already in the list.
        if (!objects.Any(obj => obj.Key.Item1 == "0"))
        {
          actions.Add("delete");
          if (actions.Count > 0)
          {
            actions.Add("seperator");
          }
          actions.Add("moveto");
        }
      }
      else
      {
        // Mixed selection. formsandviews is true when every item is a view, form or workflow,
        // which routes it to the batch branch that also supports checkout actions.
        var formsandviews = objects.All(obj => templateTypes.Contains(obj.Value.ToLowerInvariant()));

        //not forms and views only, lets check for the rest
        if (!formsandviews)
        {
          // Items are checked one at a time, each fetched on its own. Types other than
          // smartobject, view, form and category (for example a workflow mixed with a SmartObject)
          // go unchecked and clear no flag.
          objectType = Resources.ObjectNames.ItemPlural;
          bool hasRightsToUseAllCategories = true;
          foreach (var obj in objects)
          {
            // Once a system item has been seen the loop stops, since no action will be offered for
            // the selection anyway.
            if (_systemType)
            {
              break;
            }
            // Type names are matched exactly as given, without lowercasing.
            switch (obj.Value)
            {
              case "smartobject":
                {
                  var smartObjectExplorer = SmartObjectManager.GetSmartObjects(new[]
                  {
                      new Guid(obj.Key.Item1)
                  });
                  var smartObject = smartObjectExplorer.SmartObjects[0];
                  // Here the category and rights checks sit inside the loop over Types. They run
                  // once for each type seen before a "system" one, and not at all for a
                  // SmartObject with no types.
                  foreach (var t in smartObject.Types)
                  {
                    if (t.ToString().ToLower() == "system")
                    {
                      _systemType = true;
                      break;
                    }

                    int parentId = CategoryHelper.GetCategoryId(smartObjectExplorer.SmartObjects[0].Guid, CategoryServer.dataType.SmartObject);
                    Category category = categoryManager.Categories.GetCategoryById(parentId);
                    if (category == null)
                    {
                      hasRightsToUseAllCategories = false;
                    }
                    // In this branch rights are read through the indexer without a ContainsKey
                    // test, so each checked item's guid has to be present in userObjectsRights.
                    bool hasRightsToCreate = (userObjectsRights[smartObjectExplorer.SmartObjects[0].Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
                    bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
                    if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
                    {
                      hasRightsToCreateOnAll = false;
                    }
                    if ((userObjectsRights[smartObjectExplorer.SmartObjects[0].Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                    {
                      hasRightsToDeleteOnAll = false;
                    }
                  }
                  break;
                }
              case "view":
                {
                  var views = FormsManager.GetViews(new[] { new Guid(obj.Key.Item1) }).Views;
                  foreach (var view in views)
                  {
                    if (view.IsSystem)
                    {
                      _systemType = true;
                      // This break leaves the view loop, and the outer loop then stops on its next
                      // pass because _systemType is set.
                      break;
                    }
                    int parentId = CategoryHelper.GetCategoryId(view.Guid, CategoryServer.dataType.View);
                    Category category = categoryManager.Categories.GetCategoryById(parentId);
                    if (category == null)
                    {
                      hasRightsToUseAllCategories = false;
                    }
                    bool hasRightsToCreate = (userObjectsRights[view.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
                    bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
                    if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
                    {
                      hasRightsToCreateOnAll = false;
                    }
                    if ((userObjectsRights[view.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                    {
                      hasRightsToDeleteOnAll = false;
                    }
                  }
                  break;
                }
              case "form":
                {
                  var forms = FormsManager.GetForms(new[] { new Guid(obj.Key.Item1) }).Forms;
                  foreach (var form in forms)
                  {
                    if (form.IsSystem)
                    {
                      _systemType = true;
                      break;
                    }
                    int parentId = CategoryHelper.GetCategoryId(form.Guid, CategoryServer.dataType.Form);
                    Category category = categoryManager.Categories.GetCategoryById(parentId);
                    if (category == null)
                    {
                      hasRightsToUseAllCategories = false;
                    }
                    bool hasRightsToCreate = (userObjectsRights[form.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
                    bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
                    if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
                    {
                      hasRightsToCreateOnAll = false;
                    }
                    if ((userObjectsRights[form.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                    {
                      hasRightsToDeleteOnAll = false;
                    }
                  }
                  break;
                }
              case "category":
                {
                  // A category id that is not an integer is skipped.
                  if (int.TryParse(obj.Key.Item1, out int categoryId))
                  {
                    var category = categoryManager.Categories.GetCategoryById(categoryId);
                    bool hasRightsToCreate = (userObjectsRights[category.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
                    // For a category, the create check uses Checkout on its parent category. The
                    // category itself is not tested for null here, so the id has to resolve.
                    bool? hasRightsToCreateInCategory = CheckUserObjectRight(category.ParentCategory.Guid, GeneralRights.Checkout, currentUser);
                    if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
                    {
                      hasRightsToCreateOnAll = false;
                    }
                    if ((userObjectsRights[category.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                    {
                      hasRightsToDeleteOnAll = false;
                    }
                  }
                  break;
                }
            }
          }

          // No checkout actions are offered for this kind of mixed selection, only delete and
          // move.
          if (!_systemType)
          {
            if (hasRightsToDeleteOnAll)
            {
              actions.Add("delete");
            }
            if (hasRightsToUseAllCategories && hasRightsToCreateOnAll)
            {
              if (actions.Count > 0)
              {
                actions.Add("seperator");
              }
              actions.Add("moveto");
            }
          }
        }
        //give support for only forms and views being multi-selected
        else
        {
          // Views and forms only, with workflows allowed alongside. Views and forms are fetched in
          // one call per type, and checkout state is counted across both.
          objectType = Resources.ObjectNames.ItemPlural;
          bool hasRightsToUseAllCategories = true;
          foreach (var templateType in templateTypes)
          {
            // The workflow entry of templateTypes always yields no ids and is skipped, so
            // workflows in the selection are never checked.
            var ids = objects.Where(o => o.Value.ToLowerInvariant() == templateType && templateType != "workflow").Select(o => Guid.Parse(o.Key.Item1)).ToArray();
            if (ids.Length == 0)
            {
              continue;
            }
            switch (templateType)
            {
              case "view":
                {
                  // Only the views the manager returns are counted, so the totals may fall short
                  // of the selection.
                  var views = FormsManager.GetViews(ids).Views;
                  foreach (var view in views)
                  {
                    if (view.IsCheckedOut && view.CheckedOutBy.ToLower() == currentUser.ToLower())
                    {
                      countCheckedOut++;
                    }
                    else if (!view.IsCheckedOut)
                    {
                      countNotCheckedOut++;
                    }
                    if (view.IsSystem)
                    {
                      _systemType = true;
                    }

                    int parentId = CategoryHelper.GetCategoryId(view.Guid, CategoryServer.dataType.View);
                    Category category = categoryManager.Categories.GetCategoryById(parentId);
                    if (category == null)
                    {
                      hasRightsToUseAllCategories = false;
                    }
                    if (userObjectsRights.ContainsKey(view.Guid))
                    {
                      bool hasRightsToCreate = (userObjectsRights[view.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
                      bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
                      if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
                      {
                        hasRightsToCreateOnAll = false;
                      }
                      if ((userObjectsRights[view.Guid] & (long)GeneralRights.Checkout) != (long)GeneralRights.Checkout)
                      {
                        hasRightsToManageOnAll = false;
                      }
                      if ((userObjectsRights[view.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                      {
                        hasRightsToDeleteOnAll = false;
                      }
                    }
                  }
                  break;
                }
              case "form":
                {
                  var forms = FormsManager.GetForms(ids).Forms;
                  foreach (var form in forms)
                  {
                    if (form.IsCheckedOut && form.CheckedOutBy.ToLower() == currentUser.ToLower())
                    {
                      countCheckedOut++;
                    }
                    else if (!form.IsCheckedOut)
                    {
                      countNotCheckedOut++;
                    }
                    if (form.IsSystem)
                    {
                      _systemType = true;
                    }

                    int parentId = CategoryHelper.GetCategoryId(form.Guid, CategoryServer.dataType.Form);
                    Category category = categoryManager.Categories.GetCategoryById(parentId);
                    if (category == null)
                    {
                      hasRightsToUseAllCategories = false;
                    }
                    if (userObjectsRights.ContainsKey(form.Guid))
                    {
                      bool hasRightsToCreate = (userObjectsRights[form.Guid] & (long)GeneralRights.CreateSubObject) == (long)GeneralRights.CreateSubObject;
                      bool? hasRightsToCreateInCategory = category == null ? (bool?)null : CheckUserObjectRight(category.Guid, GeneralRights.Checkout, currentUser);
                      if (!hasRightsToCreate || !hasRightsToCreateInCategory.HasValue || !hasRightsToCreateInCategory.Value)
                      {
                        hasRightsToCreateOnAll = false;
                      }
                      if ((userObjectsRights[form.Guid] & (long)GeneralRights.Checkout) != (long)GeneralRights.Checkout)
                      {
                        hasRightsToManageOnAll = false;
                      }
                      if ((userObjectsRights[form.Guid] & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
                      {
                        hasRightsToDeleteOnAll = false;
                      }
                    }
                  }
                  break;
                }
            }
          }
          if (!_systemType)
          {
            if (hasRightsToDeleteOnAll)
            {
              actions.Add("delete");
            }
          }
          if (!_systemType)
          {
            // The counts are compared with the whole selection, workflows included. For example,
            // two forms checked out by the current user plus one workflow give countCheckedOut 2
            // against 3 entries, so neither checkin nor undocheckout is offered.
            if (countCheckedOut == objects.Count)
            {
              if (hasRightsToManageOnAll)
              {
                if (actions.Count > 0)
                {
                  actions.Add("seperator");
                }
                actions.Add("checkin");
                actions.Add("undocheckout");
              }
              else
              {
                if (actions.Count > 0)
                {
                  actions.Add("seperator");
                }
                actions.Add("undocheckout");
              }
            }
            else
            {
              if (countNotCheckedOut == objects.Count)
              {
                if (hasRightsToManageOnAll)
                {
                  if (actions.Count > 0)
                  {
                    actions.Add("seperator");
                  }
                  actions.Add("checkout");
                }
              }
            }
          }
          if (!_systemType && hasRightsToUseAllCategories && hasRightsToCreateOnAll)
          {
            if (actions.Count > 0)
            {
              actions.Add("seperator");
            }
            actions.Add("moveto");
          }
        }
      }

      // The writer fills this StringBuilder, and the using block disposes and so flushes the
      // writer before the string is read.
      var output = new StringBuilder();
      using (XmlWriter writer = XmlHelper.CreateXmlWriter(output))
      {
        // Single contextmenu root; each collected action becomes an item element in list order,
        // and an action name with no case below writes nothing.
        writer.WriteStartElement("contextmenu");

        foreach (string action in actions)
        {
          switch (action)
          {
            case "delete":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "delete");
              writer.WriteAttributeString("icon", "delete");
              writer.WriteAttributeString("text", Resources.CommonActions.DeleteText);
              // Tooltips are templates whose "{0}" is replaced by the plural chosen above, e.g.
              // the form plural when every item is a form.
              writer.WriteAttributeString("description", Resources.AppStudio.DeleteSelectedObjectsTooltip.Replace("{0}", objectType));
              writer.WriteEndElement();
              break;
            case "checkin":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "checkin");
              writer.WriteAttributeString("icon", "checkin");
              writer.WriteAttributeString("text", Resources.CommonActions.CheckInText);
              writer.WriteAttributeString("description", Resources.AppStudio.CheckInObjectsTooltip.Replace("{0}", objectType));
              writer.WriteEndElement();
              break;
            case "checkout":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "checkout");
              writer.WriteAttributeString("icon", "checkout");
              writer.WriteAttributeString("text", Resources.CommonActions.CheckOutText);
              writer.WriteAttributeString("description", Resources.AppStudio.CheckOutObjectsTooltip.Replace("{0}", objectType));
              writer.WriteEndElement();
              break;
            case "undocheckout":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "undocheckout");
              writer.WriteAttributeString("icon", "undocheckout");
              writer.WriteAttributeString("text", Resources.CommonActions.UndoCheckOutText);
              writer.WriteAttributeString("description", Resources.AppStudio.UndoCheckOutOnObjectsTooltip.Replace("{0}", objectType));
              writer.WriteEndElement();
              break;
            case "autogenform":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "autogenform");
              writer.WriteAttributeString("icon", "generate-form");
              // The generate entries use fixed texts rather than objectType.
              writer.WriteAttributeString("text", Resources.AppStudio.AutoGenTextSmartFormPlural);
              writer.WriteAttributeString("description", Resources.AppStudio.GenerateFormFromSelectedViewsTooltip);
              writer.WriteEndElement();
              break;
            case "autogenviews":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "autogenviews");
              writer.WriteAttributeString("icon", "generate-view");
              writer.WriteAttributeString("text", Resources.AppStudio.AutoGenTextSmartViewPlural);
              writer.WriteAttributeString("description", Resources.AppStudio.GenerateViewsFromSelectedSmartObjects);
              writer.WriteEndElement();
              break;
            case "moveto":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "moveto");
              writer.WriteAttributeString("icon", "moveto");
              writer.WriteAttributeString("text", Resources.CommonActions.MoveToText);
              writer.WriteAttributeString("description", Resources.AppStudio.MoveToTooltip.Replace("{0}", objectType));
              writer.WriteEndElement();
              break;
            case "analyze":
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "analyze");
              writer.WriteAttributeString("icon", "analyze");
              writer.WriteAttributeString("text", Resources.CommonActions.AnalyzeText);
              writer.WriteAttributeString("description", Resources.AppStudio.AnalyzeTooltipPlural);
              writer.WriteEndElement();
              break;
            case "seperator":
              // A separator item carries only its action attribute, with no icon, text or
              // description.
              writer.WriteStartElement("item");
              writer.WriteAttributeString("action", "seperator");
              writer.WriteEndElement();
              break;
          }
        }

        // Closes contextmenu; if no action was collected, the result is an empty contextmenu
        // element.
        writer.WriteEndElement();
      }

      // The caller receives the XML text, not the list of action names.
      return output.ToString();
    }
    #endregion
  }

}
