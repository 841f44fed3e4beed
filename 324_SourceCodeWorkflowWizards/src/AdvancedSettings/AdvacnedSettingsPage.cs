/*
 * Lets a wizard edit a set of required environment fields, keyed by type, in a modal page and
 * checks that the chosen ones have values. ManageAdvancedSettings validates the caller's
 * dictionary and turns it into a list of RequiredSetting wrappers through
 * RequiredSetting.GetSettings. It hands that list to an AdvancedSettingsPage either lazily through
 * Page or inside the modal opened by OpenManageAdvancedSettingsPage. The wrapper list in
 * _tempSettings is shared state read by the page, the modal and ValidateSettings, and it is
 * rebuilt on Page's first read and on every opening of the modal. When OK or Finish is clicked,
 * the page's settings replace RequiredSettings and OKClicked becomes true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.WizardFramework;
using RS = SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource;

namespace SourceCode.Workflow.Wizards.AdvancedSettings
{
    public class ManageAdvancedSettings
    {
        /// <summary>
        /// Base name handed to ResManager in InitializeResources to localize wizard pages.
        /// </summary>
        private const string _localizationResourcesBaseName = "SourceCode.Workflow.Wizards.AdvancedSettings.Resources.Resource";

        private Process _process;
        /// <summary>
        /// Stays empty until GetPages measures the first page it builds, so later openings of the
        /// modal reuse that first size.
        /// </summary>
        private Size _size;
        /// <summary>
        /// Reset to false at each opening and set only by modal_OKClicked, so it tells whether the
        /// latest opening ended with OK or Finish.
        /// </summary>
        private bool _okClicked = false;
        /// <summary>
        /// Wrappers around copies of the required fields; null until Page or
        /// OpenManageAdvancedSettingsPage builds them, and replaced on each rebuild.
        /// </summary>
        private List<RequiredSetting> _tempSettings;
        private AdvancedSettingsPage _page;
        /// <summary>
        /// Never null, never empty and never holding a null field, because both the constructor and
        /// the setter run ValidateRequiredSettings before storing a dictionary.
        /// </summary>
        private Dictionary<Type, K2Field> _requiredSettings;
        private PropertyWizard _baseWizard;
        private IntPtr _winHandle;

        /// <summary>
        /// The wizard is checked before the dictionary, so a null wizard gives
        /// ArgumentNullException for baseWizard even when the dictionary is also invalid.
        /// </summary>
        public ManageAdvancedSettings(Dictionary<Type, K2Field> requiredSettings, PropertyWizard baseWizard)
        {
            if (baseWizard == null)
            {
                throw new ArgumentNullException("baseWizard");
            }

            _baseWizard = baseWizard;
            ValidateRequiredSettings(requiredSettings);
            _requiredSettings = requiredSettings;
        }

        /// <summary>
        /// Raised from the modal's BeforeClosed handler with this instance as sender and empty
        /// EventArgs.
        /// </summary>
        public event EventHandler OnPageClosed;

        /// <summary>
        /// Gets the manage AdvancedSettings Page
        /// </summary>
        public AdvancedSettingsPage Page
        {
            get
            {
                // Built on first read without temp fields, so each wrapper's Field and
                // OriginalField are the same clone of the caller's field.
                if (_page == null)
                {
                    InitializeDefaultSettings(false);
                }

                return _page;
            }
        }

        public Dictionary<Type, K2Field> RequiredSettings
        {
            get { return _requiredSettings; }
            set
            {
                ValidateRequiredSettings(value);
                _requiredSettings = value;
            }
        }

        public bool OKClicked
        {
            get { return _okClicked; }
        }

        /// <summary>
        /// Event handler for OKClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void modal_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // The page's result replaces the dictionary, and RequiredSettings returns it from then
            // on; it does not go through ValidateRequiredSettings.
            _requiredSettings = _page.RequiredSettings;
            _okClicked = true;
        }

        internal static void InitializeResources(WizardPage page)
        {
            WizardFramework.Localization.ResManager manager = new WizardFramework.Localization.ResManager(_localizationResourcesBaseName);
            manager.InitializeResources(page);
        }

        /// <summary>
        /// Handles getting Hte required settings form the K2 ServerENvironment
        /// </summary>
        /// <param name="createTempFields"></param>
        private void InitializeDefaultSettings(bool createTempFields)
        {
            // With createTempFields false each Field is the cloned original itself; with true each
            // Field is a further copy, so the original clone keeps its parts while the page edits
            // Field.
            _tempSettings = RequiredSetting.GetSettings(_requiredSettings, createTempFields);
            _page = new AdvancedSettingsPage(_tempSettings, _baseWizard);
            _page.LoadData();
        }

        /// <summary>
        /// Opens the AdvancedSettings Page in a modal window with the mothod and if various lists with item, which will tell the modal which pages to display.
        /// </summary>
        public void OpenManageAdvancedSettingsPage()
        {
            IModalWindow modal = null;

            try
            {
                if (_baseWizard == null)
                {
                    throw new Exception(RS.errorNoHost);
                }

                _okClicked = false;
                // GetPages runs as the argument, rebuilding _tempSettings with temp fields, so the
                // next line can index it; dictionary validation guarantees at least one entry, so
                // index 0 exists.
                modal = _baseWizard.Host.ShowModalWindow(GetPages(true), _size, false);
                _process = _tempSettings[0].OriginalField.Process;
                modal.OKClicked += modal_OKClicked;
                // Finish is handled the same way as OK, copying the page's settings and setting
                // OKClicked.
                modal.FinishClicked += modal_OKClicked;
                modal.BeforeClosed += delegate
                {
                    if (OnPageClosed != null)
                    {
                        OnPageClosed(this, new EventArgs());
                    }
                };
                modal.SetTitle(RS.labelModalTitle);
                // The process comes from the first setting's original field and is passed as both
                // arguments to the object browser.
                modal.ShowObjectBrowser(_process, _process);
                modal.ShowButton(ModalWindowButtonTypes.OK);
                modal.ShowButton(ModalWindowButtonTypes.Cancel);
                modal.Show();
            }
            finally
            {
                // Runs even if setup throws, so the OK and Finish handlers are always detached and
                // the modal disposed once it was created.
                if (modal != null)
                {
                    modal.OKClicked -= modal_OKClicked;
                    modal.FinishClicked -= modal_OKClicked;
                    modal.Dispose();
                    modal = null;
                }
            }
        }

        /// <summary>
        /// Gets the wizard pages to use for the modal.
        /// </summary>
        /// <param name="createTempFields"></param>
        /// <returns></returns>
        private IWizardPage[] GetPages(bool createTempFields)
        {
            // Rebuilds _tempSettings and _page first; the page made below is a second
            // AdvancedSettingsPage over the same wrapper list and is the one given to the modal.
            InitializeDefaultSettings(createTempFields);
            List<IWizardPage> pages = new List<IWizardPage>();

            AdvancedSettingsPage page;
            page = new AdvancedSettingsPage(_tempSettings, _baseWizard);

            // Measured only once; Convert.ToInt16 throws OverflowException if either dimension is
            // above 32767.
            if (_size.IsEmpty)
            {
                _size = new Size(Convert.ToInt16(page.Width), Convert.ToInt16(page.Height));
            }

            pages.Add(page);
            return pages.ToArray();
        }

        /// <summary>
        /// Validate the required advanced settings and desplay messages if they are wrong.
        /// </summary>
        public void ValidateSettings()
        {
            bool isSettingVerify = true;

            // No check is skipped after an earlier failure; all four run, then one exception
            // covers them.
            if (!ValidateInfoPathWebServiceField())
            {
                isSettingVerify = false;
            }

            if (!ValidateSmartObjectServerField())
            {
                isSettingVerify = false;
            }

            if (!ValidateSmtpServerField())
            {
                isSettingVerify = false;
            }

            if (!ValidateWorkflowServerField())
            {
                isSettingVerify = false;
            }

            if (!isSettingVerify)
            {
                throw new Exception(RS.errorInvalidSettings);
            }
        }

        /////<summary>
        /////Validate the WorkflowServerField K2 environment setting
        /////</summary>
        /////<returns></returns>
        private bool ValidateWorkflowServerField()
        {
            // GetField matches the type exactly and returns null when it is absent, which
            // ValidateField counts as valid; before _tempSettings exists, all four checks
            // therefore pass.
            return ValidateField(RequiredSetting.GetField(_tempSettings, typeof(WorkflowServerField)));
        }

        /////<summary>
        /////Validate the SmartObjectServerField K2 environment setting
        /////</summary>
        /////<returns></returns>
        private bool ValidateSmartObjectServerField()
        {
            return ValidateField(RequiredSetting.GetField(_tempSettings, typeof(SmartObjectField)));
        }

        /////<summary>
        /////Validate the SmtpField K2 environment setting
        /////</summary>
        /////<returns></returns>
        private bool ValidateSmtpServerField()
        {
            return ValidateField(RequiredSetting.GetField(_tempSettings, typeof(SMTPField)));
        }

        /////<summary
        /////Validate the WebServiceField K2 environment setting
        /////</summary>
        /////<returns></returns>
        private bool ValidateInfoPathWebServiceField()
        {
            return ValidateField(RequiredSetting.GetField(_tempSettings, typeof(WebServiceField)));
        }

        /// <summary>
        /// Validate fhe individual setting
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static bool ValidateField(K2Field setting)
        {
            // A setting that is not among the required ones is treated as valid rather than
            // failing.
            if (setting == null)
            {
                return true;
            }

            if (setting == null && setting.Parts.Count == 0)
            {
                return false;
            }

            // Whitespace-only values fail too, for example "   " trims to "" and returns false.
            if (string.IsNullOrEmpty(setting.DesignTimeValue.Trim()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check the required settings K2 Field setting and if any sre invalid through the exception
        /// </summary>
        /// <param name="requiredSettings"></param>
        internal static void ValidateRequiredSettings(Dictionary<Type, K2Field> requiredSettings)
        {
            // Checks run in order: a null dictionary throws ArgumentNullException, an empty one
            // throws ArgumentException, and the first null field throws ArgumentException naming
            // its key type.
            if (requiredSettings == null)
            {
                throw new ArgumentNullException("requiredSettings");
            }

            if (requiredSettings.Count < 1)
            {
                throw new ArgumentException("requiredSettings does not contain any settings.");
            }

            foreach (Type key in requiredSettings.Keys)
            {
                if (requiredSettings[key] == null)
                {
                    throw new ArgumentException(string.Format("The K2Field for the following setting is null: {0}", key.ToString()));
                }
            }
        }

        /// <summary>
        /// Check the required settings list and if any are invalid throw the exception
        /// </summary>
        /// <param name="requiredSettings"></param>
        internal static void ValidateRequiredSettings(List<RequiredSetting> requiredSettings)
        {
            // Same rules for the list form: null list, empty list, then the first wrapper whose
            // Field is null, reported with its Type.
            if (requiredSettings == null)
            {
                throw new ArgumentNullException("requiredSettings");
            }

            if (requiredSettings.Count < 1)
            {
                throw new ArgumentException("requiredSettings does not contain any settings.");
            }

            foreach (RequiredSetting setting in requiredSettings)
            {
                if (setting.Field == null)
                {
                    throw new ArgumentException(string.Format("The K2Field for the following setting is null: {0}", setting.Type.ToString()));
                }
            }
        }
    }

    /// <summary>
    /// Wraps one required field: the type it is keyed by, the original field and the field the page
    /// edits.
    /// </summary>
    internal class RequiredSetting : IDisposable
    {
        #region Member Fields

        /// <summary>
        /// the type required for the setting
        /// </summary>
        private Type _type;

        /// <summary>
        /// The original field is the field that exists on the Server
        /// </summary>
        private K2Field _originalField;

        /// <summary>
        /// The field that is used on the form.
        /// </summary>
        private K2Field _field;

        private bool _createTempField;

        /// <summary>
        /// Used to set if the requied setting has been disposed.
        /// </summary>
        private bool _isDisposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Type is not checked and may be null. With createTempField true, the new field shares the
        /// original's parent but takes parts from a clone, so editing Field's parts leaves
        /// OriginalField's parts as they were; with false both properties return the same instance.
        /// </summary>
        internal RequiredSetting(Type type, K2Field originalField, bool createTempField)
        {
            if (originalField == null)
            {
                throw new ArgumentNullException("originalField");
            }

            _type = type;
            _originalField = originalField;
            _createTempField = createTempField;

            if (createTempField)
            {
                _field = new K2Field(originalField.Parent);
                _field.Parts = originalField.Clone<K2Field>().Parts;
            }
            else
            {
                _field = originalField;
            }
        }

        /// <summary>Releases unmanaged resources before an instance of this class is reclaimed by garbage collection.
        /// </summary>
        ~RequiredSetting()
        {
            // The finalizer also marks the instance as disposed after clearing its references.
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // A second Dispose call returns here, so the references are cleared and finalization
            // suppressed only once.
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Only clears the three references, so Type, OriginalField and Field return null
        /// afterwards whichever path called it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _type = null;
            _originalField = null;
            _field = null;
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion

        #region Properties

        internal Type Type
        {
            get { return _type; }
        }

        internal K2Field OriginalField
        {
            get { return _originalField; }
        }

        internal K2Field Field
        {
            get { return _field; }
            set { _field = value; }
        }
        #endregion

        #region Methods

        internal static List<RequiredSetting> GetSettings(Dictionary<Type, K2Field> settings, bool createTempFields)
        {
            // The dictionary is validated first, and each value is cloned before wrapping, so the
            // wrappers hold clones rather than the caller's field instances.
            ManageAdvancedSettings.ValidateRequiredSettings(settings);
            List<RequiredSetting> newSettings = new List<RequiredSetting>();

            foreach (Type type in settings.Keys)
            {
                RequiredSetting setting = new RequiredSetting(type, settings[type].Clone<K2Field>(), createTempFields);
                newSettings.Add(setting);
            }

            return newSettings;
        }

        internal static Dictionary<Type, K2Field> UpdateSettings(List<RequiredSetting> settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            Dictionary<Type, K2Field> settingsDic = new Dictionary<Type, K2Field>();

            foreach (RequiredSetting setting in settings)
            {
                // Dictionary.Add throws ArgumentException if two wrappers share the same Type.
                settingsDic.Add(setting.Type, setting.Field);
            }

            return settingsDic;
        }

        internal static K2Field GetField(List<RequiredSetting> settings, Type type)
        {
            if (settings == null)
            {
                return null;
            }

            // The first wrapper whose Type equals the requested type exactly wins; a subclass does
            // not match, and a null list or no match yields null.
            foreach (RequiredSetting setting in settings)
            {
                if (setting.Type == type)
                {
                    return setting.Field;
                }
            }

            return null;
        }
        #endregion
    }
}
