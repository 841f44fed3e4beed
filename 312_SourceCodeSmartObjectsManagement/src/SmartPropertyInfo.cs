namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// A property of a SmartObject with its type, as its definition names them.
    /// </summary>
    public class SmartPropertyInfo
    {
        private MetaDataInfo _metadata;

        internal SmartPropertyInfo()
        {
        }

        public string Name { get; internal set; }

        public string Type { get; internal set; }

        public bool IsUnique { get; internal set; }

        public SmartObjectInfo SmartObjectInfo { get; internal set; }

        public MetaDataInfo Metadata
        {
            get
            {
                if (_metadata == null)
                    _metadata = new MetaDataInfo();
                return _metadata;
            }
        }
    }
}
