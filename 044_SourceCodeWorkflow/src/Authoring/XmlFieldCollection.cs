using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This class serves as the collection for <see cref="Process"/> scoped <see cref="XmlField"/>s.
    /// </summary>
    ///<seealso cref="XmlFields"/>
    public class XmlFieldCollection : K2ObjectCollection<K2Object, XmlField>
    {
        /// <summary>
        /// The parent may be a Process, an Activity or another K2Object. The nearest ancestor of
        /// either kind decides naming.
        /// </summary>
        internal XmlFieldCollection(K2Object parent)
            : base(parent)
        {
        }

        /// <summary>
        /// This method adds a new item to the collection.
        /// </summary>
        /// <param name="item">The <see cref="XmlField"/> to add.</param>
        /// <returns>The newly added item's zero-based index.</returns>
        public override int Add(XmlField item)
        {
            // The nearest Activity ancestor takes precedence for naming. The Process is used only
            // when there is none, and with neither the name is left as given.
            if (Activity != null)
            {
                Activity.EnsureName(item);
            }
            else if (Process != null)
            {
                Process.EnsureName(item);
            }

            // String.Compare with ignoreCase true uses the current culture. The throw happens
            // before base.Add, so the collection is unchanged on a duplicate. A null name skips
            // the check.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            return base.Add(item);
        }

        /// <summary>
        /// Inserts a <see cref="XmlField"/> at the specified zero based index.
        /// </summary>
        /// <param name="index">The zero based index</param>
        /// <param name="item">The <see cref="XmlField"/> to insert into the collection</param>
        public override void Insert(int index, XmlField item)
        {
            // Same naming precedence as Add: the activity scope first, then the process.
            if (Activity != null)
            {
                Activity.EnsureName(item);
            }
            else if (Process != null)
            {
                Process.EnsureName(item);
            }

            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            base.Insert(index, item);
        }

        /// <summary>
        /// Retrieves the parent <see cref="Activity"/> of this collection.
        /// </summary>
        protected Activity Activity
        {
            get
            {
                // Starts at Parent itself, so a field collection owned directly by an Activity
                // resolves to it. The result is null when no Activity is above.
                PersistableContainerObject parent = Parent;
                while (parent != null && !(parent is Activity))
                    parent = parent.Container;

                return parent as Activity;
            }
        }

        /// <summary>
        /// Returns a zero-based index of a <see cref="XmlField"/> with the given name.
        /// </summary>
        /// <param name="name">The name of the <see cref="XmlField"/>.</param>
        /// <returns>The zero-based index of the <see cref="XmlField"/> with the given name.</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int j = 0; j < InnerList.Count; j++)
            {
                // Current-culture, case-insensitive match. The first hit wins; -1 means not found.
                if (String.Compare(((XmlField)InnerList[j]).Name, name, true) == 0)
                {
                    return j;
                }
            }

            return -1;
        }
    }
}
