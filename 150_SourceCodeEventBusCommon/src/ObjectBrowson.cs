/*
 * Describes object browser entries and keeps them in a typed list. Each ObjectBrowserInfo records
 * an ID, a display name, an assembly full name and a type provider name, two image names and a
 * connection string; ObjectBrowsersInfo stores them in insertion order and finds them by position
 * or by ID.
 */
using System.Collections.Generic;

using SourceCode.EventBus.Common.ObjectBrowser;

namespace SourceCode.EventBus.Common
{
    public class ObjectBrowsersInfo : System.Collections.CollectionBase
    {
        public void Add(ObjectBrowserInfo objectBrowserInfo)
        {
            this.InnerList.Add(objectBrowserInfo);
        }

        /// <summary>
        /// Builds the ObjectBrowserInfo from the seven strings in the same order its constructor
        /// takes them, then appends it.
        /// </summary>
        public void Add(string id, string displayName, string assemblyFullName, string assemblyTypeProvider, string imageClosed, string imageOpen, string connectionString)
        {
            ObjectBrowserInfo objectBrowserInfo = new ObjectBrowserInfo(id, displayName, assemblyFullName, assemblyTypeProvider, imageClosed, imageOpen, connectionString);
            this.InnerList.Add(objectBrowserInfo);
        }

        public ObjectBrowserInfo Item(int index)
        {
            return (ObjectBrowserInfo)this.InnerList[index];
        }

        /// <summary>
        /// Linear search returning the first entry whose ID equals id under ordinal, case-sensitive
        /// comparison, or null; Add does not reject repeated IDs, so later duplicates are
        /// unreachable here.
        /// </summary>
        public ObjectBrowserInfo Item(string id)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                ObjectBrowserInfo objectBrowserInfo = (ObjectBrowserInfo)this.InnerList[i];
                if (objectBrowserInfo.ID == id)
                {
                    return objectBrowserInfo;
                }
            }

            return null;
        }

        public void Remove(ObjectBrowserInfo objectBrowserInfo)
        {
            this.InnerList.Remove(objectBrowserInfo);
        }

        /// <summary>
        /// Reads the entry at index, which throws outside 0..Count-1, then removes by value,
        /// dropping the first occurrence of that object; the null check only matters for a stored
        /// null.
        /// </summary>
        public void Remove(int index)
        {
            ObjectBrowserInfo objectBrowserInfo = (ObjectBrowserInfo)this.InnerList[index];
            if (objectBrowserInfo != null)
            {
                this.InnerList.Remove(objectBrowserInfo);
            }
        }
    }

    /// <summary>
    /// Plain holder of seven strings; none is validated, so nulls pass straight through the
    /// constructor.
    /// </summary>
    public class ObjectBrowserInfo
    {
        #region Fields
        private string _id;
        private string _displayName;
        private string _assemblyFullName;
        private string _assemblyTypeProvider;
        private string _imageClosed;
        private string _imageOpen;
        private string _connectionString;
        #endregion

        #region Properties
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string AssemblyFullName
        {
            get { return _assemblyFullName; }
            set { _assemblyFullName = value; }
        }

        public string AssemblyTypeProvider
        {
            get { return _assemblyTypeProvider; }
            set { _assemblyTypeProvider = value; }
        }

        public string ImageClosed
        {
            get { return _imageClosed; }
            set { _imageClosed = value; }
        }

        public string ImageOpen
        {
            get { return _imageOpen; }
            set { _imageOpen = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Assigns through the public properties rather than the fields; both paths only store the
        /// value.
        /// </summary>
        public ObjectBrowserInfo(string id, string displayName, string assemblyFullName, string assemblyTypeProvider, string imageClosed, string imageOpen, string connectionString)
        {
            this.ID = id;
            this.DisplayName = displayName;
            this.AssemblyFullName = assemblyFullName;
            this.AssemblyTypeProvider = assemblyTypeProvider;
            this.ImageClosed = imageClosed;
            this.ImageOpen = imageOpen;
            this.ConnectionString = connectionString;
        }
        #endregion
    }
}
