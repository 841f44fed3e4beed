using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// This class contains a list of smartobjects
    /// </summary>
    [Serializable]
    public class SmartObjectList : BaseContainer
    {
        SmartObjectCollection _smartObjectList;

        string _executionData = string.Empty;

        /// <summary>
        /// The data returned from executing a method (could be empty).
        /// </summary>
        public string ExecutionData
        {
            get { return _executionData; }
            internal set { _executionData = value; }
        }

        SmartObject _executingSmartObject;

        /// <summary>
        /// The copy of the SmartObject that was executed; null for a standard list.
        /// </summary>
        public SmartObject ExecutingSmartObject
        {
            get { return _executingSmartObject; }
        }

        LightTable _resultTable;

        internal LightTable ResultTable
        {
            get { return _resultTable; }
            set { _resultTable = value; }
        }

        /// <summary>
        /// Creates a new instance of SmartObjectList based on a copy of the executed SmartObject
        /// </summary>
        internal SmartObjectList(SmartObject smartObject, long recordCount)
        {
            // The executed SmartObject is cloned so that later changes to the caller's object do
            // not affect rows already held by this list. ResultName is copied by hand after the
            // clone, along with each property's ResultName.
            _executingSmartObject = smartObject.Clone();
            _executingSmartObject.ResultName = smartObject.ResultName;
            foreach (SmartProperty currentProperty in smartObject.Properties)
            {
                _executingSmartObject.Properties[currentProperty.Name].ResultName = currentProperty.ResultName;
            }
            // Joined properties are cloned one by one, and their join name, join guid and result
            // name are copied onto each clone before it is added to the executing copy.
            foreach (SmartProperty currentJoinedProperty in smartObject.JoinedProperties)
            {
                SmartProperty clone = null;
                clone = currentJoinedProperty.Clone();
                clone.JoinedSmartObjectName = currentJoinedProperty.JoinedSmartObjectName;
                clone.JoinedSmartObjectGuid = currentJoinedProperty.JoinedSmartObjectGuid;
                clone.ResultName = currentJoinedProperty.ResultName;
                _executingSmartObject.JoinedProperties.Add(clone);
            }
            _smartObjectList = new SmartObjectCollection(this);
            // The result table is only created on this path. Lists built with the public
            // constructor have a null ResultTable, so AddRow must not be called on them.
            _resultTable = new LightTable(smartObject);
        }

        /// <summary>
        /// Creates a new instance of the SmartObjectList class
        /// </summary>
        public SmartObjectList()
        {
            // This is a standard list: ExecutingSmartObject stays null, so the collection keeps
            // real SmartObject instances instead of index-based views.
            _smartObjectList = new SmartObjectCollection(this);
        }

        /// <summary>
        /// Gets or sets the underlying list of SmartObjects
        /// </summary>
        public SmartObjectCollection SmartObjectsList
        {
            get { return _smartObjectList; }
            internal set { _smartObjectList = value; }
        }

        /// <summary>
        /// Gets a string XML representation of the SmartObjectList
        /// </summary>
        /// <returns>XML (as a string) that represents the SmartObjectList</returns>
        public string GetListXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement soListNode = doc.CreateElement("smartobjects");
            doc.AppendChild(soListNode);
            StringBuilder soNodes = new StringBuilder();
            foreach (SmartObject so in _smartObjectList)
            {
                soNodes.Append(so.GetInstanceXml());
            }
            // Each item's instance XML is joined as a string and then parsed once through
            // InnerXml. Every fragment must therefore be well-formed XML on its own.
            soListNode.InnerXml = soNodes.ToString();

            return doc.DocumentElement.OuterXml;
        }

        #region BaseContainer
        /// <summary>
        /// The row is added to both the collection and the result table, which keeps the two
        /// index-aligned. Each row's Index points into _resultTable.
        /// </summary>
        internal void AddRow(SmartObject so)
        {
            SmartObjectsList.Add(so);
            _resultTable.AddRow(so);
        }

        /// <summary>
        /// Each owned member is disposed and then set to null, so calling Dispose a second time
        /// does nothing.
        /// </summary>
        public override void Dispose()
        {
            _executionData = string.Empty;
            if (_resultTable != null)
            {
                _resultTable.Dispose();
                _resultTable = null;
            }
            if (_smartObjectList != null)
            {
                _smartObjectList.Dispose();
                _smartObjectList = null;
            }
            if (_executingSmartObject != null)
            {
                _executingSmartObject.Dispose();
                _executingSmartObject = null;
            }
        }

        protected internal override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }
        #endregion BaseContainer

        #region ICloneable Members

        public override object DeepClone()
        {
            // MemberwiseClone copies the references. The executing object, the result table and
            // the collection are then replaced below so the clone shares none of them with the
            // source.
            SmartObjectList smartObjectList = (SmartObjectList)MemberwiseClone();
            if (ExecutingSmartObject != null)
            {
                smartObjectList._executingSmartObject = (SmartObject)smartObjectList.ExecutingSmartObject.DeepClone();
                // The result table is only deep-cloned when there is an executing object, because
                // only the optimized constructor creates one.
                smartObjectList._resultTable = (LightTable)smartObjectList.ResultTable.DeepClone();
            }
            // A fresh collection is made with the clone as its parent. If the clone kept the old
            // collection, its items would resolve ExecutingSmartObject through the original list.
            smartObjectList._smartObjectList = new SmartObjectCollection(smartObjectList);
            foreach (SmartObject smartObject in SmartObjectsList)
            {
                smartObjectList.SmartObjectsList.Add(((SmartObject)smartObject.DeepClone()));
            }
            return smartObjectList;
        }
        #endregion
    }

    /// <summary>
    /// This class contains a strongly typed list of SmartObjects
    /// </summary>
    public class SmartObjectCollection : ContainerCollectionBase<SmartObjectList, SmartObject>
    {
        private SmartObject ExecutingSmartObject
        {
            get { return this.Parent.ExecutingSmartObject; }
        }

        /// <summary>
        /// Creates a new instance of SmartObjectCollection
        /// </summary>
        public SmartObjectCollection(SmartObjectList smartObjectList) : base(smartObjectList) { }

        /// <summary>
        /// Gets the element at the specified index
        /// </summary>
        public override SmartObject this[int index]
        {
            get
            {
                SmartObject currentSmartObject;
                //the collection is standard (no optimized method executed)
                if (this.ExecutingSmartObject == null)
                {
                    // Standard collection: the stored instance itself is returned.
                    currentSmartObject = base[index];
                }
                else
                {
                    // Optimized collection: no real row objects are stored. A shallow clone of the
                    // executing object gets this list as its Container and the requested Index, so
                    // its values are read from the result table at that row. Each call returns a
                    // new object.
                    currentSmartObject = ExecutingSmartObject.ShallowClone();
                    currentSmartObject.Container = this.Parent;
                    currentSmartObject.Index = index;
                }
                return currentSmartObject;
            }
        }

        /// <summary>
        /// Gets a smartobject from the SmartObjectCollection using the ResultName property
        /// </summary>
        /// <param name="systemName">The return name of the smartobject</param>
        public SmartObject this[string systemName, bool isResultName]
        {
            get
            {
                if (!isResultName)
                {
                    return this[systemName];
                }
                foreach (SmartObject sourceSO in this)
                {
                    // Both sides are lowered with the current culture, so how the match behaves
                    // can depend on the thread's culture.
                    if (sourceSO.ResultName.ToLower(CultureInfo.CurrentCulture) == systemName.ToLower(CultureInfo.CurrentCulture))
                        return sourceSO;
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        public override int Add(SmartObject item)
        {
            //this is a normal collection
            if (this.ExecutingSmartObject == null)
            {
                return base.Add(item);
            }

            //this collection has been optimized
            SmartObject newSmartObject = ExecutingSmartObject.ShallowClone();
            newSmartObject.Index = item.Index;
            return base.Add(newSmartObject);
        }

        /// <summary>
        /// Gets the index of an item with the provided name.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                {
                    // The comparison ignores case. The first match wins when names differ only by
                    // case, and -1 is returned if nothing matches.
                    if (string.Compare(this[i].Name, name, true) == 0)
                        return i;
                }
            }
            return -1;
        }
    }
}
