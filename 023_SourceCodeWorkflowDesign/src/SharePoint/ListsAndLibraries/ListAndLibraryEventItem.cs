using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.IO;

namespace SourceCode.Workflow.Design.SharePoint.ListsAndLibraries
{
    /// <summary>
    /// Derives from EventItem and attaches a WindowsWorkflowExtender in its constructor. The
    /// extender's Configuration dictionary and CodeFiles collection receive everything this item
    /// contributes to a build, so both must exist before the build hooks below run.
    /// </summary>
    public class ListAndLibraryEventItem : EventItem
    {
        #region Variable Declarations
        /// <summary>
        /// The backing fields stay null until their property is first read, or until OnLoad, Clone
        /// or ResetDataProps assigns them. OnSave, Clone and PrepareConfigurationForBuild inspect
        /// these raw fields rather than the properties, so they can tell an untouched setting
        /// (null) apart from one that has been created.
        /// </summary>
        private K2Field _selectedAction;
        private K2Field _spSiteURL;
        private K2Field _spList;
        private K2Field _listNameFieldName;
        private K2Field _listNameFieldType;
        private K2Field _listNameFieldScope;
        private K2Field _listNameFieldXPath;
        private K2Field _spListName;
        private K2Field _spListDesc;
        private K2Field _onQuickLaunch;
        private K2Field _spListType;
        private K2Field _spListTemplateType;
        private K2Field _spListTemplateInternalName;
        private K2Field _enableVersioning;
        private K2Field _enableTemplateVersioning;
        private K2Field _spDocTemplate;
        private K2Field _externalContentType;
        /// <summary>
        /// A plain flag that defaults to false. Unlike the K2Field settings, OnSave writes it and
        /// Clone copies it unconditionally.
        /// </summary>
        private bool _isCustomTemplate;
        /// <summary>
        /// Returns a K2Field owned by this item, creating one on first access so callers never
        /// receive null.
        /// </summary>
        public K2Field SelectedAction
        {
            get
            {
                // The default is assigned through the property setter rather than the field, so
                // the first read also raises a change notification for SelectedAction.
                if (_selectedAction == null)
                {
                    SelectedAction = new K2Field(this);
                }
                return _selectedAction;
            }
            // The base helper receives the field by reference and stores the new value itself,
            // tagging the notification with the property name.
            set { OnNotifyPropertyChanged(nameof(SelectedAction), ref _selectedAction, value); }
        }

        public K2Field SPSiteURL
        {
            get
            {
                if (_spSiteURL == null)
                {
                    SPSiteURL = new K2Field(this);
                }
                return _spSiteURL;
            }
            set { OnNotifyPropertyChanged(nameof(SPSiteURL), ref _spSiteURL, value); }
        }

        public K2Field SPList
        {
            get
            {
                if (_spList == null)
                {
                    SPList = new K2Field(this);
                }
                return _spList;
            }
            set { OnNotifyPropertyChanged(nameof(SPList), ref _spList, value); }
        }
        public K2Field ListNameFieldName
        {
            get
            {
                if (_listNameFieldName == null)
                {
                    ListNameFieldName = new K2Field(this);
                }
                return _listNameFieldName;
            }
            set { OnNotifyPropertyChanged(nameof(ListNameFieldName), ref _listNameFieldName, value); }
        }
        public K2Field ListNameFieldType
        {
            get
            {
                if (_listNameFieldType == null)
                {
                    ListNameFieldType = new K2Field(this);
                }
                return _listNameFieldType;
            }
            set { OnNotifyPropertyChanged(nameof(ListNameFieldType), ref _listNameFieldType, value); }
        }
        public K2Field ListNameFieldScope
        {
            get
            {
                if (_listNameFieldScope == null)
                {
                    ListNameFieldScope = new K2Field(this);
                }
                return _listNameFieldScope;
            }
            set { OnNotifyPropertyChanged(nameof(ListNameFieldScope), ref _listNameFieldScope, value); }
        }
        public K2Field ListNameFieldXPath
        {
            get
            {
                if (_listNameFieldXPath == null)
                {
                    ListNameFieldXPath = new K2Field(this);
                }
                return _listNameFieldXPath;
            }
            set { OnNotifyPropertyChanged(nameof(ListNameFieldXPath), ref _listNameFieldXPath, value); }
        }

