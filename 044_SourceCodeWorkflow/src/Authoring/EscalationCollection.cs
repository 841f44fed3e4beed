using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This class serves as the collection for <see cref="Escalation"/>s.
    /// </summary>
    public class EscalationCollection : PersistableObjectCollectionBase<K2Object, Escalation>
    {
        /// <summary>
        /// Derives straight from PersistableObjectCollectionBase, so there is no ancestor walk.
        /// Only the direct parent matters.
        /// </summary>
        internal EscalationCollection(K2Object parent)
            : base(parent)
        {
        }

        /// <summary>
        /// This method adds a new item to the collection.
        /// </summary>
        /// <param name="item">The <see cref="Escalation"/> that you want to add.</param>
        /// <returns>The newly added <see cref="Escalation"/>'s zero-based index.</returns>
        public override int Add(Escalation item)
        {
            // The immediate parent alone picks the naming scope: Process, Activity or Event,
            // checked in that order. Any other parent leaves the name as given.
            if (Parent is Process)
            {
                ((Process)Parent).EnsureName(item);
            }
            else if (Parent is Activity)
            {
                ((Activity)Parent).EnsureName(item);
            }
            else if (Parent is Event)
            {
                ((Event)Parent).EnsureName(item);
            }

            // The duplicate test is current-culture and case-insensitive, and skipped for a null
            // name. It throws before the item is stored.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            return base.Add(item);
        }

        /// <summary>
        /// Inserts an <see cref="Escalation"/> at the specified zero based index.
        /// </summary>
        /// <param name="index">The zero based index</param>
        /// <param name="item">The <see cref="Escalation"/> to insert into the collection</param>
        public override void Insert(int index, Escalation item)
        {
            // Same scope rules as Add, so Insert and Add name items identically.
            if (Parent is Process)
            {
                ((Process)Parent).EnsureName(item);
            }
            else if (Parent is Activity)
            {
                ((Activity)Parent).EnsureName(item);
            }
            else if (Parent is Event)
            {
                ((Event)Parent).EnsureName(item);
            }

            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            base.Insert(index, item);
        }

        /// <summary>
        /// Returns the zero-based index of an <see cref="Escalation"/> with the given name.
        /// </summary>
        /// <param name="name">The name of the <see cref="Escalation"/>.</param>
        /// <returns>The zero-based index of the <see cref="Escalation"/> with the given name.</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int j = 0; j < InnerList.Count; j++)
            {
                // The first case-insensitive match wins; -1 means not found.
                if (String.Compare(((Escalation)InnerList[j]).Name, name, true) == 0)
                {
                    return j;
                }
            }

            return -1;
        }
    }
}
