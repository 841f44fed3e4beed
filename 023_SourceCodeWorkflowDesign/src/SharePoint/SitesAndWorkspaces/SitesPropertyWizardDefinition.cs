/*
 * Stores wizard state for the SharePoint sites event: whether advanced mode runs, a selected
 * action number, and a site URL change flag. OnLoad and OnSave persist the first two by name,
 * Clone copies them, and the flag lives only in memory.
 */
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces
{
    [K2ImageAttribute(typeof(SharePointSitesWizardImage))]
    public class SitesPropertyWizardDefinition : DefaultPropertyWizardDefinition
    {
        private bool _siteUrlChanged;
        private int _selectedAction;
        private bool _runAdvancedMode;

        public SitesPropertyWizardDefinition()
        {
        }

        public bool RunAdvancedMode
        {
            get { return _runAdvancedMode; }
            set { OnNotifyPropertyChanged("RunAdvancedMode", ref _runAdvancedMode, value); }
        }

        public int SelectedAction
        {
            get { return _selectedAction; }
            set { OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value); }
        }

        public bool SiteUrlChanged
        {
            get { return _siteUrlChanged; }
            // The setter bypasses OnNotifyPropertyChanged, so changes raise no notification; the
            // value is never saved, loaded or cloned.
            set { _siteUrlChanged = value; }
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("RunAdvancedMode"))
                RunAdvancedMode = content.GetPropertyAsBoolean("RunAdvancedMode");

            if (content.HasProperty("SelectedAction"))
                SelectedAction = content.GetPropertyAsInteger("SelectedAction");
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // Only non-default values are written; since OnLoad assigns only present keys, a fresh
            // instance reading the result gets back false and 0.
            if (_runAdvancedMode)
                content.SetProperty("RunAdvancedMode", _runAdvancedMode);

            if (_selectedAction != 0)
                content.SetProperty("SelectedAction", _selectedAction);
        }

        public override T Clone<T>()
        {
            // Base clone first, then both persisted values through their setters; SiteUrlChanged
            // is not copied.
            SitesPropertyWizardDefinition w = base.Clone<SitesPropertyWizardDefinition>();

            w.RunAdvancedMode = _runAdvancedMode;
            w.SelectedAction = _selectedAction;
            return w as T;
        }
    }
}
