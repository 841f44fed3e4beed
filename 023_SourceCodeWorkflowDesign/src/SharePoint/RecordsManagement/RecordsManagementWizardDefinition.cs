/*
 * Wizard definition that keeps six design-time K2Field values: a site-side and a records-side URL,
 * list and folder. Each getter creates an empty K2Field through its setter when the field is null.
 * OnSave writes only fields that K2Field.IsNullOrEmpty rejects, and OnLoad restores only keys that
 * are present, so an empty value comes back as a fresh empty field from the getter. Dispose
 * releases and clears all six.
 */
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
    [K2Image(typeof(RecordsManagementIcon))]
    public class RecordsManagementWizardDefinition : WizardDefinition
    {
        /// <summary>
        /// These fields stay null until a getter, setter or OnLoad assigns them. OnSave and Dispose
        /// read them directly, so fields never touched are skipped.
        /// </summary>
        K2Field _designTimeRecordsURL;
        K2Field _designTimeSiteURL;
        K2Field _designTimeSiteList;
        K2Field _designTimeRecordsList;
        K2Field _designTimeSiteFolder;
        K2Field _designTimeRecordsFolder;

        public RecordsManagementWizardDefinition()
        {
        }

        public RecordsManagementWizardDefinition(WizardElement registeredWizard)
            : base(registeredWizard)
        {
        }

        public K2Field DesignTimeRecordsURL
        {
            get
            {
                // Assigning through the setter sends even the empty default to
                // OnNotifyPropertyChanged; every getter in this class does the same.
                if (_designTimeRecordsURL == null)
                    this.DesignTimeRecordsURL = new K2Field();
                return _designTimeRecordsURL;
            }
            set { OnNotifyPropertyChanged<K2Field>("DesignTimeRecordsURL", ref _designTimeRecordsURL, value); }
        }

        public K2Field DesignTimeSiteURL
        {
            get
            {
                if (_designTimeSiteURL == null)
                    this.DesignTimeSiteURL = new K2Field();
                return _designTimeSiteURL;
            }
            set { OnNotifyPropertyChanged<K2Field>("DesignTimeSiteURL", ref _designTimeSiteURL, value); }
        }

        public K2Field DesignTimeSiteList
        {
            get
            {
                if (_designTimeSiteList == null)
                    this.DesignTimeSiteList = new K2Field();
                return _designTimeSiteList;
            }
            set { OnNotifyPropertyChanged<K2Field>("DesignTimeSiteList", ref _designTimeSiteList, value); }
        }

        public K2Field DesignTimeRecordsList
        {
            get
            {
                if (_designTimeRecordsList == null)
                    this.DesignTimeRecordsList = new K2Field();
                return _designTimeRecordsList;
            }
            set { OnNotifyPropertyChanged<K2Field>("DesignTimeRecordsList", ref _designTimeRecordsList, value); }
        }

        public K2Field DesignTimeSiteFolder
        {
            get
            {
                if (_designTimeSiteFolder == null)
                    this.DesignTimeSiteFolder = new K2Field();
                return _designTimeSiteFolder;
            }
            set { OnNotifyPropertyChanged<K2Field>("DesignTimeSiteFolder", ref _designTimeSiteFolder, value); }
        }

        public K2Field DesignTimeRecordsFolder
        {
            get
            {
                if (_designTimeRecordsFolder == null)
                    this.DesignTimeRecordsFolder = new K2Field();
                return _designTimeRecordsFolder;
            }
            set { OnNotifyPropertyChanged<K2Field>("DesignTimeRecordsFolder", ref _designTimeRecordsFolder, value); }
        }

        /// <summary>
        /// Base state is saved first. Fields are read directly, so saving never creates a default
        /// K2Field, and a null or empty field leaves no key at all.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            //Set DesignTme data in the Design (Wizard) level
            if (!K2Field.IsNullOrEmpty(this._designTimeRecordsURL))
                content.SetProperty("DesignTimeRecordsURL", this._designTimeRecordsURL);

            if (!K2Field.IsNullOrEmpty(this._designTimeSiteURL))
                content.SetProperty("DesignTimeSiteURL", this._designTimeSiteURL);

            if (!K2Field.IsNullOrEmpty(this._designTimeSiteList))
                content.SetProperty("DesignTimeSiteList", this._designTimeSiteList);

            if (!K2Field.IsNullOrEmpty(this._designTimeRecordsList))
                content.SetProperty("DesignTimeRecordsList", this._designTimeRecordsList);

            if (!K2Field.IsNullOrEmpty(this._designTimeSiteFolder))
                content.SetProperty("DesignTimeSiteFolder", this._designTimeSiteFolder);

            if (!K2Field.IsNullOrEmpty(this._designTimeRecordsFolder))
                content.SetProperty("DesignTimeRecordsFolder", this._designTimeRecordsFolder);

        }

        /// <summary>
        /// Each present value is cast from GetPropertyAsPersistableObject to K2Field and assigned
        /// through its setter. A stored object that is not a K2Field makes the cast throw
        /// InvalidCastException. A missing key leaves the field as it was, so a value that OnSave
        /// skipped comes back from the getter as a new empty K2Field.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("DesignTimeRecordsURL"))
                this.DesignTimeRecordsURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeRecordsURL");

            if (content.HasProperty("DesignTimeSiteURL"))
                this.DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");

            if (content.HasProperty("DesignTimeSiteList"))
                this.DesignTimeSiteList = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteList");

            if (content.HasProperty("DesignTimeRecordsList"))
                this.DesignTimeRecordsList = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeRecordsList");

            if (content.HasProperty("DesignTimeSiteFolder"))
                this.DesignTimeSiteFolder = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteFolder");

            if (content.HasProperty("DesignTimeRecordsFolder"))
                this.DesignTimeRecordsFolder = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeRecordsFolder");

        }

        /// <summary>
        /// Disposes each existing field only when disposing is true, but sets all six to null in
        /// either case before calling the base, so a getter used afterwards returns a new empty
        /// K2Field.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_designTimeRecordsURL != null)
                    _designTimeRecordsURL.Dispose();

                if (_designTimeSiteURL != null)
                    _designTimeSiteURL.Dispose();

                if (_designTimeSiteList != null)
                    _designTimeSiteList.Dispose();

                if (_designTimeRecordsList != null)
                    _designTimeRecordsList.Dispose();

                if (_designTimeSiteFolder != null)
                    _designTimeSiteFolder.Dispose();

                if (_designTimeRecordsFolder != null)
                    _designTimeRecordsFolder.Dispose();
            }

            _designTimeRecordsURL = null;
            _designTimeSiteURL = null;
            _designTimeSiteList = null;
            _designTimeRecordsList = null;
            _designTimeSiteFolder = null;
            _designTimeRecordsFolder = null;

            base.Dispose(disposing);
        }
    }
}