        public K2Field SPListName
        {
            get
            {
                if (_spListName == null)
                {
                    SPListName = new K2Field(this);
                }
                return _spListName;
            }
            // Change notification for this property is raised under the name SPListTitle.
            // Listeners must watch that name, while OnSave, OnLoad and the build configuration use
            // the key SPListName.
            set { OnNotifyPropertyChanged(@"SPListTitle", ref _spListName, value); }
        }

        public K2Field SPListDesc
        {
            get
            {
                if (_spListDesc == null)
                {
                    SPListDesc = new K2Field(this);
                }
                return _spListDesc;
            }
            set { OnNotifyPropertyChanged(nameof(SPListDesc), ref _spListDesc, value); }
        }

        public K2Field OnQuickLaunch
        {
            get
            {
                if (_onQuickLaunch == null)
                {
                    OnQuickLaunch = new K2Field(this);
                }
                return _onQuickLaunch;
            }
            set { OnNotifyPropertyChanged(nameof(OnQuickLaunch), ref _onQuickLaunch, value); }
        }

        public K2Field SPListType
        {
            get
            {
                if (_spListType == null)
                {
                    SPListType = new K2Field(this);
                }
                return _spListType;
            }
            set { OnNotifyPropertyChanged(nameof(SPListType), ref _spListType, value); }
        }
        /// <summary>
        /// Persisted, cloned and passed to the build under the key SPListTemplateType.
        /// </summary>
        public K2Field SPListTemplateType
        {
            get
            {
                if(_spListTemplateType == null)
                {
                    SPListTemplateType = new K2Field(this);
                }
                return _spListTemplateType;
            }
            set { OnNotifyPropertyChanged(nameof(SPListTemplateType), ref _spListTemplateType, value); }
        }
        public K2Field SPListTemplateInternalName
        {
            get
            {
                if(_spListTemplateInternalName == null)
                {
                    SPListTemplateInternalName = new K2Field(this);
                }
                return _spListTemplateInternalName;
            }
            set { OnNotifyPropertyChanged(nameof(SPListTemplateInternalName), ref _spListTemplateInternalName, value); }
        }

        public K2Field EnableVersioning
        {
            get
            {
                if(_enableVersioning == null)
                {
                    EnableVersioning = new K2Field(this);
                }
                return _enableVersioning;
            }
            set { OnNotifyPropertyChanged(nameof(EnableVersioning), ref _enableVersioning, value); }
        }

        /// <summary>
        /// The first read of this property creates the field without a change notification, because
        /// the getter writes the backing field directly instead of going through the setter.
        /// </summary>
        public K2Field EnableTemplateVersioning
        {
            get
            {
                if (_enableTemplateVersioning == null)
                {
                    // Writing the field directly means the lazily created default is not announced
                    // to listeners, unlike the other K2Field properties.
                    _enableTemplateVersioning = new K2Field(this);
                }
                return _enableTemplateVersioning;
            }

            set { OnNotifyPropertyChanged(nameof(EnableTemplateVersioning), ref _enableTemplateVersioning, value); }
        }

        public K2Field SPDocTemplate
        {
            get
            {
                if(_spDocTemplate == null)
                {
                    SPDocTemplate = new K2Field(this);
                }
                return _spDocTemplate;
            }
            set { OnNotifyPropertyChanged(nameof(SPDocTemplate), ref _spDocTemplate, value); }
        }

        public K2Field ExternalContentType
        {
            get
            {
                if(_externalContentType == null)
                {
                    ExternalContentType = new K2Field(this);
                }
                return _externalContentType;
            }
            set { OnNotifyPropertyChanged(nameof(ExternalContentType), ref _externalContentType, value); }
        }

        /// <summary>
        /// Not lazily created, since a bool always has a value. The setter still routes through the
        /// same notification helper as the K2Field properties.
        /// </summary>
        public bool IsCustomTemplate
        {
            get { return _isCustomTemplate; }
            set { OnNotifyPropertyChanged(@"IsCustomTemplate", ref _isCustomTemplate, value); }
        }
        
        #endregion

        #region Constructor
        /// <summary>
        /// The extender is created here and never replaced in this class. The build hooks, the
        /// code-file step and the configuration writes all dereference Extender without a null
        /// check.
        /// </summary>
        public ListAndLibraryEventItem()
        {
            Extender = new WindowsWorkflowExtender();
        }
        #endregion

        #region Persistence Methods

