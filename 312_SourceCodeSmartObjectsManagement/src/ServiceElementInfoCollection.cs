/*
 * Holds the service elements of one MetaDataInfo owner; outside code can only look entries up by
 * name, while adding and removing stay inside this assembly.
 */
#region Using directives

using System;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Management.Properties;

#endregion Using directives

namespace SourceCode.SmartObjects.Management
{
	#region ServiceElementInfoCollection class

	/// <summary>
	/// A read only collection of service elements within a service instance's configuration
	/// </summary>
	public class ServiceElementInfoCollection : ReadOnlyContainerCollectionBase<MetaDataInfo, ServiceElementInfo>
    {
        #region Constructors

        internal ServiceElementInfoCollection(MetaDataInfo metadData)
            : base(metadData)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the index of a service element by the specified name.
        /// </summary>
        public int GetIndexByName(String name)
        {
            return this.GetItemIndexByName(name);
        }

        internal int Add(ServiceElementInfo item)
        {
            return base.Add(item);
        }

        internal void Remove(ServiceElementInfo serviceElement)
        {
            base.Remove(serviceElement);
        }

        /// <summary>
        /// Scans the items in insertion order and returns the first name that matches ignoring
        /// case. With "Url" and "URL" both present, only the earlier one is found.
        /// </summary>
        protected override int GetItemIndexByName(String name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(((ServiceElementInfo)InnerList[i]).Name, name, true) == 0)
                    return i;
            }
            // -1 means no element has that name, and GetIndexByName passes it on unchanged.
            return -1;
        }

        #endregion Methods
    }

	#endregion ServiceElementInfoCollection class
}
