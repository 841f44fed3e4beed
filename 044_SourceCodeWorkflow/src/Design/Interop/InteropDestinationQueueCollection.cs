/*
 * Holds the destination queues owned by an InteropProcess and overrides name lookup with a
 * case-insensitive linear scan of the inner list.
 */
using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Interop
{
    public sealed class InteropDestinationQueueCollection : PersistableObjectCollectionBase<InteropProcess, InteropDestinationQueue>
    {
        public InteropDestinationQueueCollection(InteropProcess parent)
            : base(parent) { }

        #region Base Overrides

        /// <summary>
        /// Returns the first index whose Name equals name ignoring case, so "Inbox" matches
        /// "INBOX", or -1 when none does; String.Compare treats two nulls as equal.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
                if (String.Compare(((InteropDestinationQueue)this.InnerList[i]).Name, name, true) == 0)
                    return i;

            return -1;
        }

        #endregion
    }
}
