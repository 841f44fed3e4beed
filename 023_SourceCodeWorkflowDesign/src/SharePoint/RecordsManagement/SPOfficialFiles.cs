using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.ComponentModel;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
    /// <summary>
    /// Holds the document, record and hold settings used to declare a record.
    /// </summary>
    public class SPOfficialFiles : PersistableContainerObject
    {
        /// <summary>
        /// The UseDefaultRecordsCenter
        /// </summary>
        private bool _useDefaultRecordsCenter;
        /// <summary>
        /// The ReturnRecordResult.
        /// </summary>
        private K2Field _recordReturnResult;
        /// <summary>
        /// The ProcessField.
        /// </summary>
        private K2Field _processField;
        /// <summary>
        /// The Document field.
        /// </summary>
        private SPOfficialFile _document;
        /// <summary>
        /// The Record field.
        /// </summary>
        private SPOfficialFile _record;
        /// <summary>
        /// The list of holds. This is the collection that is passed on to declare a record.
        /// </summary>
        private SPRecordHoldsCollection _holds;

        /// <summary>
        /// Gets or sets a flag that determines whether the default records center is used.
        /// </summary>
        public bool UseDefaultRecordsCenter
        {
            get { return _useDefaultRecordsCenter; }
            set { base.OnNotifyPropertyChanged("UseDefaultRecordsCenter", ref _useDefaultRecordsCenter, value); }
        }

        /// <summary>
        /// Gets or sets the field that holds the record return result.
        /// </summary>
        /// <value>The record return result.</value>
        public K2Field RecordReturnResult
        {
            // Reading never returns null: an empty field is created and assigned through the
            // setter when none is set.
            get
            {
                if (_recordReturnResult == null)
                {
                    RecordReturnResult = new K2Field();
                }
                return _recordReturnResult;
            }
            set { base.OnNotifyPropertyChanged("RecordReturnResult", ref _recordReturnResult, value); }
        }

        /// <summary>
        /// Gets or sets the process field.
        /// </summary>
        /// <value>The process field.</value>
        public K2Field ProcessField
        {
            get
            {
                if (_processField == null)
                {
                    ProcessField = new K2Field();
                }
                return _processField;
            }
            set { base.OnNotifyPropertyChanged("ProcessField", ref _processField, value); }
        }

        /// <summary>
        /// Gets or sets the SPOfficialFile field.
        /// </summary>
        public SPOfficialFile Document
        {
            get
            {
                if (_document == null)
                {
                    Document = new SPOfficialFile();
                }
                return _document;
            }
            set { base.OnNotifyPropertyChanged("Document", ref _document, value); }
        }

        /// <summary>
        /// Gets or sets the SPOfficialFile field.
        /// </summary>
        public SPOfficialFile Record
        {
            get
            {
                if (_record == null)
                {
                    Record = new SPOfficialFile();
                }
                return _record;
            }
            set { base.OnNotifyPropertyChanged("Record", ref _record, value); }
        }

        /// <summary>
        /// Gets or sets the Holds collection.
        /// </summary>
        /// <value>The Holds.</value>
        public SPRecordHoldsCollection Holds
        {
            get
            {
                if (_holds == null)
                {
                    // The lazily created collection is owned by this object, which is passed in as
                    // its parent.
                    Holds = new SPRecordHoldsCollection(this);
                }
                return _holds;
            }
            set { base.OnNotifyPropertyChanged("Holds", ref _holds, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPOfficialFiles"/> class
        /// </summary>
        /// <param name="Document">The document.</param>
        /// <param name="Record">The record.</param>
        /// <param name="RecordReturnResult">The ret return result to be populated.</param>
        /// <param name="UseDefaultRecordsCenter">if set to <c>true</c> then the default records center will be used.</param>
        /// <param name="ProcessField">The process field.</param>
        public SPOfficialFiles(SPOfficialFile Document, SPOfficialFile Record, K2Field RecordReturnResult, bool UseDefaultRecordsCenter,K2Field ProcessField)
        {
            // Arguments are stored as given, but a null K2Field or SPOfficialFile is replaced with
            // an empty one the next time the property is read. Holds is not set here and is
            // created on first access.
            this.RecordReturnResult = RecordReturnResult;
            this.UseDefaultRecordsCenter = UseDefaultRecordsCenter;
            this.Document = Document;
            this.Record = Record;
            this.ProcessField = ProcessField;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPOfficialFiles"/> class
        /// </summary>
        public SPOfficialFiles()
        {
            RecordReturnResult = new K2Field();
            // New settings use the default records center unless the saved content says otherwise.
            UseDefaultRecordsCenter = true;
            Document = new SPOfficialFile();
            Record = new SPOfficialFile();
            Holds = new SPRecordHoldsCollection(this);
            ProcessField = new K2Field();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPOfficialFiles"/> class
        /// </summary>
        public SPOfficialFiles(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
        }

        /// <summary>
        /// Loads the settings from the serialized content.
        /// </summary>
        /// <param name="content"></param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("RecordReturnResult"))
            {
                RecordReturnResult = content.GetPropertyAsPersistableObject("RecordReturnResult") as K2Field;
            }

            if (content.HasProperty("UseDefaultRecordsCenter"))
            {
                UseDefaultRecordsCenter = content.GetPropertyAsBoolean("UseDefaultRecordsCenter");
            }

            if (content.HasProperty("Document"))
            {
                Document = content.GetPropertyAsPersistableObject("Document") as SPOfficialFile;
            }

            if (content.HasProperty("Record"))
            {
                Record = content.GetPropertyAsPersistableObject("Record") as SPOfficialFile;
            }

            if (content.HasProperty("ProcessField"))
            {
                ProcessField = content.GetPropertyAsPersistableObject("ProcessField") as K2Field;
            }

            if (content.HasProperty("Holds"))
            {
                // Saved holds are read into the existing collection, which the getter creates
                // first if needed.
                content.GetListProperty("Holds", Holds);
            }
        }

        /// <summary>
        /// Saves the settings to the serialized content.
        /// </summary>
        /// <param name="content"></param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // This flag is always saved so that a stored false is not replaced by the default true
            // on load.
            content.SetProperty("UseDefaultRecordsCenter", this._useDefaultRecordsCenter);

            // Document and Record are saved whenever they are set, even when empty, unlike
            // ProcessField.
            if (_document != null)
            {
                content.SetProperty("Document", this._document);
            }

            if (_record != null)
            {
                content.SetProperty("Record", this._record);
            }

            if (_holds != null)
            {
                content.SetListProperty("Holds", _holds);
            }

            if (!K2Field.IsNullOrEmpty(_processField))
            {
                content.SetProperty("ProcessField", this._processField);
            }

            if (!K2Field.IsNullOrEmpty(_recordReturnResult))
            {
                content.SetProperty("RecordReturnResult", this._recordReturnResult);
            }
        }

        /// <summary>
        /// Clones an object and returns the clone.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>Cloned object as type 'T'</returns>
        public override T Clone<T>()
        {
            // The clone's own Holds collection is filled item by item rather than replaced, so it
            // keeps the clone as its parent.
            SPOfficialFiles clone = base.Clone<SPOfficialFiles>();

         
            clone.UseDefaultRecordsCenter = this.UseDefaultRecordsCenter;

            // An empty RecordReturnResult is not copied, so the clone keeps whatever value the
            // base clone produced.
            if (!K2Field.IsNullOrEmpty(_recordReturnResult))
            {
                clone.RecordReturnResult = this.RecordReturnResult.Clone<K2Field>();
            }

            if (_document != null)
            {
                clone.Document = this.Document.Clone<SPOfficialFile>();
            }

            if (_record != null)
            {
                clone.Record = this.Record.Clone<SPOfficialFile>();
            }

            if (_holds != null)
            {
                // Each hold is cloned, so the clone's collection does not share hold instances
                // with the original.
                foreach (SPRecordHold hold in _holds)
                {
                    clone.Holds.Add(hold.Clone<SPRecordHold>());
                }
            }

            if (!K2Field.IsNullOrEmpty(_processField))
            {
                clone.ProcessField = this.ProcessField.Clone<K2Field>();
            }

            return clone as T;
        }

        /// <summary>
        /// Releases the fields held by the settings.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Holds is only cleared here and not disposed, unlike the other owned objects.
            if (disposing)
            {
                if (_recordReturnResult != null)
                {
                    _recordReturnResult.Dispose();
                }

                if (_document != null)
                {
                    _document.Dispose();
                }

                if (_record != null)
                {
                    _record.Dispose();
                }

                if (_processField != null)
                {
                    _processField.Dispose();
                }
            }

            _recordReturnResult = null;
            _document = null;
            _record = null;
            _holds = null;
            _processField = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the parent contained list for the object, or NULL if no list available.
        /// </summary>
        /// <value></value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Not a managed collection
                return null;
            }
        }
    }
}
