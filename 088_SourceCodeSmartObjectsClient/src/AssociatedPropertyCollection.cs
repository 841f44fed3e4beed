using System;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The associated property collection class.
    /// </summary>
    public class AssociatedPropertyCollection : ReadOnlyContainerCollectionBase<Association, AssociatedProperty>
    {
        internal AssociatedPropertyCollection(Association association) : base(association)
        {       
        }

        /// <summary>
        /// Adds the associated property.
        /// </summary>
        /// <param name="associatedProperty">The associated property to add.</param>
        /// <returns>the index of the item</returns>
        internal int Add(AssociatedProperty associatedProperty)
        {
            // Duplicates are not checked; names may repeat.
            return base.Add(associatedProperty);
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
                // The name match ignores case; the first match wins.
                if (String.Compare(((AssociatedProperty)InnerList[i]).Name, name, true) == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the item by the name it maps to.
        /// </summary>
        /// <param name="name">The map to name of the item to find.</param>
        /// <returns>the index of the item</returns>
        internal int GetIndexOfItemByMapToName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                // Matches on the map-to name, ignoring case; the first match wins.
                if (String.Compare(((AssociatedProperty)InnerList[i]).MapTo, name, true) == 0)
                    return i;
            }

            return -1;
        }
    }
}
