using System;
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This class inherits from <see cref="K2ObjectCollection{TParent,TItem}"/> where <see cref="Process"/> is the parent and <see cref="Activity"/> is the item stored.
    /// </summary>
    public class ActivityCollection : K2ObjectCollection<Process, Activity>
    {
        /// <summary>
        /// Set by Dispose. While true, Remove lets the start activity go and OnClear removes every
        /// activity, the start activity included.
        /// </summary>
        internal bool DisableChecks;

        internal ActivityCollection(Process parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds an <see cref="Activity"/> to the collection.
        /// </summary>
        /// <param name="item"><see cref="Activity"/> to add to the collection.</param>
        /// <returns>The zero based index of where the item was added.</returns>
        public override int Add(Activity item)
        {
            // An activity that arrives without a name has system name sync switched on before
            // Process.EnsureName runs.
            if (String.IsNullOrEmpty(item.Name))
            {
                item.EnableSystemNameSync = true;
            }

            Process.EnsureName(item);

            // Names are compared ordinal and case-insensitive, so "Approve" and "approve" clash.
            // The throw comes before base.Add, so a rejected item leaves the collection unchanged.
            // A null name skips the check.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            return base.Add(item);
        }

        /// <summary>
        /// Disposes the collection and all inner object if they are not contained by something else.
        /// </summary>
        /// <param name="disposing">Set to true if this object is directly called.</param>
        protected override void Dispose(bool disposing)
        {
            // Set before base disposal, so any Remove reached while disposing skips the
            // start-activity guard instead of throwing.
            DisableChecks = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes a <see cref="Activity"/> from the collection.
        /// </summary>
        /// <param name="item">The <see cref="Activity"/> to remove</param>
        public override void Remove(Activity item)
        {
            // The start activity may be removed only while the parent process is loading or checks
            // are disabled. The throw comes before any line is touched.
            if (!((PersistableObject)Parent).IsLoading && item is StartActivity)
            {
                if (!DisableChecks)
                    throw new Exception(Resources.ErrorCannotRemoveStartActivityFromProcess);
            }

            ArrayList activityLines = null;
            if (Process != null)
            {
                // Walks a snapshot backwards, so the loop stays valid if removing a line changes
                // item.FinishLines. Outgoing lines are removed from the owning process.
                activityLines = new ArrayList(item.FinishLines);
                for (int i = activityLines.Count - 1; i >= 0; i--)
                {
                    Line line = (Line)activityLines[i];
                    item.Process.Lines.Remove(line);
                }
            }

            // Incoming lines stay in the process but lose their finish activity. This runs even
            // when no owning process is found.
            activityLines = new ArrayList(item.StartLines);
            for (int i = activityLines.Count - 1; i >= 0; i--)
            {
                ((Line)activityLines[i]).FinishActivity = null;
            }

            // The item leaves the collection only after its lines have been detached.
            base.Remove(item);
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        protected override void OnClear()
        {
            // Snapshot, because Remove changes this collection during the loop.
            var temp = new ArrayList(this);
            // With no parent, nothing is removed.
            if (Parent != null)
            {
                foreach (Activity activity in temp)
                {
                    if (DisableChecks)
                    {
                        Remove(activity);
                    }
                    else
                    {
                        // Normally the start activity survives a clear.
                        if (!(activity is StartActivity))
                            Remove(activity);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts an <see cref="Activity"/> at the specified zero based index.
        /// </summary>
        /// <param name="index">The zero based index</param>
        /// <param name="item">The <see cref="Activity"/> to insert into the collection</param>
        public override void Insert(int index, Activity item)
        {
            if (String.IsNullOrEmpty(item.Name))
            {
                item.EnableSystemNameSync = true;
            }

            Process.EnsureName(item);

            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            base.Insert(index, item);
        }

        /// <summary>
        /// Retrieve an <see cref="Activity"/> from the collection by its name.
        /// </summary>
        /// <param name="name">The name to perform the look up in the collection against</param>
        /// <returns>The zero based index of the item in the collection. See <see cref="IndexOf(SourceCode.Workflow.Authoring.Activity)"/></returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int j = 0; j < InnerList.Count; j++)
            {
                // The first case-insensitive ordinal match wins; -1 means not found.
                if (String.Compare(((Activity)InnerList[j]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return j;
                }
            }

            return -1;
        }
    }
}
