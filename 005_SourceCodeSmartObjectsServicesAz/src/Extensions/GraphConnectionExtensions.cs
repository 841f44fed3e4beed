/*
 * Fetches the directory objects linked to a given object through Microsoft Graph, blocking on the
 * async calls. For a manager link it reads the object's manager as a user; otherwise it reads the
 * object's memberOf collection as a group and follows every page. Any exception yields an empty
 * list, so a failed call looks the same to callers as an object with no links.
 */
using Microsoft.Graph;
using SourceCode.Async;
using static SourceCode.SmartObjects.Services.AzureActiveDirectory.GraphHelper.Enums;
using System.Collections.Generic;
using Group = Microsoft.Graph.Group;
using User = Microsoft.Graph.User;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class GraphConnectionExtensions
    {
        public static IEnumerable<DirectoryObject> GetLinkedObjects<T>(this GraphServiceClient graphConnection, T graphObject, LinkType linkedProperty) where T : DirectoryObject
        {
            var linkedObjects = new List<DirectoryObject>();
            try
            {
                if (linkedProperty == LinkType.Manager)
                {
                    var managerObject = AsyncHelper.RunSync(async () => await graphConnection.Users[graphObject.Id].Manager.Request().GetAsync());
                    // A missing manager adds nothing, so the list returns empty.
                    if (managerObject != null)
                        linkedObjects.Add(managerObject);
                }
                else
                {
                    linkedObjects = AsyncHelper.RunSync(async () =>
                    {
                        var memberOf = await graphConnection.Groups[graphObject.Id].MemberOf.Request().GetAsync();

                        //Instantiate a new PageIterator and define the callback method to execute.
                        var results = new List<DirectoryObject>();
                        // The iterator hands each item of the first page to the callback, then
                        // requests each following page; returning true keeps it going until the
                        // last page.
                        var pageIterator = Microsoft.Graph.PageIterator<DirectoryObject>.CreatePageIterator(graphConnection, memberOf, directoryObject =>
                        {
                            results.Add(directoryObject);
                            //Continue iteration callback to be called for each item in the collection.
                            return true;
                        });

                        await pageIterator.IterateAsync();
                        return results;
                    });
                }
                return linkedObjects;
            }
            catch
            {
                return new List<DirectoryObject>();
            }
        }
    }
}
