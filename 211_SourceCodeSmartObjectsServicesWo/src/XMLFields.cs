using System;
using System.Collections;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    /// <summary>
    /// XMLFields Collection Class
    /// </summary>
    public class XMLFields : CollectionBase
    {
        public XMLFields()
        {
        }

        /// <summary>
        /// Adds an object of XMLField to the collection
        /// </summary>
        /// <param name="item">item of type XMLField</param>
        public void Add(XMLField item)
        {
            InnerList.Add(item);
        }

        /// <summary>
        /// Removes an item from the collection
        /// </summary>
        /// <param name="item">the item to remove from the collection</param>
        public void Remove(XMLField item)
        {
            InnerList.Remove(item);
        }

        /// <summary>
        /// Getter for the XMLFieldCollection based on the index
        /// </summary>
        public XMLField this[int i]
        {
            get { return ((XMLField)InnerList[i]); }
            set { InnerList[i] = value; }
        }

        /// <summary>
        /// Getter for the XMLFieldCollection by name
        /// </summary>
        public XMLField this[string name]
        {
            get
            {
                foreach (XMLField item in this)
                {
                    // Matching ignores case by lowering both sides, so "Status" and "STATUS" hit
                    // the same field. Only the first match is returned when names repeat, and a
                    // null name or item Name throws.
                    if (item.Name.ToLower() == name.ToLower())
                        return item;
                }

                // A miss throws rather than returning null, so callers that may miss should check
                // Contains first.
                throw new Exception("XMLField '" + name + "' not found.");
            }
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    // The setter replaces only the first case-insensitive match and never appends.
                    // Setting an unknown name throws, so new fields must go through Add.
                    if (((XMLField)InnerList[i]).Name.ToLower() == name.ToLower())
                    {
                        InnerList[i] = value;
                        return;
                    }
                }

                throw new Exception("XMLField '" + name + "' not found.");
            }
        }

        /// <summary>
        /// Checks for the existance of an XML Field
        /// </summary>
        /// <param name="xmlFieldName"></param>
        /// <returns></returns>
        public bool Contains(string xmlFieldName)
        {
            foreach (XMLField item in this)
            {
                // Same case-insensitive rule as the string indexer, so Contains(name) being true
                // means this[name] will not throw.
                if (xmlFieldName.ToLower() == item.Name.ToLower())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
