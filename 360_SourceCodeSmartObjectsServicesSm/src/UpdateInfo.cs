using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// The changes of an updated SmartBox object that its table must take: the properties added and
    /// changed, and the unique and indexed columns to drop or add.
    /// </summary>
    internal class UpdateInfo
    {
        public string ObjectName { get; set; }

        public string TableName { get; set; }

        public ServiceSDK.Objects.Properties NewProperties { get; set; }

        public ServiceSDK.Objects.Properties ChangedProperties { get; set; }

        public List<string> UniqueToRemove { get; set; }

        public List<string> IndexedToRemove { get; set; }

        public List<string> IndexedToAdd { get; set; }

        /// <summary>
        /// True when the table has anything to alter.
        /// </summary>
        public bool ShouldUpdate
        {
            get
            {
                return (NewProperties != null && NewProperties.Count > 0) || (ChangedProperties != null && ChangedProperties.Count > 0)
                    || (UniqueToRemove != null && UniqueToRemove.Count > 0) || (IndexedToRemove != null && IndexedToRemove.Count > 0)
                    || (IndexedToAdd != null && IndexedToAdd.Count > 0);
            }
        }
    }
}
