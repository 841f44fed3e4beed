/*
 * Base for every entry in a MethodFilter item list. It adds a persisted Level and the Level
 * handling that the derived load, save and clone overrides reach through their base calls.
 */
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Filters
{

    public abstract class MethodFilterItem : PersistableContainerObject
    {
        /// <summary>
        /// How deep into the groups are we.
        /// </summary>
        private int _level;

        public MethodFilterItem()
        {
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Level 0 is not written, and a missing "Level" loads as 0. A negative Level is
            // skipped too, so an item saved with -2 comes back with 0.
            if (Level > 0)
            {
                content.SetProperty("Level", Level);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Level"))
            {
                Level = content.GetPropertyAsInteger("Level");
            }
        }

        public override T Clone<T>()
        {
            var mfi= base.Clone<MethodFilterItem>();
            mfi.Level = Level;
            return mfi as T;
        }

        public int Level
        {
            get
            {
                return this._level;
            }
            set
            {
                OnNotifyPropertyChanged("Level", ref _level, value);
            }
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                // Returns the container as a list when it is enumerable, otherwise null.
                return Container as IEnumerable;
            }
        }
    }
}
