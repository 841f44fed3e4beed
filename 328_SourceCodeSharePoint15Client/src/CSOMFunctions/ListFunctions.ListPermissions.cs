using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.XPath;
using SourceCode.SharePoint15.Client.Shared.REST;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
	/// <summary>
	/// The list functions class
	/// </summary>
	public partial class ListFunctions : ListBaseFunctions, IListFunctions

	{
		/// <summary>
		/// Checks the list's existence. Can then be used where a SharePoint List is expected. e.g. You could pass this list into the ListField function retrievals parameters to only return specific fields.
		/// </summary>
		/// <param name="predicate">The predicate. e.g. list.Title == "Test1"</param>
		/// <param name="retrievals">The list the retrievals that you want to loadon the item e.g. list.RootFolder.</param>
		/// <returns>The List if found, else null.</returns>
		public Microsoft.SharePoint.Client.List CheckExist(Expression<Func<Microsoft.SharePoint.Client.List, bool>> predicate,
			params Expression<Func<Microsoft.SharePoint.Client.List, object>>[] retrievals)
		{
			// Include limits which properties load, and Where is evaluated on the server, so only
			// matching lists come back.
			var listQuery = Context.ClientContext.Web.Lists.Include(retrievals).Where(predicate);
			var lists = Context.ClientContext.LoadQuery(listQuery);
			Context.ClientContext.ExecuteQuery();

			// Returns the first match, or null when none; callers must handle null.
			return lists.FirstOrDefault();
		}

		/// <summary>
		/// checks the list exits using the id of the list provided in the plan data
		/// </summary>
		/// <param name="clientExecutionPlanContext"></param>
		/// <returns></returns>
		public bool CheckExistById(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			// Throws if the plan data has no ListId or it is not a Guid.
			var listId = (Guid)planData.ListId;

			var lists = clientExecutionPlanContext.Context.ClientContext.LoadQuery(clientExecutionPlanContext.Context.ClientContext.Web.Lists.Where(list => list.Id == listId));
			clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

			// True only when a list with that id exists on the current web.
			return lists.Any();
		}

		/// <summary>
		/// Resets the list to inherit permissions from its parent.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		public void DeleteUniquePermissions(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Microsoft.SharePoint.Client.List list = planData.List;

			list.ResetRoleInheritance();

			// Reset is queued only; it reaches the server when this step is terminal or a later
			// terminal step executes the batch.
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}
		}

		/// <summary>
		/// Breaks the list permissions from their parents enabling unique list based permissions.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		public void StopInheritingPermissions(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Microsoft.SharePoint.Client.List list = planData.List;

			// Copies the current role assignments to the list and keeps child scopes as they are,
			// so users keep their access once inheritance is broken.
			list.BreakRoleInheritance(true, false);

			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}
		}

		/// <summary>
		/// Removes the group or user permission from this list.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		public void RemoveGroupOrUserPermission(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Microsoft.SharePoint.Client.List list = planData.List;

			// The shared role-assignment routine reads the target from SecurableObject, so it must
			// be set before the call.
			planData.SecurableObject = list;

			SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, true);
		}

		/// <summary>
		/// Adds the group or user permission for this list.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		public void AddGroupOrUserPermission(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Microsoft.SharePoint.Client.List list = planData.List;

			planData.SecurableObject = list;

			SecurableObjectFunctions.UpdateSecurableObjectRoleAssignments(clientExecutionPlanContext, false);
		}

		/// <summary>
		/// Gets the list properties.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		/// <returns> returns the list </returns>
		public string GetListProperties(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			var serviceUrl = new StringBuilder();
			var oDataOp = new ODataOperations(clientExecutionPlanContext.Context.ServiceTimeOut, clientExecutionPlanContext.Context.SiteUrl);

			dynamic planData = clientExecutionPlanContext.PlanData;
			string idOrTitleProp = planData.IdOrTitleProperty;
			string idOrTitlePropVal = planData.IdOrTitlePropertyValue;
			List<string> selectFields = planData.SelectFields;
			// Only "Title" and "Id" are accepted, in any casing; any other value throws.
			if (idOrTitleProp.Equals("Title", StringComparison.OrdinalIgnoreCase))
			{
				serviceUrl.Append(oDataOp.PrepareListBaseQuery(clientExecutionPlanContext.Context.SiteUrl, idOrTitlePropVal));
			}
			else if (idOrTitleProp.Equals("Id", StringComparison.OrdinalIgnoreCase))
			{
				// The value must be a valid Guid string, otherwise the constructor throws a
				// FormatException.
				var listID = new Guid(idOrTitlePropVal);
				serviceUrl.Append(oDataOp.PrepareListBaseQuery(clientExecutionPlanContext.Context.SiteUrl, listID));
			}
			else
			{
				throw new ArgumentException("idOrTitleProperty");
			}

			// With no select fields the query returns the default list properties.
			if (selectFields != null && selectFields.Any())
			{
				serviceUrl.Append(oDataOp.AddSelectQueryOption(selectFields.ToArray(), QueryStringParameterType.StartingType));
			}

			//Adds Expand property in REST call.
			var expandFields = new HashSet<string>();

			// A select field such as "Author/Title" needs "Author" expanded; the set keeps each
			// prefix once, so "Author/Title" and "Author/Id" give a single expand entry.
			foreach (var fieldToExpand in selectFields ?? Enumerable.Empty<string>())
			{
				if (fieldToExpand.Contains("/"))
				{
					var expFieldString = fieldToExpand.Split('/')[0];
					if (!expandFields.Contains(expFieldString))
					{
						expandFields.Add(expFieldString);
					}
				}
			}

			// Added even when the set is empty; the helper receives an empty array in that case.
			serviceUrl.Append(oDataOp.AddExpandQueryOption(expandFields.ToArray(), QueryStringParameterType.ANDType));

			// Returns the raw response body unparsed, leaving interpretation to the caller.
			return oDataOp.ExecuteRESTSingleResultQueryWithoutParsing(serviceUrl.ToString(), HTTPMethodType.GET, clientExecutionPlanContext.Context.OAuthToken);
		}

		/// <summary>
		/// Adds the content types.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context.</param>
		/// <exception cref="System.Exception"></exception>
		public void AddContentTypes(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Microsoft.SharePoint.Client.List list = planData.List;
			// The list's content types must already be loaded on the client; this only copies what
			// was fetched earlier, so an unloaded collection fails here rather than going to the
			// server.
			var listContentTypes = list.ContentTypes.ToList();
			List<string> contentTypeNames = planData.ContentTypeNames;
			ContentTypeCollection availableContentTypes = planData.AvailableContentTypes;
			var contentTypesToAdd = new HashSet<ContentType>();
			foreach (string contentTypeName in contentTypeNames)
			{
				// Names are matched case-insensitively, so a name repeated in the plan with
				// different casing resolves to one content type and is added at most once.
				if (!contentTypesToAdd.Any(c => StringComparer.OrdinalIgnoreCase.Equals(c.Name, contentTypeName)))
				{
					var returnContentType = availableContentTypes.FirstOrDefault(c => StringComparer.OrdinalIgnoreCase.Equals(c.Name, contentTypeName));

					if (returnContentType == null)
					{
						// One unknown name aborts the whole call before any content type is added,
						// so a partial set is never queued.
						throw new Exception(string.Format("Content Type {0} is not available", contentTypeName));
					}
					else
					{
						contentTypesToAdd.Add(returnContentType);
					}
				}
			}

			foreach (var contentType in contentTypesToAdd)
			{
				// Compared against the snapshot taken before the loop, so types already on the
				// list are skipped by name regardless of case.
				if (listContentTypes.All(c => !StringComparer.OrdinalIgnoreCase.Equals(c.Name, contentType.Name)))
				{
					list.ContentTypes.AddExistingContentType(contentType);
					list.Update();
				}
			}

			// Non-terminal steps only queue their changes; the final step of the plan sends
			// everything in one round trip.
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}
		}
	}
}
