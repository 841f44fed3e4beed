using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// A SmartObject as the management server lists it. Items sort by name, ignoring case, which
    /// SmartObjectInfoCollection.Sort relies on.
    /// </summary>
    public class SmartObjectInfo : BaseContainer, IComparable
    {
        private SmartMethodInfoCollection _methods;

        internal SmartObjectInfo()
        {
        }

        private MetaDataInfo _metadata;

        public string Name { get; internal set; }

        public Guid Guid { get; internal set; }

        public int Version { get; internal set; }

        /// <summary>
        /// The service instance the SmartObject was made from, as its meta data's "serviceinstance" service key gives it;
        /// empty when it has none.
        /// </summary>
        public Guid ServiceInstanceGuid { get; internal set; }

        /// <summary>
        /// The association that links this SmartObject to another in a SmartObject graph, or null.
        /// </summary>
        public AssociationInfo Association { get; internal set; }

        public SmartObjectInfoType[] Types { get; internal set; }

        public List<SmartPropertyInfo> Properties { get; } = new List<SmartPropertyInfo>();

        public MetaDataInfo Metadata
        {
            get
            {
                if (_metadata == null)
                    _metadata = new MetaDataInfo();
                return _metadata;
            }
        }

        public SmartMethodInfoCollection Methods
        {
            get
            {
                if (_methods == null)
                    _methods = new SmartMethodInfoCollection(this);
                return _methods;
            }
        }

        protected internal override IEnumerable ContainedList
        {
            get
            {
                SmartObjectExplorer explorer = Container as SmartObjectExplorer;
                return explorer == null ? null : explorer.SmartObjects;
            }
        }

        public int CompareTo(object obj)
        {
            SmartObjectInfo other = obj as SmartObjectInfo;
            return String.Compare(Name, other == null ? null : other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
