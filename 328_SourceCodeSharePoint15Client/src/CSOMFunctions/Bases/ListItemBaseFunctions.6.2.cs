/*
 * Turns user references given as text into SharePoint user values or numeric IDs, and
 * post-processes list items. Both resolvers try the same forms in a fixed order: an "id;#name"
 * lookup string, then a bare integer, then a login name recognised by a backslash, an "@" or a
 * claims prefix. Groups and display names are the fallbacks. Date fields of a loaded item are
 * converted from SharePoint time using the site's time zone, and a static helper fetches an item's
 * list and content type details in one round trip.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.SharePoint15.Client.Properties;
using SourceCode.SharePoint15.Client.Providers;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings.Extensions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
  public partial class ListItemBaseFunctions : ListBaseFunctions
  {
    private FieldUserValue GetFieldUserValueById(IClientExecutionPlanContext clientExecutionPlanContext, string userString)
    {
      var userById = 0;
      var isGroup = false;
      var userGroupFunctions = new UserGroupFunctions(Context);
      Microsoft.SharePoint.Client.Group groupById = null;
      var context = Context == null ? clientExecutionPlanContext.Context : Context;

      // A numeric string is tried as a group ID first; if a group is found, the user-ID branches
      // below are skipped and the group's login name is returned instead.
      if (!string.IsNullOrEmpty(userString)) {
        int groupId;
        if (int.TryParse(userString, out groupId)) groupById = userGroupFunctions.GetGroupById(clientExecutionPlanContext, groupId);
        if (groupById != null) isGroup = true;
      }

      // Check if User Exists Return Login Name
      // Use ;# splitter on userString if it exists
      if (userString.Contains(";#") && !isGroup) {
        // Split treats ';' and '#' as separate separators, so "12;#Name" yields "12" as its first
        // element, the user ID; loading that user costs one server round trip.
        userById = int.Parse(userString.Split(";#".ToCharArray()).GetValue(0).ToString(), CultureInfo.InvariantCulture);
        var userToValidate = context.ClientContext.Web.GetUserById(userById);
        context.ClientContext.Load(userToValidate);
        context.ClientContext.ExecuteQuery();
        return FieldUserValue.FromUser(userToValidate.LoginName);
      }

      if (int.TryParse(userString, out userById) && !isGroup) {
        var userToValidate = context.ClientContext.Web.GetUserById(userById);
        context.ClientContext.Load(userToValidate);
        context.ClientContext.ExecuteQuery();
        return FieldUserValue.FromUser(userToValidate.LoginName);
      }

      // The pattern matches claims logins such as "i:0#.w|...": an "i" or "c", a colon, any four
      // characters, then a pipe.
      if (userString.Contains('\\') || userString.Contains('@') || Regex.IsMatch(userString, @"^(i|c):....\|") && !isGroup) {
        return FieldUserValue.FromUser(userGroupFunctions.GetUserFromLoginName(userString).LoginName);
      }

      if (isGroup) {
        try {
          return FieldUserValue.FromUser(groupById.LoginName);
        } catch {
          throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_UserNotFound, userString));
        }
      }
      // Reached for an empty string and for any text that is neither a number nor one of the login
      // forms.
      throw new ArgumentException("userString");
    }

    private int GetUserId(string userString)
    {
      if (userString.Contains(";#")) {
        // Get User Id from string
        return int.Parse(userString.Split(";#".ToCharArray()).GetValue(0).ToString(), CultureInfo.InvariantCulture);
      }

      var userById = 0;
      if (int.TryParse(userString, out userById)) {
        return userById;
      }

      var userGroupFunctions = new UserGroupFunctions(Context);
      if (userString.Contains('\\') || userString.Contains('@') || Regex.IsMatch(userString, @"^(i|c):....\|")) {
        return userGroupFunctions.GetUserFromLoginName(userString).Id;
      }

      // If Int Parse Fails Check for user or group name
      if (!string.IsNullOrEmpty(userString)) {
        var groupByName = userGroupFunctions.GetGroupByName(userString);
        if (groupByName == null) {
          var userByDisplayName = userGroupFunctions.FindUserFromDisplayName(userString);
          if (userByDisplayName == null) {
            throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_UserNotFound, userString));
          }

          return userByDisplayName.Id;
        }
        return groupByName.Id;
      }
      return userById;
    }

    public ListItem FormatDateTimeFieldValues(ListItem listItem)
    {
      // The flag counts only when the field exists, is non-null and its text parses as true; in
      // that case EventDate and EndDate are left as they are and only the other DateTime values
      // are converted.
      var allDayEvent = listItem.FieldValues.ContainsKey("fAllDayEvent") && listItem.FieldValues["fAllDayEvent"] != null && bool.Parse(listItem.FieldValues["fAllDayEvent"].ToString());
      for (var index = 0; index < listItem.FieldValues.Count; index++) {
        var field = listItem.FieldValues.ElementAt(index).Key;
        var value = listItem.FieldValues.ElementAt(index).Value;
        if (!(value is DateTime)) continue;
        if (!(allDayEvent && (field.Equals("EventDate") || field.Equals("EndDate"))))
          listItem.FieldValues[listItem.FieldValues.ElementAt(index).Key] = DateTimeFunctions.ConvertFromSharePointDateTime(value,
            Shared.RegionalSettings.SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
      }

      return listItem;
    }

    internal static ListItem LoadListItem(ListItem item)
    {
      // Loads the parent list's root folder name and server-relative URL, the list ID and the
      // content type ID in one ExecuteQuery call, filling the given item in place.
      item.Context.Load(item, li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id);
      item.Context.ExecuteQuery();
      return item;
    }
  }
}
