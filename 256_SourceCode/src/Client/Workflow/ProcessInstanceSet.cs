/*
 * Public entry point for starting process instances through a native workflow connection. Start
 * rejects a null argument and passes the instance on to StartProcessInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Workflow
{
    /// <summary>
    /// Represents the primary interface for creating one or more <see cref="IProcessInstance"/> items.
    /// </summary>
    public class ProcessInstanceSet : IProcessInstanceSet
    {
        /// <summary>
        /// WorkflowContext creates this lazily and passes it the same native connection it gives
        /// the task set.
        /// </summary>
        internal ProcessInstanceSet(INativeWorkflowConnection nativeConnection)
        {
            _nativeConnection = nativeConnection;
        }

        private INativeWorkflowConnection _nativeConnection;

        public IProcessInstance Start(IProcessInstance processInstance)
        {
            if (processInstance == null)
            {
                throw new ArgumentNullException(nameof(processInstance));
            }

            // The returned object is a different instance from the argument, and the caller's
            // object is not updated.
            return _nativeConnection.StartProcessInstance(processInstance);
        }

        #region IRepository<IWorkflowTask>

        /// <summary>
        /// Currently, non-implemented.
        /// </summary>
        public IEnumerable<IRepositoryChange<IWorkflowTask>> Changes => throw new NotImplementedException();

        /// <summary>
        /// Currently, non-implemented.
        /// </summary>
        public IEnumerable<IWorkflowTask> LocalItems => throw new NotImplementedException();

        /// <summary>
        /// Currently, non-implemented.
        /// </summary>
        public void Refresh(IWorkflowTask item)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<IWorkflowTask>

        public IEnumerator<IWorkflowTask> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IQueryable<IWorkflowTask>

        public Type ElementType => throw new NotImplementedException();

        public Expression Expression => throw new NotImplementedException();

        public IQueryProvider Provider => throw new NotImplementedException();

        #endregion
    }
}
