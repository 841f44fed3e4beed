/*
 * Fills a Graph user's direct reports, manager and group memberships by calling Microsoft Graph
 * synchronously through AsyncHelper.RunSync, addressing each request by user.Id. Each method
 * gathers all its data first and assigns the user's property only afterwards, so a failed call
 * leaves that property untouched. When an AggregateException escapes the blocking wait, its inner
 * exception is rethrown so callers see the Graph error itself; other exceptions pass through
 * unchanged.
 */
using Microsoft.Graph;
using SourceCode.Async;
using System;
using System.Linq;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class UserExtensions
    {
        /// <summary>
        /// Replaces the user's DirectReports with every page of direct reports, keeping
        /// entries of every object type.
        /// </summary>
        public static void AddDirectReports(this User user, GraphServiceClient graphConnection)
        {
            IEnumerable<DirectoryObject> directReports;
            try
            {
                // The lambda collects every page before returning, so the list is complete once
                // RunSync returns.
                directReports = AsyncHelper.RunSync(async () =>
                 {
                     var result = await graphConnection.Users[user.Id].DirectReports.Request().GetAsync();

                    //Instantiate a new PageIterator and define the callback method to execute.
                    var results = new List<DirectoryObject>();
                    var pageIterator = Microsoft.Graph.PageIterator<DirectoryObject>.CreatePageIterator(graphConnection, result, directoryObject =>
                     {
                         results.Add(directoryObject);
                         // Continue iteration callback to be called for each item in the collection.
                         return true;
                     });

                    await pageIterator.IterateAsync();
                    // Every entry is kept, so user entries among the reports are
                    // included.
                    return results;
                 });
            }
            catch (AggregateException ex)
            {
                // The wrapper itself is rethrown only when it carries no inner exception.
                if (ex.InnerException != null)
                    throw ex.InnerException;

                throw ex;
            }

            // A new page object means the result holds only the fetched reports, replacing
            // whatever the user held before.
            user.DirectReports = new UserDirectReportsCollectionWithReferencesPage();
            foreach (var directReport in directReports)
            {
                user.DirectReports.Add(directReport);
            }
        }


        public static User AddManager(this User user, GraphServiceClient graphConnection)
        {
            DirectoryObject directoryObject;
            try
            {
                directoryObject = AsyncHelper.RunSync(async () =>
                {
                    var result = await graphConnection.Users[user.Id].Manager.Request().GetAsync();
                    return result;
                });
            }
            catch (AggregateException ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;

                throw ex;
            }

            user.Manager = directoryObject;
            // A null manager returns null and leaves user.Manager null; otherwise the cast throws
            // InvalidCastException if the manager is not a User.
            return directoryObject == null ? null : (User)directoryObject;
        }

        public static void AddMemberOf(this User user, GraphServiceClient graphConnection)
        {
            IEnumerable<Group> memberOf;
            try
            {
                memberOf = AsyncHelper.RunSync(async () =>
                {
                    // GetMemberGroups returns group ids only; the false argument is
                    // securityEnabledOnly, so groups that are not security groups are included.
                    var result = await graphConnection.Users[user.Id].GetMemberGroups(false).Request().PostAsync();

                    //Instantiate a new PageIterator and define the callback method to execute.
                    var memberGroupIds = new List<string>();
                    // Pages of ids are walked the same way as in the other methods, collecting
                    // every id before any group is read.
                    var pageIterator = Microsoft.Graph.PageIterator<string>.CreatePageIterator(graphConnection, result, directoryObject =>
                    {
                        memberGroupIds.Add(directoryObject);
                         // Continue iteration callback to be called for each item in the collection.
                         return true;
                    });

                    await pageIterator.IterateAsync();

                    IList<Group> memberGroups = new List<Group>();

                    // Each id costs one more blocking request, made one after another, so 50
                    // groups mean 50 extra calls; any failed lookup ends the method before
                    // user.MemberOf is changed.
                    foreach (var memberGroupId in memberGroupIds)
                    {
                        var memberGroup = AsyncHelper.RunSync(async () => await graphConnection.Groups[memberGroupId].Request().GetAsync());
                        memberGroups.Add(memberGroup);
                    }

                    return memberGroups;
                });
            }
            catch (AggregateException ex)
            {
                if (ex.InnerException != null)
                    throw ex.InnerException;

                throw ex;
            }

            // Memberships are stored as the full Group objects from the per-id lookups, in the
            // order the ids were returned.
            user.MemberOf = new UserMemberOfCollectionWithReferencesPage();
            foreach (var group in memberOf)
            {
                user.MemberOf.Add(group);
            }
        }
    }
}
