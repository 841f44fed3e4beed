/*
 * Holds a task's delegated users. Clear, Remove and Set throw NotSupportedException except during
 * Refresh, which reloads the list from the task's worklist item. Adding outside Refresh calls
 * Change to delegate the worklist item to the new destination, so Refresh must run first to set
 * the task.
 */
using System;
using System.Collections.ObjectModel;
using SourceCode.Workflow.Client;
using WC = SourceCode.Workflow.Client;

namespace SourceCode.Client.Workflow
{
    internal class DestinationCollection : Collection<IDestination>, IDestinationCollection
    {

		#region Fields

		private WorkflowTask _task;


		private bool _isRefreshing;

		#endregion

		#region Public Methods and Operators

		protected override void ClearItems()
		{
			if (!_isRefreshing)
				throw new NotSupportedException();
			base.ClearItems();
		}

		protected override void InsertItem(int index, IDestination item)
		{
			if (!_isRefreshing)		
			{
			    IDestination current = item;
                // current exists only as the ref argument to Change; the item is inserted locally
                // once Change returns.
                _task.Change(task => task.DelegatedUsers[index], task => task.WorklistItem.Delegate(Destination.ToApi(item)), ref current, item, 5);
			}
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			if (!_isRefreshing)
				throw new NotSupportedException();
			base.RemoveItem(index);
		}

		protected override void SetItem(int index, IDestination item)
		{
			if (!_isRefreshing)
				throw new NotSupportedException();
			base.SetItem(index, item);
		}

        #endregion

        public void Refresh(WorkflowTask task)
        {
            _task = task;
            _isRefreshing = true;
            // Add inside the try reaches InsertItem with the flag set, so reloading does not
            // delegate again; finally clears the flag even if loading throws.
            try
            {
                Clear();
                foreach (WC.Destination des in _task.WorklistItem.DelegatedUsers)
                {
                    Add(Destination.FromApi(des));
                }
            }
            finally
            {
                _isRefreshing = false;

            }
        }

    }

}
