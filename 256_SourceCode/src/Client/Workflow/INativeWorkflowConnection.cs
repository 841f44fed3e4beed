/*
 * Disposable connection to the workflow server that covers worklists, starting process instances
 * and out-of-office settings. LocalItems holds the tasks already known locally, and
 * LocalItemsChanged reports collection changes to them. Each out-of-office member takes an
 * optional managedUserFqn that defaults to null.
 */
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SourceCode.Client.Workflow
{
    public interface INativeWorkflowConnection : IDisposable
    {
        IEnumerable<IWorkflowTask> LocalItems { get; }

        event NotifyCollectionChangedEventHandler LocalItemsChanged;

        IEnumerable<IWorkflowTask> OpenWorklist(WorklistCriteria criteria);
        IProcessInstance StartProcessInstance(IProcessInstance processInstance);

        bool IsOutOfOffice(string managedUserFqn = null);
        void SetBackInOffice(string managedUserFqn = null);
        void SetOutOfOffice(string managedUserFqn = null);
        void AddOOFShare(string shareWithFqn, DestinationType type = DestinationType.User, string managedUserFqn = null);
        IEnumerable<Destination> GetOutOfOfficeDestinations(string managedUserFqn = null);
        /// <summary>
        /// Takes an array of fqn values to keep, along with the optional managed user.
        /// </summary>
        void RemoveOOFShareNotIn(string[] fqn, string managedUserFqn = null);
    }
}
