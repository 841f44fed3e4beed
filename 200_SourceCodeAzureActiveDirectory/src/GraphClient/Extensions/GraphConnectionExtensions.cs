#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.Graph;
using SourceCode.Async;
using SourceCode.Azure.ActiveDirectory.Models;
using SourceCode.Azure.ActiveDirectory.Properties;
using SourceCode.Hosting.Server.Interfaces;
using static SourceCode.Azure.ActiveDirectory.GraphHelper.Enums;

#endregion

namespace SourceCode.Azure.ActiveDirectory.GraphClient.Extensions
{
    public static class GraphConnectionExtensions
    {
        /// <summary>
        /// Get the group when someone passed in the Id
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static Group GetGroupByObjectId(this GraphServiceClient graphConnection, string id)
        {
            if( graphConnection == null )
            {
                throw new ArgumentNullException(nameof(graphConnection));
            }

            string filter = AADObjectFactory.BuildFilterGeneratorForGroupId(id);

            // Only the first page of matches is read, and FirstOrDefault gives null when no group
            // matches the id.
            return AsyncHelper.RunSync(async () => await graphConnection.Groups.Request().Filter(filter).GetAsync()).FirstOrDefault();
        }

        /// <summary>
        /// Get the group when someone passed in the SmartObject Name
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static Group GetGroupByFqn(this GraphServiceClient graphConnection, string groupName)
        {
            if( graphConnection == null )
            {
                throw new ArgumentNullException(nameof(graphConnection));
            }

            Group ret = null;
            FQName tempFqn = new FQName(groupName);

            // Names holding '&' or '?' cannot go into an equality filter as they stand, so they
            // take a prefix search followed by an exact match done locally.
            char? specialChar = GetSpecialCharacterFromString(tempFqn.Name);
            if( specialChar != null )
            {
                // For "Sales&Marketing" this yields "Sales"; for "&Team" it yields null, and all
                // groups are then fetched.
                string stringBeforeSpecailChar = GetStringBeforeSpecialCharacter(tempFqn.Name, (char)specialChar);
                IEnumerable<Group> asyncGroups;

                if( string.IsNullOrEmpty(stringBeforeSpecailChar) )
                {
                    // With no prefix to filter on, only the first page of all groups is searched,
                    // so a group further down is not found.
                    asyncGroups = AsyncHelper.RunSync(async () => await graphConnection.Groups.Request().GetAsync());
                }
                else
                {
                    IEnumerable<AADProperty> aadProperties = AADObjectFactory.GetCachedAADProperties(AADObjectType.Group);
                    AADProperty groupId = aadProperties.FirstOrDefault(i => i.PropertyKey == "ID");

                    if( groupId == null )
                    {
                        throw new ArgumentNullException(string.Format(Resources.error_GroupNotFound, $"Group name: {groupName}"));
                    }

                    if( groupId.GraphPropertyName == null )
                    {
                        throw new ArgumentNullException(string.Format(Resources.error_GraphPropertyNull, $"Group name: {groupName}"));
                    }

                    // Single quotes are doubled because the value sits inside a quoted OData
                    // string literal.
                    asyncGroups = AsyncHelper.RunSync(async () => await graphConnection.Groups.Request().Filter(string.Format("startswith({0},'{1}')", groupId.GraphPropertyName, stringBeforeSpecailChar.Replace("'", "''"))).GetAsync());
                }

                foreach (var agroup in asyncGroups)
                {
                    // The match ignores case and needs the whole name, so a prefix hit such as
                    // "Sales Team" is not returned for "Sales&Marketing".
                    if( agroup.DisplayName.Equals(tempFqn.Name, StringComparison.OrdinalIgnoreCase) )
                    {
                        return agroup;
                    }
                }
            }
            else
            {
                string filterGenerator = AADObjectFactory.BuildFilterGeneratorForGroupName(tempFqn.Name);
                ret = AsyncHelper.RunSync(async () => await graphConnection.Groups.Request().Filter(filterGenerator).GetAsync()).FirstOrDefault();
            }

            // Reached with null when a special-character name matched no group.
            return ret;
        }

