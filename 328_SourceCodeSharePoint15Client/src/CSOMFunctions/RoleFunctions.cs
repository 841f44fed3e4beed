/*
 * Performs SharePoint role-definition work through the client object model: it creates, updates,
 * deletes and reads roles, clears permissions from a role, and binds users or groups to a role on
 * the current web. Most methods take their inputs from the dynamic PlanData of an
 * IClientExecutionPlanContext and queue CSOM requests. They call ExecuteQuery only when IsTerminal
 * is set, so non-terminal steps are sent in one round trip with later steps. Results such as
 * RoleDefinition and RoleCollection are written back into PlanData for later steps to read.
 * GetRolesQuery adds an Order-equality filter to the server query, built as an expression tree by
 * BuildGroupBinaryExpressionForQueryFields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Shared;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
	public partial class RoleFunctions
	{
		private readonly Context _context;

		/// <summary>
		/// Shared by the Where lambda and every property access built below, so the lambda body and
		/// the lambda's parameter are the same ParameterExpression instance; a body built from
		/// another instance would leave its parameter unbound.
		/// </summary>
		private static readonly ParameterExpression RoleParameter =
			Expression.Parameter(typeof(RoleDefinition), "Parameter Expression");

		public RoleFunctions(Context context)
		{
			_context = context;
		}

		/// <summary>
		/// An instance made here has a null _context, so only the plan-context methods can be used;
		/// GetRoleByName(string) and LoadRole need the context.
		/// </summary>
		public RoleFunctions()
		{
		}

		public RoleDefinition CreateRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			string roleName = planData.RoleName;
			Expression<Func<RoleDefinition, object>>[] roleRetrievals = planData.RoleRetrievals;
			// Must not be null, because GetBasePermissions calls Contains on it.
			string roleBasePermissions = planData.RoleBasePermissions;
			string roleOrder = planData.RoleOrder;
			string roleDescription = planData.RoleDescription;
			BasePermissions basePermissions = GetBasePermissions(roleBasePermissions);
			RoleDefinitionCreationInformation roleCreationInformation = new RoleDefinitionCreationInformation
			{
				Name = roleName,
				BasePermissions = basePermissions,
				Description = roleDescription,
				Order = Convert.ToInt32(roleOrder, CultureInfo.InvariantCulture),
			};

			RoleDefinition roleDefinition =
				clientExecutionPlanContext.Context.ClientContext.Web.RoleDefinitions.Add(roleCreationInformation);
			// The requested properties hold values only after ExecuteQuery has run, either here or
			// in a later terminal step.
			clientExecutionPlanContext.Context.ClientContext.Load(roleDefinition, roleRetrievals);

			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}

			// Stored so that later steps, such as AddUserToRole, can bind principals to the new
			// role in the same batch.
			planData.RoleDefinition = roleDefinition;
			return roleDefinition;
		}

		public void DeleteRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			string roleName = planData.RoleName;
			// GetByName makes no round trip, so an unknown name only fails when the batch is
			// executed.
			RoleDefinition roleDefinition = clientExecutionPlanContext.Context.ClientContext.Web.RoleDefinitions.GetByName(roleName);
			roleDefinition.DeleteObject();
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}
		}

		public void DeleteRolePermission(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			// The role's BasePermissions must already be loaded, for example through
			// RoleRetrievals in an earlier executed step, since Has and Clear read it locally.
			RoleDefinition roleDefinition = planData.RoleDefinition;
			List<string> basePermissions = planData.BasePermissions;
			foreach (string item in basePermissions)
			{
				PermissionKind permissionKind;
				// Names that do not parse as a PermissionKind, ignoring case and surrounding
				// spaces, are skipped without error.
				if (Enum.TryParse(item.Trim(), true, out permissionKind))
				{
					if (roleDefinition.BasePermissions.Has(permissionKind))
					{
						roleDefinition.BasePermissions.Clear(permissionKind);
					}
				}
			}

			// Assigning the property back to itself goes through its setter, so the in-place Clear
			// calls are recorded as a change before Update is queued.
			roleDefinition.BasePermissions = roleDefinition.BasePermissions;
			roleDefinition.Update();
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}
		}

		public void AddUserToRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			User user = planData.User;
			RoleDefinition roleDefinition = planData.RoleDefinition;
			AddPrincipalToRoleDefinition(user, roleDefinition, clientExecutionPlanContext);
		}

		public void AddGroupToRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;

			Group group = planData.Group;
			RoleDefinition roleDefinition = planData.RoleDefinition;
			AddPrincipalToRoleDefinition(group, roleDefinition, clientExecutionPlanContext);
		}

		private void AddPrincipalToRoleDefinition(Principal principal, RoleDefinition roleDefinition,
			IClientExecutionPlanContext clientExecutionPlanContext)
		{
			// A binding collection holding only this role, so the new assignment grants the
			// principal exactly this role at the web level.
			RoleDefinitionBindingCollection roleBindingCollection =
				new RoleDefinitionBindingCollection(clientExecutionPlanContext.Context.ClientContext)
				{
					roleDefinition
				};

			clientExecutionPlanContext.Context.ClientContext.Web.RoleAssignments.Add(principal, roleBindingCollection);

			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}
		}

		public void RemoveUserFromRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			User user = planData.User;
			RoleDefinition roleDefinition = planData.RoleDefinition;
			RemovePrincipalFromRoleDefinition(user, roleDefinition, clientExecutionPlanContext);
		}

		public void RemoveGroupFromRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Group group = planData.Group;
			RoleDefinition roleDefinition = planData.RoleDefinition;
			RemovePrincipalFromRoleDefinition(group, roleDefinition, clientExecutionPlanContext);
		}

		public RoleDefinition UpdateRole(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;

			string roleName = planData.RoleName;
			Expression<Func<RoleDefinition, object>>[] roleRetrievals = planData.RoleRetrievals;

			string roleBasePermissions = planData.RoleBasePermissions;
			string roleOrder = planData.RoleOrder;
			string roleDescription = planData.RoleDescription;

			RoleDefinition roleDefinition =
				clientExecutionPlanContext.Context.ClientContext.Web.RoleDefinitions.GetByName(roleName);

			// Null or empty inputs leave the current value in place, so an update cannot set the
			// description to an empty string.
			if (!string.IsNullOrEmpty(roleOrder))
			{
				roleDefinition.Order = Convert.ToInt32(roleOrder, CultureInfo.InvariantCulture);
			}

			if (!string.IsNullOrEmpty(roleBasePermissions))
			{
				BasePermissions basePermissions = GetBasePermissions(roleBasePermissions);
				// Replaces the whole permission set rather than merging it: "ViewPages" on a role
				// that had ViewListItems leaves only ViewPages.
				roleDefinition.BasePermissions = basePermissions;
			}

			if (!string.IsNullOrEmpty(roleDescription))
			{
				roleDefinition.Description = roleDescription;
			}

			roleDefinition.Update();
			// Loaded after Update is queued, so once the query runs the retrieved properties show
			// the updated values.
			clientExecutionPlanContext.Context.ClientContext.Load(roleDefinition, roleRetrievals);
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}

			return roleDefinition;
		}

		public IEnumerable<RoleDefinition> GetRoles(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			IList<QueryField> queryFields = planData.QueryFields;
			IQueryable<RoleDefinition> rolesQuery = planData.RolesQuery;
			IEnumerable<RoleDefinition> roles = clientExecutionPlanContext.Context.ClientContext.LoadQuery(rolesQuery);
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

				// Results exist only after ExecuteQuery; an in-memory pass through CsomFilters
				// runs only when query fields are given and at least one role came back.
				List<RoleDefinition> resultCollection = roles as List<RoleDefinition> ?? roles.ToList();
				if (queryFields == null || queryFields.Count == 0 || !resultCollection.Any())
				{
					return resultCollection;
				}

				CsomFilters csomFilters = new CsomFilters();
				return csomFilters.FilterRoles(resultCollection, queryFields);
			}

			// When not terminal, the enumerable is still empty and is parked in PlanData to be
			// read after a later step executes the batch.
			planData.RoleCollection = roles;
			return roles;
		}

		public RoleDefinition GetRoleByName(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			string roleName = planData.RoleName;
			RoleDefinition roleDefinition =
				clientExecutionPlanContext.Context.ClientContext.Web.RoleDefinitions.GetByName(roleName);
			Expression<Func<RoleDefinition, object>>[] roleRetrievals = planData.RoleRetrievals;
			clientExecutionPlanContext.Context.ClientContext.Load(roleDefinition, roleRetrievals);
			if (clientExecutionPlanContext.IsTerminal)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}

			planData.RoleDefinition = roleDefinition;
			return roleDefinition;
		}

		public RoleDefinition GetRoleByName(string roleName)
		{
			RoleDefinition roleDefinition = _context.ClientContext.Web.RoleDefinitions.GetByName(roleName);
			RoleDefinition roleDefinition1 = LoadRole(roleDefinition);
			return roleDefinition1;
		}

		internal RoleDefinition LoadRole(RoleDefinition role)
		{
			// Loads a fixed set of five properties and always executes right away, whatever the
			// plan state.
			_context.ClientContext.Load(role, g => g.Name, g => g.Description, g => g.BasePermissions, g => g.Order, g => g.RoleTypeKind);
			_context.ClientContext.ExecuteQuery();
			return role;
		}

		private static BasePermissions GetBasePermissions(string roleBasePermissions)
		{
			BasePermissions basePermissions = new BasePermissions();
			// With a comma present, only commas split: "ViewPages, AddListItems;OpenItems" gives
			// the pieces "ViewPages" and " AddListItems;OpenItems", and Enum.Parse throws
			// ArgumentException on the second piece.
			if (roleBasePermissions.Contains(';') || roleBasePermissions.Contains(','))
			{
				List<string> permissions = new List<string>();
				List<string> allPermission = roleBasePermissions.Contains(',')
					? roleBasePermissions.Split(',').ToList()
					: roleBasePermissions.Split(';').ToList();

				foreach (string permission in allPermission)
				{
					// The duplicate key is the untrimmed upper-case text, so "ViewPages" and "
					// viewpages" both reach Set; setting the same bit twice does not change the
					// result.
					if (permissions.Contains(permission.ToUpper(CultureInfo.InvariantCulture)))
					{
						continue;
					}

					// An unknown name or an empty piece, such as one after a trailing comma,
					// throws ArgumentException.
					basePermissions.Set((PermissionKind)Enum.Parse(typeof(PermissionKind), permission.Trim(), true));
					permissions.Add(permission.ToUpper(CultureInfo.InvariantCulture));
				}
			}
			else
			{
				// A single permission name, parsed ignoring case.
				basePermissions.Set((PermissionKind)Enum.Parse(typeof(PermissionKind), roleBasePermissions.ToLower(CultureInfo.InvariantCulture).Trim(), true));
			}

			return basePermissions;
		}

		public IQueryable<RoleDefinition> GetRolesQuery(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planData = clientExecutionPlanContext.PlanData;
			Expression<Func<RoleDefinition, object>>[] roleRetrievals = planData.RoleRetrievals;
			IQueryable<RoleDefinition> rolesQuery =
				clientExecutionPlanContext.Context.ClientContext.Web.RoleDefinitions.IncludeWithDefaultProperties(roleRetrievals);
			IList<QueryField> queryFields = planData.QueryFields;
			if (queryFields != null && queryFields.Any())
			{
				Expression whereExpression = BuildGroupBinaryExpressionForQueryFields(queryFields.ToList());

				if (whereExpression != null)
				{
					ParameterExpression parameterExpression = RoleParameter;

					// Wraps the current query in Queryable.Where(query, p => filter) and has the
					// provider build a query from it, so the filter goes to the server as part of
					// the CSOM query instead of being applied after loading.
					MethodCallExpression whereMethod =
						Expression.Call(
							typeof(Queryable),
							"Where",
							new Type[] { rolesQuery.ElementType },
							rolesQuery.Expression,
							Expression.Lambda<Func<RoleDefinition, bool>>(whereExpression, parameterExpression)
						);
					rolesQuery = rolesQuery.Provider.CreateQuery<RoleDefinition>(whereMethod);
				}
			}

			return rolesQuery.AsQueryable();
		}

		public static BinaryExpression BuildGroupBinaryExpressionForQueryFields(IList<QueryField> queryFields)
		{
			if (!queryFields.Any())
			{
				return null;
			}

			ParameterExpression parameterExpression = RoleParameter;

			Expression existingExpression = null;
			BinaryExpression equalsExpression = null;
			Expression right = null;

			foreach (QueryField queryField in queryFields)
			{
				// GetProperty returns null for a name that is not a RoleDefinition property, and
				// Expression.Property then throws; every query field must name a real property,
				// even one that adds no condition.
				Expression left = Expression.Property(parameterExpression,
					typeof(RoleDefinition).GetProperty(queryField.PropertyName));
				string filterType = queryField.PropertyName;
				right = null;
				// Only Order fields produce a comparison; fields for any other property add
				// nothing to the filter.
				if (filterType == "Order")
				{
					// The value goes through ToString and an invariant int.Parse, so "5" gives 5
					// and "abc" throws FormatException.
					right = Expression.Constant(int.Parse(queryField.PropertyValue.ToString(), CultureInfo.InvariantCulture));
				}

				if (right != null)
				{
					equalsExpression =
						Expression.Equal(left, right);

					// Conditions are chained with AndAlso in list order: Order=5, Name=x, Order=7
					// gives p.Order == 5 && p.Order == 7.
					if (existingExpression != null)
					{
						equalsExpression =
							Expression.AndAlso(existingExpression, equalsExpression);
					}

					existingExpression = equalsExpression;
				}
			}

			// Holds the whole chain, or null when no Order field was present, in which case
			// GetRolesQuery adds no Where.
			return equalsExpression;
		}
	}
}
