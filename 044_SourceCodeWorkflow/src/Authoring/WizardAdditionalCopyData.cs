/*
 * Holds an object name and a wizard name as a persistable object that can be saved, loaded, cloned
 * and disposed. The values come from the two-argument constructor or from OnLoad, which reads the
 * same ObjectName and WizardName keys that OnSave writes. Clone copies both names onto a base
 * clone through the private setters.
 */
using System.Collections.Generic;
using SourceCode.Framework;

using System.Collections;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Authoring
{
    public class WizardAdditionalCopyData : PersistableContainerObject
    {
        private string _objectName;
        private string _wizardName;

        /// <summary>
        /// Leaves both names null until OnLoad fills them.
        /// </summary>
        public WizardAdditionalCopyData() { }

        public WizardAdditionalCopyData(string objectName, string wizardName)
        {
            _objectName = objectName;
            _wizardName = wizardName;
        }

        public string ObjectName
        {
            get { return _objectName; }
            // The setter is private, so only this class, as in Clone, can change the name after
            // construction.
            private set { _objectName = value; }
        }

        public string WizardName
        {
            get { return _wizardName; }
            private set { _wizardName = value; }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Both keys match the property names, and OnLoad reads them back by these exact keys.
            content.SetProperty("ObjectName", _objectName);
            content.SetProperty("WizardName", _wizardName);
        }

        public override T Clone<T>()
        {
            // The final as-cast yields null when T is not compatible with this class.
            WizardAdditionalCopyData clone = base.Clone<WizardAdditionalCopyData>();
            clone.ObjectName = ObjectName;
            clone.WizardName = WizardName;
            return clone as T;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            _objectName = content.GetPropertyAsString("ObjectName");
            _wizardName = content.GetPropertyAsString("WizardName");
        }

        #region Overrides of PersistableObject

        /// <summary>
        /// Releases the unmanaged resources and disposes the managed resources used by the <see cref="PersistableObject"/>.
        /// </summary>
        /// <param name="disposing">Releases both unmanaged and managed resources if true; otherwise, releases only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            // Once IsDisposed is true, further calls return before clearing the names or calling
            // the base.
            if (IsDisposed)
            {
                return;
            }

            _objectName = null;
            _wizardName = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Overrides of PersistableContainerObject

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        #endregion
    }
}
