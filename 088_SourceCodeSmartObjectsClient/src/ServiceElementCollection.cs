using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;
#region SourceCode Using Statements
using SourceCode.SmartObjects.Client;
#endregion
namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// A collection of services
    /// </summary>
    public class ServiceElementCollection : SourceCode.SmartObjects.Client.BaseClasses.ReadOnlyContainerCollectionBase<MetaData, ServiceElement>
    {
        internal ServiceElementCollection(MetaData metadData) : base(metadData)
        {
     
        }

        /// <summary>
        /// Gets the index of the service in the collection by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The index of the service in the collection by name.
        /// </returns>
        public int GetIndexByName(string name)
        {
            // Lookup ignores case and returns the first match, so with duplicate names differing
            // only in case the later ones are never found.
            return GetItemIndexByName(name);
        }

        internal int Add(ServiceElement item)
        {
            return base.Add(item);
        }
        
        internal void Remove(ServiceElement serviceElement)
        {
            base.Remove(serviceElement);
        }

       
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                // Case-insensitive comparison; -1 below means no service has this name, including
                // when the collection is empty.
                if (string.Compare(((ServiceElement)this.InnerList[i]).Name, name, true) == 0)
                    return i;
            }
            // Callers rely on -1 as the not-found marker rather than an exception.
            return -1;
        }
    }
}
