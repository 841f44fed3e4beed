/*
 * Holds a named export entry, which has a name, a target folder and an optional collection of
 * string tables, along with a read-only collection of such entries. Persistence goes through
 * ISerializationInfo under the keys "Name", "ExportFolder" and "StringTable". The string-table
 * collection exists only once it is set or loaded data carries one, and it is written back only
 * when present. The collection adds entries by object or by name and finds them by
 * case-insensitive name through its own indexer.
 */
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Export
{
    public class ExportProcess : PersistableContainerObject
    {

        private string _name;
        private string _exportFolder;
        /// <summary>
        /// Stays null until set or until loaded data has a "StringTable" property; OnSave and
        /// Dispose both check for null before touching it.
        /// </summary>
        private ExportProcessStringTableCollection _exportProcessStringTableCollection;

        public ExportProcess()
        {
            
        }

        public ExportProcess(string Name)
        {
            this.Name = Name;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Assignment is routed through OnNotifyPropertyChanged, which receives the backing
                // field by reference; the other properties follow the same pattern.
                OnNotifyPropertyChanged("Name", ref _name, value);
            }
        }

        public string ExportFolder
        {
            get { return _exportFolder; }
            set { OnNotifyPropertyChanged("ExportFolder", ref _exportFolder, value); }
        }

        public ExportProcessStringTableCollection ExportProcessStringTableCollection
        {
            get
            {
                return _exportProcessStringTableCollection;
            }
            set
            {
                OnNotifyPropertyChanged("ExportProcessStringTableCollection", ref _exportProcessStringTableCollection, value);
            }
        }

        protected override IEnumerable ContainedList
        {
            // Returns null, so no children are reported here; the string tables are saved through
            // the "StringTable" list property in OnSave.
            get { return null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");
            if (content.HasProperty("ExportFolder"))
                ExportFolder = content.GetPropertyAsString("ExportFolder");
            if(content.HasProperty("StringTable"))
            {
                // The collection is created with this process as its parent only if none exists
                // yet; an existing collection is reused rather than replaced before the list is
                // read into it.
                if (_exportProcessStringTableCollection == null)
                    ExportProcessStringTableCollection = new ExportProcessStringTableCollection(this);
                content.GetListProperty("StringTable", ExportProcessStringTableCollection);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Name and ExportFolder are written unconditionally, even when null, while the string
            // tables are written only if the collection exists.
            content.SetProperty("Name", Name);
            content.SetProperty("ExportFolder", ExportFolder);
            if (_exportProcessStringTableCollection != null)
                content.SetListProperty("StringTable", ExportProcessStringTableCollection);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _exportProcessStringTableCollection != null)
            {
                // Each table is disposed before the collection is cleared; the fields are then
                // nulled whether or not disposing is true.
                foreach (ExportProcessStringTable exportProcessStringTable in _exportProcessStringTableCollection)
                {
                    exportProcessStringTable.Dispose();
                }
                _exportProcessStringTableCollection.Clear();
            }
            _exportProcessStringTableCollection = null;
            _name = null;
            _exportFolder = null;
            base.Dispose(disposing);
        }

        private void InitializeFields()
        {
            
        }
    }

    public class ExportProcessCollection : ReadOnlyPersistableObjectCollectionBase<PersistableContainerObject, ExportProcess>
    {
        #region Construction
        internal ExportProcessCollection(PersistableContainerObject Parent) : base(Parent) { }
        #endregion

        #region Public Methods
        public int Add(ExportProcess Process)
        {
            return base.Add(Process);
        }

        public int Add(string Name)
        {
            return base.Add(new ExportProcess(Name));
        }

        protected override int GetItemIndexByName(string name)
        {
            // Always -1 for any name; lookups by name in this class go through the string indexer
            // below, which scans InnerList itself.
            return -1;
        }

        public new ExportProcess this[string name]
        {
            get
            {
                foreach (ExportProcess process in InnerList)
                {
                    // Case is ignored under the invariant culture, so "Export" matches "EXPORT";
                    // the first match wins, and null is returned when nothing matches.
                    if (string.Compare(process.Name, name, System.StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return process;
                    }

                }
                return null;
            }
        }

        public new ExportProcess this[int index]
        {
            get
            {
                return (ExportProcess) base.InnerList[index];
            }
        }
        

        public void Clear()
        {
            // Empties InnerList without disposing the removed processes.
            base.InnerList.Clear();
        }
        #endregion
    }

}
