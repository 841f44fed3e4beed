using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{

    /// <summary>
    /// This class contains methods that form read (GET) client command plans.
    /// </summary>
    public static class ReadCommands
    {

        /// <summary>
        /// Generates a client command for the GetDocuments method of the Folder class.
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client execution plan context.</param>
        /// <param name="isTerminal">If it is terminal command, true; otherwise, false.</param>
        /// <returns>Client command for this purpose.</returns>
        public static SPClientCommand GetDocumentsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
        {
            // The delegate is bound to a fresh DocumentFunctions instance, so each command owns
            // its own functions object. The typed delegate fixes the result as a sequence of
            // FileInfoStruct.
            RunResultQuery<IEnumerable<FileInfoStruct>> getDocumentsDelegate = (new DocumentFunctions()).GetDocuments;
            return new SPClientCommand(isTerminal, getDocumentsDelegate, clientExecutionPlanContext);
        }

        /// <summary>
        /// Generates a client command for the GetDocument method of the Folder class.
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client execution plan context.</param>
        /// <param name="isTerminal">If it is terminal command, true; otherwise, false.</param>
        /// <returns>Client command for this purpose.</returns>
        public static SPClientCommand GetDocumentCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
        {
            // Same pattern as the list command, but typed for a single FileInfoStruct result.
            RunResultQuery<FileInfoStruct> getDocumentsDelegate = (new DocumentFunctions()).GetDocument;
            return new SPClientCommand(isTerminal, getDocumentsDelegate, clientExecutionPlanContext);
        }

        /// <summary>
        /// Generates a client command for the returning the version the ListItem of the document.
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client execution plan context.</param>
        /// <param name="isTerminal">If it is terminal command, true; otherwise, false.</param>
        /// <returns>Client command for this purpose.</returns>
        public static SPClientCommand GetVersionCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
        {
            RunResultQuery<K2FileVersion> delegateGetVersion = (new ListItemFunctions()).GetVersion;
            // The command is built with the caller's terminal flag, like the sibling builders.
            return new SPClientCommand(isTerminal, delegateGetVersion, clientExecutionPlanContext);
        }

    }
}
