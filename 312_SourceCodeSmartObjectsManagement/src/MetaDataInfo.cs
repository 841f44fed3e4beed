using System.Collections;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The meta data of a management object, holding its service elements.
    /// </summary>
    public class MetaDataInfo : BaseContainer
    {
        private ServiceElementInfoCollection _serviceElements;

        internal MetaDataInfo()
        {
        }

        public string DisplayName { get; internal set; }

        public string Description { get; internal set; }

        public ServiceElementInfoCollection ServiceElements
        {
            get
            {
                if (_serviceElements == null)
                    _serviceElements = new ServiceElementInfoCollection(this);
                return _serviceElements;
            }
        }

        /// <summary>
        /// Meta data stands alone: it has no siblings.
        /// </summary>
        protected internal override IEnumerable ContainedList
        {
            get { return null; }
        }
    }
}
