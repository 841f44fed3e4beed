/*
 * Holds the design-time configuration of a workflow event that queries SharePoint lists through
 * the SharePoint web services client, and turns it into build output. SearchEventItem keeps the
 * site, list, folder, filter text, metadata filters, destination and limits. It persists them
 * under fixed keys in OnLoad and OnSave and copies them in Clone. At build time it writes an
 * EventXML field, with a CAML query nested inside, into its extender's configuration. FilterItem
 * is a small numbered label for display. The two wizard definition classes store wizard state: a
 * selected action index, and design-time site, list, content type and event name fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.SharePoint.Search.Resources;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint.Search;

namespace SourceCode.Workflow.Design.SharePoint.Search
{
    #region SearchEventItem class

    /// <summary>
    /// Each K2Field property is created on first read, so code such as CreateEventXML and
    /// ResetValuesForActionChange can use it without null checks. The string keys used in OnLoad
    /// and OnSave must stay identical, or saved events load with defaults.
    /// </summary>
    public class SearchEventItem : EventItem
    {
        #region Private Variables
        private ActionType _actionType;
        private K2Field _siteUrl;
        private K2Field _sharePointList;
        private K2Field _sharePointFolder;
        private K2Field _filterConditions;
        private K2Field _destination;
        private SearchScope _searchScope;
        private SourceCode.SharePoint.WebServices.K2SPBaseType _listType;
        private SourceCode.SharePoint.WebServices.K2SPListTemplateType _listTmplType;
        private SPMetaDataFilterCollection _spMetadataFilters;
        /// <summary>
        /// Loaded and saved under "ProcessXmlFieldName" and cleared on an action change;
        /// CreateEventXML takes the content field name from Destination instead.
        /// </summary>
        private string _processXmlFieldName;
        private string _processFieldType;
        /// <summary>
        /// Starts as true in InitializeProperties and is written to the event XML next to ListType,
        /// so both the flag and the enum value reach the build output.
        /// </summary>
        private bool _noBaseTypeSelected;
        private bool _noTmplTypeSelected;
        private K2Field _numberOfItems;
        private bool _listIsDocumentLibrary;
        private bool _noLimit;
        /// <summary>
        /// Assembly paths built in the constructor and exposed through References: one client
        /// assembly resolved under the configuration folder and one framework assembly named by
        /// file only.
        /// </summary>
        private List<string> _eventReferences;
        #endregion

        #region Public Properties

        /// <summary>
        /// Setters in this class pass the backing field by ref to OnNotifyPropertyChanged, which
        /// stores the value and raises the change notification; the default action is
        /// RetrieveListItems.
        /// </summary>
        public ActionType ActionType
        {
            get { return _actionType; }
            set { OnNotifyPropertyChanged("ActionType", ref _actionType, value); }
        }

        /// <summary>
        /// The first read creates an empty K2Field through the setter, so that read also raises a
        /// change notification; OnSave skips the field while it is empty.
        /// </summary>
        public K2Field SiteUrl
        {
            get
            {
                if (_siteUrl == null)
                {
                    SiteUrl = new K2Field();
                }
                return _siteUrl;
            }
            set { OnNotifyPropertyChanged("SiteUrl", ref _siteUrl, value); }
        }
        public K2Field SharePointList
        {
            get
            {
                if (_sharePointList == null)
                {
                    SharePointList = new K2Field();
                }
                return _sharePointList;
            }
            set { OnNotifyPropertyChanged("SharePointList", ref _sharePointList, value); }
        }
        public K2Field SharePointFolder
        {
            get
            {
                if (_sharePointFolder == null)
                {
                    SharePointFolder = new K2Field();
                }
                return _sharePointFolder;
            }
            set { OnNotifyPropertyChanged("SharePointFolder", ref _sharePointFolder, value); }
        }
        public K2Field FilterConditions
        {
            get
            {
                if (_filterConditions == null)
                {
                    FilterConditions = new K2Field();
                }
                return _filterConditions;
            }
            set { OnNotifyPropertyChanged("FilterConditions", ref _filterConditions, value); }
        }

        public K2Field Destination
        {
            get
            {
                if (_destination == null)
                {
                    Destination = new K2Field();
                }
                return _destination;
            }
            set { OnNotifyPropertyChanged("Destination", ref _destination, value); }
        }

        /// <summary>
        /// An enum value that is always saved and cloned; ResetValuesForActionChange sets it back
        /// to CurrentSite.
        /// </summary>
        public SearchScope SearchScope
        {
            get { return _searchScope; }
            set { OnNotifyPropertyChanged("SearchScope", ref _searchScope, value); }
        }
        public SourceCode.SharePoint.WebServices.K2SPBaseType ListType
        {
            get { return _listType; }
            set { OnNotifyPropertyChanged("ListType", ref _listType, value); }
        }

        public SourceCode.SharePoint.WebServices.K2SPListTemplateType ListTmplType
        {
            get { return _listTmplType; }
            set { OnNotifyPropertyChanged("ListTmplType", ref _listTmplType, value); }
        }

        /// <summary>
        /// Unlike the K2Field properties, lazy creation here assigns the backing field directly, so
        /// it raises no notification; the collection is given this item as its owner.
        /// </summary>
        public SPMetaDataFilterCollection SPMetadataFilters
        {
            get
            {
                if (_spMetadataFilters == null)
                {
                    _spMetadataFilters = new SPMetaDataFilterCollection(this);
                }
                return _spMetadataFilters;
            }
            set { OnNotifyPropertyChanged("SPMetadataFilters", ref _spMetadataFilters, value); }
        }
        public string ProcessXmlFieldName
        {
            get { return _processXmlFieldName; }
            set { OnNotifyPropertyChanged("ProcessXmlFieldName", ref _processXmlFieldName, value); }
        }
        public string ProcessFieldType
        {
            get { return _processFieldType; }
            set { OnNotifyPropertyChanged("ProcessFieldType", ref _processFieldType, value); }
        }

        public bool NoBaseTypeSelected
        {
            get { return _noBaseTypeSelected; }
            set { OnNotifyPropertyChanged("NoBaseTypeSelected", ref _noBaseTypeSelected, value); }
        }

        public bool NoTmplTypeSelected
        {
            get { return _noTmplTypeSelected; }
            set { OnNotifyPropertyChanged("NoTmplTypeSelected", ref _noTmplTypeSelected, value); }
        }
        /// <summary>
        /// Unlike SiteUrl and the other lazily created fields, this one is constructed with this
        /// item passed in.
        /// </summary>
        public K2Field NumberOfItems
        {
            get
            {
                if (_numberOfItems == null)
                {
                    NumberOfItems = new K2Field(this);
                }
                return _numberOfItems;
            }
            set { OnNotifyPropertyChanged("NumberOfItems", ref _numberOfItems, value); }
        }
        public bool ListIsDocumentLibrary
        {
            get { return _listIsDocumentLibrary; }
            set { OnNotifyPropertyChanged("ListIsDocumentLibrary", ref _listIsDocumentLibrary, value); }
        }
        /// <summary>
        /// Starts as true, and is written to the event XML as "True" or "False" next to the
        /// NumberOfItems field.
        /// </summary>
        public bool NoLimit
        {
            get { return _noLimit; }
            set { OnNotifyPropertyChanged("NoLimit", ref _noLimit, value); }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// InitializeProperties must run first because it creates the extender and sets the
        /// defaults that OnLoad later overwrites only for keys that are present.
        /// </summary>
        public SearchEventItem()
        {
            this.InitializeProperties();
            _eventReferences = new List<string>();
            _eventReferences.Add(System.IO.Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,
                   "SourceCode.SharePoint.WebServices.Client.dll"));
            _eventReferences.Add("System.Web.Services.dll");
        }

        /// <summary>
        /// Each value is read only when its key exists, so content saved without a key keeps the
        /// constructor default. For example, content holding only ActionType leaves NoLimit true
        /// and ProcessFieldType "Documents". Values go through the property setters and raise
        /// notifications.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("ActionType"))
            {
                ActionType = (ActionType)content.GetPropertyAsEnum("ActionType", typeof(ActionType));
            }
            if (content.HasProperty("SiteUrl"))
            {
                SiteUrl = (K2Field)content.GetPropertyAsPersistableObject("SiteUrl");
            }
            if (content.HasProperty("SharePointList"))
            {
                SharePointList = (K2Field)content.GetPropertyAsPersistableObject("SharePointList");
            }
            if (content.HasProperty("SharePointFolder"))
            {
                SharePointFolder = (K2Field)content.GetPropertyAsPersistableObject("SharePointFolder");
            }
            if (content.HasProperty("FilterConditions"))
            {
                FilterConditions = (K2Field)content.GetPropertyAsPersistableObject("FilterConditions");
            }
            if (content.HasProperty("SPMetadataFilters"))
            {
                // Reading SPMetadataFilters here creates the collection if needed, and the saved
                // entries are read into that existing instance instead of replacing it.
                content.GetListProperty("SPMetadataFilters", SPMetadataFilters);
            }
            if (content.HasProperty("Destination"))
            {
                Destination = (K2Field)content.GetPropertyAsPersistableObject("Destination");
            }
            if (content.HasProperty("ProcessXmlFieldName"))
            {
                ProcessXmlFieldName = content.GetPropertyAsString("ProcessXmlFieldName");
            }
            if (content.HasProperty("ProcessFieldType"))
            {
                ProcessFieldType = content.GetPropertyAsString("ProcessFieldType");
            }
            if (content.HasProperty("SearchScope"))
            {
                SearchScope = (SearchScope)content.GetPropertyAsEnum("SearchScope", typeof(SearchScope));
            }
            if (content.HasProperty("NoBaseTypeSelected"))
            {
                NoBaseTypeSelected = content.GetPropertyAsBoolean("NoBaseTypeSelected");
            }
            if (content.HasProperty("ListType"))
            {
                ListType = (SourceCode.SharePoint.WebServices.K2SPBaseType)content.GetPropertyAsEnum("ListType",
                                  typeof(SourceCode.SharePoint.WebServices.K2SPBaseType));
            }
            if (content.HasProperty("NoTmplTypeSelected"))
            {
                NoTmplTypeSelected = content.GetPropertyAsBoolean("NoTmplTypeSelected");
            }
            if (content.HasProperty("ListTmplType"))
            {
                ListTmplType = (SourceCode.SharePoint.WebServices.K2SPListTemplateType)content.GetPropertyAsEnum("ListTmplType", typeof(SourceCode.SharePoint.WebServices.K2SPListTemplateType));
            }
            if (content.HasProperty("NumberOfItems"))
            {
                NumberOfItems = (K2Field)content.GetPropertyAsPersistableObject("NumberOfItems");
            }
            if (content.HasProperty("ListIsDocumentLibrary"))
            {
                ListIsDocumentLibrary = content.GetPropertyAsBoolean("ListIsDocumentLibrary");
            }
            if (content.HasProperty("NoLimit"))
            {
                NoLimit = content.GetPropertyAsBoolean("NoLimit");
            }
        }

        /// <summary>
        /// Enum and bool values are written every time, while K2Field and string values are written
        /// only when non-empty, which matches the HasProperty checks in OnLoad. The backing fields
        /// are used rather than the properties, so saving does not create empty fields.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("ActionType", _actionType);
            if (!K2Field.IsNullOrEmpty(_siteUrl))
            {
                content.SetProperty("SiteUrl", _siteUrl);
            }
            if (!K2Field.IsNullOrEmpty(_sharePointList))
            {
                content.SetProperty("SharePointList", _sharePointList);
            }
            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
            {
                content.SetProperty("SharePointFolder", _sharePointFolder);
            }
            if (!K2Field.IsNullOrEmpty(_filterConditions))
            {
                content.SetProperty("FilterConditions", _filterConditions);
            }
            // Passed from the backing field, so a collection that was never read is handed over as
            // it stands, without being created first.
            content.SetListProperty("SPMetadataFilters", _spMetadataFilters);
            if (!K2Field.IsNullOrEmpty(_destination))
            {
                content.SetProperty("Destination", _destination);
            }
            if (!String.IsNullOrEmpty(_processXmlFieldName))
            {
                content.SetProperty("ProcessXmlFieldName", _processXmlFieldName);
            }
            if (!String.IsNullOrEmpty(_processFieldType))
            {
                content.SetProperty("ProcessFieldType", _processFieldType);
            }
            content.SetProperty("SearchScope", _searchScope);
            content.SetProperty("NoBaseTypeSelected", _noBaseTypeSelected);
            content.SetProperty("ListType", _listType);
            content.SetProperty("NoTmplTypeSelected", _noTmplTypeSelected);
            content.SetProperty("ListTmplType", _listTmplType);
            if (!K2Field.IsNullOrEmpty(_numberOfItems))
            {
                content.SetProperty("NumberOfItems", _numberOfItems);
            }
            content.SetProperty("ListIsDocumentLibrary", _listIsDocumentLibrary);
            content.SetProperty("NoLimit", _noLimit);
        }

        /// <summary>
        /// Starts from the base clone, then copies the values. K2Fields are cloned only when
        /// non-empty, otherwise the copy keeps its own lazily created empty field. Each metadata
        /// filter is cloned and added to the copy's collection. The result is returned with an as
        /// cast, so a T that SearchEventItem cannot be cast to yields null.
        /// </summary>
        public override T Clone<T>()
        {
            var clone = base.Clone<SearchEventItem>();
            clone.ActionType = _actionType;
            if (!K2Field.IsNullOrEmpty(_siteUrl))
            {
                clone.SiteUrl = _siteUrl.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_sharePointList))
            {
                clone.SharePointList = _sharePointList.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
            {
                clone.SharePointFolder = _sharePointFolder.Clone<K2Field>();
            }
            clone.SearchScope = this._searchScope;
            clone.ListType = this._listType;
            clone.NoBaseTypeSelected = this._noBaseTypeSelected;
            clone.ListTmplType = this._listTmplType;
            clone.NoTmplTypeSelected = this._noTmplTypeSelected;
            clone.ListIsDocumentLibrary = this._listIsDocumentLibrary;
            if (_spMetadataFilters != null)
            {
                foreach (SPMetaDataFilter filter in _spMetadataFilters)
                {
                    clone.SPMetadataFilters.Add(filter.Clone<SPMetaDataFilter>());
                }
            }

            if (!K2Field.IsNullOrEmpty(_filterConditions))
            {
                clone.FilterConditions = _filterConditions.Clone<K2Field>();
            }
            clone.ProcessFieldType = _processFieldType;
            if (!K2Field.IsNullOrEmpty(_destination))
            {
                clone.Destination = _destination.Clone<K2Field>();
            }
            clone.NoLimit = _noLimit;

            if (!K2Field.IsNullOrEmpty(_numberOfItems))
            {
                clone.NumberOfItems = _numberOfItems.Clone<K2Field>();
            }
            return clone as T;
        }

        /// <summary>
        /// Runs after the base preparation and stores two configuration entries on the extender:
        /// the event XML built from the current properties, and a field that refers to the
        /// SmartObject server connection string in the artifact library.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            try
            {
                // write event xml
                Extender.Configuration["EventXML"] = this.CreateEventXML();
                Extender.Configuration["SmartObjectServerConnectionString"] =
                            ConfigSettingFactory.CreateField<string>(new K2Field(new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString())));
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message text.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Owned fields and the filter collection are disposed only when disposing is true, but the
        /// references are set to null in both cases before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_spMetadataFilters != null)
                {
                    _spMetadataFilters.Dispose();
                }
                if (_eventReferences != null)
                {
                    _eventReferences.Clear();
                }
                if (_siteUrl != null)
                {
                    _siteUrl.Dispose();
                }
                if (_sharePointList != null)
                {
                    _sharePointList.Dispose();
                }
                if (_sharePointFolder != null)
                {
                    _sharePointFolder.Dispose();
                }
                if (_filterConditions != null)
                {
                    _filterConditions.Dispose();
                }
                if (_numberOfItems != null)
                {
                    _numberOfItems.Dispose();
                }
                if (_destination != null)
                {
                    Destination.Dispose();
                }
            }
            _siteUrl = null;
            _sharePointList = null;
            _sharePointFolder = null;
            _filterConditions = null;
            _destination = null;
            _spMetadataFilters = null;
            _processXmlFieldName = null;
            _processFieldType = null;
            _numberOfItems = null;
            _eventReferences = null;
            _processXmlFieldName = null;
            _processFieldType = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the event's code files from disk only when the extender has a process and holds no
        /// code files yet. Repeated calls therefore do not add the same files twice, and code files
        /// already present are kept.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                var codeFileResolver = new CodeFileResolver(Extender, @"Search.SearchEventItem\EventItem");
                var fileCollection = codeFileResolver.GetCodeFilesFromDisk();
                foreach (CodeFile codeFile in fileCollection)
                {
                    base.Extender.CodeFiles.Add(codeFile);
                }
            }
        }

        /// <summary>
        /// Returns the paths collected in the constructor as a new array each time it is read.
        /// </summary>
        protected override string[] References
        {
            get
            {
                return _eventReferences.ToArray();
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// These defaults match the ones ResetValuesForActionChange restores for
        /// NoBaseTypeSelected, NoTmplTypeSelected, NoLimit and ProcessFieldType, so a new event and
        /// a reset event start out alike.
        /// </summary>
        private void InitializeProperties()
        {
            base.Extender = new WindowsWorkflowExtender();
            this._actionType = SourceCode.Workflow.Common.SharePoint.Search.ActionType.RetrieveListItems;
            this._noBaseTypeSelected = true;
            this._noTmplTypeSelected = true;
            this._noLimit = true;
            this._processFieldType = "Documents";
        }

        /// <summary>
        /// Produces one K2Field holding a SharePointSearch element. Its children are ActionType,
        /// SharePointSite, SharePointList, SharePointFolder, SearchScope, ListBaseType,
        /// ListTemplType, the two selection flags, FilterConditions, NoLimit, Query,
        /// SPMetaDataFilters, ContentFieldName, ContentFieldType and NumberOfItems. Enums and bools
        /// are written as their ToString text, and K2Fields as DecoratorParts with the Property
        /// option. Properties, not fields, are read here, so their lazy getters guarantee non-null
        /// values.
        /// </summary>
        private K2Field CreateEventXML()
        {
            var field = new K2Field(this);

            var xmlPartWriter = new XmlPartWriter();
            xmlPartWriter.WriteStartElement("SharePointSearch");
            xmlPartWriter.WriteElementValue("ActionType", ActionType.ToString());
            xmlPartWriter.WriteElementValue("SharePointSite", new DecoratorPart(SiteUrl, DecoratorPartOptions.Property));
            xmlPartWriter.WriteElementValue("SharePointList", new DecoratorPart(SharePointList, DecoratorPartOptions.Property));
            xmlPartWriter.WriteElementValue("SharePointFolder", new DecoratorPart(SharePointFolder, DecoratorPartOptions.Property));
            xmlPartWriter.WriteElementValue("SearchScope", SearchScope.ToString());
            xmlPartWriter.WriteElementValue("ListBaseType", ListType.ToString());
            xmlPartWriter.WriteElementValue("ListTemplType", ListTmplType.ToString());
            xmlPartWriter.WriteElementValue("NoBaseTypeSelected", NoBaseTypeSelected.ToString());
            xmlPartWriter.WriteElementValue("NoTmplTypeSelected", NoTmplTypeSelected.ToString());
            xmlPartWriter.WriteElementValue("FilterConditions", new DecoratorPart(FilterConditions, DecoratorPartOptions.Property));
            xmlPartWriter.WriteElementValue("NoLimit", NoLimit.ToString());
            // The Query element is opened here and closed after BuildCAMLQuery, so everything the
            // CAML builder writes ends up inside it.
            xmlPartWriter.WriteStartElement("Query");

            BuildCAMLQuery(ref xmlPartWriter);

            xmlPartWriter.WriteEndElement();
            xmlPartWriter.WriteStartElement("SPMetaDataFilters");
            // Each filter becomes one SPMetaDataFilter element with Field, Operator and Value; an
            // empty collection leaves an empty SPMetaDataFilters element.
            foreach (SPMetaDataFilter spMetaDataFilter in SPMetadataFilters)
            {
                xmlPartWriter.WriteStartElement("SPMetaDataFilter");
                xmlPartWriter.WriteElementValue("Field", new DecoratorPart(spMetaDataFilter.Field, DecoratorPartOptions.Property));
                xmlPartWriter.WriteElementValue("Operator", spMetaDataFilter.Operator.ToString());
                xmlPartWriter.WriteElementValue("Value", new DecoratorPart(spMetaDataFilter.Value, DecoratorPartOptions.Property));
                xmlPartWriter.WriteEndElement();
            }

            xmlPartWriter.WriteEndElement();
            xmlPartWriter.WriteStartElement("ContentFieldName");
            // Only the first part of Destination is used, read as an XmlFieldPart for its field
            // name; when Destination has no parts, ContentFieldName is written empty.
            if (Destination.Parts.Count > 0)
            {
                xmlPartWriter.WriteValue((Destination.Parts[0] as XmlFieldPart).XmlFieldName);
            }
            xmlPartWriter.WriteEndElement();
            xmlPartWriter.WriteElementValue("ContentFieldType", ProcessFieldType);
            xmlPartWriter.WriteElementValue("NumberOfItems", new DecoratorPart(NumberOfItems, DecoratorPartOptions.Property));
            xmlPartWriter.WriteEndElement();
            // The writer's parts are appended to a new field owned by this item, and that field
            // becomes the EventXML configuration value.
            field.Parts.AddRange(xmlPartWriter.Parts);

            return field;
        }

        /// <summary>
        /// Hands the CAML builder the localized AND, OR and bracket labels, and the design-time
        /// text of FilterConditions, all uppercased the same way. The writer and the filter
        /// collection are passed by ref. A property cannot be passed by ref, so the collection is
        /// first copied into a local.
        /// </summary>
        private void BuildCAMLQuery(ref XmlPartWriter writer)
        {
            CAMLBuilder builder = new CAMLBuilder(Resource.labelLogicAnd.ToUpper(), Resource.labelLogicOr.ToUpper(), Resource.labelLeftBracket.ToUpper(), Resource.labelRightBtacket.ToUpper());
            var spmdfc = this.SPMetadataFilters;
            builder.GenerateCAML(FilterConditions.DesignTimeValue.ToUpper(), ref writer, ref spmdfc);
        }

        /// <summary>
        /// Maps an operator to its CAML comparison element name; for example LessThenOrEqual gives
        /// "Leq". Any operator not listed, including one added later, falls through to "Neq".
        /// </summary>
        private string OperatorToCAML(Operators oper)
        {
            switch (oper)
            {
                case Operators.Equals:
                    return "Eq";
                case Operators.GreaterThen:
                    return "Gt";
                case Operators.GreaterThenOrEqual:
                    return "Geq";
                case Operators.LessThen:
                    return "Lt";
                case Operators.LessThenOrEqual:
                    return "Leq";
                default:
                    return "Neq";
            }
        }

        /// <summary>
        /// Clears the parts of the existing K2Field instances in place instead of replacing them,
        /// so anything holding those fields keeps the same objects. The enums, flags and strings go
        /// back to fixed defaults through their setters, which raises notifications. NumberOfItems,
        /// ListIsDocumentLibrary and ActionType are left as they are.
        /// </summary>
        public void ResetValuesForActionChange()
        {
            // reset properties when action changed
            SiteUrl.Parts.Clear();
            SharePointList.Parts.Clear();
            SharePointFolder.Parts.Clear();
            FilterConditions.Parts.Clear();
            SearchScope = SharePoint.Search.SearchScope.CurrentSite;
            ListType = SourceCode.SharePoint.WebServices.K2SPBaseType.Generic;
            ListTmplType = SourceCode.SharePoint.WebServices.K2SPListTemplateType.DocumentLibrary;
            SPMetadataFilters.Clear();
            NoBaseTypeSelected = true;
            NoTmplTypeSelected = true;
            Destination.Parts.Clear();
            ProcessXmlFieldName = string.Empty;
            ProcessFieldType = "Documents";
            NoLimit = true;
        }
        #endregion
    }
    #endregion

    #region FilterItem Class
    /// <summary>
    /// Pairs a filter's display name with its number for showing in a list.
    /// </summary>
    public class FilterItem
    {
        #region private variables
        private string _fiterName;
        private int _fiterNumber;
        #endregion

        #region public properties
        public string FilterName
        {
            get { return _fiterName; }
            set { _fiterName = value; }
        }
        public int FinterNumer
        {
            get { return _fiterNumber; }
            set { _fiterNumber = value; }
        }
        #endregion

        #region Public Methods
        public FilterItem(string filterMame, int filterNumber)
        {
            _fiterName = filterMame;
            _fiterNumber = filterNumber;
        }

        /// <summary>
        /// Names longer than 20 characters are cut to their first 20 characters plus "...". For
        /// example, number 3 with a 25-character name gives "3." followed by 20 characters and
        /// "...", while a 20-character name is shown whole after "3.".
        /// </summary>
        public override string ToString()
        {
            if (_fiterName.Length > 20)
            {
                return (_fiterNumber.ToString() + "." + _fiterName.Substring(0, 20) + "...");
            }

            return ((_fiterNumber.ToString() + "." + _fiterName));

        }
        #endregion
    }
    #endregion

    #region PropertyWizardDefintion Class
    /// <summary>
    /// Stores the index of the action chosen in the property wizard and persists it under
    /// "SelectedAction".
    /// </summary>
    [K2Image(typeof(SearchEventImage))]
    public class SearchPropertyWizardDefinition : PropertyWizardDefinition
    {
        private int _selectedAction;

        public int SelectedAction
        {
            get { return this._selectedAction; }
            set { OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value); }
        }

        /// <summary>
        /// Assigns the backing field directly, so loading raises no change notification; when the
        /// key is missing the value stays 0.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("SelectedAction"))
            {
                _selectedAction = content.GetPropertyAsInteger("SelectedAction");
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("SelectedAction", _selectedAction);
        }

    }
    #endregion

    #region WizardDefintion Class
    /// <summary>
    /// Holds the design-time inputs of the wizard as K2Fields that are created on first read with
    /// this definition as owner. Lazy creation assigns the field directly and raises no
    /// notification.
    /// </summary>
    public class SearchWizardDefinition : WizardDefinition
    {
        private K2Field _designTimeSiteURL;
        private K2Field _designTimeListName;
        private K2Field _designTimeContentType;
        private K2Field _eventName;

        public K2Field DesignTimeSiteURL
        {
            get
            {
                if (_designTimeSiteURL == null)
                {
                    _designTimeSiteURL = new K2Field(this);
                }
                return _designTimeSiteURL;
            }
            set { OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value); }
        }
        public K2Field DesignTimeListName
        {
            get
            {
                if (_designTimeListName == null)
                {
                    _designTimeListName = new K2Field(this);
                }
                return _designTimeListName;
            }
            // The notification name "DesignTimeList" is also the key used in OnLoad and OnSave, so
            // renaming it means changing all three places.
            set { OnNotifyPropertyChanged("DesignTimeList", ref _designTimeListName, value); }
        }
        public K2Field DesignTimeContentType
        {
            get
            {
                if (_designTimeContentType == null)
                {
                    _designTimeContentType = new K2Field(this);
                }
                return _designTimeContentType;
            }
            set { OnNotifyPropertyChanged("DesignTimeContentType", ref _designTimeContentType, value); }
        }
        public K2Field EventName
        {
            get
            {
                if (_eventName == null)
                {
                    _eventName = new K2Field(this);
                }
                return _eventName;
            }
            set { OnNotifyPropertyChanged("EventName", ref _eventName, value); }
        }

        /// <summary>
        /// Each field is replaced only when its key is present, so missing keys leave the lazily
        /// created empty field.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("DesignTimeSiteURL"))
            {
                DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");
            }
            if (content.HasProperty("DesignTimeList"))
            {
                DesignTimeListName = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeList");
            }
            if (content.HasProperty("DesignTimeContentType"))
            {
                DesignTimeContentType = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeContentType");
            }
            if (content.HasProperty("EventName"))
            {
                EventName = (K2Field)content.GetPropertyAsPersistableObject("EventName");
            }
        }

        /// <summary>
        /// Empty or never-read fields are skipped, which matches the HasProperty checks in OnLoad.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
            {
                content.SetProperty("DesignTimeSiteURL", _designTimeSiteURL);
            }
            if (!K2Field.IsNullOrEmpty(_designTimeListName))
            {
                content.SetProperty("DesignTimeList", _designTimeListName);
            }
            if (!K2Field.IsNullOrEmpty(_designTimeContentType))
            {
                content.SetProperty("DesignTimeContentType", _designTimeContentType);
            }
            if (!K2Field.IsNullOrEmpty(_eventName))
            {
                content.SetProperty("EventName", _eventName);
            }
        }

        /// <summary>
        /// Disposes the owned fields only when disposing is true, but clears all four references in
        /// either case before calling the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_designTimeSiteURL != null)
                {
                    _designTimeSiteURL.Dispose();
                }
                if (_designTimeListName != null)
                {
                    _designTimeListName.Dispose();
                }
                if (_designTimeContentType != null)
                {
                    _designTimeContentType.Dispose();
                }
                if (_eventName != null)
                {
                    _eventName.Dispose();
                }
            }
            _designTimeSiteURL = null;
            _designTimeListName = null;
            _designTimeContentType = null;
            _eventName = null;
            base.Dispose(disposing);
        }
        #region Constructors
        public SearchWizardDefinition()
        {
        }

        /// <summary>
        /// Passes the registered wizard element on to the base WizardDefinition; the parameterless
        /// constructor adds nothing to the base defaults.
        /// </summary>
        public SearchWizardDefinition(SourceCode.Configuration.WizardElement registeredWizard)
            : base(registeredWizard)
        {
        }
        #endregion
    }
    #endregion
}
