using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Plans
{
    /// <summary>
    /// Builds client commands that change the form urls of a list's content type; the inputs go
    /// into the shared plan data, where the content type functions read them.
    /// </summary>
    public static class UpdateCommands
    {
        /// <summary>
        /// Sets the new, edit and display form urls of the content type an earlier command of the
        /// plan read.
        /// </summary>
        public static SPClientCommand SetCTFormUrls(ClientExecutionPlanContext clientExecutionPlanContext, string newFormUrl, string editFormUrl, string displayFormUrl, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.NewFormUrl = newFormUrl;
            planData.EditFormUrl = editFormUrl;
            planData.DisplayFormUrl = displayFormUrl;

            return new SPClientCommand(isTerminal, new RunVoidQuery(new ContentTypeFunctions().SetFormsUrl), clientExecutionPlanContext);
        }

        /// <summary>
        /// Sets the form urls of the list's content types from the forms xml.
        /// </summary>
        public static SPClientCommand SetCTFormUrlFromXmlCommand(ClientExecutionPlanContext clientExecutionPlanContext, string formsUrlXml, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.FormsUrlXml = formsUrlXml;

            return new SPClientCommand(isTerminal, new RunVoidQuery(new ContentTypeFunctions().SetFormUrlsFromXml), clientExecutionPlanContext);
        }
    }
}