        /// <summary>
        /// Calls the base first, then writes each K2Field under a key equal to its property name.
        /// Null or empty fields are skipped, so a setting that was never filled in is absent from
        /// the saved content and stays null after OnLoad.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(_selectedAction))
            {
                content.SetProperty(@"SelectedAction", _selectedAction);
            }
            if (!K2Field.IsNullOrEmpty(_spSiteURL))
            {
                content.SetProperty(@"SPSiteURL", _spSiteURL);
            }
            if (!K2Field.IsNullOrEmpty(_spList))
            {
                content.SetProperty(@"SPList", _spList);
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldName))
            {
                content.SetProperty(@"ListNameFieldName", _listNameFieldName);
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldType))
            {
                content.SetProperty(@"ListNameFieldType", _listNameFieldType);
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldScope))
            {
                content.SetProperty(@"ListNameFieldScope", _listNameFieldScope);
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldXPath))
            {
                content.SetProperty(@"ListNameFieldXPath", _listNameFieldXPath);
            }
            if (!K2Field.IsNullOrEmpty(_spListName))
            {
                content.SetProperty(@"SPListName", _spListName);
            }
            if (!K2Field.IsNullOrEmpty(_spListDesc))
            {
                content.SetProperty(@"SPListDesc", _spListDesc);
            }
            if (!K2Field.IsNullOrEmpty(_onQuickLaunch))
            {
                content.SetProperty(@"OnQuickLaunch", _onQuickLaunch);
            }
            if (!K2Field.IsNullOrEmpty(_spListType))
            {
                content.SetProperty(@"SPListType", _spListType);
            }
            if (!K2Field.IsNullOrEmpty(_spListTemplateType))
            {
                content.SetProperty(@"SPListTemplateType", _spListTemplateType);
            }
            if (!K2Field.IsNullOrEmpty(_spListTemplateType))
            {
                content.SetProperty(@"SPListTemplateType", _spListTemplateType);
            }
            if (!K2Field.IsNullOrEmpty(_spListTemplateInternalName))
            {
                content.SetProperty(@"SPListTemplateInternalName", _spListTemplateInternalName);
            }
            if (!K2Field.IsNullOrEmpty(_enableVersioning))
            {
                content.SetProperty(@"EnableVersioning", _enableVersioning);
            }
            if (!K2Field.IsNullOrEmpty(_enableTemplateVersioning))
            {
                content.SetProperty(@"EnableTemplateVersioning", _enableTemplateVersioning);
            }
            if (!K2Field.IsNullOrEmpty(_spDocTemplate))
            {
                content.SetProperty(@"SPDocTemplate", _spDocTemplate);
            }
            if (!K2Field.IsNullOrEmpty(_externalContentType))
            {
                content.SetProperty(@"ExternalContentType", _externalContentType);
            }

            // Written whether true or false, so saved content produced here always carries the
            // flag.
            content.SetProperty(@"IsCustomTemplate", _isCustomTemplate);
        }

        /// <summary>
        /// Calls the base first, then assigns each key that is present through its property setter,
        /// so loading raises change notifications. A missing key leaves that field as it was, which
        /// is null on a freshly constructed item. A stored object that is not a K2Field makes the
        /// cast throw InvalidCastException.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty(@"SelectedAction"))
            {
                SelectedAction = (K2Field)content.GetPropertyAsPersistableObject(@"SelectedAction");
            }
            if (content.HasProperty(@"SPSiteURL"))
            {
                SPSiteURL = (K2Field)content.GetPropertyAsPersistableObject(@"SPSiteURL");
            }
            if (content.HasProperty(@"SPList"))
            {
                SPList = (K2Field)content.GetPropertyAsPersistableObject(@"SPList");
            }
            if (content.HasProperty(@"ListNameFieldName"))
            {
                ListNameFieldName = (K2Field)content.GetPropertyAsPersistableObject(@"ListNameFieldName");
            }
            if (content.HasProperty(@"ListNameFieldType"))
            {
                ListNameFieldType = (K2Field)content.GetPropertyAsPersistableObject(@"ListNameFieldType");
            }
            if (content.HasProperty(@"ListNameFieldScope"))
            {
                ListNameFieldScope = (K2Field)content.GetPropertyAsPersistableObject(@"ListNameFieldScope");
            }
            if (content.HasProperty(@"ListNameFieldXPath"))
            {
                ListNameFieldXPath = (K2Field)content.GetPropertyAsPersistableObject(@"ListNameFieldXPath");
            }
            // The key strings here must match those used in OnSave exactly. For example, the list
            // name is stored and read under SPListName, not under the SPListTitle notification
            // name.
            if (content.HasProperty("SPListName"))
            {
                SPListName = (K2Field)content.GetPropertyAsPersistableObject("SPListName");
            }
            if (content.HasProperty(@"SPListDesc"))
            {
                SPListDesc = (K2Field)content.GetPropertyAsPersistableObject(@"SPListDesc");
            }
            if (content.HasProperty("OnQuickLaunch"))
            {
                OnQuickLaunch = (K2Field)content.GetPropertyAsPersistableObject("OnQuickLaunch");
            }
            if (content.HasProperty("SPListType"))
            {
                SPListType = (K2Field)content.GetPropertyAsPersistableObject("SPListType");
            }
            if (content.HasProperty(@"SPListTemplateType"))
            {
                SPListTemplateType = (K2Field)content.GetPropertyAsPersistableObject(@"SPListTemplateType");
            }
            if (content.HasProperty(@"SPListTemplateInternalName"))
            {
                SPListTemplateInternalName = (K2Field)content.GetPropertyAsPersistableObject(@"SPListTemplateInternalName");
            }
            if (content.HasProperty("EnableVersioning"))
            {
                EnableVersioning = (K2Field)content.GetPropertyAsPersistableObject("EnableVersioning");
            }
            if (content.HasProperty("EnableTemplateVersioning"))
            {
                EnableTemplateVersioning = (K2Field)content.GetPropertyAsPersistableObject("EnableTemplateVersioning");
            }
            if (content.HasProperty("SPDocTemplate"))
            {
                SPDocTemplate = (K2Field)content.GetPropertyAsPersistableObject(@"SPDocTemplate");
            }
            if (content.HasProperty(@"ExternalContentType"))
            {
                ExternalContentType = (K2Field)content.GetPropertyAsPersistableObject(@"ExternalContentType");
            }

            // Content saved without this key keeps the current value, which is false on a new
            // instance.
            if (content.HasProperty(@"IsCustomTemplate"))
            {
                IsCustomTemplate = content.GetPropertyAsBoolean(@"IsCustomTemplate");
            }
        }

        #endregion

        /// <summary>
        /// Calls the base first, then gives each configuration key a value so the generated
        /// workflow always finds all of them. A null backing field is replaced in the dictionary by
        /// a new K2Field owned by this item, but that new field is not stored back. For example, if
        /// _spList was never read, Configuration["SPList"] receives a fresh field while _spList
        /// stays null. Only null is tested here, so a created but empty field is passed through as
        /// it is.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            #region creates the configuration settings (which will be injected into the workflow project post build)
            // The same null-or-value pattern repeats for each setting below. Adding a new setting
            // means adding a matching block here, next to its OnSave, OnLoad, Clone and Dispose
            // entries.
            if (_selectedAction == null)
            {
                Extender.Configuration[@"SelectedAction"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SelectedAction"] = _selectedAction;
            }
            if (_spSiteURL == null)
            {
                Extender.Configuration[@"SPSiteURL"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPSiteURL"] = _spSiteURL;
            }
            if (_spList == null)
            {
                Extender.Configuration[@"SPList"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPList"] = _spList;
            }
            if (_listNameFieldName == null)
            {
                Extender.Configuration[@"ListNameFieldName"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"ListNameFieldName"] = _listNameFieldName;
            }
            if (_listNameFieldType == null)
            {
                Extender.Configuration[@"ListNameFieldType"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"ListNameFieldType"] = _listNameFieldType;
            }
            if (_listNameFieldScope == null)
            {
                Extender.Configuration[@"ListNameFieldScope"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"ListNameFieldScope"] = _listNameFieldScope;
            }
            if (_listNameFieldXPath == null)
            {
                Extender.Configuration[@"ListNameFieldXPath"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"ListNameFieldXPath"] = _listNameFieldXPath;
            }
            if (_spListName == null)
            {
                Extender.Configuration[@"SPListName"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPListName"] = _spListName;
            }
            if (_spListDesc == null)
            {
                Extender.Configuration[@"SPListDesc"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPListDesc"] = _spListDesc;
            }
            if (_onQuickLaunch == null)
            {
                Extender.Configuration[@"OnQuickLaunch"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"OnQuickLaunch"] = _onQuickLaunch;
            }
            if (_spListType == null)
            {
                Extender.Configuration[@"SPListType"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPListType"] = _spListType;
            }
            if (_spListTemplateType == null)
            {
                Extender.Configuration[@"SPListTemplateType"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPListTemplateType"] = _spListTemplateType;
            }
            if (_spListTemplateInternalName == null)
            {
                Extender.Configuration[@"SPListTemplateInternalName"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration[@"SPListTemplateInternalName"] = _spListTemplateInternalName;
            }

            if (_enableVersioning == null)
            {
                Extender.Configuration["EnableVersioning"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration["EnableVersioning"] = _enableVersioning;
            }

            if (_enableTemplateVersioning == null)
            {
                Extender.Configuration["EnableTemplateVersioning"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration["EnableTemplateVersioning"] = _enableTemplateVersioning;
            }

            if (_spDocTemplate == null)
            {
                Extender.Configuration["SPDocTemplate"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration["SPDocTemplate"] = _spDocTemplate;
            }

            if (_externalContentType == null)
            {
                Extender.Configuration["ExternalContentType"] = new K2Field(this);
            }
            else
            {
                Extender.Configuration["ExternalContentType"] = _externalContentType;
            }

            // Set on every build, independent of the item's own settings. The value is a K2Field
            // holding a single ArtifactLibraryFieldPart that wraps the value DesignHelper returns,
            // converted into a string setting by ConfigSettingFactory.CreateField.
            Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()) }));

            #endregion
        }

        /// <summary>
        /// Calls the base first, then seeds the extender's code files from disk. The existing
        /// region comment explains why this happens at build time rather than at load.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            #region copy over the user code files - we perform this here because code browser is only initialized after load
            // On a second-level item Extender.Process is null, and the whole copy step is skipped.
            if (Extender.Process != null)// designers are only on a process item, not second level
            {
                //only regenerate if code file collection is empty -> it should not be empty unless someone clears it
                if (Extender.CodeFiles.Count == 0)
                {
                    // The resolver is given the extender and a fixed relative folder. Each code
                    // file it finds on disk is appended in the order returned. Because this only
                    // runs while the collection is empty, repeated builds neither duplicate files
                    // nor overwrite code files that are already present.
                    var codeResolver = new CodeFileResolver(Extender, @"SharePoint.ListsEventItem\EventItem");
                    foreach (var codeFile in codeResolver.GetCodeFilesFromDisk())
                    {
                        Extender.CodeFiles.Add(codeFile);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Supplies assembly references for compiling the generated workflow code. The first entry
        /// is an absolute path under the configuration folder, and the second is a bare file name
        /// with no folder.
        /// </summary>
        protected override string[] References
        {
            get
            {
                // Path.Combine joins the configuration folder and the file name with the platform
                // directory separator, adding one only when the folder does not already end with
                // it.
                string[] refs =
                    {
                        Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"),
                        @"System.Web.Services.dll"
                    };
                // Copying into a list and back yields an array with the same two entries in the
                // same order.
                var listRefs = new List<string>(refs);
                return listRefs.ToArray();

            }
        }
        #region Dispose

        /// <summary>
        /// Owned K2Field instances are disposed only when called with disposing set to true. The
        /// fields are nulled in both cases, and the base is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each null check skips settings that were never created, because lazy creation
                // means many fields may still be null here. After disposal, reading a property
                // lazily creates a new field again.
                if (_spSiteURL != null) _spSiteURL.Dispose();

                if (_spList != null) _spList.Dispose();

                if (_listNameFieldName != null) _listNameFieldName.Dispose();

                if (_listNameFieldType != null) _listNameFieldType.Dispose();

                if (_listNameFieldScope != null) _listNameFieldScope.Dispose();

                if (_listNameFieldXPath != null) _listNameFieldXPath.Dispose();

                if (_spListName != null) _spListName.Dispose();

                if (_spListDesc != null) _spListDesc.Dispose();

                if (_onQuickLaunch != null) _onQuickLaunch.Dispose();

                if (_selectedAction != null) _selectedAction.Dispose();

                if (_spListType != null) _spListType.Dispose();

                if (_spListTemplateType != null) _spListTemplateType.Dispose();

                if (_spListTemplateInternalName != null) _spListTemplateInternalName.Dispose();

                if (_enableVersioning != null) _enableVersioning.Dispose();

                if (_spDocTemplate != null) _spDocTemplate.Dispose();

                if (_externalContentType != null) _externalContentType.Dispose();
            }

            // Clearing the references lets later null checks in PrepareConfigurationForBuild and
            // Dispose treat these settings as never created.
            _spSiteURL = null;
            _spList = null;
            _listNameFieldName = null;
            _listNameFieldType = null;
            _listNameFieldScope = null;
            _listNameFieldXPath = null;
            _spListName = null;
            _spListDesc = null;
            _onQuickLaunch = null;
            _spListType = null;
            _spListTemplateType = null;
            _spListTemplateInternalName = null;
            _enableVersioning = null;
            _selectedAction = null;
            _spDocTemplate = null;
            _externalContentType = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Clone
        /// <summary>
        /// The base clone produces the new ListAndLibraryEventItem. Each non-empty field is then
        /// copied with K2Field.Clone and assigned through the clone's setters, which raise
        /// notifications on the clone. Null or empty fields are left as the base clone produced
        /// them, so the copy never shares a K2Field instance with this item for any setting that
        /// had content.
        /// </summary>
        public override T Clone<T>()
        {
            ListAndLibraryEventItem clone = base.Clone<ListAndLibraryEventItem>();

            if (!K2Field.IsNullOrEmpty(_selectedAction))
            {
                clone.SelectedAction = _selectedAction.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spSiteURL))
            {
                clone.SPSiteURL = _spSiteURL.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spList))
            {
                clone.SPList = _spList.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldName))
            {
                clone.ListNameFieldName = _listNameFieldName.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldType))
            {
                clone.ListNameFieldType = _listNameFieldType.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldScope))
            {
                clone.ListNameFieldScope = _listNameFieldScope.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_listNameFieldXPath))
            {
                clone.ListNameFieldXPath = _listNameFieldXPath.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spListName))
            {
                clone.SPListName = _spListName.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spListDesc))
            {
                clone.SPListDesc = _spListDesc.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_onQuickLaunch))
            {
                clone.OnQuickLaunch = _onQuickLaunch.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spListType))
            {
                clone.SPListType = _spListType.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spListTemplateType))
            {
                clone.SPListTemplateType = _spListTemplateType.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_spListTemplateInternalName))
            {
                clone.SPListTemplateInternalName = _spListTemplateInternalName.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_enableVersioning))
            {
                clone.EnableVersioning = _enableVersioning.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_enableTemplateVersioning))
            {
                clone.EnableTemplateVersioning = _enableTemplateVersioning.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_spDocTemplate))
            {
                clone.SPDocTemplate = _spDocTemplate.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_externalContentType))
            {
                clone.ExternalContentType = _externalContentType.Clone<K2Field>();
            }

            // Copied unconditionally, matching how OnSave always writes the flag.
            clone.IsCustomTemplate = _isCustomTemplate;




            // The as cast returns null instead of throwing when T is not compatible with
            // ListAndLibraryEventItem, so callers must request a compatible type.
            return clone as T;
        }
        #endregion

        #region General Methods
        /// <summary>
        /// Replaces the data settings with new K2Field instances owned by this item and clears the
        /// custom-template flag. The backing fields are written directly, so no change
        /// notifications are raised. SelectedAction and EnableTemplateVersioning are not touched
        /// and keep their current values.
        /// </summary>
        public void ResetDataProps()
        {
            _spSiteURL = new K2Field(this);
            _spList = new K2Field(this);
            _listNameFieldName = new K2Field(this);
            _listNameFieldType = new K2Field(this);
            _listNameFieldScope = new K2Field(this);
            _listNameFieldXPath = new K2Field(this);
            _spListName = new K2Field(this);
            _spListDesc = new K2Field(this);
            _onQuickLaunch = new K2Field(this);
            _spListType = new K2Field(this);
            _spListTemplateType = new K2Field(this);
            _spListTemplateInternalName = new K2Field(this);
            _enableVersioning = new K2Field(this);
            _spDocTemplate = new K2Field(this);
            _externalContentType = new K2Field(this);
            // Resetting the flag alongside the fields leaves the item as a new one would have it
            // for these settings, except that the fields are now created rather than null.
            _isCustomTemplate = false;
        }
        #endregion
    }
}
