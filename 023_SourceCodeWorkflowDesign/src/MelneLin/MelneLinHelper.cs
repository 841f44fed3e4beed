using System;

using Microsoft.Win32;
using System.Windows;

using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Configuration;

using System.Windows.Interop;
using SourceCode.Workflow.Design.IPC;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;

namespace SourceCode.Workflow.Design.MelneLin
{
    public class MelneLinHelper : IDisposable
    {
        private bool _isDisposed = false;

        #region Methods

        /// <summary>
        /// A null type throws NullReferenceException.
        /// </summary>
        public SPEventItem CreateSPEventItem(string type)
        {
            SPEventItem item = new SPEventItem();

            // Both branches set List, so the type argument has no effect on the result;
            // "libraries" is matched case-sensitively.
            if (type.Equals("libraries")) 
            {
                item.EventSourceType = K2SPObjectType.List;
            }
            else 
            {
                item.EventSourceType = K2SPObjectType.List;
            }
            
            return item;
        }

        public void BindTypeOfListAsList(AssociatedList AssociatedList)
        {
            AssociatedList.Type = K2SPBaseType.List;
        }

        public void BindTypeOfListAsDocumentLibrary(AssociatedList AssociatedList)
        {
            AssociatedList.Type = K2SPBaseType.DocumentLibrary;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so the managed cleanup in Dispose(bool) never runs from
        /// finalization.
        /// </summary>
        ~MelneLinHelper()
        {
            //Cleanup the unmanaged resources as this destructor is for an unmanaged object...
            Dispose(false);
            //Flag that the object HAS been disposed...
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Guards against repeat calls so that Dispose(true) runs at most once.
            if (_isDisposed)
            {
                return;
            }

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to take this object off the finalization queue 
            // and prevent finalization code for this object from executing a second time.
            //
            //Dispose of managed resources...
            Dispose(true);
            //Get the GC to cleanup the object when required...
            GC.SuppressFinalize(this);
            //Flag that the object HAS been disposed...
            _isDisposed = true;
        }

        /// <summary>
        /// Left empty here; subclasses override it and free managed state only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }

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
