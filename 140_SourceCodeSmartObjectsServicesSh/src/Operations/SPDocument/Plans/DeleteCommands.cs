/*
 * Builds SharePoint client commands that delete a document or one of its versions by wrapping
 * DocumentFunctions operations in SPClientCommand objects, passing the caller's isTerminal value
 * to each command.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public static class DeleteCommands
    {
        /// <summary>
        /// Delete a document from SP library
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="isTerminal"></param>
        /// <returns></returns>
        public static SPClientCommand DeleteDocumentCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool ignoreMissingDocument, bool deleteCheckedOutDocument, bool isTerminal)
        {
            // Both options reach the delete through the shared plan data and overwrite any earlier
            // values, so a plan that builds this command twice keeps only the last pair.
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.IgnoreMissingDocument = ignoreMissingDocument;
            planData.DeleteCheckedOutDocument = deleteCheckedOutDocument;
            RunVoidQuery runQuery = new DocumentFunctions().DeleteDocument;
            var function = new RunVoidQuery(runQuery);
            return new SPClientCommand(isTerminal, function, clientExecutionPlanContext);
        }

        /// <summary>
        /// Delete a document version
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <param name="isTerminal"></param>
        /// <returns></returns>
        public static SPClientCommand DeleteVersionCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // Unlike the document delete, this command writes nothing to plan data before wrapping
            // DeleteVersion.
            RunVoidQuery runQuery = new DocumentFunctions().DeleteVersion;
            var function = new RunVoidQuery(runQuery);
            return new SPClientCommand(isTerminal, function, clientExecutionPlanContext);
        }
    }
}
