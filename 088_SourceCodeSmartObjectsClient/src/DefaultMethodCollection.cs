using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The default method collection class.
    /// </summary>
    public class DefaultMethodCollection : ReadOnlyContainerCollectionBase<Defaults, DefaultMethod>
    {
        /// <summary>
        /// The owning Defaults is handed to the base collection.
        /// </summary>
        internal DefaultMethodCollection(Defaults defaults) : base(defaults)
        {       
        }

        /// <summary>
        /// Adds the default method, replacing an existing one of the same type.
        /// </summary>
        /// <param name="defaultMethod">The default method to add.</param>
        /// <returns>the index of the item</returns>
        internal int Add(DefaultMethod defaultMethod)
        {
            // At most one default exists per type: a matching one is replaced at its position, so
            // indexes of the others stay put.
            int foundIndex = GetIndexbyType(defaultMethod.Type);
            if (foundIndex != -1)
            {
                InnerList.RemoveAt(foundIndex);
                InnerList.Insert(foundIndex, defaultMethod);
                return foundIndex;
            }
            else
            {
                // A new type is appended at the end.
                return base.Add(defaultMethod);
            }
        }

        internal void Remove(DefaultMethod defaultMethod)
        {
            base.Remove(defaultMethod);
        }

        /// <summary>
        /// Returns the first match or -1 when no entry has that type.
        /// </summary>
        internal int GetIndexbyType(DefaultsMethodType type)
        {
            foreach (DefaultMethod defaultMethod in this)
            {
                if (defaultMethod.Type == type)
                {
                    return IndexOf(defaultMethod);
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets the index of the item by its name.
        /// </summary>
        /// <param name="name">The name of the item to find.</param>
        /// <returns>the index of the item</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // The name match ignores case.
                if (String.Compare(((DefaultMethod)InnerList[i]).Name, name, true) == 0)
                    return i;
            }

            return -1;
        }
    }
}
