using SourceCode.Serialization;
using System.Xml.XPath;
using SourceCode.SmartObjects.Client.BaseClasses;
namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// A collection of list methods
    /// </summary>
    public class SmartListMethodCollection : SourceCode.SmartObjects.Client.BaseClasses.ReadOnlyContainerCollectionBase<SmartObject, SmartListMethod>
    {
        internal SmartListMethodCollection( SmartObject smartObject): base(smartObject) { }
        
        /// <summary>
        /// Gets a value indicating whether the collection contains this method.
        /// </summary>
        /// <param name="methodName"></param>
        /// <returns>
        ///     <c>true</c> if the collection contains the method specified; <c>false</c>Otherwise.
        /// </returns>
        public bool Contains(string methodName)
        {
            // Matching ignores case, so "GetList" and "getlist" count as the same method.
            if (GetItemIndexByName(methodName) == -1)
                return false;
            return true;
        }

        internal int Add(SmartListMethod smartListMethod)
        {
            return base.Add(smartListMethod);
        }

        internal int GetIndexByName(string name)
        {
            // Returns -1 when no list method has this name, including on an empty collection.
            return GetItemIndexByName(name);
        }
        /// <summary>
        /// Gets the index of an item by its name, or -1 if there is none.
        /// </summary>
        /// <param name="name"></param>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                // Case-insensitive comparison; only the first of names differing only by case is
                // ever found.
                if (string.Compare(((SmartListMethod)this.InnerList[i]).Name, name, true) == 0)
                    return i;
            }
            return -1;
        }
    }
}
