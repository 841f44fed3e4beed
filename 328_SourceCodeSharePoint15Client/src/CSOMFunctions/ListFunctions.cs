// ListFunctions.cs
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
	public partial class ListFunctions : ListBaseFunctions, IListFunctions
	{
		public ListFunctions() { }

		public ListFunctions(Context context) : base(context) { }

		public List CreateList(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			// Creating a list sends its own request, so it may only run as the last step of a
			// plan.
			if (!clientExecutionPlanContext.IsTerminal)
			{
				throw new InvalidOperationException(string.Format(Properties.Resources.error_CommandTerminalOperationError, "CreateList"));
			}

			dynamic planData = clientExecutionPlanContext.PlanData;

			string title = planData.ListTitle;
			string description = planData.ListDescription;
			string templateString = planData.ListTemplateString;
			List<string> availableListColumns = planData.ListFieldsAsXml;
			Expression<Func<List, object>>[] retrievalProperties = planData.ListRetrievals;

			bool ignoreIfAlreadyExists = planData.UseExistingList;

			// Get and validate the List Template Type
			ListTemplate listTemplate = null;
			// -1 marks "no type given"; together with a null template it means neither path found
			// a template.
			ListTemplateType listTemplateType = (ListTemplateType)(-1); // Initialize as invalid value
			if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("ListTemplateType"))
			{
				listTemplateType = planData.ListTemplateType;
			}
			else
			{
				ListTemplateCollection templates = planData.SharePointListTemplates;
				ListTemplateCollection customTemplates = planData.CustomListTemplates;
				listTemplate = ListTemplateFunctions.GetListTemplateFromAvailableTemplates(templates, customTemplates, templateString);
			}
			// Throws before any request is queued, so a bad template string never reaches the
			// server.
			if (listTemplate == null && (int)listTemplateType == -1) // Combined null check
			{
				throw new ArgumentException(string.Format(Properties.Resources.error_ListTemplateNotFound, templateString));
			}

			QuickLaunchOptions quickLaunchOption = planData.ListQuickLaunchOptions;

			List newList;

			// Note: Using a try-catch-finally block is not possible because the exception scope returns in a completed state, access to the properties is not possible
			// Besides, upon a continuation inside finally yield return is not allowed.
			ExceptionHandlingScope scope = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
			using (scope.StartScope())
			{
				using (scope.StartTry())
				{
					ListCreationInformation list = new ListCreationInformation()
					{
						Description = description,
						DocumentTemplateType = 1,
						QuickLaunchOption = quickLaunchOption,
						TemplateType = listTemplate?.ListTemplateTypeKind ?? (int)listTemplateType,
						Title = title // Needs to be last setter to avoid property getting lost
					};
					if (listTemplate != null)
					{
						list.TemplateFeatureId = listTemplate.FeatureId;
					}

					newList = clientExecutionPlanContext.Context.ClientContext.Web.Lists.Add(list);

					if (availableListColumns != null && availableListColumns.Any())
					{
						foreach (string listItem in availableListColumns)
						{
							newList.Fields.AddFieldAsXml(listItem, true, AddFieldOptions.DefaultValue);
						}
					}

					// Set before UpdateListByField, which reads the list from the plan data.
					planData.List = newList;

					// UpdateListByField must queue its changes into this same batch instead of
					// ending the plan, so IsTerminal is lowered for the call and restored
					// afterwards.
					bool isTerminalState = clientExecutionPlanContext.IsTerminal;
					clientExecutionPlanContext.IsTerminal = false;
					// Reason for not using the Update functionality of this project is that the list is not known yet at planning and hence cannot be serialized upon plan creation.
					UpdateListByField(clientExecutionPlanContext);
					clientExecutionPlanContext.IsTerminal = isTerminalState;
				}
				using (scope.StartCatch())
				{
					// Creation failed (e.g. the list already exists), so get the existing list by its title
					newList = clientExecutionPlanContext.Context.ClientContext.Web.Lists.GetByTitle(title);
				}
				using (scope.StartFinally())
				{
					// Pass properties parameter, because the retrieval request in the agent has no context of what actually needs be retrieved.
					clientExecutionPlanContext.Context.ClientContext.Load(newList, retrievalProperties);
				}
			}
			// One round trip runs the whole scope: create, add columns and update settings, or on
			// any server error fall back to GetByTitle; the load in the finally step runs either
			// way.
			clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

			// HasException is only known after ExecuteQuery; a server error inside the try never
			// throws on the client, so it must be checked here.
			if (scope.HasException)
			{
				// Only these two server codes are treated as a list that already exists; any other
				// error is rethrown with the server message.
				if (scope.ServerErrorCode.Equals(-2147024713) || scope.ServerErrorCode.Equals(-2130575342))
				{
					// List filed has already been created with the same URL.
					if (ignoreIfAlreadyExists)
					{
						// As per the SmartBox default property 'UseExistingList' (should be true) do not throw an exception, proceed normally
						clientExecutionPlanContext.Logger.LogDebugMessage("ListFunctions.CreateList", string.Format(CultureInfo.InvariantCulture, "IngoreListIfExists flag triggered for exception: {0}", scope.ErrorMessage));
					}
					else
					{
						throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_ListAlreadyExists, title), new Exception(scope.ErrorMessage));
					}
				}
				else
				{
					throw new Exception(string.Format(CultureInfo.InvariantCulture, @"{0}", scope.ErrorMessage));
				}
			}

			// Reassigned because on the existing-list path newList came from GetByTitle, not from
			// the creation.
			planData.List = newList;

			return newList;
		}
	}
}
