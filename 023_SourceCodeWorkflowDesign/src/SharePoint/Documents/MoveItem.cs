/*
 * Describes a document move inside a DocumentEventItem: the source document comes from inherited
 * settings (SPSUrl, DocumentLibrary, DocLibFolder, DocumentName, process field), and the
 * destination comes from three K2Field target properties. Two flags, metadata and version history,
 * start as true. OnSave stores only non-empty target fields and only flags that are false. OnLoad
 * reads them back after applying version-1.0 defaults, and Clone copies the same subset onto the
 * base clone. Dispose releases the three target fields this item holds.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    public class MoveItem : ItemBase
    {
        #region Private Members
        /// <summary>
        /// Stays null until the getter or setter first runs. OnSave, OnLoad and Clone use the
        /// backing field directly, so they can see null, and they skip null or empty values.
        /// </summary>
        private K2Field _targetSiteUrl;
        private K2Field _targetDocLibName;
        private K2Field _targetDocLibFolder;
        /// <summary>
        /// Both flags start as true, and OnSave writes them only when false. A missing saved
        /// property therefore means true, except under a version 1.0 container, where OnLoad first
        /// sets them to false.
        /// </summary>
        private bool _includeVersionHistory = true;
        private bool _preserveMetadata = true;
        #endregion

        #region Properties

        public K2Field TargetSiteUrl
        {
            get
            {
                // The getter creates the field on first read, passing this item to the new
                // K2Field. It assigns through the property setter, so OnNotifyPropertyChanged runs
                // for the new value as well.
                if (null == _targetSiteUrl)
                {
                    TargetSiteUrl = new K2Field(this);
                }
                return _targetSiteUrl;
            }
            set
            {
                OnNotifyPropertyChanged("TargetSiteUrl", ref _targetSiteUrl, value);
            }
        }
        public K2Field TargetDocLibName
        {
            get
            {
                if (null == _targetDocLibName)
                {
                    TargetDocLibName = new K2Field(this);
                }
                return _targetDocLibName;
            }
            set
            {
                OnNotifyPropertyChanged("TargetDocLibName", ref _targetDocLibName, value);
            }
        }
        public K2Field TargetDocLibFolder
        {
            get
            {
                if (null == _targetDocLibFolder)
                {
                    TargetDocLibFolder = new K2Field(this);
                }
                return _targetDocLibFolder;
            }
            set
            {
                OnNotifyPropertyChanged("TargetDocLibFolder", ref _targetDocLibFolder, value);
            }
        }

        public bool IncludeVersionHistory
        {
            get
            {
                return _includeVersionHistory;
            }
            set
            {
                OnNotifyPropertyChanged("IncludeVersionHistory", ref _includeVersionHistory, value);
            }
        }

        public bool PreserveMetadata
        {
            get
            {
                return _preserveMetadata;
            }
            set
            {
                OnNotifyPropertyChanged("PreserveMetadata", ref _preserveMetadata, value);
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveItem"/> class.
        /// </summary>
        public MoveItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        public MoveItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // Container must hold a DocumentEventItem, because ContainedList casts it to reach
            // MoveColl.
            this.Container = docEventItem;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveItem"/> class.
        /// </summary>
        /// <param name="docEventItem">The doc event item.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="docLibName">Name of the doc lib.</param>
        /// <param name="docLibFolder">The doc lib folder.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="usePartOfProcessItems">if set to <c>true</c> [use part of process items].</param>
        /// <param name="processField">The process field.</param>
        /// <param name="processFieldName">Name of the process field.</param>
        /// <param name="targetUrl">The target URL.</param>
        /// <param name="targetDocLib">The target doc lib.</param>
        /// <param name="targetDocLibFolder">The target doc lib folder.</param>
        /// <param name="overWrite">if set to <c>true</c> [over write].</param>
        public MoveItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename,
            bool usePartOfProcessItems, K2Field processField, string processFieldName, K2Field targetUrl, K2Field targetDocLib, K2Field targetDocLibFolder, bool overWrite)
            : base(docEventItem)
        {
            // Each source argument goes through Clone<K2Field> before it is assigned to the
            // inherited properties.
            this.SPSUrl = siteUrl.Clone<K2Field>();
            this.DocumentLibrary = docLibName.Clone<K2Field>();
            this.DocLibFolder = docLibFolder.Clone<K2Field>();
            this.DocumentName = filename.Clone<K2Field>();
            this.UsePartOfProcessItems = usePartOfProcessItems;
            this.ProcessField = processField.Clone<K2Field>();
            this.ProcessFieldName = processFieldName;
            // Target values are written straight to the backing fields, so no property-changed
            // notification is raised for them during construction.
            this._targetSiteUrl = targetUrl.Clone<K2Field>();
            this._targetDocLibName = targetDocLib.Clone<K2Field>();
            this._targetDocLibFolder = targetDocLibFolder.Clone<K2Field>();
            this.OverwriteDoc = overWrite;
        }

        /// <summary>
        /// Chains to the twelve-argument constructor, which leaves both flags at their true
        /// defaults, and then overwrites them with the given values.
        /// </summary>
        public MoveItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename,
            bool usePartOfProcessItems, K2Field processField, string processFieldName, K2Field targetUrl, K2Field targetDocLib, K2Field targetDocLibFolder, bool overWrite,
            bool preserveMetadata, bool includeVersionHistory)
            : this(docEventItem, siteUrl, docLibName, docLibFolder, filename, usePartOfProcessItems, processField, processFieldName, targetUrl, targetDocLib, targetDocLibFolder, overWrite)
        {
            this._preserveMetadata = preserveMetadata;
            this._includeVersionHistory = includeVersionHistory;
        }
        #endregion

        #region OnLoad
        protected override void OnLoad(ISerializationInfo content)
        {
            // The base class loads the inherited source settings before the move-specific values
            // below are read.
            base.OnLoad(content);
            // Items loaded into a version 1.0 document event neither preserve metadata nor include version history unless the saved values say otherwise
            if (content.ContainerStack.Peek() is DocumentEventItem && (content.ContainerStack.Peek() as DocumentEventItem).CurrentVersion == new Version("1.0"))
            {
                this.PreserveMetadata = false;
                this.IncludeVersionHistory = false;
            }

            // A target that is missing from the content stays null here, and its getter later
            // returns a new empty field.
            if (content.HasProperty("TargetSiteUrl"))
            {
                TargetSiteUrl = (K2Field)content.GetPropertyAsPersistableObject("TargetSiteUrl");
            }
            if (content.HasProperty("TargetDocLibName"))
            {
                TargetDocLibName = (K2Field)content.GetPropertyAsPersistableObject("TargetDocLibName");
            }
            if (content.HasProperty("TargetDocLibFolder"))
            {
                TargetDocLibFolder = (K2Field)content.GetPropertyAsPersistableObject("TargetDocLibFolder");
            }
            // Saved flag values are read after the version check, so they win. Example: with a
            // version 2.0 container and no saved PreserveMetadata, the value stays true. With a
            // version 1.0 container, it becomes false. A saved false gives false in both cases.
            if (content.HasProperty("PreserveMetadata"))
            {
                this.PreserveMetadata = content.GetPropertyAsBoolean("PreserveMetadata");
            }
            if (content.HasProperty("IncludeVersionHistory"))
            {
                this.IncludeVersionHistory = content.GetPropertyAsBoolean("IncludeVersionHistory");
            }
        }
        #endregion

        #region OnSave
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Null or empty targets are left out of the content, so after a reload they come back
            // as fresh empty fields through the lazy getters.
            if (!K2Field.IsNullOrEmpty(_targetSiteUrl))
            {
                content.SetProperty("TargetSiteUrl", _targetSiteUrl);
            }
            if (!K2Field.IsNullOrEmpty(_targetDocLibName))
            {
                content.SetProperty("TargetDocLibName", _targetDocLibName);
            }
            if (!K2Field.IsNullOrEmpty(_targetDocLibFolder))
            {
                content.SetProperty("TargetDocLibFolder", _targetDocLibFolder);
            }
            // Only a false value is stored, because true is what a missing property yields outside
            // version 1.0 containers.
            if (!this._preserveMetadata)
                content.SetProperty("PreserveMetadata", _preserveMetadata);
            if (!this._includeVersionHistory)
                content.SetProperty("IncludeVersionHistory", _includeVersionHistory);
        }
        #endregion

        #region containedIist

        /// <summary>
        /// Gets the contained list.
        /// </summary>
        /// <value>The contained list.</value>
        protected override System.Collections.IEnumerable ContainedList
        {
            // If Container is null, this throws NullReferenceException. If Container is another
            // type, the cast throws InvalidCastException.
            get { return ((DocumentEventItem)Container).MoveColl; }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The three target fields are disposed only on the managed path. Their references are
            // cleared in both cases before the base class disposes the inherited state.
            if (disposing)
            {
                if (_targetSiteUrl != null)
                {
                    _targetSiteUrl.Dispose();
                }
                if (_targetDocLibName != null)
                {
                    _targetDocLibName.Dispose();
                }
                if (_targetDocLibFolder != null)
                {
                    _targetDocLibFolder.Dispose();
                }

            }
            // With the references cleared, a later read through a getter creates a new empty field
            // instead of returning a disposed one.
            _targetSiteUrl = null;
            _targetDocLibName = null;
            _targetDocLibFolder = null;

            base.Dispose(disposing);
        }

        #endregion

        #region clone
        public override T Clone<T>()
        {
            // The base clone carries the inherited settings. Only non-empty target fields are
            // cloned onto it, each as a separate K2Field.
            var item = base.Clone<MoveItem>();
            if (!K2Field.IsNullOrEmpty(_targetSiteUrl))
            {
                item.TargetSiteUrl = this._targetSiteUrl.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_targetDocLibName))
            {
                item.TargetDocLibName = this._targetDocLibName.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_targetDocLibFolder))
            {
                item.TargetDocLibFolder = this._targetDocLibFolder.Clone<K2Field>();
            }
            // The flags are assigned only when false, the same rule OnSave uses when writing them.
            if (!this._preserveMetadata)
                item.PreserveMetadata = this._preserveMetadata;
            if (!this._includeVersionHistory)
                item.IncludeVersionHistory = this._includeVersionHistory;

            return item as T;
        }
        #endregion
    }
}
