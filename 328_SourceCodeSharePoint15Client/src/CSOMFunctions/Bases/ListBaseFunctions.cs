/*
 * Builds and runs SharePoint client object model (CSOM) requests for lists, their fields and
 * folders: loading a list's properties, looking up a field, resolving or creating folders, and
 * composing LINQ queries over a web's lists with filters built from QueryField entries. Methods
 * that take an IClientExecutionPlanContext read their inputs from its dynamic PlanData and write
 * results such as Field, Folder or NewFolder back into it. They call ExecuteQuery themselves only
 * when the step is terminal; otherwise their loads stay queued for a later round trip, though
 * CreateFolder's existence probes execute at once. The other methods run against the Context given
 * at construction, or against a passed client context, and execute immediately. Folder lookups
 * wrap the request in an ExceptionHandlingScope with an empty catch and treat a folder whose Name
 * never loaded as missing.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
	public partial class ListBaseFunctions
	{
		#region Fields
		/// <summary>
		/// Backing store for Context; the instance methods that use it (GetFolder(list,
		/// folderPath), the LoadList overloads without a context argument, GetListsQuery(bool))
		/// need it set first, either by the constructor or by the property.
		/// </summary>
		private Context _context;

		/// <summary>
		/// One shared parameter instance used by every member expression built in
		/// BuildListExpressionForQueryFields and by the Where lambda in BuildListExpression. The
		/// lambda parameter must be the very same ParameterExpression object as the one inside the
		/// body, so a fresh Expression.Parameter with the same name would leave the body's
		/// references unbound.
		/// </summary>
		private static readonly ParameterExpression ListParameter =
			Expression.Parameter(typeof(Microsoft.SharePoint.Client.List), "Parameter Expression");
		#endregion

		#region Properties
		/// <summary>
		/// Gets the SharePoint contextual information.
		/// </summary>
		/// <value>The SharePoint contextual information.</value>
		public Context Context
		{
			get
			{
				return _context;
			}
			set
			{
				_context = value;
			}
		}
        #endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ListBaseFunctions"/> class.
		/// </summary>
		public ListBaseFunctions()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListBaseFunctions"/> class.
		/// </summary>
		/// <param name="context">The SharePoint contextual information.</param>
		public ListBaseFunctions(Context context)
		{
			_context = context;
		}
		#endregion

        /// <summary>
        /// Delegates to a new ContentTypeFunctions built on this instance's Context, so lookup by
        /// name or id follows that class's rules for the given list.
        /// </summary>
        internal Microsoft.SharePoint.Client.ContentType GetContentType(Microsoft.SharePoint.Client.List list, string contentTypeNameOrId)
        {
            var basicHelper = new ContentTypeFunctions(Context);
            return basicHelper.GetContentTypeByNameOrId(list, contentTypeNameOrId);
        }

        /// <summary>
        /// Works on the list's own client context rather than on this instance's Context, which is
        /// why the method can be static. It may make two round trips: one to load the Fields
        /// collection if it isn't loaded yet, and one for the field itself.
        /// </summary>
        internal static Microsoft.SharePoint.Client.Field GetFieldByTitleOrInternalName(Microsoft.SharePoint.Client.List list, string titleOrInternalName)
        {
            #region Set initial retrievals
            // Loading Fields only when it isn't instantiated avoids refetching the whole
            // collection when a caller has already loaded it.
            if (!list.IsObjectPropertyInstantiated("Fields"))
            {
                list.Context.Load(list, l => l.Fields);
                list.Context.ExecuteQuery();
            }
            #endregion

            // CSOM defers the lookup, so a title or internal name with no match doesn't fail here;
            // the server reports it only when ExecuteQuery runs below.
            var listField = list.Fields.GetByInternalNameOrTitle(titleOrInternalName);
            // Loads a fixed set of scalar field properties in one request, so callers can read any
            // of these without another load.
            list.Context.Load(listField, field => field.DefaultValue,
                field => field.FieldTypeKind, field => field.FromBaseType, field => field.Group,
                field => field.Hidden, field => field.InternalName, field => field.EntityPropertyName,
                field => field.ReadOnlyField, field => field.Required, field => field.Scope,
                field => field.Sealed, field => field.Sortable, field => field.StaticName,
                field => field.Title, field => field.TypeAsString, field => field.ValidationFormula,
                field => field.ValidationMessage);
            list.Context.ExecuteQuery();
            return listField;
        }

        /// <summary>
        /// Plan-step variant: expects PlanData.List, PlanData.FieldInternalNameOrTitle and
        /// PlanData.FieldRetrievals, and stores the resulting field in PlanData.Field so that later
        /// steps can read it before or after the batch executes.
        /// </summary>
        public Microsoft.SharePoint.Client.Field GetFieldByTitleOrInternalName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The cast to the concrete ClientExecutionPlanContext gives access to
            // PropertyExistsInPlanData, which the interface doesn't expose.
            var clientContext = (ClientExecutionPlanContext)clientExecutionPlanContext;
            var fieldRetrievals = (Expression<Func<Field, object>>[])planData.FieldRetrievals;
            var list = (Microsoft.SharePoint.Client.List)planData.List;
            string fieldTitleOrInternalName = planData.FieldInternalNameOrTitle;
            var field = list.Fields.GetByInternalNameOrTitle(fieldTitleOrInternalName);

            #region Set intial retrievals
            list.Context.Load(field, fieldRetrievals);
            // Both ExpectingChoiceField and ChoiceFieldRetrievals must be present; only the
            // presence of ExpectingChoiceField is tested, not its value.
            if (clientContext.PropertyExistsInPlanData("ExpectingChoiceField") && clientContext.PropertyExistsInPlanData("ChoiceFieldRetrievals"))
            {
                // CastTo gives a FieldChoice proxy over the same server object, so choice-specific
                // properties join the same batch. The retrievals are typed on FieldMultiChoice,
                // the base of FieldChoice, so the load goes through that type.
                var choiceField = clientExecutionPlanContext.Context.ClientContext.CastTo<FieldChoice>(field);
                var choiceRetrievals = (Expression<Func<FieldMultiChoice, object>>[])planData.ChoiceFieldRetrievals;
                list.Context.Load(choiceField, choiceRetrievals);
            }
            #endregion

            // A non-terminal step only queues the loads, and the returned field's properties stay
            // unavailable until a later step executes the batch.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            planData.Field = field;
            return field;
        }

        /// <summary>
        /// Resolves PlanData.FolderPath directly as a server-relative URL against the web, with no
        /// list root prefixed, and loads PlanData.FolderRetrievals. Unlike
        /// GetFolderByServerRelativeUrl, it never turns a missing folder into null and doesn't
        /// write a result into PlanData.
        /// </summary>
        public Microsoft.SharePoint.Client.Folder GetFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            string relativeUrl = planData.FolderPath;
            var folderRetrievals = (Expression<Func<Folder, object>>[])planData.FolderRetrievals;

            Folder folder;
            // The exception handling scope lets a bad path fail on the server without making the
            // whole batch throw at ExecuteQuery.
            var ehs = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
            using (ehs.StartScope())
            {
                using (ehs.StartTry())
                {
                    folder = clientExecutionPlanContext.Context.ClientContext.Web.GetFolderByServerRelativeUrl(relativeUrl);
                    clientExecutionPlanContext.Context.ClientContext.Load(folder, folderRetrievals);
                }
                // The empty catch discards the server error, so a missing folder returns as a
                // folder object whose properties were never filled in.
                using (ehs.StartCatch()) { }
            }
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            return folder;
        }

        /// <summary>
        /// Expects PlanData.List with RootFolder.ServerRelativeUrl already loaded, because that
        /// value is read here on the client to build the URL. PlanData.FolderPath is optional and
        /// relative to the list root; the result, or null, goes into PlanData.Folder.
        /// </summary>
        public Microsoft.SharePoint.Client.Folder GetFolderByServerRelativeUrl(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            string folderPath = planData.FolderPath;
            var list = (Microsoft.SharePoint.Client.List)planData.List;

            Expression<Func<Folder, object>>[] folderRetrievals = null;
            var relativeUrl = UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, true, true);
            // When the plan gives no FolderRetrievals, ServerRelativeUrl and Name are written into
            // PlanData as defaults for later steps.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("FolderRetrievals"))
            {
                planData.FolderRetrievals = new Expression<Func<Folder, object>>[] { f => f.ServerRelativeUrl, f => f.Name };
            }
            else
            {
                folderRetrievals = (Expression<Func<Folder, object>>[])planData.FolderRetrievals;
            }

            // Without a folder path the URL stays at the list root, so the root folder itself is
            // returned.
            if (!string.IsNullOrEmpty(folderPath))
            {
                relativeUrl += UrlFunctions.GetFormattedRelativeUrl(folderPath, false);
            }

            Folder folder;
            var ehs = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
            using (ehs.StartScope())
            {
                using (ehs.StartTry())
                {
                    folder = clientExecutionPlanContext.Context.ClientContext.Web.GetFolderByServerRelativeUrl(relativeUrl);
                    clientExecutionPlanContext.Context.ClientContext.Load(folder, folderRetrievals);
                }
                using (ehs.StartCatch()) { }
            }
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            // An ExceptionHandlingScope with an empty catch swallows a server-side "folder not
            // found" error, so a missing folder comes back with Name never loaded. This check
            // turns that case into null. It is only reliable after ExecuteQuery has run, so it is
            // applied only for a terminal plan.
            if (clientExecutionPlanContext.IsTerminal && !folder.IsPropertyAvailable("Name"))
            {
                // A null Folder in PlanData tells later steps the path didn't resolve.
                folder = null;
            }
            planData.Folder = folder;
            return folder;
        }

		/// <summary>
		/// Gets the specified folder of a list.
		/// </summary>
		/// <param name="clientContext">SharePoint client context for the web (C# Only)</param>
		/// <param name="list">The list that contains the folder.</param>
		/// <param name="folderPath">The folder path.</param>
		/// <returns></returns>
		internal static Microsoft.SharePoint.Client.Folder GetFolder(Microsoft.SharePoint.Client.ClientContext clientContext, Microsoft.SharePoint.Client.List list, string folderPath)
		{
            // The list root URL is formatted first; a non-empty folder path is then formatted and
            // appended, so "A/B/" on a list rooted at the site's Shared Documents folder resolves
            // beneath that root.
            var relativeUrl = UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, true, true);
            Folder folder;
            var ehs = new ExceptionHandlingScope(clientContext);
            if (!string.IsNullOrEmpty(folderPath))
            {
                relativeUrl += UrlFunctions.GetFormattedRelativeUrl(folderPath, false);
            }
            using (ehs.StartScope())
            {
                using (ehs.StartTry())
                {
                    folder = clientContext.Web.GetFolderByServerRelativeUrl(relativeUrl);
                    // Name is loaded on purpose: the check below uses its absence as the sign that
                    // the try block failed on the server.
                    clientContext.Load(folder, f => f.Name, f => f.ServerRelativeUrl);
                }
                using (ehs.StartCatch()) { }
            }
            clientContext.ExecuteQuery();
            // After ExecuteQuery, Name is available only if the server found the folder; otherwise
            // the swallowed error leaves it unloaded.
            if (!folder.IsPropertyAvailable("Name"))
            {
                folder = null;
            }
			return folder;
		}

        /// <summary>
        /// Gets the specified folder of a list.
        /// </summary>        
        /// <param name="list">The list that contains the folder.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns></returns>
        public Microsoft.SharePoint.Client.Folder GetFolder(Microsoft.SharePoint.Client.List list, string folderPath)
        {
            var relativeUrl = UrlFunctions.GetFormattedRelativeUrl(list.RootFolder.ServerRelativeUrl, true, true);
            Folder folder;
            var ehs = new ExceptionHandlingScope(_context.ClientContext);
            if (!string.IsNullOrEmpty(folderPath))
            {
                relativeUrl += UrlFunctions.GetFormattedRelativeUrl(folderPath, false);
            }
            using (ehs.StartScope())
            {
                using (ehs.StartTry())
                {
                    folder = _context.ClientContext.Web.GetFolderByServerRelativeUrl(relativeUrl);
                    _context.ClientContext.Load(folder, f => f.Name, f => f.ServerRelativeUrl);
                }
                using (ehs.StartCatch()) { }
            }
            _context.ClientContext.ExecuteQuery();
            if (!folder.IsPropertyAvailable("Name"))
            {
                folder = null;
            }
            return folder;
        }

		/// <summary>
		/// Loads the list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="returnNull">if set to <c>true</c> [return null].</param>
		/// <param name="retrievals">The additional properties to retrieve.</param>
		/// <returns></returns>
		internal Microsoft.SharePoint.Client.List LoadList(Microsoft.SharePoint.Client.List list, bool returnNull,
			params Expression<Func<Microsoft.SharePoint.Client.List, object>>[] retrievals)
		{
			return LoadList(_context, list, returnNull, retrievals);
		}

		/// <summary>
		/// Loads the list.
		/// </summary>
		/// <param name="context">The SharePoint contextual information.</param>
		/// <param name="list">The list.</param>
		/// <param name="returnNull">if set to <c>true</c> [return null].</param>
		/// <param name="retrievals">The retrievals.</param>
		/// <returns></returns>
		internal Microsoft.SharePoint.Client.List LoadList(Context context, Microsoft.SharePoint.Client.List list, bool returnNull, params Expression<Func<Microsoft.SharePoint.Client.List, object>>[] retrievals)
		{
			Microsoft.SharePoint.Client.List returnValue = null;
			if ((retrievals != null) && (retrievals.Any()))
			{
				returnValue = LoadListWithSpecifiedProperties(context, list, returnNull, true, retrievals);
			}
			else
			{
				var defaultProperties = LoadListDefaultProperties();
				returnValue = LoadListWithSpecifiedProperties(context, list, returnNull, true, defaultProperties);
			}
			return returnValue;
		}

		/// <summary>
		/// Loads the list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="returnNull">if set to <c>true</c> [return null].</param>
		/// <param name="placeContextInErrorStateOnFail">Place the SharePoint contextual information in an error state upon on fail (Default: true).</param>
		/// <param name="retrievals">The retrievals.</param>
		public Microsoft.SharePoint.Client.List LoadList(
			Microsoft.SharePoint.Client.List list, bool returnNull, bool placeContextInErrorStateOnFail,
			params Expression<Func<Microsoft.SharePoint.Client.List, object>>[] retrievals)
		{
			Microsoft.SharePoint.Client.List returnValue = null;
			if ((retrievals != null) && (retrievals.Any()))
			{
				returnValue = LoadListWithSpecifiedProperties(_context, list,
					returnNull, placeContextInErrorStateOnFail, retrievals);
			}
			else
			{
				var defaultProperties = LoadListDefaultProperties();
				returnValue = LoadListWithSpecifiedProperties(_context, list, returnNull, placeContextInErrorStateOnFail, defaultProperties);
			}
			return returnValue;
		}

        /// <summary>
        /// Loads the requested list properties and executes at once, returning the same list object
        /// on success. On any exception it returns null when returnNull is true; otherwise it
        /// rethrows with the original stack trace. When placeContextInErrorStateOnFail is false and
        /// the client context is an ErrorTrackingClientContext, execution goes through that class's
        /// ExecuteQuery(false) overload; any other context type runs the plain ExecuteQuery.
        /// </summary>
        public Microsoft.SharePoint.Client.List LoadListWithSpecifiedProperties(
            Context context, Microsoft.SharePoint.Client.List list, bool returnNull, bool placeContextInErrorStateOnFail,
            params Expression<Func<Microsoft.SharePoint.Client.List, object>>[] retrievals)
        {
            Microsoft.SharePoint.Client.List returnValue = null;
            try
            {
                context.ClientContext.Load(list, retrievals);
                if (placeContextInErrorStateOnFail)
                {
                    context.ClientContext.ExecuteQuery();
                }
                else
                {
                    var errorTrackingCtx = context.ClientContext as ErrorTrackingClientContext;
                    if (errorTrackingCtx == null)
                    {
                        context.ClientContext.ExecuteQuery();
                    }
                    else
                    {
                        errorTrackingCtx.ExecuteQuery(false);
                    }
                }
                // Set only after execution succeeds, so the catch path leaves the null initial
                // value in place.
                returnValue = list;
            }
            catch (Exception)
            {
                if (!returnNull)
                {
                    throw;
                }
            }
            return returnValue;
        }

		/// <summary>
		/// Gets the lists query.
		/// </summary>
		/// <param name="includeCollections">if set to <c>true</c> [include collection data].</param>
		/// <returns></returns>
		public IQueryable<Microsoft.SharePoint.Client.List> GetListsQuery(bool includeCollections)
		{
			return GetListsQuery(includeCollections, false, _context.ClientContext.Web.Lists);
		}

		/// <summary>
		/// Gets the lists query.
		/// </summary>
		/// <param name="includeCollections">if set to <c>true</c> [include collections].</param>
		/// <param name="packageAndDeployment">if set to <c>true</c> [package and deployment].</param>
		/// <param name="lists">The lists.</param>
		/// <returns></returns>
        public IQueryable<Microsoft.SharePoint.Client.List> GetListsQuery(bool includeCollections, bool packageAndDeployment, Microsoft.SharePoint.Client.ListCollection lists)
		{
            // Package-and-deployment mode takes precedence and ignores includeCollections.
            if (packageAndDeployment)
            {
                return GetPAndDListQuery(lists);
            }

            IQueryable<Microsoft.SharePoint.Client.List> returnValue = GetBasicListQuery(lists);

			// With includeCollections, the basic query is replaced entirely by
			// GetListWithFieldsAndContentTypesQuery rather than extended.
			if (includeCollections)
			{
                returnValue = GetListWithFieldsAndContentTypesQuery(lists);
			}
			return returnValue;
		}
       
        /// <summary>
        /// Gets the lists query.
        /// </summary>
        /// <param name="includeCollections">if set to <c>true</c> [include collections].</param>
        /// <param name="baseType">The base type.</param>
        /// <returns></returns>
        public IQueryable<Microsoft.SharePoint.Client.List> GetListsQuery(bool includeCollections, BaseType baseType)
        {
            var returnValue = from l in GetListsQuery(includeCollections)
                              where l.BaseType == baseType
                              select l;
            return returnValue;
        }
       
        /// <summary>
        /// Gets the lists query.
        /// </summary>
        /// <param name="includeCollections">if set to <c>true</c> [include collections].</param>
        /// <param name="baseType">The base type.</param>
        /// <param name="excludedBaseType">Flag is basetype must be included or excluded in the query.</param>
        /// <returns></returns>
        public IQueryable<Microsoft.SharePoint.Client.List> GetListsQuery(bool includeCollections, BaseType baseType, bool excludedBaseType)
        {
            if (excludedBaseType)
            {
                var returnValue = from l in GetListsQuery(includeCollections)
                                  where l.BaseType != baseType
                                  select l;
                return returnValue;
            }
            else 
            {
                var returnValue = from l in GetListsQuery(includeCollections)
                                  where l.BaseType == baseType
                                  select l;
                return returnValue;
            }
        }
		
        /// <summary>
        /// Gets the lists query items.
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public IQueryable<Microsoft.SharePoint.Client.List> GetListsQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var local = (ClientExecutionPlanContext)clientExecutionPlanContext;
            var data = (dynamic)clientExecutionPlanContext.PlanData;
            if (!local.PropertyExistsInPlanData("IncludeCollections"))
            {
                throw new Exception("IncludeCollections");
            }
            if (!local.PropertyExistsInPlanData("QueryFields"))
            {
                throw new ArgumentException("QueryFields");
            }
            if (!local.PropertyExistsInPlanData("ListCollection"))
            {
                throw new ArgumentException("ListCollection");
            }

            // Converting the dynamic value to List<QueryField> keeps the same list object, so the
            // Add calls below modify PlanData.QueryFields in place; calling this twice on one plan
            // appends the two filters twice.
            List<QueryField> queryFields = data.QueryFields;
            var baseTypeQueryField = new QueryField { PropertyName = "BaseType", PropertyValue = BaseType.DocumentLibrary, QueryFieldOperator = local.PropertyExistsInPlanData("ReturnOnlyLibraries") ? QueryFieldOperator.Equals : QueryFieldOperator.NotEquals };
            var isPrivateQueryField = new QueryField { PropertyName = "IsPrivate", PropertyValue = false, QueryFieldOperator = QueryFieldOperator.Equals };
            queryFields.Add(baseTypeQueryField);
            queryFields.Add(isPrivateQueryField);
            // When absent, PackageAndDeployment is stored as an explicit false, so PlanData
            // carries a value for it.
            if (!local.PropertyExistsInPlanData("PackageAndDeployment"))
            {
                data.PackageAndDeployment = false;
            }

            
            return BuildListExpression(clientExecutionPlanContext);
        }


        /// <summary>
        /// Starts from the context web's Lists with default properties plus
        /// PlanData.ListRetrievals, then appends a Where built from PlanData.QueryFields. The
        /// result is still a deferred query.
        /// </summary>
        internal IQueryable<Microsoft.SharePoint.Client.List> BuildListExpression(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = ((ClientExecutionPlanContext)clientExecutionPlanContext).PlanData;
            IQueryable<Microsoft.SharePoint.Client.List> returnValue;
            //Retrieve the fields
            Expression<Func<Microsoft.SharePoint.Client.List, object>>[] fields = planData.ListRetrievals;
            returnValue = clientExecutionPlanContext.Context.ClientContext.Web.Lists.IncludeWithDefaultProperties(fields);

            //Determine if there is filter to apply
            IEnumerable<QueryField> queryFields = planData.QueryFields;
            // Without query fields, or when no filter expression can be built, the unfiltered
            // include query is returned.
            if (queryFields != null && queryFields.Any())
            {
                Expression filterExpression = BuildListExpressionForQueryFields(clientExecutionPlanContext);

                //Only apply filter on OData call if an expression was created
                if (filterExpression != null)
                {
                    // The Where lambda takes the same parameter that filterExpression uses.
                    var pe = ListParameter;
                    // Builds a Queryable.Where call by hand because the predicate exists only as
                    // an expression tree; the generic argument is the query's element type, and
                    // the lambda binds the shared ListParameter used inside filterExpression.
                    var callWhere = Expression.Call(typeof(System.Linq.Queryable), "Where", new Type[] { returnValue.ElementType }, returnValue.Expression, Expression.Lambda<Func<Microsoft.SharePoint.Client.List, bool>>(filterExpression, new ParameterExpression[] { pe }));
                    // The provider of the original query creates the new one, so the result stays
                    // a CSOM query rather than becoming an in-memory sequence.
                    returnValue = returnValue.Provider.CreateQuery<Microsoft.SharePoint.Client.List>(callWhere);
                }
            }
            return returnValue.AsQueryable();
        }

        /// <summary>
        /// Turns each recognised QueryField into a comparison on a List property and joins them
        /// with AndAlso in input order, returning the last combined expression. For example, Title
        /// "Tasks" Equals and then IsPrivate false Equals become (l.Title == "Tasks") &amp;&amp;
        /// (l.IsPrivate == false). It returns null when none of the property names match a case,
        /// which tells the caller to skip filtering.
        /// </summary>
        private System.Linq.Expressions.Expression BuildListExpressionForQueryFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            //Build query based on query filter
            IEnumerable<QueryField> queryFields = planData.QueryFields;
            System.Linq.Expressions.Expression previousEqualExpression = null;
            System.Linq.Expressions.Expression currentEqualExpression = null;
            System.Linq.Expressions.Expression memberExpression = null;
            System.Linq.Expressions.Expression valueExpression = null;
            foreach (var queryField in queryFields)
            {
                var propertyName = queryField.PropertyName;
                // Case-sensitive match on property names; each case sets the member to compare and
                // a constant converted to that member's type.
                switch (propertyName)
                {
                    case "Id":
                        var pe = ListParameter;
                        memberExpression = Expression.Property(pe, "Id");
                        // Guid.Parse throws FormatException for a value that isn't a GUID, and
                        // that aborts the whole query build.
                        valueExpression = Expression.Constant(Guid.Parse(queryField.PropertyValue.ToString()));
                        break;
                    case "Title":
                        var peTitle = ListParameter;
                        memberExpression = Expression.Property(peTitle, "Title");
                        valueExpression = Expression.Constant(queryField.PropertyValue.ToString());
                        break;
                    case "Description":
                        var peDescription = ListParameter;
                        memberExpression = Expression.Property(peDescription, "Description");
                        valueExpression = Expression.Constant(queryField.PropertyValue.ToString());
                        break;
                    case "Name":
                        var peName = ListParameter;
                        // Name maps to RootFolder.Name, so the filter compares the folder name
                        // rather than the list Title.
                        var nameProp = typeof(Microsoft.SharePoint.Client.List).GetProperty("RootFolder").PropertyType.GetProperty("Name");
                        memberExpression = Expression.Property(peName, typeof(Microsoft.SharePoint.Client.List).GetProperty("RootFolder"));
                        memberExpression = Expression.Property(memberExpression, nameProp);
                        valueExpression = Expression.Constant(queryField.PropertyValue.ToString());
                        break;
                    case "BaseType":
                        // Only an actual BaseType enum value produces a comparison here; for
                        // example, the string "DocumentLibrary" isn't a BaseType, so this case
                        // sets nothing.
                        if (queryField.PropertyValue is BaseType)
                        {
                            var peBaseType = ListParameter;
                            // Both sides are converted to int because Expression.Equal and
                            // NotEqual have no operator defined for enum operands, unlike C#
                            // source comparisons, which the compiler converts automatically.
                            var expression = Expression.Convert(Expression.Property(peBaseType, "BaseType"), typeof(int));

                            valueExpression = Expression.Constant((int)queryField.PropertyValue);
                            memberExpression = expression;
                        }
                        break;
                    case "ListTemplateId":
                        var listTemplatePe = ListParameter;
                        // ListTemplateId compares against the list's BaseTemplate, parsed with the
                        // invariant culture so that a value like "101" reads the same under any
                        // current culture.
                        var baseTemplateValue = int.Parse(queryField.PropertyValue.ToString(), CultureInfo.InvariantCulture);
                        memberExpression = Expression.Property(listTemplatePe, "BaseTemplate");
                        valueExpression = Expression.Constant(baseTemplateValue);
                        break;
                    case "AllowContentTypes":
                        var allowContentTypesPe = ListParameter;
                        // bool.Parse accepts "True" or "false" in any letter case, and the boolean
                        // value's ToString output round-trips; anything else throws
                        // FormatException.
                        var allowContentTypesValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(allowContentTypesPe, "AllowContentTypes");
                        valueExpression = Expression.Constant(allowContentTypesValue);
                        break;
                    case "ContentTypesEnabled":
                        var contentTypesEnabledPe = ListParameter;
                        var contentTypesEnabledValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(contentTypesEnabledPe, "ContentTypesEnabled");
                        valueExpression = Expression.Constant(contentTypesEnabledValue);
                        break;
                    case "EnableAttachments":
                        var enableAttachmentsPe = ListParameter;
                        var enableAttachmentsValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(enableAttachmentsPe, "EnableAttachments");
                        valueExpression = Expression.Constant(enableAttachmentsValue);
                        break;
                    case "EnableFolderCreation":
                        var enableFolderCreationPe = ListParameter;
                        var enableFolderCreationValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(enableFolderCreationPe, "EnableFolderCreation");
                        valueExpression = Expression.Constant(enableFolderCreationValue);
                        break;
                    case "EnableMinorVersions":
                        var enableMinorVersionsPe = ListParameter;
                        var enableMinorVersionsValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(enableMinorVersionsPe, "EnableMinorVersions");
                        valueExpression = Expression.Constant(enableMinorVersionsValue);
                        break;
                    case "EnableModeration":
                        var enableModerationPe = ListParameter;
                        var enableModerationValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(enableModerationPe, "EnableModeration");
                        valueExpression = Expression.Constant(enableModerationValue);
                        break;
                    case "EnableVersioning":
                        var enableVersioningPe = ListParameter;
                        var enableVersioningValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(enableVersioningPe, "EnableVersioning");
                        valueExpression = Expression.Constant(enableVersioningValue);
                        break;
                    case "ForceCheckout":
                        var forceCheckoutPe = ListParameter;
                        var forceCheckoutValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(forceCheckoutPe, "ForceCheckout");
                        valueExpression = Expression.Constant(forceCheckoutValue);
                        break;
                    case "Hidden":
                        var hiddenPe = ListParameter;
                        var hiddenValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(hiddenPe, "Hidden");
                        valueExpression = Expression.Constant(hiddenValue);
                        break;
                    case "OnQuickLaunch":
                        var onQuickLaunchPe = ListParameter;
                        var onQuickLaunchValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(onQuickLaunchPe, "OnQuickLaunch");
                        valueExpression = Expression.Constant(onQuickLaunchValue);
                        break;
                    case "IsPrivate":
                        var isPrivatePe = ListParameter;
                        var isPrivateValue = bool.Parse(queryField.PropertyValue.ToString());
                        memberExpression = Expression.Property(isPrivatePe, "IsPrivate");
                        valueExpression = Expression.Constant(isPrivateValue);
                        break;
                }

                // QueryFieldOperator picks Equal or NotEqual; for example, BaseType with NotEquals
                // yields (int)l.BaseType != (int)DocumentLibrary.
                if (memberExpression != null)
                {
                    switch (queryField.QueryFieldOperator)
                    {
                        case QueryFieldOperator.Equals:
                            currentEqualExpression = Expression.Equal(memberExpression, valueExpression);
                            break;
                        case QueryFieldOperator.NotEquals:
                            currentEqualExpression = Expression.NotEqual(memberExpression, valueExpression);
                            break;
                    }
                }

                
                //Combine expressions
                if (previousEqualExpression != null) 
                {
                    currentEqualExpression = Expression.AndAlso(previousEqualExpression,currentEqualExpression);
                }
                previousEqualExpression = currentEqualExpression;
            }
            return currentEqualExpression;
        }


        /// <summary>
        /// Include loads only the listed properties, without the default set, keeping the
        /// package-and-deployment payload to identity, template, entity type, content type flag and
        /// root folder details.
        /// </summary>
        internal static IQueryable<Microsoft.SharePoint.Client.List> GetPAndDListQuery(Microsoft.SharePoint.Client.ListCollection lists)
        {
            var returnValue = lists.Include(
                   l => l.Id, l => l.Title, l => l.BaseTemplate,
                   l => l.EntityTypeName, l => l.ContentTypesEnabled,
                   l => l.RootFolder.Name, l => l.RootFolder.ServerRelativeUrl, l => l.RootFolder.ContentTypeOrder);
            return returnValue;
        }

        /// <summary>
        /// IncludeWithDefaultProperties adds these form URLs, versioning flags, counts, dates,
        /// schema XML and root folder details to the default list properties for each list in the
        /// collection.
        /// </summary>
        public static IQueryable<Microsoft.SharePoint.Client.List> GetBasicListQuery(Microsoft.SharePoint.Client.ListCollection lists)
        {
            var returnValue = lists.IncludeWithDefaultProperties(
                            l => l.DefaultDisplayFormUrl, l => l.DefaultEditFormUrl,
                            l => l.DefaultNewFormUrl, l => l.DocumentTemplateUrl,
                            l => l.RootFolder.ContentTypeOrder,
                            l => l.DraftVersionVisibility, l => l.EnableAttachments,
                            l => l.EnableFolderCreation, l => l.EnableMinorVersions,
                            l => l.EnableModeration, l => l.EnableVersioning,
                            l => l.EntityTypeName, l => l.ForceCheckout,
                            l => l.HasExternalDataSource, l => l.Hidden,
                            l => l.IsApplicationList, l => l.IsCatalog,
                            l => l.ItemCount, l => l.LastItemDeletedDate,
                            l => l.LastItemModifiedDate, l => l.MultipleDataList,
                            l => l.NoCrawl, l => l.OnQuickLaunch,
                        l => l.ParentWebUrl, l => l.RootFolder.Name,
                        l => l.RootFolder.ServerRelativeUrl,
                        l => l.SchemaXml, l => l.TemplateFeatureId);
            return returnValue;
        }

       
        /// <summary>
        /// Makes sure the folder path in PlanData.FolderPath exists under PlanData.List, creating
        /// missing folders one level at a time, and returns the deepest folder. The list's
        /// RootFolder.ServerRelativeUrl must already be loaded. With an empty path, or one the root
        /// URL already ends with, the root folder is returned unchanged.
        /// </summary>
        public Microsoft.SharePoint.Client.Folder CreateFolder(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // Optional web retrievals are queued on the same client context, so they travel with
            // the next ExecuteQuery.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("WebRetrievals"))
            {
                Expression<Func<Microsoft.SharePoint.Client.Web, object>>[] webRetrievals = planData.WebRetrievals;
                clientExecutionPlanContext.Context.ClientContext.Load(clientExecutionPlanContext.Context.ClientContext.Web, webRetrievals);
            }

            var list = (Microsoft.SharePoint.Client.List)planData.List;
            var currentFolder = list.RootFolder;
            string relativUrl = planData.FolderPath;
            if (!string.IsNullOrEmpty(relativUrl) && !list.RootFolder.ServerRelativeUrl.EndsWith(relativUrl))
            {
                // A path given as a full server-relative URL under the list root is reduced to its
                // part below the root, so "/sites/a/Docs/X/Y" with root "/sites/a/Docs" becomes
                // "/X/Y".
                if (relativUrl.StartsWith(list.RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    relativUrl = relativUrl.Replace(list.RootFolder.ServerRelativeUrl, string.Empty);
                }
                relativUrl = relativUrl.Replace(list.RootFolder.ServerRelativeUrl, string.Empty);
                // Empty entries are dropped, so leading, trailing or doubled slashes don't create
                // nameless folders.
                var folders = relativUrl.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var newFolderName = string.Empty;
                var foundParentFolder = false;
                foreach (var folder in folders)
                {
                    // Existing levels are probed with the static GetFolder, one immediate round
                    // trip each. For "A/B/C" where only A exists, "A/" resolves and becomes the
                    // current folder, "A/B/" returns null, and from there B and C are created.
                    if (!foundParentFolder)
                    {
                        newFolderName += string.Format(CultureInfo.InvariantCulture, "{0}/", folder.Trim());
                        var newRelativeUrl = newFolderName;
                        var folderTest = GetFolder(clientExecutionPlanContext.Context.ClientContext, list, newRelativeUrl);
                        if (folderTest != null)
                        {
                            currentFolder = folderTest;
                            continue;
                        }
                    }
                    // Once one level is missing, every deeper level is created without probing,
                    // since it can't exist beneath a folder that didn't.
                    foundParentFolder = true;
                    var folderRetrievals = (Expression<Func<Folder, object>>[])planData.FolderRetrievals;
                    clientExecutionPlanContext.Context.ClientContext.Load(currentFolder, folderRetrievals);
                    var parentFolderUrl = currentFolder.ServerRelativeUrl + "/";

                    // The folder is added as a list item of folder type under the parent URL,
                    // without its trailing slash, and its Title is set to the trimmed segment
                    // name.
                    var itemCreateInfo = new ListItemCreationInformation { UnderlyingObjectType = FileSystemObjectType.Folder, LeafName = folder.Trim(), FolderUrl = parentFolderUrl.TrimEnd('/') };
                    var folderItem = list.AddItem(itemCreateInfo);
                    folderItem["Title"] = folder.Trim();
                    folderItem.Update();
                    // The new folder is then addressed by URL so that the next iteration can use
                    // it as the parent and its retrievals can be loaded.
                    currentFolder = clientExecutionPlanContext.Context.ClientContext.Web.GetFolderByServerRelativeUrl(parentFolderUrl + folder);
                    clientExecutionPlanContext.Context.ClientContext.Load(currentFolder, folderRetrievals);
                    if (clientExecutionPlanContext.IsTerminal)
                    {
                        clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                    }
                    // PlanData.NewFolder is overwritten at each created level, so it ends as the
                    // deepest folder created.
                    planData.NewFolder = currentFolder;
                }
            }
            return currentFolder;
        }

        /// <summary>
        /// Creates one folder item named folderName under parentFolderUrl, then resolves
        /// folderRelativeUri through the instance GetFolder, whose ExecuteQuery sends the queued
        /// creation. That happens in the same batch only when list.Context and this instance's
        /// Context are the same client context. EnableFolderCreation must already be loaded; when
        /// it's false, a NotSupportedException with the resource message is thrown and nothing is
        /// queued.
        /// </summary>
        private Microsoft.SharePoint.Client.Folder AddFolder(Microsoft.SharePoint.Client.List list, Microsoft.SharePoint.Client.Folder currentFolder, string parentFolderUrl, string folderName, string folderRelativeUri)
        {
            if (list.EnableFolderCreation)
            {
                var itemCreateInfo = new ListItemCreationInformation { UnderlyingObjectType = FileSystemObjectType.Folder, LeafName = folderName, FolderUrl = parentFolderUrl.TrimEnd('/') };
                var folderItem = list.AddItem(itemCreateInfo);
                folderItem["Title"] = folderName;
                folderItem.Update();
                list.Context.Load(currentFolder, f => f.ServerRelativeUrl);
                return GetFolder(list, folderRelativeUri);
            }
            else
            {
                throw new NotSupportedException(Resources.error_FolderCreationNotAllowed);
            }
        }
	}
}
