/*
 * Describes one copy action held by a document event item: where the document is copied to (site
 * URL, library, folder, optionally resolved through a process field) and whether metadata and
 * version history go with it. Source-side settings are inherited, and this class adds only the
 * target side. Each K2Field property is created on first read and every setter goes through
 * OnNotifyPropertyChanged. OnSave writes only values that differ from the defaults, and OnLoad
 * reads back only what is present, so absent values keep the defaults set here. Clone deep-copies
 * the K2Fields, and Dispose releases them.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.Framework;

#endregion

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
	/// <summary>
	/// Copy actions issued as part of a K2 Event
	/// </summary>
	public class CopyItem : ItemBase
	{
		#region Variables

        /// <summary>
        /// Defaults to true; OnSave writes it only when false, and OnLoad forces it false for a
        /// container at version 1.0 before any stored value is applied.
        /// </summary>
        private bool _preserveMetadata = true;
        /// <summary>
        /// Follows the same default, save and load rules as _preserveMetadata.
        /// </summary>
        private bool _includeVersionHistory = true;
        /// <summary>
        /// Stays null until the property getter first reads it or a value is assigned; OnSave,
        /// Clone and Dispose read the field directly so they do not create an empty K2Field as a
        /// side effect.
        /// </summary>
        private K2Field _targetSiteUrl;
        private K2Field _targetDocLibName;
        private K2Field _targetDocLibFolder;
        /// <summary>
        /// Defaults to false, so OnSave writes it only when true.
        /// </summary>
        private bool _targetPartOfProcess;
        /// <summary>
        /// Process data used to relate a K2 process with an SPS site.
        /// </summary>
        private K2Field _targetProcessField;
        /// <summary>
        /// A plain string, not a K2Field, so it needs no disposal; it is persisted only when
        /// non-empty.
        /// </summary>
        private string _targetProcessFieldName;

		#endregion

        #region Properties

        /// <summary>
        /// Target Site Url
        /// </summary>
        public K2Field TargetSiteUrl
        {
            get
            {
                // Lazy creation passes this item to the new K2Field and assigns it through the
                // setter, so the getter relies on OnNotifyPropertyChanged storing the value in the
                // backing field before it is returned.
                if (_targetSiteUrl == null)
                    TargetSiteUrl = new K2Field(this);
                return _targetSiteUrl;
            }
            set
            {
                // The field is passed by ref so OnNotifyPropertyChanged can update the backing
                // field itself; the other setters in this class follow the same pattern.
                this.OnNotifyPropertyChanged<K2Field>("TargetSiteUrl", ref _targetSiteUrl, value);
            }
        }

        /// <summary>
        /// Target Document Library name
        /// </summary>
        public K2Field TargetDocLibName
        {
            get
            {
                if (_targetDocLibName == null)
                    TargetDocLibName = new K2Field(this);
                return _targetDocLibName;
            }
            set
            {
                this.OnNotifyPropertyChanged<K2Field>("TargetDocLibName", ref _targetDocLibName, value);
            }
        }

        /// <summary>
        /// Target Document library folder
        /// </summary>
        public K2Field TargetDocLibFolder
        {
            get
            {
                if (_targetDocLibFolder == null)
                    TargetDocLibFolder = new K2Field(this);
                return _targetDocLibFolder;
            }
            set
            {
                this.OnNotifyPropertyChanged<K2Field>("TargetDocLibFolder", ref _targetDocLibFolder, value);
            }
        }

        /// <summary>
        /// Whether the copy keeps the document's metadata; see _preserveMetadata for the default
        /// and persistence rules.
        /// </summary>
        public bool PreserveMetadata
        {
            get { return _preserveMetadata; }
            set { this.OnNotifyPropertyChanged<bool>("PreserveMetadata", ref _preserveMetadata, value); }
        }

        /// <summary>
        /// Whether the copy carries the document's version history; see _includeVersionHistory for
        /// the default and persistence rules.
        /// </summary>
        public bool IncludeVersionHistory
        {
            get { return _includeVersionHistory; }
            set { this.OnNotifyPropertyChanged<bool>("IncludeVersionHistory", ref _includeVersionHistory, value); }
        }

        /// <summary>
        /// Selects whether the target is taken from process data through TargetProcessField and
        /// TargetProcessFieldName rather than the explicit site, library and folder fields.
        /// </summary>
        public bool TargetPartOfProcess
        {
            get { return _targetPartOfProcess; }
            set { this.OnNotifyPropertyChanged<bool>("TargetPartOfProcess", ref _targetPartOfProcess, value); }

        }

        /// <summary>
        /// Process field – is a container object
        /// </summary>
        public K2Field TargetProcessField
        {
            get
            {
                if (_targetProcessField == null)
                    TargetProcessField = new K2Field(this);
                return _targetProcessField;
            }
            set { this.OnNotifyPropertyChanged<K2Field>("TargetProcessField", ref _targetProcessField, value); }
        }

        public string TargetProcessFieldName
        {
            get { return _targetProcessFieldName; }
            set { this.OnNotifyPropertyChanged<string>("TargetProcessFieldName", ref _targetProcessFieldName, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its initializer value: both flags true, TargetPartOfProcess false,
        /// and all K2Fields null until first read.
        /// </summary>
        public CopyItem() { }

        public CopyItem(DocumentEventItem docEventItem)
            : base(docEventItem)
        {
            // ContainedList casts Container to DocumentEventItem to reach CopyColl, so the
            // container must be that type.
            this.Container = docEventItem;
        }

        /// <summary>
        /// Parameterized constructor - any additions to how this item gets instantiated needs to be done here.
        /// </summary>
        /// <param name="docEventItem"></param>
        /// <param name="siteUrl"></param>
        /// <param name="docLibName"></param>
        /// <param name="docLibFolder"></param>
        /// <param name="filename"></param>
        /// <param name="usePartOfProcessItems"></param>
        /// <param name="processField"></param>
        /// <param name="processFieldName"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDocLib"></param>
        /// <param name="targetDocLibFolder"></param>
        /// <param name="overWrite"></param>
        /// <param name="targetPartOfProcess"></param>
        /// <param name="targetProcessField"></param>
        /// <param name="targetProcessFieldName"></param>
        public CopyItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename, bool usePartOfProcessItems, K2Field processField, string processFieldName,
                            K2Field targetUrl, K2Field targetDocLib, K2Field targetDocLibFolder, bool overWrite, bool targetPartOfProcess, K2Field targetProcessField, string targetProcessFieldName)
            : base(docEventItem)
        {
            // Each K2Field argument is cloned, so this item owns its own instances and its Dispose
            // does not affect the caller's fields.
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            DocumentName = filename.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone< K2Field>();
            ProcessFieldName = processFieldName;
            // Target values are written to the backing fields directly, so no property-changed
            // notification is raised while the item is being built.
            _targetSiteUrl = targetUrl.Clone<K2Field>();
            _targetDocLibName = targetDocLib.Clone<K2Field>();
            _targetDocLibFolder = targetDocLibFolder.Clone<K2Field>();
            // This overload has no metadata or version history arguments, so _preserveMetadata and
            // _includeVersionHistory keep their initializer value of true.
            OverwriteDoc = overWrite;
            _targetPartOfProcess = targetPartOfProcess;
            _targetProcessField = targetProcessField.Clone<K2Field>();
            _targetProcessFieldName = targetProcessFieldName;
        }

        /// <summary>
        /// Parameterized constructor - any additions to how this item gets instantiated needs to be done here.
        /// new parameters are preserveMetadata and includeVersionHistory
        /// </summary>
        /// <param name="docEventItem"></param>
        /// <param name="siteUrl"></param>
        /// <param name="docLibName"></param>
        /// <param name="docLibFolder"></param>
        /// <param name="filename"></param>
        /// <param name="usePartOfProcessItems"></param>
        /// <param name="processField"></param>
        /// <param name="processFieldName"></param>
        /// <param name="targetUrl"></param>
        /// <param name="targetDocLib"></param>
        /// <param name="targetDocLibFolder"></param>
        /// <param name="overWrite"></param>
        /// <param name="perserveMetadata"></param>
        /// <param name="includeVersionHistory"></param>
        /// <param name="targetPartOfProcess"></param>
        /// <param name="targetProcessField"></param>
        /// <param name="targetProcessFieldName"></param>
        public CopyItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename, bool usePartOfProcessItems, K2Field processField, string processFieldName,
                             K2Field targetUrl, K2Field targetDocLib, K2Field targetDocLibFolder, bool overWrite, bool perserveMetadata, bool includeVersionHistory, bool targetPartOfProcess, K2Field targetProcessField, string targetProcessFieldName)
            : base(docEventItem)
        {
            // Same sequence as the shorter overload, except that the metadata and version history
            // flags are taken from the arguments.
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            DocumentName = filename.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            _targetSiteUrl = targetUrl.Clone<K2Field>();
            _targetDocLibName = targetDocLib.Clone<K2Field>();
            _targetDocLibFolder = targetDocLibFolder.Clone<K2Field>();
            OverwriteDoc = overWrite;
            // The parameter is spelled perserveMetadata in the signature and is used as written.
            _preserveMetadata = perserveMetadata;
            _includeVersionHistory = includeVersionHistory;
            _targetPartOfProcess = targetPartOfProcess;
            _targetProcessField = targetProcessField.Clone<K2Field>();
            _targetProcessFieldName = targetProcessFieldName;
        }
        #endregion

		#region Implementation

        /// <summary>
        /// On Load method
        /// </summary>
        /// <param name="content"></param>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Base state is loaded first, so the source-side settings are in place before the
            // target-side values are read.
            base.OnLoad(content);

      
            // Runs before the stored flags are read, so a container at version 1.0 starts with
            // both flags false and any stored value still overrides them. System.Version equality
            // compares every component, so new Version("1.0.0") would not match "1.0", because its
            // Build is 0 where "1.0" has -1.
            if (content.ContainerStack.Peek() is DocumentEventItem)
                if ((content.ContainerStack.Peek() as DocumentEventItem).CurrentVersion == new Version("1.0"))
                {
                    this.PreserveMetadata = false;
                    this.IncludeVersionHistory = false;
                }

            // Each property is applied only if present; a missing key leaves the current value.
            // For example, with no TargetSiteUrl stored, the field stays null until first read.
            if (content.HasProperty("TargetSiteUrl"))
            {
                this.TargetSiteUrl = (K2Field)content.GetPropertyAsPersistableObject("TargetSiteUrl");
            }
            if (content.HasProperty("TargetDocLibName"))
            {
                this.TargetDocLibName = (K2Field)content.GetPropertyAsPersistableObject("TargetDocLibName");
            }
            if (content.HasProperty("TargetDocLibFolder"))
            {
                this.TargetDocLibFolder = (K2Field)content.GetPropertyAsPersistableObject("TargetDocLibFolder");
            }
            // A stored PreserveMetadata can only be false, given how OnSave writes it, so reading
            // it overrides either the true default or the version 1.0 adjustment.
            if (content.HasProperty("PreserveMetadata"))
            {
                this.PreserveMetadata = content.GetPropertyAsBoolean("PreserveMetadata");
            }
            if (content.HasProperty("IncludeVersionHistory"))
            {
                this.IncludeVersionHistory = content.GetPropertyAsBoolean("IncludeVersionHistory");
            }
            if (content.HasProperty("TargetPartOfProcess"))
            {
                this.TargetPartOfProcess = content.GetPropertyAsBoolean("TargetPartOfProcess");
            }
            if (content.HasProperty("TargetProcessField"))
            {
                this.TargetProcessField = (K2Field)content.GetPropertyAsPersistableObject("TargetProcessField");
            }
            if (content.HasProperty("TargetProcessFieldName"))
            {
                this.TargetProcessFieldName = content.GetPropertyAsString("TargetProcessFieldName");
            }
        }

        /// <summary>
        /// On Save method
        /// </summary>
        /// <param name="content"></param>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            // Base properties are written first, and only target-side values that differ from
            // their defaults are added after them.
            base.OnSave(content);

            // K2Field.IsNullOrEmpty skips both a field that was never created and one that holds
            // nothing, so neither is written.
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
            if (!_preserveMetadata) // only save if flase, since default is true, this will save space in serialized content.
            {
                content.SetProperty("PreserveMetadata", _preserveMetadata);
            }
            if (!_includeVersionHistory) // only save if flase, since default is true, this will save space in serialized content.
            {
                content.SetProperty("IncludeVersionHistory", _includeVersionHistory);
            }
            // Written only when true; on load, a missing key leaves the default of false.
            if (_targetPartOfProcess)
            {
                content.SetProperty("TargetPartOfProcess", _targetPartOfProcess);
            }
            if (!K2Field.IsNullOrEmpty(_targetProcessField))
            {
                content.SetProperty("TargetProcessField", _targetProcessField);
            }
            // An empty string is treated like null and not written, so it comes back from OnLoad
            // as null.
            if (!String.IsNullOrEmpty(_targetProcessFieldName))
            {
                content.SetProperty("TargetProcessFieldName", _targetProcessFieldName);
            }
        }


        /// <summary>
        /// Gets the ContainedList of Copy Operations
        /// </summary>
        protected override IEnumerable ContainedList
        {
            // Copy actions belong to the container's CopyColl, whereas deletions belong to
            // DeletionColl.
            get { return (this.Container as DocumentEventItem).CopyColl; }
        }

        /// <summary>
        /// Dispose all members
        /// </summary>
        /// <param name="disposing">True if Dispose needs to be called</param>
        protected override void Dispose(bool disposing)
        {
            // Only on an explicit dispose are the owned K2Fields disposed; the fields are read
            // directly so no new K2Field is created just to be disposed.
            if (disposing)
            {
                if (_targetSiteUrl != null)
                    _targetSiteUrl.Dispose();
                
                if (_targetDocLibName != null)
                    _targetDocLibName.Dispose();
                
                if (_targetDocLibFolder != null)
                    _targetDocLibFolder.Dispose();

                if (_targetProcessField != null)
                    _targetProcessField.Dispose();   
            }
            // References are cleared whether or not disposing is true, so a later getter call
            // would create a fresh empty K2Field.
            _targetSiteUrl = null;
            _targetDocLibName = null;
            _targetDocLibFolder = null;
            _targetProcessField = null;
            _targetProcessFieldName = null;

            // The base class runs last, after this class has released its own fields.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Overrides the default clone to create a copy instance of the type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // The base creates the copy as a CopyItem; the target-side values are then applied to
            // it through its setters.
            CopyItem c = base.Clone<CopyItem>();

            // Each K2Field is cloned rather than shared, so disposing either item leaves the
            // other's fields intact.
            if (_targetSiteUrl != null)
                c.TargetSiteUrl = _targetSiteUrl.Clone<K2Field>();
            if (_targetDocLibName != null)
                c.TargetDocLibName = _targetDocLibName.Clone<K2Field>();
            if (_targetDocLibFolder != null)
                c.TargetDocLibFolder = _targetDocLibFolder.Clone<K2Field>();
            // The flags are assigned only when they differ from the initializer defaults (true,
            // true, false). For example, with _preserveMetadata false, c.PreserveMetadata is set
            // to false; with true, the copy keeps whatever value the base clone produced.
            if (_preserveMetadata != true)
                c.PreserveMetadata = _preserveMetadata;
            if (_includeVersionHistory != true)
                c.IncludeVersionHistory = _includeVersionHistory;
            if (_targetPartOfProcess)
            {
                c.TargetPartOfProcess = _targetPartOfProcess;
            }
            if (_targetProcessField != null)
                c.TargetProcessField = _targetProcessField.Clone<K2Field>();
            if (!String.IsNullOrEmpty(_targetProcessFieldName))
                c.TargetProcessFieldName = _targetProcessFieldName;

            // The as cast returns null if T is not CopyItem or one of its base types.
            return c as T;
        }

        #endregion
	}
}
