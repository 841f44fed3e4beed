/*
 * Adds workflow fields to an authoring Process by handing each request to the SharePoint.Shared
 * helpers. AddProcessXmlField reads two embedded instance/schema resource pairs and creates the
 * XML fields SPIntegrationData and SPComments, in that order. AddProcessDataField passes a single
 * field name and its metadata through unchanged. The class holds no resources, so its dispose
 * pattern only sets the _isDisposed flag that IsDisposed reports.
 */
using System;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process
{
    public class ConfigureProcess : IDisposable
    {
        private bool _isDisposed;


        public ConfigureProcess()
        {
        }


        /// <summary>
        /// Each XML field is built from two strings read from embedded resources, an instance
        /// document and its schema, and the final true argument goes unchanged to
        /// CreateProcessXmlField for both fields.
        /// </summary>
        public void AddProcessXmlField(Authoring.Process currentProcess, WFIntegrationPropertyWizardDefinition WorkflowIntegrationDefinition)
        {

            string schema = SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.SPIntegrationData.xml");
            string xsdSchema = SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.SPIntegrationData.xsx");

            SharePoint.Shared.CreateProcessXmlField(currentProcess, "SPIntegrationData", xsdSchema, schema, true);

            // The same two locals are reused for the comments field, so the integration field must
            // be created before they are overwritten.
            schema = SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.K2Comments.xml");
            xsdSchema = SharePoint.Shared.GetResourceString("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.Resources.Schemas.K2Comments.xsd");

            SharePoint.Shared.CreateProcessXmlField(currentProcess, "SPComments", xsdSchema, schema, true);
        }


        public void AddProcessDataField(Authoring.Process currentProcess, string field, string metaData)
        {
            SharePoint.Shared.CreateProcessDataField(currentProcess, field, metaData);
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose removes the object from
        /// finalization.
        /// </summary>
        ~ConfigureProcess()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
            _isDisposed = true;

        }

        #region IDisposable Members

        /// <summary>
        /// Dispose(true) runs at most once per instance; after the flag is set, later calls return
        /// at once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
        }

        #region IsDisposed
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion

    }
}
