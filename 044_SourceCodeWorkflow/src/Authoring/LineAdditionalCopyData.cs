/*
 * Holds the names of a line and of its start and finish activities as a persistable object that
 * can be saved, loaded, cloned and disposed. The three-argument constructor or OnLoad fills the
 * fields. OnSave writes them under fixed keys that OnLoad reads back, and Clone copies them
 * through the private setters.
 */
using System.Collections.Generic;
using SourceCode.Framework;

using System.Collections;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Authoring
{
    public class LineAdditionalCopyData : PersistableContainerObject
    {
        private string _lineName;
        private string _startActivityName;
        private string _finishActivityName;

        /// <summary>
        /// Leaves all three names null until OnLoad fills them from saved content.
        /// </summary>
        public LineAdditionalCopyData() { }

        public LineAdditionalCopyData(string lineName, string startActivityName, string finishActivityName)
        {
            _lineName = lineName;
            _startActivityName = startActivityName;
            _finishActivityName = finishActivityName;
        }

        public string LineName
        {
            get { return _lineName; }
            // The setters are private, so only this class, as in Clone, can change the names after
            // construction or load.
            private set { _lineName = value; }
        }

        public string StartActivityName
        {
            get { return _startActivityName; }
            private set { _startActivityName = value; }
        }

        public string FinishActivityName
        {
            get { return _finishActivityName; }
            private set { _finishActivityName = value; }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("LineName", _lineName);
            // The activity names are stored under the keys FinishActivity and StartActivity rather
            // than their property names, so OnLoad must read these exact keys.
            content.SetProperty("FinishActivity", _finishActivityName);
            content.SetProperty("StartActivity", _startActivityName);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            _lineName = content.GetPropertyAsString("LineName");
            _finishActivityName = content.GetPropertyAsString("FinishActivity");
            _startActivityName = content.GetPropertyAsString("StartActivity");
        }

        public override T Clone<T>()
        {
            // The names are copied onto the base clone. The final as-cast yields null when T is
            // not compatible with this class.
            LineAdditionalCopyData clone = base.Clone<LineAdditionalCopyData>();
            clone.LineName = LineName;
            clone.FinishActivityName = FinishActivityName;
            clone.StartActivityName = StartActivityName;
            return clone as T;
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

            _finishActivityName = null;
            _lineName = null;
            _startActivityName = null;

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
