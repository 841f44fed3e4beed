/*
 * Turns user strings from list item values into SharePoint user or group references, and prepares
 * loaded list items for callers. GetFieldUserValueById and GetUserId both try the same input forms
 * in order: a lookup value such as "5;#Name", a bare numeric id, a login name, and then other
 * fallbacks. Lookups run through UserGroupFunctions or through direct ExecuteQuery calls, so each
 * resolution may cost a server round trip. FormatDateTimeFieldValues rewrites DateTime values in
 * place, and LoadListItem fetches the list and content type details that callers read later.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Group = Microsoft.SharePoint.Client.Group;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SharePoint15.Client.Shared;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    /// <summary>
    /// Base functions for ListItem related actions
    /// </summary>
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        /// <summary>
        /// Retrieves a FieldUserValue instance based on the userString
        /// </summary>
        /// <param name="clientExecutionPlanContext">IClientExecutionPlanContext</param>
        /// <param name="userString">User Value From MG.</param>
        /// <returns>FieldUserValue.</returns>
        private FieldUserValue GetFieldUserValueById(IClientExecutionPlanContext clientExecutionPlanContext, string userString)
        {
            int userId;
            bool isAGroup = false;
            UserGroupFunctions f = new UserGroupFunctions(this.Context);
            Group grp = null;
            // The instance context is preferred, and the execution plan's context is used only
            // when this.Context is null.
            Context context;
            if (this.Context == null)
            {
                context = clientExecutionPlanContext.Context;
            }
            else
            {
                context = this.Context;
            }
            
            // A numeric string is tried as a group id first, so a group with that id takes
            // precedence over a user with the same id.
            int groupId;
            if (!string.IsNullOrEmpty(userString) && int.TryParse(userString, out groupId))
            {
                grp = f.GetGroupById(clientExecutionPlanContext, groupId);
                if (grp != null)
                {
                    isAGroup = true;
                }
            }

            // Splitting on the characters ';' and '#' turns "5;#Jane" into ["5", "", "Jane"], so
            // element 0 yields the user id 5.
            if (userString.Contains(";#") && !isAGroup)
            {
                userId = Int32.Parse(userString.Split(";#".ToCharArray()).GetValue(0).ToString(), CultureInfo.InvariantCulture);
                User user = context.ClientContext.Web.GetUserById(userId);
                context.ClientContext.Load(user);
                context.ClientContext.ExecuteQuery();

                return FieldUserValue.FromUser(user.LoginName);
            }

            // A bare number that matched no group is treated as a site user id and loaded in its
            // own query.
            if (int.TryParse(userString, out userId) && !isAGroup)
            {
                User user = context.ClientContext.Web.GetUserById(userId);
                context.ClientContext.Load(user);
                context.ClientContext.ExecuteQuery();

                return FieldUserValue.FromUser(user.LoginName);
            }

            // Strings that look like login names are resolved to a user through
            // UserGroupFunctions.
            if (userString.Contains(@"\") || userString.Contains("@") || Regex.IsMatch(userString, "^(i|c):....|") && !isAGroup)
            {
                User user = f.GetUserFromLoginName(userString);
                return FieldUserValue.FromUser(user.LoginName);
            }

            // Any failure while reading the group's login name is reported with the user-not-found
            // message for the original string.
            if(isAGroup)
            {
                try
                {
                    return FieldUserValue.FromUser(grp.LoginName);
                }
                catch
                {
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_UserNotFound, userString));
                }
            }
            else
            {
                throw new ArgumentException("userString");
            }
        }

        /// <summary>
        /// Gets the user Id of a user based on a user string
        /// </summary>
        /// <param name="userString">User Value from MG.</param>
        /// <returns>User Id.</returns>
        private int GetUserId(string userString)
        {
            int userId;

            // Uses the same split as the lookup case above, so "12;#Name" returns 12 without
            // contacting the server.
            if (userString.Contains(";#"))
            {
                return Int32.Parse(userString.Split(";#".ToCharArray()).GetValue(0).ToString(), CultureInfo.InvariantCulture);
            }

            if (int.TryParse(userString, out userId))
            {
                return userId;
            }

            UserGroupFunctions f = new UserGroupFunctions(this.Context);
            // The pattern matches claims-style logins: "i" or "c", a colon, four characters, then
            // a pipe.
            if (userString.Contains(@"\") || userString.Contains("@") || Regex.IsMatch(userString, @"^(i|c):....\|"))
            {
                User user = f.GetUserFromLoginName(userString);
                return user.Id;
            }

            // A non-empty name is matched against group names first and then against user display
            // names, and an exception is thrown when neither matches.
            if (!string.IsNullOrEmpty(userString))
            {
                Group grp = f.GetGroupByName(userString);
                if (grp == null)
                {
                    User user = f.FindUserFromDisplayName(userString);
                    if (user == null)
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_UserNotFound, userString));
                    }
                    else
                    {
                        return user.Id;
                    }
                }
                else
                {
                    return grp.Id;
                }
            }

            // This is reached only for an empty string; the failed TryParse leaves userId at 0, so
            // 0 is returned.
            return userId;
        }

        /// <summary>
        /// Formats the DateTimefields values.
        /// </summary>
        /// <param name="listItem">The ListItem</param>
        public ListItem FormatDateTimeFieldValues(ListItem listItem)
        {
            // A missing or null fAllDayEvent value counts as false. Any other value must parse as
            // a boolean.
            bool isAllDayEvent = listItem.FieldValues.ContainsKey("fAllDayEvent") &&
                listItem.FieldValues["fAllDayEvent"] != null &&
                bool.Parse(listItem.FieldValues["fAllDayEvent"].ToString());

            for(int pos = 0; pos < listItem.FieldValues.Count; pos++)
            {
                var fieldName = listItem.FieldValues.ElementAt(pos).Key;
                var fieldValue = listItem.FieldValues.ElementAt(pos).Value;
                if ((fieldValue is DateTime))
                {
                    // For all-day events, EventDate and EndDate keep their stored values; every
                    // other DateTime field is converted.
                    if(!isAllDayEvent || (!fieldName.Equals("EventDate") && !fieldName.Equals("EndDate")))
                    {
                        // Converts the value using the SharePoint site's time zone id and writes
                        // it back under the same key.
                        listItem.FieldValues[listItem.FieldValues.ElementAt(pos).Key] = DateTimeFunctions.ConvertFromSharePointDateTime(fieldValue, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                    }
                }
            }
            return listItem;
        }

        internal static ListItem LoadListItem(ListItem item)
        {
            // Requests the parent list id, the root folder name and server-relative URL, and the
            // content type id in one round trip; the same item instance is returned once loaded.
            item.Context.Load(item, li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id);
            item.Context.ExecuteQuery();
            return item;
        }
    }
}
