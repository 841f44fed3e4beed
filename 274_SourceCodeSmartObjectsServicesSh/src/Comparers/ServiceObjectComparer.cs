using System;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers
{
    /// <summary>
    /// Detects whether a generated service object differs from the one the service instance holds,
    /// through its service elements and its properties, and keeps the reasons it found.
    /// </summary>
    public class ServiceObjectComparer
    {
        /// <summary>
        /// The reasons a comparison found, with the values of the executor's Change flags, which its
        /// callers cast this to.
        /// </summary>
        [Flags]
        public enum Change
        {
            None = 0x0,
            NoChange = 0x1,
            UnspecifiedChange = 0x2,
            ListTitleChange = 0x4,
            ListHashAdded = 0x8
        }

        private Change _reason = Change.None;

        /// <param name="ignoreUpgradeProperties">Whether service elements that newer versions add to a field are ignored.</param>
        public ServiceObjectComparer(bool ignoreUpgradeProperties)
        {
            IgnoreUpgradeProperties = ignoreUpgradeProperties;
        }

        public bool IgnoreUpgradeProperties { get; private set; }

        /// <summary>
        /// Records a reason: a Change name, or the name of a differing service element ("ListHash"
        /// marks the list hash as added; any other counts as an unspecified change).
        /// </summary>
        public void AddChangeReason(string reason)
        {
            Change change;
            if (reason == "ListHash")
                _reason |= Change.ListHashAdded;
            else if (Enum.TryParse(reason, out change))
                _reason |= change;
            else
                _reason |= Change.UnspecifiedChange;
        }

        public Change GetChangeReason()
        {
            return _reason;
        }

        /// <summary>
        /// Compares the new service object with the current one; the reasons start afresh on each call.
        /// </summary>
        public bool Equals(ServiceObject newServiceObject, ServiceObject currentServiceObject)
        {
            _reason = Change.None;
            if (newServiceObject == null || currentServiceObject == null)
            {
                AddChangeReason(Change.UnspecifiedChange.ToString());
                return false;
            }

            bool elementsEqual = new ServiceElementDefinitionCollectionComparer(this).Equals(newServiceObject.Metadata.ServiceElements, currentServiceObject.Metadata.ServiceElements);
            bool propertiesEqual = new ServiceObjectPropertyCollectionComparer(this).Equals(newServiceObject.Properties, currentServiceObject.Properties);
            return elementsEqual && propertiesEqual;
        }
    }
}
