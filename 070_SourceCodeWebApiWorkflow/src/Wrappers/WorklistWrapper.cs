/*
 * Presents a workflow client Worklist as IWorklist. The constructor wraps every item once and
 * stores them in an array, and enumeration walks that stored array with a hand-written enumerator.
 * The indexer and the counts read the live list, so after Refresh the indexer and Count follow the
 * new contents but enumeration still yields the items taken at construction.
 */
using SourceCode.Workflow.Client;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class WorklistWrapper : IWorklist
    {
        internal Worklist Worklist { get; set; }
        /// <summary>
        /// Holds the items as they were at construction; Refresh and Clear do not rebuild it.
        /// </summary>
        private IWorklistItem[] _worklistItems;

        /// <summary>
        /// Leaves Worklist and the snapshot null, so the members read nothing until a list is
        /// supplied through the other constructor.
        /// </summary>
        public WorklistWrapper() { }

        public WorklistWrapper(Worklist wl)
        {
            Worklist = wl;
            // The array is sized from Count before the loop; with 3 items it has slots 0 to 2, and
            // the loop fills each one through the indexer.
            _worklistItems = new WorklistItemWrapper[Worklist.Count];

            for (int i = 0; i < Worklist.Count; i++)
            {
                _worklistItems[i] = this[i];
            }
        }


        /// <summary>
        /// Each call wraps the list's item at that index afresh, so it shows the live list, not the
        /// snapshot.
        /// </summary>
        public IWorklistItem this[int index] => new WorklistItemWrapper(Worklist[index]);
        public int Count => Worklist.Count;
        public int TotalCount => Worklist.TotalCount;

        public void Clear()
        {
            Worklist.Clear();
        }

        public void Refresh()
        {
            Worklist.Refresh();
        }
        public IEnumerator GetEnumerator()
        {
            return new WorklistItemEnumerator(_worklistItems);
        }
    }

    /// <summary>
    /// Steps through a fixed array of worklist items for IWorklist's enumeration.
    /// </summary>
    public class WorklistItemEnumerator : IEnumerator
    {
        public IWorklistItem[] _worklistItem;

        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public WorklistItemEnumerator(IWorklistItem[] list)
        {
            _worklistItem = list;
        }

        /// <summary>
        /// The position moves before the check: with 3 items, calls return true at positions 0, 1
        /// and 2 and false at 3.
        /// </summary>
        public bool MoveNext()
        {
            position++;
            return (position < _worklistItem.Length);
        }

        public void Reset() => position = -1;
        object IEnumerator.Current => Current;

        /// <summary>
        /// Valid only after MoveNext has returned true; at position -1 or past the end the array
        /// read throws IndexOutOfRangeException.
        /// </summary>
        public IWorklistItem Current
        {
            get
            {
                return _worklistItem[position];
            }
        }
    }
}