        /// <summary>
        /// Get the Linked objects via an Active Directory Object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static IEnumerable<DirectoryObject> GetLinkedObjects<T>(this GraphServiceClient graphConnection, T graphObject, LinkType linkedProperty) where T : DirectoryObject
        {
            if( graphConnection == null )
            {
                throw new ArgumentNullException(nameof(graphConnection));
            }

            try
            {
                // Both link types share one result list; a LinkType with no case returns it empty.
                var ret = new List<DirectoryObject>();

                // linked properties
                switch (linkedProperty)
                {
                    case LinkType.Manager:
                        // Get the linked property for managers of a linked value
                        DirectoryObject linkedObject = AsyncHelper.RunSync(async () => await graphConnection.Users[graphObject.Id].Manager.Request().GetAsync());

                        if( linkedObject != null )
                        {
                            ret.Add(linkedObject);
                        }

                        break;
                    case LinkType.MemberOf:
                        // we only want groups not roles.
                        IEnumerable<Group> groupMembers = AsyncHelper.RunSync(async () => await graphConnection.Groups[graphObject.Id].MemberOf.Request().GetAsync()).OfType<Group>();
                        ret.AddRange(groupMembers);
                        break;
                }
                return ret;
            }
            catch
            {
                return new List<DirectoryObject>();
            }
        }

        /// <summary>
        /// Get User On FQN
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static User GetUserOnFqn(this GraphServiceClient graphConnection, string userName)
        {
            if( graphConnection == null )
            {
                throw new ArgumentNullException(nameof(graphConnection));
            }

            FQName k2Fqn = new FQName(userName);

            // Validation runs on the full name before any lookup, so an invalid name throws before
            // any request is sent.
            if( !Common.IsValidAadObjectId(k2Fqn.FullName) )
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidAADObjectID, k2Fqn.FullName), nameof(userName));
            }

            //work around for FBA users where the k2:Name is just the email address.
            if( k2Fqn.Name.Contains("@") )
            {
                string filter;
                string st;

                if( k2Fqn.Name.ToLowerInvariant().Contains("#ext#") )
                {
                    st = k2Fqn.Name;
                }
                else
                {
                    // make sure we get around the bad scenario guest accounts. Not always return this way
                    st = k2Fqn.Name.Split(new[] { '@' })[0];
                }

                st = WebUtility.UrlEncode(st);
                string orignalCopy = k2Fqn.Name.Replace('@', '_');

                // This property has to be pulled from the SO, not user defined. so calling ID
                IEnumerable<AADProperty> aadProperties = AADObjectFactory.GetCachedAADProperties(AADObjectType.User);
                AADProperty mail = aadProperties.FirstOrDefault(i => i.PropertyKey == "ID");

                // The search value is URL-encoded but its quotes are not doubled, unlike the group
                // prefix filter.
                filter = string.Format("startswith({0},'{1}')", mail.GraphPropertyName, st);

                IEnumerable<User> res = AsyncHelper.RunSync(async () => await graphConnection.Users.Request().Filter(filter).GetAsync());

                foreach (User item in res)
                {
                    // A user is accepted if its encoded principal name equals the search value or
                    // contains the '@'-to-'_' form of the name, compared without case.
                    if( WebUtility.UrlEncode(item.UserPrincipalName).Equals(st, StringComparison.OrdinalIgnoreCase)
                        || item.UserPrincipalName.ToLowerInvariant().Contains(orignalCopy.ToLowerInvariant()) )
                    {
                        return item;
                    }
                }
            }

            User ret = null;

            // Reached when the name has no '@' or the prefix search found no match; the name
            // itself is then used as the user key.
            try
            {
                ret = AsyncHelper.RunSync(async () => await graphConnection.Users[k2Fqn.Name].Request().GetAsync());
            }
            catch (AggregateException ex) when (ex.InnerException is ServiceException)
            {
                // if ther is no user behind this username it will throw this error message
                throw (ServiceException)ex.InnerException;
            }

            return ret;
        }

        // Special Characters could be for sure & | ?, There are more, but we don't know what they are.  Properly not that many as the O365 group descriptions doesn't allow many either
        // when it get & or | (yes & it automatically translates to | hardcode not boolean)it searches back to &, or ?
        // Has to pass in a specials character
        internal static string GetStringBeforeSpecialCharacter(string stringWithSpecialCharacter, char specialCharacter)
        {
            if( stringWithSpecialCharacter.StartsWith(specialCharacter.ToString(System.Globalization.CultureInfo.InvariantCulture)) )
            {
                return null;
            }
            return stringWithSpecialCharacter.Split(new[] { specialCharacter })[0];
        }

        //Searches for a Special character, as of now there is no HTTP encoding characters, and also the Name doesn't allow then.  So now we are searching for "?" & "&"
        internal static char? GetSpecialCharacterFromString(string charStringToCheck)
        {
            if( charStringToCheck.Contains('&') )
            {
                return '&';
            }

            if( charStringToCheck.Contains('?') )
            {
                return '?';
            }

            return null;
        }
    }
}
