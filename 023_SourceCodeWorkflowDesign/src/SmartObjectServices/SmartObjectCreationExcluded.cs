/*
 * An entry in SmartObjectCreation's excluded list that holds the Guid of one designer item and
 * handles persistence and cloning of that Guid.
 */
using System;
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SmartObjectServices
{
    public class SmartObjectCreationExcluded : PersistableObject
    {
        private Guid _excludedItemGuid;

        #region Constructors

        public SmartObjectCreationExcluded() { }

        public SmartObjectCreationExcluded(Guid guid)
            : this()
        {
            ExcludedItemGuid = guid;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The setter goes through OnNotifyPropertyChanged, and both the constructor and OnLoad
        /// assign through it.
        /// </summary>
        public Guid ExcludedItemGuid
        {
            get
            {
                return _excludedItemGuid;
            }
            set
            {
                OnNotifyPropertyChanged("ExcludedItemGuid", ref _excludedItemGuid, value);
            }
        }

        #endregion Public Properties

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ExcludedItemGuid"))
                ExcludedItemGuid = content.GetPropertyAsGuid("ExcludedItemGuid");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Guid.Empty is not written. The Guid is stored in its string form and read back with
            // GetPropertyAsGuid, so a missing property leaves the field at its default.
            if (_excludedItemGuid != Guid.Empty)
                content.SetProperty("ExcludedItemGuid", _excludedItemGuid.ToString());
        }

        public override T Clone<T>()
        {
            SmartObjectCreationExcluded clone = base.Clone<SmartObjectCreationExcluded>();

            // Copies the Guid field directly rather than through the setter.
            clone._excludedItemGuid = this._excludedItemGuid;

            return clone as T;
        }
    }
}
