using System;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The association collection class.
    /// </summary>
    public class AssociationCollection : ReadOnlyContainerCollectionBase<SmartObject, Association>
    {
        /// <summary>
        /// The owning smart object is handed to the base collection.
        /// </summary>
        internal AssociationCollection(SmartObject smartObject) : base(smartObject)
        {       
        }

        /// <summary>
        /// Adds the association.
        /// </summary>
        /// <param name="association">The association to add.</param>
        /// <returns>the index of the item</returns>
        internal int Add(Association association)
        {
            return base.Add(association);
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
                if (String.Compare(((Association)InnerList[i]).Name, name, true) == 0)
                    return i;
            }

            return -1;
        }
    }
}
