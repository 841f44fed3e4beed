/*
 * Holds the methods of a smart object grid view and refuses a method whose Name matches one
 * already in the collection. The check applies on both Add and Insert and ignores case under the
 * current culture.
 */
using System;

using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
    /// <summary>
    /// Collection containing instances of <see cref="SmartObjectGridViewMethod"/>
    /// </summary>    
    public class SmartObjectGridViewMethodCollection : PersistableObjectCollectionBase<SmartObjectGridView, SmartObjectGridViewMethod>
    {
        internal SmartObjectGridViewMethodCollection(SmartObjectGridView smartObjectGridView)
            : base(smartObjectGridView)
        { }

        /// <summary>
        /// Adds a new <see cref="SmartObjectGridViewMethod"/> to the <see cref="SmartObjectGridViewMethodCollection"/>. 
        /// </summary>
        public override int Add(SmartObjectGridViewMethod item)
        {
            // Items with a null Name skip the check, so several unnamed methods may coexist. A
            // name equal to an existing one, such as Load beside LOAD, throws
            // DuplicateNameException before anything is added.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new DuplicateNameException(Properties.Resources.ErrorDuplicateNameExists);
            }

            return base.Add(item);
        }

        /// <summary>
        /// Inserts the specified <see cref="SmartObjectGridViewMethod"/> in the <see cref="SmartObjectGridViewMethodCollection"/> at the specified position.
        /// </summary>
        public override void Insert(int index, SmartObjectGridViewMethod item)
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
                if (String.Compare(((SmartObjectGridViewMethod)this.InnerList[i]).Name, systemName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
