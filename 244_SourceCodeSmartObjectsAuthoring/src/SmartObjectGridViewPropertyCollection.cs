/*
 * Holds the properties of a smart object grid view and refuses a property whose Name matches one
 * already in the collection. The check applies on both Add and Insert and ignores case under the
 * current culture.
 */
using System;

using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// Collection containing instances of <see cref="SmartObjectGridViewProperty"/>.
    /// </summary>    
    public class SmartObjectGridViewPropertyCollection : PersistableObjectCollectionBase<SmartObjectGridView, SmartObjectGridViewProperty>
    {
        internal SmartObjectGridViewPropertyCollection(SmartObjectGridView smartObjectGridView)
            : base(smartObjectGridView)
        { }

        /// <summary>
        /// Adds a new <see cref="SmartObjectGridViewProperty"/> to the <see cref="SmartObjectGridViewPropertyCollection"/>. 
        /// </summary>
        public override int Add(SmartObjectGridViewProperty item)
        {
            // Items with a null Name skip the check, so several unnamed properties may coexist. A
            // name equal to an existing one, such as Title beside title, throws
            // DuplicateNameException before anything is added.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new DuplicateNameException(Properties.Resources.ErrorDuplicateNameExists);
            }

            return base.Add(item);
        }

        /// <summary>
        /// Inserts the specified <see cref="SmartObjectGridViewProperty"/> in the <see cref="SmartObjectGridViewPropertyCollection"/> at the specified position.
        /// </summary>
        public override void Insert(int index, SmartObjectGridViewProperty item)
        {
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new DuplicateNameException(Properties.Resources.ErrorDuplicateNameExists);
            }

            base.Insert(index, item);
        }

        /// <summary>
        /// A linear scan that returns the index of the first case-insensitive name match, or -1.
        /// The duplicate checks in Add and Insert depend on that -1 result.
        /// </summary>
        protected override int GetItemIndexByName(string systemName)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(((SmartObjectGridViewProperty)this.InnerList[i]).Name, systemName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
