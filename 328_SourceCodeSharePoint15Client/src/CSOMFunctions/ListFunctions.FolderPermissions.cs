/*
 * Carries out folder permission steps and content type lookups for a client execution plan,
 * reading inputs from the dynamic PlanData object. The folder methods scan the supplied folders
 * for one whose server-relative URL matches the requested URL, ignoring case, and queue a CSOM
 * permission call on its list item. They send the batch with ExecuteQuery only when the context is
 * the terminal step; otherwise the queued call waits in the shared ClientContext for a later step.
 * GetListContentTypes filters a list's content types and stores the lazy result back into
 * PlanData. CheckExist looks up a list by title.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        public void StopInheritingPermissionsOnFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic inputs = clientExecutionPlanContext.PlanData;

            List<Folder> folders = inputs.Folders;
            string folderServerRelativeUrl = inputs.FolderServerRelativeUrl;

            if (folders.Any())
            {
                foreach (var folder in folders)
                {
                    if (folder.ServerRelativeUrl.Equals(folderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // Passing true copies the folder's current role assignments into the new
                        // unique scope, and false leaves child scopes untouched.
                        folder.ListItemAllFields.BreakRoleInheritance(true, false);
                    }
                }
            }
            
            // A non-terminal step leaves the request queued, so several plan steps can share one
            // round trip.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        public void DeleteUniquePermissionsFromFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic inputs = clientExecutionPlanContext.PlanData;

            List<Folder> folders = inputs.Folders;
            string folderServerRelativeUrl = inputs.FolderServerRelativeUrl;

            if (folders.Any())
            {
                foreach (var folder in folders)
                {
                    if (folder.ServerRelativeUrl.Equals(folderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // Makes the folder inherit permissions from its parent again, dropping its
                        // unique role assignments.
                        folder.ListItemAllFields.ResetRoleInheritance();
                    }
                }
            }
            
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Never calls ExecuteQuery, so the returned collection still has to be loaded and executed
        /// by the caller. It returns null when no folder matches.
        /// </summary>
        public RoleAssignmentCollection GetPermissionsOnFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic inputs = clientExecutionPlanContext.PlanData;

            List<Folder> folders = inputs.Folders;
            string folderServerRelativeUrl = inputs.FolderServerRelativeUrl;

            RoleAssignmentCollection folderRoleAssignments = null;

            if (folders.Any())
            {
                foreach (var folder in folders)
                {
                    if (folder.ServerRelativeUrl.Equals(folderServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // No break follows, so if two folders match, the last one's assignments
                        // are returned.
                        folderRoleAssignments = folder.ListItemAllFields.RoleAssignments;
                    }
                }
            }

            return folderRoleAssignments;
        }

        public IEnumerable<ContentType> GetListContentTypes(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic inputs = clientExecutionPlanContext.PlanData;

            List list = inputs.List;
            bool includeFolderContentType = inputs.IncludeFolderContentType;
            bool includeHiddenContentTypes = inputs.IncludeHiddenContentTypes;
            bool includeInvalidRedirectContentTypes = inputs.IncludeInvalidRedirectContentTypes;
            string contentTypeId = inputs.ContentTypeId;
            string contentTypeName = inputs.ContentTypeName;

            IEnumerable<ContentType> result;
            // When both an ID and a name are given, the ID wins and the name is ignored; with
            // neither, every content type left by the flags is returned.
            if (string.IsNullOrEmpty(contentTypeId) && string.IsNullOrEmpty(contentTypeName))
            {
                result = GetContentTypes(list, includeFolderContentType, includeHiddenContentTypes, includeInvalidRedirectContentTypes);
            }
            else if (!string.IsNullOrEmpty(contentTypeId))
            {
                result = GetContentTypes(list, includeFolderContentType, includeHiddenContentTypes, includeInvalidRedirectContentTypes)
                    .Where(ct => StringComparer.OrdinalIgnoreCase.Equals(ct.Id.StringValue, contentTypeId));
            }
            else
            {
                result = GetContentTypes(list, includeFolderContentType, includeHiddenContentTypes, includeInvalidRedirectContentTypes)
                    .Where(ct => ct.Name.Equals(contentTypeName, StringComparison.OrdinalIgnoreCase));
            }

            // The result is a deferred query: the filters only run when it is enumerated, so the
            // list's ContentTypes must be loaded by then.
            inputs.ContentTypes = result;
            return result;
        }

        /// <summary>
        /// Both optional flags default to true, and each false flag adds one more Where filter on
        /// the list's content types.
        /// </summary>
        private static IEnumerable<ContentType> GetContentTypes(List list, bool includeFolderContentType, bool includeHiddenContentTypes = true, bool includeInvalidRedirectContentTypes = true)
        {
            if (list == null)
            {
                // A null list throws here rather than returning an empty sequence.
                throw new ArgumentNullException(Resources.error_ListNotFound);
            }

            IEnumerable<ContentType> result = list.ContentTypes;

            // With all three flags true, no filter is needed and the collection is returned as is.
            if (includeFolderContentType && includeHiddenContentTypes && includeInvalidRedirectContentTypes)
            {
                return result;
            }

            if (!includeHiddenContentTypes)
            {
                result = result.Where(ct => !ct.Hidden);
            }

            if (!includeFolderContentType)
            {
                // Keeps an ID if it starts with either of the first two prefixes or does not start
                // with "0x0120". For example, "0x0120AB" is dropped, while "0x0120D520…" and
                // "0x0101" stay.
                result = result.Where(ct => ct.Id.ToString().StartsWith("0x0120D520") || ct.Id.ToString().StartsWith("0x012004") || !ct.Id.ToString().StartsWith("0x0120"));
            }

            if (!includeInvalidRedirectContentTypes)
            {
                // Aggregate chains one Where per prefix, so any ID starting with any listed prefix
                // is removed. This runs after the earlier filter, which means it also drops the
                // two prefixes that filter kept.
                result = new List<string>
                {
                    "0x0120D520",
                    "0x012004",
                    "0x0120D520A808",
                    "0x012002",
                    "0x0100A2CA87FF01B442AD93F37CD7DD0943EB",
                }.Aggregate(result, (current, contentTypeId) => current.Where(ct => !ct.Id.ToString().StartsWith(contentTypeId)));
            }

            return result;
        }

        /// <summary>
        /// Finds the list by an exact title match on the server and returns null when no list
        /// matches.
        /// </summary>
        public List CheckExist(string listTitle)
        {
            // LoadQuery queues the query; the results are filled in only after the ExecuteQuery
            // that follows.
            var q = this.Context.ClientContext.LoadQuery(this.Context.ClientContext.Web.Lists.Where(list => list.Title == listTitle));
            this.Context.ClientContext.ExecuteQuery();

            if (q.Count() > 0)
            {
                List l = q.First();
                this.Context.ClientContext.ExecuteQuery();

                return this.LoadList(l, false);
            }

            return null;
        }
    }
}
