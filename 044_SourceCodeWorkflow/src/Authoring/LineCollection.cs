using System;
using System.Collections.Generic;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This class contains a collection of lines.  This class
    /// is intended for use with the ProcessCollection.
    /// </summary>
    [Serializable]
    public class LineCollection : K2ObjectCollection<Process, Line>
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of a LineCollection.
        /// </summary>
        internal LineCollection(Process process) : base(process) { }

        #endregion Constructors

        #region Public

        #region Insert (Method)

        /// <summary>Inserts the specified line into the collection at the specified index.</summary>
        /// <remarks>
        /// If the specified line has a <see cref="Line.FinishActivity"/> or
        /// <see cref="Line.StartActivity"/> set, it must point to the same <see cref="Process"/>
        /// as the parent of this collection.
        /// </remarks>
        public override void Insert(int index, Line item)
        {
            // Naming comes first so that an unnamed line gets a generated name before the
            // duplicate check.
            Parent.EnsureName(item);

            // Validate that no item with the same name exists.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            // Both end activities must already belong to this collection's process; an activity
            // with no process or another process is rejected with an exception.
            if (item.StartActivity != null)
            {
                if (item.StartActivity.Process == null)
                    throw new Exception(Resources.ConatraintLineStartActivityProcessNotSet);

                if (item.StartActivity.Process != Parent)
                    throw new Exception(Resources.ConstraintLineStartActivityInvalidProcess);

            }

            if (item.FinishActivity != null)
            {
                if (item.FinishActivity.Process == null)
                    throw new Exception(Resources.ConstraintLineFinishActivityProcessNotSet);

                if (item.FinishActivity.Process != Parent)
                    throw new Exception(Resources.ConstraintLineFinishActivityInvalidProcess);
            }

            // The item is inserted only after all checks pass, so a rejected line leaves the
            // collection unchanged.
            base.Insert(index, item);
        }

        #endregion Insert

        #region Add (Method)

        /// <summary>Adds the specified line to the end of the collection.</summary>
        /// <remarks>
        ///		<para>
        /// If the specified line has a <see cref="Line.FinishActivity"/> or
        /// <see cref="Line.StartActivity"/> set, it must point to the same <see cref="Process"/>
        /// as the parent of this collection.
        /// </para>
        /// </remarks>
        public override int Add(Line item)
        {
            // Same rules as Insert: give the line a name, reject duplicate names ignoring case,
            // and require both activities to belong to the parent process.
            Parent.EnsureName(item);

            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            if (item.StartActivity != null)
            {
                if (item.StartActivity.Process == null)
                    throw new Exception(Resources.ConatraintLineStartActivityProcessNotSet);

                if (item.StartActivity.Process != Parent)
                    throw new Exception(Resources.ConstraintLineStartActivityInvalidProcess);
            }

            if (item.FinishActivity != null)
            {
                if (item.FinishActivity.Process == null)
                    throw new Exception(Resources.ConstraintLineFinishActivityProcessNotSet);

                if (item.FinishActivity.Process != Parent)
                    throw new Exception(Resources.ConstraintLineFinishActivityInvalidProcess);
            }

            return base.Add(item);
        }
        #endregion Add

        #region Remove (Method)

        /// <summary>
        /// Removes the specified line from the collection.
        /// </summary>
        /// <param name="item"></param>
        public override void Remove(Line item)
        {
            base.Remove(item);
        }
        #endregion Remove

        #region GetItemIndexByName
        /// <summary>
        /// Gets the index of an item with the specified name in
        /// the collection.  If it doesn't exist then the value
        /// of -1 is returned.
        /// </summary>
        /// <param name="name">The name of the item to
        /// check to see if it exists.</param>
        /// <returns>
        /// The index of the item with the matching name.  If it
        /// doesn't exist then the value of -1 is returned.
        /// </returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // The comparison ignores case, so "Line1" and "LINE1" are duplicates.
                if (string.Compare(((Line)InnerList[i]).Name, name, true) == 0)
                    return i;
            }

            return -1;
        }

        #endregion

        #region OnClear (override)
        /// <summary>
        /// When the clear occurs lets make sure all the lines are removed.
        /// </summary>
        protected override void OnClear()
        {
            // Lines are removed one at a time so that each goes through the normal removal path
            // before the base clears the list.
            while (InnerList.Count > 0)
                RemoveAt(0);

            base.OnClear();
        }
        #endregion

        #endregion Public
    }
}
