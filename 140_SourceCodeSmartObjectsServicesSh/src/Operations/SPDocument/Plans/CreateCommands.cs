/*
 * Builds SharePoint client commands for creating documents: each method wraps a DocumentFunctions
 * operation in a delegate and pairs it with the shared execution plan context in an
 * SPClientCommand. The commands do no work until a plan runs them. Data they need travels in the
 * context's PlanData, so anything stored there, such as the custom page list, is set while the
 * command is built.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Extensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Serialization;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public static class CreateCommands
    {
        /// <summary>
        /// Upload CALRELIO list forms to SharePoint library
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="isTerminal"></param>
        /// <returns></returns>
        public static SPClientCommand UploadK2ListFormsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runQuery = new DocumentFunctions();
            // The upload's page list goes on the plan data of the same context the command
            // carries; six page types are stored, and any list already there is replaced.
            clientExecutionPlanContext.PlanData.CustomPages = new List<CustomPage>()
            {
                new CustomPage(CustomPageType.Default),
                new CustomPage(CustomPageType.DispForm),
                new CustomPage(CustomPageType.EditForm),
                new CustomPage(CustomPageType.SendBy),
                new CustomPage(CustomPageType.VersionPolicy),
                new CustomPage(CustomPageType.PublishVersions)
                };
            var function = new RunVoidQuery(runQuery.UploadK2ListForms);
            return new SPClientCommand(true, function, clientExecutionPlanContext);
        }

        /// <summary>
        /// Upload CALRELIO forms handler js files to SharePoint library
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="isTerminal"></param>
        /// <returns></returns>
        public static SPClientCommand UploadK2FormsScriptFiles(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runQuery = new DocumentFunctions();
            var function = new RunVoidQuery(runQuery.UploadK2JavaScriptFiles);
            return new SPClientCommand(true, function, clientExecutionPlanContext);
        }

        /// <summary>
        /// Save a new document to a library
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="isTerminal"></param>
        /// <returns></returns>
        public static SPClientCommand SaveDocumentCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // The method group converts to a RunResultQuery delegate whose FileInfoStruct result
            // describes the saved file; the next line wraps it again in a delegate of the same
            // type.
            RunResultQuery<FileInfoStruct> runQuery = new DocumentFunctions().SaveDocument;
            var function = new RunResultQuery<FileInfoStruct>(runQuery);
            return new SPClientCommand(true, function, clientExecutionPlanContext);
        }
    }
}
