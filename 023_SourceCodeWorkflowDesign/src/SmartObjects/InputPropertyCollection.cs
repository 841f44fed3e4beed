/*
 * Keeps the input property items of a SmartObject event item. Items are found by name, ignoring
 * case, and each one is disposed when the collection is disposed.
 */
using System;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.Design.SmartObjects
{
    sealed internal class InputPropertyCollection : PersistableObjectCollectionBase<SmartObjectEventItem, InputPropertyItem>
    {
        public InputPropertyCollection(SmartObjectEventItem parent)
            : base(parent)
        { }

        /// <summary>
        /// A linear search returns the first index whose Name matches ignoring case, or -1 when
        /// none does.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                if (String.Compare(((InputPropertyItem)InnerList[i]).Name, name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A disposing call disposes every non-null item and empties the list before the base
        /// dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //dispose all
                if (null != InnerList)
                {
                    foreach (InputPropertyItem item in InnerList)
                    {
                        if (null != item)
                            ((PersistableObject)item).Dispose();
                    }
                    InnerList.Clear();
                }

            }
            base.Dispose(disposing);
        }
    }
}
