using System;
using System.Diagnostics;
using SourceCode.Workflow.Authoring;
using Process = SourceCode.Workflow.Authoring.Process;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;

namespace SourceCode.Workflow.Design.SharePoint.ProcessFields
{
    /// <summary>
    /// Creates the users and groups XML field; the disposal members release nothing.
    /// </summary>
    public class UsersGroups : IDisposable
    {
        private bool _isDisposed;

        public static void CreateXMLField(Process Process, string Name)
        {
            // The field starts with an empty value, and the type marker sits only in the metadata.
            string schemaURI = StaticClass.GetEmbeddedResource("SourceCode.Workflow.Design.SharePoint.ProcessFields.UsersGroups.xml");

            StaticClass.CreateProcessField(Process,
                Name,
                Resources.Publishing_ProcessField_Description,
                "",
                "<UsersGroups Type=\"UsersGroups\"></UsersGroups>",
                schemaURI);
        }

        #region IDisposable Members

        ~UsersGroups()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Finalizing the <see cref="UsersGroups"/> instance. <see cref="Dispose()"/> should be called 
        /// explicitly, but in the event that a consumer forgets
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the resources consumed by the <see cref="UsersGroups"/> instance
        /// </summary>
        /// <param name="disposing">Indicates if the <see cref="Dispose()"/> was called explicitly or implicitly from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets a value indicating if this <see cref="UsersGroups"/> instance is diposed
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

    }
}
