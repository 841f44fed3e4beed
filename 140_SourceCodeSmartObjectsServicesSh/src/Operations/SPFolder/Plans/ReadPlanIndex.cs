using SourceCode.SharePoint15.Client.CSOMFunctions;
#region

#region Using Directives

using System;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;

#endregion

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFolder.Plans
{
	using ServiceSDK.Objects;

	/// <summary>
	/// 	The read plan index class responsible for preparing the execution plans for reading folders.
	/// </summary>
	internal class ReadPlanIndex : SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.SPListItemPlanBase
	{
		/// <summary>
		/// Initializes a new instance of the ReadPlanIndex class.
		/// </summary>
		/// <param name="clientExecutionPlanContext">The client execution plan context</param>
		/// <param name="serviceProperties">The service properties</param>
		/// <param name="inputProperties">The input properties collection</param>
		/// <param name="parameters">The parameters to the service</param>
		public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext,
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service serviceProperties,
			 IList<Property> inputProperties,
			 IList<MethodParameter> parameters)
			: base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
		{
		}

		/// <summary>
		/// This method returned the execution plan to get all folders
		/// </summary>
		/// <returns>The Generated Execution Plan</returns>
		public IExecutionPlan GetAllFoldersAllLevelsDeepExecutionPlan()
		{
			// The returned plan already holds the list retrieval, so the folder read added next
			// runs after the list is loaded.
			var plan = PrepareFolderExecutionPlan();

			// The two flags are passed as given; their meaning lies with the read command.
			plan.Commands.Add(ReadCommands.GetAllFoldersAllLevelsDeep(this.ClientExecutionPlanContext, true, false));

			return plan;
		}

        /// <summary>
        /// Prepare execution plan to perform actions on a folder
        /// </summary>
        /// <returns>Generated plan that retrieves the list holding the folder</returns>
        public IExecutionPlan PrepareFolderExecutionPlan()
        {
            string folderPath = this.InputProperties.GetFolderValue();
            dynamic planData = this.ClientExecutionPlanContext.PlanData;
            Guid list = planData.ListId;
            var plan = new SPExecutionPlan(this.ClientExecutionPlanContext);

            //Only the web server relative url needs to be retrieved.
            planData.WebRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.Web, object>>[]
                {
                    web => web.ServerRelativeUrl
                };

            // A caller may have set its own list retrievals beforehand; they are kept, and the
            // defaults of Id and root folder URL apply only when none exist.
            if (!this.ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                planData.ListRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Id,
                    l => l.RootFolder.ServerRelativeUrl
                };
            }

            //Do not ignore a missing list
            planData.IgnoreMissingList = false;

            // The list is fetched by the ListId already in plan data, so that value must be set
            // before this plan is prepared.
            var getListItemsCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(this.ClientExecutionPlanContext, list, false, true);
            plan.Commands.Add(getListItemsCommand);

            // The folder path is stored in shared plan data for later commands to read, so a later
            // write to FolderPath replaces it.
            planData.FolderPath = folderPath;

            return plan;
        }
	

        /// <summary>
        /// The role assignments of the folder given by the Folder input.
        /// </summary>
        public IExecutionPlan GetPermissionsOnFolder()
        {
            var plan = PrepareFolderExecutionPlan();
            plan.Commands.Add(ReadCommands.GetAllFoldersAllLevelsDeep(ClientExecutionPlanContext, true, true));
            plan.Commands.Add(new SPClientCommand(true, new RunResultQuery<Microsoft.SharePoint.Client.RoleAssignmentCollection>(new ListFunctions().GetPermissionsOnFolder), ClientExecutionPlanContext));
            return plan;
        }
    }
}
