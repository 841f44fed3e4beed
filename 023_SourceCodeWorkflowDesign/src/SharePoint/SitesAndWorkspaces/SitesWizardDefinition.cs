/*
 * Holds two K2Field settings of a sites wizard, the design-time site URL and the event name, and
 * persists them through the wizard definition's load and save. Each property creates an empty
 * K2Field on first read through its own setter, so the change notification fires for it.
 */
namespace SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces
{
    using SourceCode.Configuration;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;

    public class SitesWizardDefinition : WizardDefinition
    {
        K2Field      _designTimeSiteURL;
        K2Field      _eventName;

        public K2Field DesignTimeSiteURL
        {
            // Assigning through the property rather than the field routes the new instance through
            // OnNotifyPropertyChanged.
            get { return _designTimeSiteURL ?? (DesignTimeSiteURL = new K2Field()); }
            set { OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value, true); ; }
        }
        public K2Field EventName
        {
            get { return _eventName ?? (EventName = new K2Field()); }
            set { OnNotifyPropertyChanged("EventName", ref _eventName, value, true); ; }
        }
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // A key absent from the stored content leaves its field null, to be created on first
            // read.
            if (content.HasProperty("DesignTimeSiteURL"))
                _designTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");

            if (content.HasProperty("EventName"))
                _eventName = (K2Field)content.GetPropertyAsPersistableObject("EventName");
        }
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Null or empty fields are not written.
            if (!K2Field.IsNullOrEmpty(_designTimeSiteURL)) content.SetProperty("DesignTimeSiteURL", _designTimeSiteURL);
            if (!K2Field.IsNullOrEmpty(_eventName)) content.SetProperty("EventName", _eventName);

            // Reading EventName here creates an empty K2Field when none is set, so this key is
            // written on every save.
            content.SetProperty("_eventName", EventName);
        }
        /// <summary>
        /// Child fields are disposed only on an explicit Dispose; in both cases the references are
        /// cleared before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_designTimeSiteURL != null) _designTimeSiteURL.Dispose();
                if (_eventName != null)         _eventName.Dispose();
            }

            _designTimeSiteURL = null;
            _eventName = null;
            base.Dispose(disposing);
        }
        
        public SitesWizardDefinition(){}
        public SitesWizardDefinition(WizardElement registeredWizard)
            : base(registeredWizard) { }
    }
}
