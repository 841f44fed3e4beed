using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;

using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;

using PluginWizard = SourceCode.Workflow.Plugins;

namespace SourceCode.Workflow.Wizards.SharePoint.Common
{
    public partial class SharePointValidation : IDisposable
    {
        /// <summary>
        /// One validation problem, tagged with the field it concerns, so a caller can mark the
        /// right input.
        /// </summary>
        public struct SharePointEvaluationError
        {
            public eSharePointErrorType sharePointErrorType;
            public string errorMessage;
            public string exceptionMessage;

            public eSharePointErrorType SharePointErrorType
            {
                get { return sharePointErrorType; }
                set { sharePointErrorType = value; }
            }

            public string ErrorMessage
            {
                get { return errorMessage; }
                set { errorMessage = value; }
            }

            public string ExceptionMessage
            {
                get { return exceptionMessage; }
                set { exceptionMessage = value; }
            }
        }

        public enum eSharePointErrorType
        {
            SharePointSite = 1,
            SharePointList = 2,
            SharePointFolder = 3,
            SharePointContentType = 4,

            /// <summary>
            /// The enum values are not contiguous. None is kept apart from the field kinds.
            /// </summary>
            None = 153
        }

        #region Class Members

        private K2SPDialog _k2SPDialog;
        private IWizardHostService _wizardHost;
        private PersistableContainerObject _persistableObject;
        private CredentialCache _credentialCache;
        private string _errorMessage;
        private string _exceptionMessage;
        private bool _bMustQuery = true;
        private bool _bReadOnlySharePointSite;
        private K2Field _internalSharePointSite;
        private bool _bReadOnlySharePointList;
        private K2Field _internalSharePointList;
        private bool _bReadOnlySharePointContentType;
        private K2Field _internalSharePointContentType;
        private bool _isDisposed;
        #endregion

        #region Public Constructors
        /// <summary>
        /// Creates an instance of the SharePointValidation class supporting the K2 Wizard framework.
        /// </summary>
        /// <param name="wizardHost">This property indicates the wizard host to use for displaying the 
        /// SharePoint Browsers.</param>
        /// <param name="persistableObject">This property indicates the persistable container to be used 
        /// when the SharePoint Browsers are used.</param>
        /// <param name="credentialCache"></param>
        public SharePointValidation(IWizardHostService wizardHost, PersistableContainerObject persistableObject, CredentialCache credentialCache)
        {
            WizardHost = wizardHost;
            PersistableObject = persistableObject;
            CredentialCache = credentialCache;

            // Only this constructor creates the browse dialog. Instances built with the other
            // constructors must have K2SPDialog set before any Query or Edit method runs.
            K2SPDialog = new K2SPDialog(wizardHost, credentialCache);
        }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Creates an instance of the SharePointValidation class supporting the K2 Wizard framework.
        /// </summary>
        /// <param name="persistableObject">This property indicates the persistable container to be used 
        /// when the SharePoint Browsers are used.</param>
        public SharePointValidation(PersistableContainerObject persistableObject)
        {
            PersistableObject = persistableObject;
        }
        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates an instance of the SharePointValidation class supporting the K2 Wizard framework.
        /// </summary>
        /// <param name="credentialCache">This property indicates credential cache used when accessing
        /// SharePoint resources.</param>
        public SharePointValidation(CredentialCache credentialCache)
        {
            CredentialCache = credentialCache;
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates an instance of the SharePointValidation class.
        /// </summary>
        public SharePointValidation()
        {

        }

        #endregion

        #region Public Destructors
        /// <summary>
        /// Destructor for the SharePointValidation class.
        /// </summary>
        ~SharePointValidation()
        {
            // The finalizer passes false so that no managed object is touched during finalization.
            Dispose(false);
            _isDisposed = true;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the K2 SharePoint Dialog object.
        /// </summary>
        public K2SPDialog K2SPDialog
        {
            get { return _k2SPDialog; }
            set { _k2SPDialog = value; }
        }


        /// <summary>
        /// Gets or sets the wizard host object.
        /// </summary>
        public IWizardHostService WizardHost
        {
            get {return _wizardHost; }
            set {_wizardHost = value; }
        
        }

        /// <summary>
        /// Gets or sets the persistable container object.
        /// </summary>
        public PersistableContainerObject PersistableObject
        {
            set { _persistableObject = value; }
            get { return _persistableObject; }
        }

        /// <summary>
        /// Gets or sets the credential cache used when accessing SharePoint
        /// resources.
        /// </summary>
        public CredentialCache CredentialCache
        {
            get { return _credentialCache; }
            set { _credentialCache = value; }
        }

        /// <summary>
        /// Gets the error message for the field evalaution.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Returns the internal exception message if validation failed
        /// due to exception.
        /// </summary>
        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
            set { _exceptionMessage = value; }
        }

        /// <summary>
        /// Gets or sets if validation of fields must take place.
        /// </summary>
        public bool MustQuery
        {
            get { return _bMustQuery; }
            set { _bMustQuery = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointSite(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, bool isRequired)
        {
            return EvaluateDesignTimeSharePointSite(sharePointSite, ref designTimeSharePointSite, isRequired, "None");
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="webTemplate">The specified web template to enforce for SharePoint sites.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointSite(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, bool isRequired, string webTemplate)
        {
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                _exceptionMessage = string.Empty;
                return ModalWindowButtonTypes.No;
            }

            return EvaluateDesignTimeSharePointSite(GetK2TextBoxField(sharePointSite, _persistableObject), ref designTimeSharePointSite, isRequired, webTemplate);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="webTemplate">The specified web template to enforce for SharePoint sites.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeRecordCenterSite(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, bool isRequired, string webTemplate)
        {
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                _exceptionMessage = string.Empty;
                return ModalWindowButtonTypes.No;
            }

            return EvaluateDesignTimeRecordsCenterSite(GetK2TextBoxField(sharePointSite, _persistableObject), ref designTimeSharePointSite, isRequired, webTemplate);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointSite(K2Field sharePointSite, ref K2Field designTimeSharePointSite, bool isRequired)
        {
            return EvaluateDesignTimeSharePointSite(sharePointSite, ref designTimeSharePointSite, isRequired, "None");
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation.</param>
        /// <param name="webTemplate">The specified web template to enforce for SharePoint sites.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointSite(K2Field sharePointSite, ref K2Field designTimeSharePointSite, bool isRequired, string webTemplate)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;
            // Captured before any evaluation, because the steps below may clear or refill the
            // design-time field. It is true only when a value is required and the design-time
            // field started empty.
            bool cancelClearField = CanClearSharePointSiteForCancel(isRequired, designTimeSharePointSite);
            // A site field whose first design-time part equals this fixed marker value skips every
            // text check and goes straight to the browse dialog, editable.
            if (designTimeSharePointSite.Parts.Count != 0 && (designTimeSharePointSite.Parts)[0].DesignTimeValue == "{F80D552A-515D-40de-87EE-3A3BC7087BF0}")
            {
                return QuerySharePointSite(_wizardHost, _persistableObject, ref designTimeSharePointSite, false, _credentialCache, webTemplate);
            }

            // k2 text field may not be empty
            if (sharePointSite.Parts.Count == 0)
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // k2 text field may not be empty; and contain the design time GUID as a value.
            else if (IsValueTypePartField(sharePointSite) && (sharePointSite.Parts)[0].DesignTimeValue.Trim().Length == 0)
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // k2 text field must be syntactically valid
            else if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
            {
                _errorMessage = SPSharedResources.errorInvalidURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // k2 text field must be url valid
            else if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
            {
                _errorMessage = SPSharedResources.errorInvalidURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // all conditions have been evaluated 
            if (MustQuery)
            {
                // When the value is required, the site must be confirmed online. Otherwise only
                // the offline checks below apply.
                if (isRequired)
                {
                    // reset and get internal SharePoint site for all of the K2 fields
                    _bReadOnlySharePointSite = false;
                    _internalSharePointSite = null;

                    // This tries the text box value first and then the stored design-time value.
                    // If neither is a reachable site, the browse dialog opens with the best
                    // available text.
                    if (!InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, webTemplate))
                    {
                        buttonPressed = QuerySharePointSite(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, _credentialCache, webTemplate);

                        // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                        if (buttonPressed == ModalWindowButtonTypes.OK && !_bReadOnlySharePointSite)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                        }

                        // dialog was cancel and site field was not read-only
                        if (buttonPressed == ModalWindowButtonTypes.Cancel)
                        {
                            // On Cancel the field is cleared only if it was empty before this
                            // call, so a value the designer already had is never erased by
                            // cancelling.
                            if (cancelClearField)
                            {
                                designTimeSharePointSite.Parts.Clear();
                            }

                            _errorMessage = SPSharedResources.errorInvalidSite;
                            _exceptionMessage = string.Empty;
                        }
                    }

                    // internal K2 fields are valid and therefore return to caller true
                }
                else
                {
                    // isRequired false and data not empty therefore check design time data
                    if (!string.IsNullOrEmpty(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        // k2 text field must be syntactically valid
                        if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
                        {
                            _errorMessage = SPSharedResources.errorInvalidURL;
                            _exceptionMessage = string.Empty;
                            return ModalWindowButtonTypes.No;
                        }

                        // k2 text field must be url valid
                        if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
                        {
                            _errorMessage = SPSharedResources.errorInvalidURL;
                            _exceptionMessage = string.Empty;
                            return ModalWindowButtonTypes.No;
                        }
                    }
                    else if (sharePointSite.Parts.Count == 0)
                    {
                        // isRequired false and data empty is allowed
                        return ModalWindowButtonTypes.No;
                    }

                    // k2 fields have been validated and therefore return to caller true
                }
            }
            else
            {
                // must return to caller false immediately since an error condition has occurred
                return ModalWindowButtonTypes.No;
            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation.</param>
        /// <param name="webTemplate">The specified web template to enforce for SharePoint sites.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeRecordsCenterSite(K2Field sharePointSite, ref K2Field designTimeSharePointSite, bool isRequired, string webTemplate)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;
            bool cancelClearField = CanClearSharePointSiteForCancel(isRequired, designTimeSharePointSite);
            // The marker value works as in the site evaluation: it bypasses the checks and opens
            // the browser directly.
            if (designTimeSharePointSite.Parts.Count != 0 && (designTimeSharePointSite.Parts)[0].DesignTimeValue == "{F80D552A-515D-40de-87EE-3A3BC7087BF0}")
            {
                return QuerySharePointSite(_wizardHost, _persistableObject, ref designTimeSharePointSite, false, _credentialCache, webTemplate);
            }

            // k2 text field may not be empty
            if (sharePointSite.Parts.Count == 0)
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // k2 text field may not be empty; and contain the design time GUID as a value.
            else if (IsValueTypePartField(sharePointSite) && (sharePointSite.Parts)[0].DesignTimeValue.Trim().Length == 0)
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // k2 text field must be syntactically valid
            else if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
            {
                _errorMessage = SPSharedResources.errorInvalidURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // k2 text field must be url valid
            else if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
            {
                _errorMessage = SPSharedResources.errorInvalidURL;
                _exceptionMessage = string.Empty;
                MustQuery = false;
            }

            // all conditions have been evaluated 
            if (MustQuery)
            {
                if (isRequired)
                {
                    // reset and get internal SharePoint site for all of the K2 fields
                    _bReadOnlySharePointSite = false;
                    _internalSharePointSite = null;

                    if (!InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, webTemplate))
                    {
                        buttonPressed = QuerySharePointSite(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, _credentialCache, webTemplate);

                        // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                        if (buttonPressed == ModalWindowButtonTypes.OK && !_bReadOnlySharePointSite)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                        }

                        // dialog was cancel and site field was not read-only
                        if (buttonPressed == ModalWindowButtonTypes.Cancel)
                        {
                            if (cancelClearField)
                            {
                                designTimeSharePointSite.Parts.Clear();
                            }
                            
                            _errorMessage = SPSharedResources.errorInvalidSite;
                            _exceptionMessage = string.Empty;
                        }
                    }

                    // internal K2 fields are valid and therefore return to caller true
                }
                else
                {
                    // isRequired false and data not empty therefore check design time data
                    if (!string.IsNullOrEmpty(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        // k2 text field must be syntactically valid
                        if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
                        {
                            _errorMessage = SPSharedResources.errorInvalidURL;
                            _exceptionMessage = string.Empty;
                            return ModalWindowButtonTypes.No;
                        }

                        // k2 text field must be url valid
                        if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
                        {
                            _errorMessage = SPSharedResources.errorInvalidURL;
                            _exceptionMessage = string.Empty;
                            return ModalWindowButtonTypes.No;
                        }
                    }
                    else if (sharePointSite.Parts.Count == 0)
                    {
                        // isRequired false and data empty is allowed
                        return ModalWindowButtonTypes.No;
                    }

                    // k2 fields have been validated and therefore return to caller true
                }
            }
            else
            {
                // must return to caller false immediately since an error condition has occurred
                return ModalWindowButtonTypes.No;
            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Returns a site instance that is a valid representation of the
        /// specified SharePoint site and the containing field.
        /// </summary>
        /// <param name="sharePointSite">The  external SharePoint site containing it's values.</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint site containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">The state of the new SharePoint site</param>
        /// <returns></returns>
        private K2Field GetInternalSharePointSite(K2Field sharePointSite, K2Field designTimeSharePointSite, bool isRequired, CredentialCache credentialCache, out bool readOnly, string webTemplate)
        {
            // Tries the source field first. A valid source is used read-only and the design-time
            // copy is emptied, so the stored value never shadows a live text box value.
            readOnly = false;
            if (IsValidSharePointSite(sharePointSite, isRequired, credentialCache, webTemplate))
            {
                readOnly = true;
                designTimeSharePointSite.Parts.Clear();
                return sharePointSite;
            }
            else if (IsValidSharePointSite(designTimeSharePointSite, isRequired, credentialCache, webTemplate))
            {
                readOnly = false;
                return designTimeSharePointSite;
            }

            // Null tells the caller that neither candidate is usable, which triggers the browse
            // dialog.
            return null;
        }

        /// <summary>
        /// Returns a value indicating whether the specified site is valid.
        /// </summary>
        /// <param name="sharePointSite">The SharePoint site containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <returns></returns>
        private bool IsValidSharePointSite(K2Field sharePointSite, bool isRequired, CredentialCache credentialCache, string webTemplate)
        {
            // These locals hide the fields of the same name, so this check never changes
            // ErrorMessage or ExceptionMessage.
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            if (sharePointSite.Parts.Count > 0)
            {
                // k2 text field must be populated and not empty
                if (sharePointSite.Parts[0].DesignTimeValue.Length != 0)
                {
                    // k2 text field must be syntactically valid
                    if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
                    {
                        return false;
                    }

                    // k2 text field must be url valid
                    if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        return false;
                    }
                }
                else if (sharePointSite.Parts.Count == 0)
                {
                    return false;
                }

                // conditional online validation (if previous validation failed) if specified
                if (isRequired)
                {
                    // IsSite and IsWebTemplateType set ErrorMessage as a side effect, even though
                    // this method's own locals do not.
                    if (!IsSite(sharePointSite))
                    {
                        return false;
                    }

                    // The value "None", in any letter case, disables the web template match.
                    if (webTemplate.ToUpper() != "NONE")
                    {
                        if (!IsWebTemplateType(sharePointSite, webTemplate))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            // return no valid instance
            return false;
        }

        /// <summary>
        /// Checks the specified SharePoint Site instance and obtains (if valid) at least
        /// it's string instance to replace the reference specified.
        /// </summary>
        /// <param name="InternalSharePointSite">The SharePoint instance to be initialized.</param>
        /// <param name="sharePointSite">The source SharePoint window date instance.</param>
        /// <param name="designTimeSharePointSite">source design time SharePoint site.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">Specifies the state of the new SharePoint site</param>
        /// <returns>True/False (instance or null)</returns>
        private bool InitializeInternalSharePointSite(ref K2Field InternalSharePointSite, K2Field sharePointSite, K2Field designTimeSharePointSite, bool isRequired, CredentialCache credentialCache, out bool readOnly, string webTemplate)
        {
            K2Field InternalSiteValidationResult;

            InternalSiteValidationResult = GetInternalSharePointSite(sharePointSite, designTimeSharePointSite, isRequired, credentialCache, out readOnly, webTemplate);
            if (InternalSiteValidationResult == null)
            {
                // On failure the internal field is the same object as the design-time field, so
                // the dialog result written into it lands in the caller's field.
                InternalSharePointSite = designTimeSharePointSite;
                // Seeds an empty design-time field with the typed text so the dialog opens showing
                // what the designer entered.
                RueseFieldInput(sharePointSite, InternalSharePointSite);
                readOnly = false;
                return false;
            }
            else
            {
                // A read-only result means the source text box value was valid and must be shown
                // but not changed.
                if (readOnly)
                {
                    InternalSharePointSite = sharePointSite;
                }
                else if (!readOnly)
                {
                    InternalSharePointSite = designTimeSharePointSite;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the SharePoint site according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointSite">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design time field to eventually copy data into.</param>
        /// <returns></returns>
        public K2Field GetSharePointSite(K2TextBox sharePointSite, K2Field designTimeSharePointSite)
        {
            return GetSharePointSite(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), designTimeSharePointSite);
        }

        /// <summary>
        /// Gets the SharePoint site according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointSite">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design time field to eventually copy data into.</param>
        /// <returns></returns>
        public K2Field GetSharePointSite(K2Field sharePointSite, K2Field designTimeSharePointSite)
        {
            // A non-empty design-time value takes precedence over the text box value.
            if (designTimeSharePointSite.Parts.Count > 0)
            {
                return designTimeSharePointSite;
            }
            else
            {
                return sharePointSite;
            }
        }

        /// <summary>
        /// Gets the SharePoint site according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointSite">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design time field to eventually copy data into.</param>
        /// <param name="readOnly">Retuns a value indicating whether the specified SharePoint site field can be modified.</param>
        /// <returns></returns>
        public K2Field GetSharePointSite(K2Field sharePointSite, K2Field designTimeSharePointSite, out bool readOnly)
        {
            // The design-time field is editable. A fallback to the text box value is marked
            // read-only so the dialog will not overwrite the source.
            readOnly = false;
            if (designTimeSharePointSite.Parts.Count > 0)
            {
                readOnly = false;
                return designTimeSharePointSite;
            }
            else
            {
                readOnly = true;
                return sharePointSite;
            }
        }

        /// <summary>
        /// Evaluates the design time lists for valid design time data -
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="browserType"></param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointList(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, bool isRequired, BrowserType browserType)
        {
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointList))
            {
                _errorMessage = SPSharedResources.errorEmptyList;
                _exceptionMessage = string.Empty;
                return ModalWindowButtonTypes.No;
            }

            return EvaluateDesignTimeSharePointList(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, isRequired, browserType);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation.</param>
        /// <param name="browserType"></param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointList(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, bool isRequired, BrowserType browserType)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;
            bool cancelClearField = CanClearSharePointListForCancel(isRequired, designTimeSharePointSite, designTimeSharePointList);
            // A list field whose first design-time part equals this fixed marker value skips list
            // checks. The site is still resolved, because the list browser needs it.
            if (designTimeSharePointList.Parts.Count != 0 && (designTimeSharePointList.Parts)[0].DesignTimeValue == "{12C29B8E-ABCD-4043-B7F7-7044DCD93B25}")
            {
                _bReadOnlySharePointSite = false;
                _internalSharePointSite = null;
                // The return value is ignored here. The site field is resolved only to feed the
                // dialog, even if it is invalid.
                InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None");
                buttonPressed = QuerySharePointList(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref designTimeSharePointList, false, browserType, _credentialCache);
                if (buttonPressed == ModalWindowButtonTypes.OK && !_bReadOnlySharePointSite)
                {
                    designTimeSharePointSite.Parts.Clear();
                    designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                }
            }
            else
            {
                // k2 text field may not be empty
                if (sharePointList.Parts.Count == 0)
                {
                    _errorMessage = SPSharedResources.errorEmptyList;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                    // k2 text field may not be empty; and contain the design time GUID as a value.
                else if (IsValueTypePartField(sharePointList) && (sharePointList.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    _errorMessage = SPSharedResources.errorEmptyList;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                    // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointList) && EvaluateSharePointListExpression((sharePointList.Parts)[0].DesignTimeValue))
                {
                    _errorMessage = SPSharedResources.errorInvalidList;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                // all conditions have been evaluated 
                if (MustQuery)
                {
                    if (isRequired)
                    {
                        // reset and get internal SharePoint site for all of the K2 fields
                        _bReadOnlySharePointSite = false;
                        _internalSharePointSite = null;
                        // The site outcome is not checked, so the list dialog can open with an
                        // unresolved site for the designer to correct.
                        InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None");

                        // reset and get internal SharePoint list for all of the K2 fields
                        _bReadOnlySharePointList = false;
                        _internalSharePointList = null;
                        // The list is validated against the resolved internal site, not the raw
                        // text box, so a valid design-time site is used when the typed one is not.
                        if (!InitializeInternalSharePointList(ref _internalSharePointList, _internalSharePointSite, sharePointList, designTimeSharePointList, isRequired, _credentialCache, out _bReadOnlySharePointList))
                        {
                            buttonPressed = QuerySharePointList(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref _internalSharePointList, _bReadOnlySharePointList, browserType, _credentialCache);

                            // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                            if (buttonPressed == ModalWindowButtonTypes.OK)
                            {
                                if (!_bReadOnlySharePointSite)
                                {
                                    designTimeSharePointSite.Parts.Clear();
                                    designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                                }

                                // list field was not read-only
                                if (!_bReadOnlySharePointList)
                                {
                                    designTimeSharePointList.Parts.Clear();
                                    designTimeSharePointList.Parts.AddRange(_internalSharePointList.Parts.ToArray());
                                }
                            }

                            // dialog was cancel and site field was not read-only
                            if (buttonPressed == ModalWindowButtonTypes.Cancel)
                            {
                                // Site and list are cleared together, and only when both were
                                // empty before the call.
                                if (cancelClearField)
                                {
                                    designTimeSharePointSite.Parts.Clear();
                                    designTimeSharePointList.Parts.Clear();
                                }

                                _errorMessage = SPSharedResources.errorInvalidList;
                                _exceptionMessage = string.Empty;
                            }
                        }

                        // internal K2 fields are valid and therefore return to caller true
                    }
                    else
                    {
                        // isRequired false and data not empty therefore check design time data
                        if (!string.IsNullOrEmpty(sharePointList.Parts[0].DesignTimeValue))
                        {
                            // k2 text field must be syntactically valid
                            if (IsValueTypePartField(sharePointList) && EvaluateSharePointListExpression((sharePointList.Parts)[0].DesignTimeValue))
                            {
                                _errorMessage = SPSharedResources.errorInvalidList;
                                _exceptionMessage = string.Empty;
                                return ModalWindowButtonTypes.No;
                            }
                        }
                        else if (sharePointList.Parts.Count == 0)
                        {
                            // isRequired false and data empty is allowed
                            return ModalWindowButtonTypes.No;
                        }

                        // k2 fields have been validated and therefore return to caller true
                    }
                }
                else
                {
                    // must return to caller false immediately since an error condition has occurred
                    return ModalWindowButtonTypes.No;
                }
            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Evaluates the design time lists for valid design time data -
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="browserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointList(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, bool isRequired, BrowserType browserType, out List<SharePointEvaluationError> errorCollection)
        {
            // This overload reports every empty field at once in errorCollection instead of
            // stopping at the first one.
            errorCollection = new List<SharePointEvaluationError>();

            bool evaluateFailure = false;

            if (StandardValidation.IsEmpty(sharePointSite))
            {
                SharePointEvaluationError error = new SharePointEvaluationError();
                error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                error.ErrorMessage = SPSharedResources.errorEmptySiteURL;
                errorCollection.Add(error);
                evaluateFailure = true;
            }

            if (StandardValidation.IsEmpty(sharePointList))
            {
                SharePointEvaluationError sharePointListError = new SharePointEvaluationError();
                sharePointListError.SharePointErrorType = eSharePointErrorType.SharePointList;
                sharePointListError.ErrorMessage = SPSharedResources.errorEmptyList;
                errorCollection.Add(sharePointListError);
                evaluateFailure = true;
            }

            // Returns before any conversion, because GetK2TextBoxField would copy empty parts and
            // later steps read Parts[0].
            if (evaluateFailure)
                return ModalWindowButtonTypes.No;

            return EvaluateDesignTimeSharePointList(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, isRequired, browserType, out errorCollection);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation.</param>
        /// <param name="browserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointList(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, bool isRequired, BrowserType browserType, out List<SharePointEvaluationError> errorCollection)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;

            // These locals hide the fields, so this overload reports problems only through
            // errorCollection. ErrorMessage keeps whatever an earlier call left.
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            bool cancelClearField = CanClearSharePointListForCancel(isRequired, designTimeSharePointSite, designTimeSharePointList);
            errorCollection = new List<SharePointEvaluationError>();

            // if site part is a guid, bypass all evaluation and open browser in read only mode
            _bReadOnlySharePointSite = false;
            _internalSharePointSite = null;
            if (designTimeSharePointSite.Parts.Count != 0 && (designTimeSharePointSite.Parts)[0].DesignTimeValue == "{F80D552A-515D-40de-87EE-3A3BC7087BF0}")
            {
                _internalSharePointSite = designTimeSharePointSite;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty; and contain the design time GUID as a value.
                if (IsValueTypePartField(sharePointSite) && (sharePointSite.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorEmptySiteURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorInvalidURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be url valid
                else if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorInvalidURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // The online check runs even after a syntax error was recorded, and its result
                // replaces MustQuery. A failed online check therefore reopens the dialog, while
                // the error list still holds the syntax error.
                if (isRequired)
                {
                    // reset and get internal SharePoint site for all of the K2 fields
                    if (!InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None"))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // if list part is a guid, bypass all evaluation and open browser in read only mode.
            _bReadOnlySharePointList = false;
            _internalSharePointList = null;
            if (designTimeSharePointList.Parts.Count != 0 && (designTimeSharePointList.Parts)[0].DesignTimeValue == "{12C29B8E-ABCD-4043-B7F7-7044DCD93B25}")
            {
                _internalSharePointList = designTimeSharePointList;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty
                if (IsValueTypePartField(sharePointList) && (sharePointList.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointList;
                    error.ErrorMessage = SPSharedResources.errorEmptyList;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointList) && EvaluateSharePointListExpression((sharePointList.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointList;
                    error.ErrorMessage = SPSharedResources.errorInvalidList;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                if (isRequired)
                {
                    // reset and get internal SharePoint list for all of the K2 fields
                    if (!InitializeInternalSharePointList(ref _internalSharePointList, _internalSharePointSite, sharePointList, designTimeSharePointList, isRequired, _credentialCache, out _bReadOnlySharePointList))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // all conditions have been evaluated 
            if (MustQuery)
            {
                if (isRequired)
                {
                    // The dialog's own error collection replaces the one built above, so offline
                    // errors gathered earlier are dropped once the dialog runs.
                    buttonPressed = QuerySharePointList(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref _internalSharePointList, _bReadOnlySharePointList, browserType, _credentialCache, out errorCollection);

                    // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                    if (buttonPressed == ModalWindowButtonTypes.OK)
                    {
                        if (!_bReadOnlySharePointSite)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                        }

                        // list field was not read-only
                        if (!_bReadOnlySharePointList)
                        {
                            designTimeSharePointList.Parts.Clear();
                            designTimeSharePointList.Parts.AddRange(_internalSharePointList.Parts.ToArray());
                        }
                    }

                    // dialog was cancel and site field was not read-only
                    if (buttonPressed == ModalWindowButtonTypes.Cancel)
                    {
                        if (cancelClearField)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointList.Parts.Clear();
                        }
                    }
                }
            }
            else if (errorCollection.Count != 0)
            {
                // must return to caller false immediately since an error condition has occurred
                return ModalWindowButtonTypes.No;
            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Returns a list instance that is a valid representation of the
        /// specified s List and the containing field.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint site containing it's values.</param>
        /// <param name="sharePointList">The external SharePoint list containing it's values.</param>
        /// <param name="designTimeSharePointList">The internal SharePoint list containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">The state of the new K2 List field</param>
        /// <returns></returns>
        private K2Field GetInternalSharePointList(K2Field sharePointSite, K2Field sharePointList, K2Field designTimeSharePointList, bool isRequired, CredentialCache credentialCache, out bool readOnly)
        {
            readOnly = false;

            // The source list is checked against the given site first. A valid source empties the
            // design-time copy and is used read-only.
            if (IsValidSharePointList(sharePointSite, sharePointList, isRequired, credentialCache))
            {
                readOnly = true;
                designTimeSharePointList.Parts.Clear();
                return sharePointList;
            }
            else if (IsValidSharePointList(sharePointSite, designTimeSharePointList, isRequired, credentialCache))
            {
                readOnly = false;
                return designTimeSharePointList;
            }

            return null;
        }

        /// <summary>
        /// Returns a value indicating whether the specified SharePoint List is valid for read-only
        /// data.
        /// </summary>
        /// <param name="sharePointSite">The SharePoint site containing it's values used to validate the list.</param>
        /// <param name="sharePointList">The SharePoint list containing it's values used for validation.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <returns></returns>
        private bool IsValidSharePointList(K2Field sharePointSite, K2Field sharePointList, bool isRequired, CredentialCache credentialCache)
        {
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            if (sharePointList.Parts.Count > 0)
            {
                // k2 text field must be populated and not empty
                if (sharePointList.Parts[0].DesignTimeValue.Length != 0)
                {
                    // k2 text field must be syntactically valid
                    if (IsValueTypePartField(sharePointList) && EvaluateSharePointListExpression((sharePointList.Parts)[0].DesignTimeValue))
                    {
                        return false;
                    }
                }
                else if (sharePointList.Parts.Count == 0)
                {
                    return false;
                }

                // conditional online validation (if previous validation failed) if specified
                if (isRequired)
                {
                    // The online check needs a site URL in the first part of the site field.
                    if (!IsList(sharePointSite, sharePointList))
                    {
                        return false;
                    }
                }

                return true;
            }

            // return no valid instance
            return false;
        }

        /// <summary>
        /// Checks the specified  SharePoint List instance and obtains (if valid) at least
        /// it's string instance to replace the reference specified.
        /// </summary>
        /// <param name="InternalSharePointList">The K2 site instance to be initialized.</param>
        /// <param name="sharePointSite">The source K2 site window date instance.</param>
        /// <param name="sharePointList">The source K2 List window date instance.</param>
        /// <param name="designTimeSharePointList">Source design time K2 list.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">The state of the new K2 List field</param>
        /// <returns>True/False (instance or null)</returns>
        private bool InitializeInternalSharePointList(ref K2Field InternalSharePointList, K2Field sharePointSite, K2Field sharePointList, K2Field designTimeSharePointList, bool isRequired, CredentialCache credentialCache, out bool readOnly)
        {
            K2Field InternalListValidationResult;

            InternalListValidationResult = GetInternalSharePointList(sharePointSite, sharePointList, designTimeSharePointList, isRequired, credentialCache, out readOnly);
            if (InternalListValidationResult == null)
            {
                // On failure the internal list is the same object as the design-time list, so
                // dialog edits apply to the caller's field.
                InternalSharePointList = designTimeSharePointList;
                RueseFieldInput(sharePointList, InternalSharePointList);
                readOnly = false;
                return false;
            }
            else
            {
                if (readOnly)
                {
                    InternalSharePointList = sharePointList;
                }
                else if (!readOnly)
                {
                    InternalSharePointList = designTimeSharePointList;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the list site according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointList">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design time field to eventually copy data into.</param>
        /// <returns></returns>
        public K2Field GetSharePointList(K2TextBox sharePointList, K2Field designTimeSharePointList)
        {
            return GetSharePointList(GetK2TextBoxField(sharePointList, designTimeSharePointList), designTimeSharePointList);
        }

        /// <summary>
        /// Gets the SharePoint site according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointList">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design time field to eventually copy data into.</param>
        /// <returns></returns>
        public K2Field GetSharePointList(K2Field sharePointList, K2Field designTimeSharePointList)
        {
            // A stored design-time list wins over the text box value.
            if (designTimeSharePointList.Parts.Count > 0)
            {
                return designTimeSharePointList;
            }
            else
            {
                return sharePointList;
            }
        }

        /// <summary>
        /// Gets the SharePoint site according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointList">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design time field to eventually copy data into.</param>
        /// <param name="readOnly">Retuns a value indicating whether the specified SharePoint list field can be modified.</param>
        /// <returns></returns>
        public K2Field GetSharePointList(K2Field sharePointList, K2Field designTimeSharePointList, out bool readOnly)
        {
            // Returns an editable design-time value when present. Otherwise the source is returned
            // read-only.
            readOnly = false;
            if (designTimeSharePointList.Parts.Count > 0)
            {
                readOnly = false;
                return designTimeSharePointList;
            }
            else
            {
                readOnly = true;
                return sharePointList;
            }
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
        /// <param name="browserType"></param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType)
        {
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointContentType))
            {
                _errorMessage = SPSharedResources.errorEmptyContentType;
                _exceptionMessage = string.Empty;
                return ModalWindowButtonTypes.No;
            }

            return EvaluateDesignTimeSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, isRequired, isContentTypeRequired, browserType);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
        /// <param name="browserType"></param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType)
        {
            return EvaluateDesignTimeSharePointContentType(sharePointSite, ref designTimeSharePointSite, sharePointList, ref designTimeSharePointList, sharePointContentType, ref designTimeSharePointContentType, isRequired, isContentTypeRequired, browserType, BrowserType.ContentTypes);
        }

            /// <summary>
            /// Evaluates the specified fields for valid design time data
            /// returns false if source fields are invalid.
            /// </summary>
            /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
            /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
            /// <param name="sharePointList">The external SharePoint List of the source field</param>
            /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
            /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
            /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
            /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
            /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
            /// <param name="browserType"></param>
            /// <param name="contentTypeBrowserType"></param>
            /// <returns>ModalWindowButtonTypes</returns>
            public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;
            bool cancelClearField = CanClearSharePointContentTypeForCancel(isRequired, designTimeSharePointSite, designTimeSharePointList, designTimeSharePointContentType);
            // A content type field whose first design-time part equals this fixed marker value
            // goes straight to the content type browser after site and list are resolved.
            if (designTimeSharePointContentType.Parts.Count != 0 && (designTimeSharePointContentType.Parts)[0].DesignTimeValue == "{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}")
            {
                _bReadOnlySharePointSite = false;
                _internalSharePointSite = null;
                InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None");

                _bReadOnlySharePointList = false;
                _internalSharePointList = null;
                // Passes the resolved internal site, so the list is checked against the site that
                // will be shown in the dialog.
                InitializeInternalSharePointList(ref _internalSharePointList, _internalSharePointSite, sharePointList, designTimeSharePointList, isRequired, _credentialCache, out _bReadOnlySharePointList);
                
                // The content type is passed editable, and the result goes directly into the
                // caller's design-time field by reference.
                buttonPressed = QuerySharePointContentType(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref _internalSharePointList, 
                    _bReadOnlySharePointList, ref designTimeSharePointContentType, 
                    false, isContentTypeRequired, browserType, _credentialCache);
                if (buttonPressed == ModalWindowButtonTypes.OK)
                {
                    if (!_bReadOnlySharePointSite)
                    {
                        designTimeSharePointSite.Parts.Clear();
                        designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                    }

                    // list field was not read-only
                    if (!_bReadOnlySharePointList)
                    {
                        designTimeSharePointList.Parts.Clear();
                        designTimeSharePointList.Parts.AddRange(_internalSharePointList.Parts.ToArray());
                    }
                }
            }
            else
            {
                // k2 text field may not be empty
                if (sharePointContentType.Parts.Count == 0)
                {
                    _errorMessage = SPSharedResources.errorEmptyContentType;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                    // k2 text field may not be empty; and contain the design time GUID as a value.
                else if (IsValueTypePartField(sharePointContentType) && (sharePointContentType.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    _errorMessage = SPSharedResources.errorEmptyContentType;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                    // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                {
                    _errorMessage = SPSharedResources.errorInvalidContentType;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                // all conditions have been evaluated 
                if (MustQuery)
                {
                    if (isRequired)
                    {
                        // reset and get internal SharePoint site for all of the K2 fields
                        _bReadOnlySharePointSite = false;
                        _internalSharePointSite = null;
                        InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None");

                        // reset and get internal SharePoint list for all of the K2 fields
                        _bReadOnlySharePointList = false;
                        _internalSharePointList = null;
                        InitializeInternalSharePointList(ref _internalSharePointList, _internalSharePointSite, sharePointList, designTimeSharePointList, isRequired, _credentialCache, out _bReadOnlySharePointList);

                        // reset and get internal SharePoint contenttype for all of the K2 fields
                        _bReadOnlySharePointContentType = false;
                        _internalSharePointContentType = null;
                        // The content type is validated against the internal site and list, which
                        // may come from the design-time fields rather than the text boxes.
                        if (!InitializeInternalSharePointContentType(ref _internalSharePointContentType, _internalSharePointSite, _internalSharePointList, sharePointContentType, designTimeSharePointContentType, isRequired, _credentialCache, out _bReadOnlySharePointContentType))
                        {
                            buttonPressed = QuerySharePointContentType(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref _internalSharePointList, _bReadOnlySharePointList, ref _internalSharePointContentType, _bReadOnlySharePointContentType, isContentTypeRequired, browserType, contentTypeBrowserType, _credentialCache);

                            // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                            if (buttonPressed == ModalWindowButtonTypes.OK)
                            {
                                if (!_bReadOnlySharePointSite)
                                {
                                    designTimeSharePointSite.Parts.Clear();
                                    designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                                }

                                // list field was not read-only
                                if (!_bReadOnlySharePointList)
                                {
                                    designTimeSharePointList.Parts.Clear();
                                    designTimeSharePointList.Parts.AddRange(_internalSharePointList.Parts.ToArray());
                                }

                                // content type field was not read-only
                                if (!_bReadOnlySharePointContentType)
                                {
                                    designTimeSharePointContentType.Parts.Clear();
                                    designTimeSharePointContentType.Parts.AddRange(_internalSharePointContentType.Parts.ToArray());
                                }
                            }

                            // dialog was cancel and site field was not read-only
                            if (buttonPressed == ModalWindowButtonTypes.Cancel)
                            {
                                // All three fields are cleared together, and only when all three
                                // were empty before the call.
                                if (cancelClearField)
                                {
                                    designTimeSharePointSite.Parts.Clear();
                                    designTimeSharePointList.Parts.Clear();
                                    designTimeSharePointContentType.Parts.Clear();
                                }


                                _errorMessage = SPSharedResources.errorInvalidContentType;
                                _exceptionMessage = string.Empty;
                            }
                        }

                        // internal K2 fields are valid and therefore return to caller true
                    }
                    else
                    {
                        // isRequired false and data not empty therefore check design time data

                        if (!string.IsNullOrEmpty(sharePointContentType.Parts[0].DesignTimeValue))
                        {
                            // k2 text field must be syntactically valid
                            if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                            {
                                _errorMessage = SPSharedResources.errorInvalidContentType;
                                _exceptionMessage = string.Empty;
                                return ModalWindowButtonTypes.No;
                            }
                        }
                        else if (sharePointContentType.Parts.Count == 0)
                        {
                            // isRequired false and data empty is allowed
                            return ModalWindowButtonTypes.No;
                        }

                        // k2 fields have been validated and therefore return to caller true
                    }
                }
                else
                {
                    // must return to caller false immediately since an error condition has occurred
                    return ModalWindowButtonTypes.No;
                }

            }


            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
        /// <param name="browserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType, out List<SharePointEvaluationError> errorCollection)
        {
            return EvaluateDesignTimeSharePointContentType(sharePointSite, ref designTimeSharePointSite, sharePointList, ref designTimeSharePointList, sharePointContentType, ref designTimeSharePointContentType, isRequired, isContentTypeRequired, browserType, BrowserType.ContentTypes, out errorCollection);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
        /// <param name="browserType"></param>
        /// <param name="contentTypeBrowserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType, out List<SharePointEvaluationError> errorCollection)
        {
            // Each empty text box adds its own entry, so the caller can flag every missing field
            // at once.
            errorCollection = new List<SharePointEvaluationError>();

            bool evaluateFailure = false;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                SharePointEvaluationError error = new SharePointEvaluationError();
                error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                error.ErrorMessage = SPSharedResources.errorEmptySiteURL;
                errorCollection.Add(error);
                evaluateFailure = true;
            }

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointList))
            {
                SharePointEvaluationError error = new SharePointEvaluationError();
                error.SharePointErrorType = eSharePointErrorType.SharePointList;
                // The list entry uses the list item message, not the list message used by the
                // two-field overload.
                error.ErrorMessage = SPSharedResources.errorEmptyListItem;
                errorCollection.Add(error);
                evaluateFailure = true;
            }

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointContentType))
            {
                SharePointEvaluationError error = new SharePointEvaluationError();
                error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                error.ErrorMessage = SPSharedResources.errorEmptyContentType;
                errorCollection.Add(error);
                evaluateFailure = true;
            }

            if (evaluateFailure)
                return ModalWindowButtonTypes.No;

            return EvaluateDesignTimeSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, isRequired, isContentTypeRequired, browserType, contentTypeBrowserType, out errorCollection);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
        /// <param name="browserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType, out List<SharePointEvaluationError> errorCollection)
        {
            return EvaluateDesignTimeSharePointContentType(sharePointSite, ref designTimeSharePointSite, sharePointList, ref designTimeSharePointList, sharePointContentType, ref designTimeSharePointContentType, isRequired, isContentTypeRequired, browserType, BrowserType.ContentTypes, out errorCollection);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointList">The external SharePoint List of the source field</param>
        /// <param name="designTimeSharePointList">The internal SharePoint List of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="isContentTypeRequired">Specifies whether data is required and therefore undergo deep on-line validation of content types only</param>
        /// <param name="browserType"></param>
        /// <param name="contentTypeBrowserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType, out List<SharePointEvaluationError> errorCollection)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;

            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            // Captured before the sections below, which may clear the design-time fields.
            bool cancelClearField = CanClearSharePointContentTypeForCancel(isRequired, designTimeSharePointSite, designTimeSharePointList, designTimeSharePointContentType);
            errorCollection = new List<SharePointEvaluationError>();

            // if site part is a guid, bypass all evaluation and open browser in read only mode
            _bReadOnlySharePointSite = false;
            _internalSharePointSite = null;
            if (designTimeSharePointSite.Parts.Count != 0 && (designTimeSharePointSite.Parts)[0].DesignTimeValue == "{F80D552A-515D-40de-87EE-3A3BC7087BF0}")
            {
                _internalSharePointSite = designTimeSharePointSite;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty; and contain the design time GUID as a value.
                if (IsValueTypePartField(sharePointSite) && (sharePointSite.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorEmptySiteURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorInvalidURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be url valid
                else if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorInvalidURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                if (isRequired)
                {
                    // reset and get internal SharePoint site for all of the K2 fields
                    if (!InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None"))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // if list part is a guid, bypass all evaluation and open browser in read only mode.
            _bReadOnlySharePointList = false;
            _internalSharePointList = null;
            if (designTimeSharePointList.Parts.Count != 0 && (designTimeSharePointList.Parts)[0].DesignTimeValue == "{12C29B8E-ABCD-4043-B7F7-7044DCD93B25}")
            {
                _internalSharePointList = designTimeSharePointList;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty
                if (IsValueTypePartField(sharePointList) && (sharePointList.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointList;
                    error.ErrorMessage = SPSharedResources.errorEmptyList;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointList) && EvaluateSharePointListExpression((sharePointList.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointList;
                    error.ErrorMessage = SPSharedResources.errorInvalidList;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                if (isRequired)
                {
                    // reset and get internal SharePoint list for all of the K2 fields
                    if (!InitializeInternalSharePointList(ref _internalSharePointList, _internalSharePointSite, sharePointList, designTimeSharePointList, isRequired, _credentialCache, out _bReadOnlySharePointList))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // if contenttype part is a guid, bypass all evaluation and open browser in read only mode.
            _bReadOnlySharePointContentType = false;
            _internalSharePointContentType = null;
            // Same marker rule as for site and list: matching content types bypass offline checks
            // and open the browser.
            if (designTimeSharePointContentType.Parts.Count != 0 && (designTimeSharePointContentType.Parts)[0].DesignTimeValue == "{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}")
            {
                _internalSharePointContentType = designTimeSharePointContentType;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty
                if (IsValueTypePartField(sharePointContentType) && (sharePointContentType.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                    error.ErrorMessage = SPSharedResources.errorEmptyContentType;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                    error.ErrorMessage = SPSharedResources.errorInvalidContentType;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                if (isRequired)
                {
                    // reset and get internal SharePoint contenttype for all of the K2 fields
                    if (!InitializeInternalSharePointContentType(ref _internalSharePointContentType, _internalSharePointSite, _internalSharePointList, sharePointContentType, designTimeSharePointContentType, isRequired, _credentialCache, out _bReadOnlySharePointContentType))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // all conditions have been evaluated 
            if (MustQuery)
            {
                if (isRequired)
                {
                    // The dialog's error collection replaces the one built above.
                    buttonPressed = QuerySharePointContentType(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, 
                        ref _internalSharePointList, _bReadOnlySharePointList, ref _internalSharePointContentType, _bReadOnlySharePointContentType, 
                        isContentTypeRequired, browserType, _credentialCache, contentTypeBrowserType, out errorCollection);

                    // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                    if (buttonPressed == ModalWindowButtonTypes.OK)
                    {

                        if (!_bReadOnlySharePointSite)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                        }

                        // list field was not read-only
                        if (!_bReadOnlySharePointList)
                        {
                            designTimeSharePointList.Parts.Clear();
                            designTimeSharePointList.Parts.AddRange(_internalSharePointList.Parts.ToArray());
                        }

                        // content type field was not read-only
                        if (!_bReadOnlySharePointContentType)
                        {
                            designTimeSharePointContentType.Parts.Clear();
                            designTimeSharePointContentType.Parts.AddRange(_internalSharePointContentType.Parts.ToArray());
                        }
                    }

                    // dialog was cancel and site field was not read-only
                    if (buttonPressed == ModalWindowButtonTypes.Cancel)
                    {
                        if (cancelClearField)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointList.Parts.Clear();
                            designTimeSharePointContentType.Parts.Clear();
                        }
                    }
                }
            }
            else if (errorCollection.Count != 0)
            {
                // must return to caller false immediately since an error condition has occurred
                return ModalWindowButtonTypes.No;
            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="browserType"></param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, BrowserType browserType)
        {
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointContentType))
            {
                _errorMessage = SPSharedResources.errorEmptyContentType;
                _exceptionMessage = string.Empty;
                return ModalWindowButtonTypes.No;
            }

            return EvaluateDesignTimeSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, isRequired, browserType );
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="browserType"></param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, BrowserType browserType)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;
            bool cancelClearField = CanClearSharePointContentTypeForCancel(isRequired, designTimeSharePointSite, designTimeSharePointContentType);
            // Two-field variant: the content type is checked against the site alone, with no list
            // involved.
            if (designTimeSharePointContentType.Parts.Count != 0 && (designTimeSharePointContentType.Parts)[0].DesignTimeValue == "{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}")
            {
                _bReadOnlySharePointSite = false;
                _internalSharePointSite = null;
                InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None");
                // The content type is passed editable and by reference, so a confirmed choice
                // updates the caller's field directly.
                buttonPressed = QuerySharePointContentType(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref designTimeSharePointContentType, false, browserType, _credentialCache);
                if (buttonPressed == ModalWindowButtonTypes.OK && !_bReadOnlySharePointSite)
                {
                    designTimeSharePointSite.Parts.Clear();
                    designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                }
            }
            else
            {
                // k2 text field may not be empty
                if (sharePointContentType.Parts.Count == 0)
                {
                    _errorMessage = SPSharedResources.errorEmptyContentType;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                    // k2 text field may not be empty; and contain the design time GUID as a value.
                else if (IsValueTypePartField(sharePointContentType) && (sharePointContentType.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    _errorMessage = SPSharedResources.errorEmptyContentType;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                    // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                {
                    _errorMessage = SPSharedResources.errorInvalidContentType;
                    _exceptionMessage = string.Empty;
                    MustQuery = false;
                }

                // all conditions have been evaluated 
                if (MustQuery)
                {
                    if (isRequired)
                    {
                        // reset and get internal SharePoint site for all of the K2 fields
                        _bReadOnlySharePointSite = false;
                        _internalSharePointSite = null;
                        InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None");
                        
                        // reset and get internal SharePoint contenttype for all of the K2 fields
                        _bReadOnlySharePointContentType = false;
                        _internalSharePointContentType = null;

                        // On failure the dialog opens with the resolved site and whatever content
                        // type text was entered.
                        if (!InitializeInternalSharePointContentType(ref _internalSharePointContentType, _internalSharePointSite, sharePointContentType, designTimeSharePointContentType, isRequired, _credentialCache, out _bReadOnlySharePointContentType))
                        {
                            buttonPressed = QuerySharePointContentType(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref _internalSharePointContentType, _bReadOnlySharePointContentType, browserType, _credentialCache);

                            // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                            if (buttonPressed == ModalWindowButtonTypes.OK)
                            {
                                if (!_bReadOnlySharePointSite)
                                {
                                    designTimeSharePointSite.Parts.Clear();
                                    designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                                }

                                // content type field was not read-only
                                if (!_bReadOnlySharePointContentType)
                                {
                                    designTimeSharePointContentType.Parts.Clear();
                                    designTimeSharePointContentType.Parts.AddRange(_internalSharePointContentType.Parts.ToArray());
                                }
                            }

                            // dialog was cancel and site field was not read-only
                            if (buttonPressed == ModalWindowButtonTypes.Cancel)
                            {
                                if (cancelClearField)
                                {
                                    designTimeSharePointSite.Parts.Clear();
                                    designTimeSharePointContentType.Parts.Clear();
                                }

                                _errorMessage = SPSharedResources.errorInvalidContentType;
                                _exceptionMessage = string.Empty;
                            }
                        }

                        // internal K2 fields are valid and therefore return to caller true
                    }
                    else
                    {
                        // isRequired false and data not empty therefore check design time data

                        if (!string.IsNullOrEmpty(sharePointContentType.Parts[0].DesignTimeValue))
                        {
                            // k2 text field must be syntactically valid
                            if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                            {
                                _errorMessage = SPSharedResources.errorInvalidContentType;
                                _exceptionMessage = string.Empty;
                                return ModalWindowButtonTypes.No;
                            }
                        }
                        else if (sharePointContentType.Parts.Count == 0)
                        {
                            // isRequired false and data empty is allowed
                            return ModalWindowButtonTypes.No;
                        }

                        // k2 fields have been validated and therefore return to caller true
                    }
                }
                else
                {
                    // must return to caller false immediately since an error condition has occurred
                    return ModalWindowButtonTypes.No;
                }

            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }


        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="browserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, BrowserType browserType, out List<SharePointEvaluationError> errorCollection)
        {
            errorCollection = new List<SharePointEvaluationError>();

            bool evaluateFailure = false;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                SharePointEvaluationError error = new SharePointEvaluationError();
                error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                error.ErrorMessage = SPSharedResources.errorEmptySiteURL;
                errorCollection.Add(error);
                evaluateFailure = true;
            }

            // k2 text box data may not be empty
            if (StandardValidation.IsEmpty(sharePointContentType))
            {
                SharePointEvaluationError error = new SharePointEvaluationError();
                error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                error.ErrorMessage = SPSharedResources.errorEmptyContentType;
                errorCollection.Add(error);
                evaluateFailure = true;
            }

            if (evaluateFailure)
                return ModalWindowButtonTypes.No;

            return EvaluateDesignTimeSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, isRequired, browserType, out errorCollection);
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint Site of the source field</param>
        /// <param name="designTimeSharePointSite">The internal SharePoint Site of the source field</param>
        /// <param name="sharePointContentType">The external SharePoint ContentType of the source field</param>
        /// <param name="designTimeSharePointContentType">The internal SharePoint ContentType of the source field</param>
        /// <param name="isRequired">Specifies whether data is required and therefore undergo deep on-line validation</param>
        /// <param name="browserType"></param>
        /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        /// <returns>ModalWindowButtonTypes</returns>
        public ModalWindowButtonTypes EvaluateDesignTimeSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isRequired, BrowserType browserType, out List<SharePointEvaluationError> errorCollection)
        {
            ModalWindowButtonTypes buttonPressed = ModalWindowButtonTypes.OK;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            MustQuery = true;

            // This overload does not reset ErrorMessage or ExceptionMessage. Results are reported
            // only through errorCollection.
            bool cancelClearField = CanClearSharePointContentTypeForCancel(isRequired, designTimeSharePointSite, designTimeSharePointContentType);
            errorCollection = new List<SharePointEvaluationError>();

            // if site part is a guid, bypass all evaluation and open browser in read only mode
            _bReadOnlySharePointSite = false;
            _internalSharePointSite = null;
            if (designTimeSharePointSite.Parts.Count != 0 && (designTimeSharePointSite.Parts)[0].DesignTimeValue == "{F80D552A-515D-40de-87EE-3A3BC7087BF0}")
            {
                _internalSharePointSite = designTimeSharePointSite;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty; and contain the design time GUID as a value.
                if (IsValueTypePartField(sharePointSite) && (sharePointSite.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorEmptySiteURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointSite) && EvaluateSharePointSiteExpression((sharePointSite.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorInvalidURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be url valid
                else if (IsValueTypePartField(sharePointSite) && !StandardValidation.IsUrl(sharePointSite.Parts[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                    error.ErrorMessage = SPSharedResources.errorInvalidURL;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                if (isRequired)
                {
                    // reset and get internal SharePoint site for all of the K2 fields
                    if (!InitializeInternalSharePointSite(ref _internalSharePointSite, sharePointSite, designTimeSharePointSite, isRequired, _credentialCache, out _bReadOnlySharePointSite, "None"))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // if contenttype part is a guid, bypass all evaluation and open browser in read only mode.
            _bReadOnlySharePointContentType = false;
            _internalSharePointContentType = null;
            if (designTimeSharePointContentType.Parts.Count != 0 && (designTimeSharePointContentType.Parts)[0].DesignTimeValue == "{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}")
            {
                _internalSharePointContentType = designTimeSharePointContentType;
                MustQuery = true;
            }
            else
            {
                // k2 text field may not be empty
                if (IsValueTypePartField(sharePointContentType) && (sharePointContentType.Parts)[0].DesignTimeValue.Trim().Length == 0)
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                    error.ErrorMessage = SPSharedResources.errorEmptyContentType;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                // k2 text field must be syntactically valid
                else if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                {
                    SharePointEvaluationError error = new SharePointEvaluationError();
                    error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                    error.ErrorMessage = SPSharedResources.errorInvalidContentType;
                    errorCollection.Add(error);
                    MustQuery = false;
                }

                if (isRequired)
                {
                    // reset and get internal SharePoint contenttype for all of the K2 fields
                    if (!InitializeInternalSharePointContentType(ref _internalSharePointContentType, _internalSharePointSite, sharePointContentType, designTimeSharePointContentType, isRequired, _credentialCache, out _bReadOnlySharePointContentType))
                    {
                        // re-evaluation required for source field to only have the text values concatenated.
                        MustQuery = true;
                    }
                    else
                    {
                        MustQuery = false;
                    }
                }
            }

            // all conditions have been evaluated 
            if (MustQuery)
            {
                if (isRequired)
                {
                    buttonPressed = QuerySharePointContentType(_wizardHost, _persistableObject, ref _internalSharePointSite, _bReadOnlySharePointSite, ref _internalSharePointContentType, 
                        _bReadOnlySharePointContentType, browserType, _credentialCache, out errorCollection);

                    // dialog was ok and K2 fields not read-only then update the design time K2 fields with the internal K2 fields
                    if (buttonPressed == ModalWindowButtonTypes.OK)
                    {
                        if (!_bReadOnlySharePointSite)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointSite.Parts.AddRange(_internalSharePointSite.Parts.ToArray());
                        }

                        // content type field was not read-only
                        if (!_bReadOnlySharePointContentType)
                        {
                            designTimeSharePointContentType.Parts.Clear();
                            designTimeSharePointContentType.Parts.AddRange(_internalSharePointContentType.Parts.ToArray());
                        }
                    }

                    // dialog was cancel and site field was not read-only
                    if (buttonPressed == ModalWindowButtonTypes.Cancel)
                    {
                        if (cancelClearField)
                        {
                            designTimeSharePointSite.Parts.Clear();
                            designTimeSharePointContentType.Parts.Clear();
                        }
                    }
                }
            }
            else if (errorCollection.Count != 0)
            {
                // must return to caller false immediately since an error condition has occurred
                return ModalWindowButtonTypes.No;
            }

            // return result of dialog OK/CANCEL 
            return buttonPressed;
        }

        /// <summary>
        /// Returns a content type instance that is a valid representation of the
        /// specified content type and the containing field.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint site containing it's values.</param>
        /// <param name="sharePointList">The external SharePoint list containing it's values.</param>
        /// <param name="sharePointContentType">The external content type containing it's values.</param>
        /// <param name="designTimeSharePointContentType">The internal content type containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">The state of the contenttype returned</param>
        /// <returns></returns>
        private K2Field GetInternalSharePointContentType(K2Field sharePointSite, K2Field sharePointList, K2Field sharePointContentType, K2Field designTimeSharePointContentType, bool isRequired, CredentialCache credentialCache, out bool readOnly)
        {
            // The source content type is tried first. Success empties the design-time copy, and
            // the source is then treated as read-only.
            readOnly = false;

            if (IsValidSharePointContentType(sharePointSite, sharePointList, sharePointContentType, isRequired, credentialCache))
            {
                readOnly = true;
                designTimeSharePointContentType.Parts.Clear();
                return sharePointContentType;
            }
            else if (IsValidSharePointContentType(sharePointSite, sharePointList, designTimeSharePointContentType, isRequired, credentialCache))
            {
                readOnly = false;
                return designTimeSharePointContentType;
            }

            // return no valid instance
            return null;
        }

        /// <summary>
        /// Returns a value indicating whether the specified content type is valid for read-only
        /// data.
        /// </summary>
        /// <param name="sharePointSite">The SharePoint site containing it's values used to validate the content type.</param>
        /// <param name="sharePointList">The SharePoint list containing it's values used for validation.</param>
        /// <param name="sharePointContentType">The SharePoint content type containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <returns></returns>
        private bool IsValidSharePointContentType(K2Field sharePointSite, K2Field sharePointList, K2Field sharePointContentType, bool isRequired, CredentialCache credentialCache)
        {
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            if (sharePointContentType.Parts.Count > 0)
            {
                // k2 text field must be populated and not empty
                if (sharePointContentType.Parts[0].DesignTimeValue.Length != 0)
                {
                    // k2 text field must be syntactically valid
                    if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                    {
                        return false;
                    }
                }
                else if (sharePointContentType.Parts.Count == 0)
                {
                    return false;
                }

                // conditional online validation (if previous validation failed) if specified
                if (isRequired)
                {
                    // The content type must exist in the list's own content type collection, not
                    // just on the site.
                    if (!IsContentType(sharePointSite, sharePointList, sharePointContentType))
                    {
                        return false;
                    }
                }

                return true;
            }

            // return no valid instance
            return false;
        }

        /// <summary>
        /// Checks the specified SharePoint content type instance and obtains (if valid) at least
        /// it's string instance to replace the reference specified.
        /// </summary>
        /// <param name="InternalSharePointContentType">The SharePoint content type instance to be initialized.</param>
        /// <param name="sharePointSite">The source site object.</param>
        /// <param name="sharePointList">The source list object.</param>
        /// <param name="sharePointContentType">Source content type object.</param>
        /// <param name="designTimeSharePointContentType">Source design time content type object.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">Specifies the state of the content type object</param>
        /// <returns>True/False (instance or null) </returns>
        private bool InitializeInternalSharePointContentType(ref K2Field InternalSharePointContentType, K2Field sharePointSite, K2Field sharePointList, K2Field sharePointContentType, K2Field designTimeSharePointContentType, bool isRequired, CredentialCache credentialCache, out bool readOnly)
        {
            K2Field InternalContentTypeValidationResult;

            InternalContentTypeValidationResult = GetInternalSharePointContentType(sharePointSite, sharePointList, sharePointContentType, designTimeSharePointContentType, isRequired, credentialCache, out readOnly);
            if (InternalContentTypeValidationResult == null)
            {
                InternalSharePointContentType = designTimeSharePointContentType;
                RueseFieldInput(sharePointContentType, InternalSharePointContentType);
                readOnly = false;
                return false;
            }
            else
            {
                if (readOnly)
                {
                    InternalSharePointContentType = sharePointContentType;
                }
                else if (!readOnly)
                {
                    InternalSharePointContentType = designTimeSharePointContentType;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns a content type instance that is a valid representation of the
        /// specified content type and the containing field.
        /// </summary>
        /// <param name="sharePointSite">The external SharePoint site containing it's values.</param>
        /// <param name="sharePointContentType">The external content type containing it's values.</param>
        /// <param name="designTimeSharePointContentType">The internal content type containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">The state of the contenttype returned</param>
        /// <returns></returns>
        private K2Field GetInternalSharePointContentType(K2Field sharePointSite, K2Field sharePointContentType, K2Field designTimeSharePointContentType, bool isRequired, CredentialCache credentialCache, out bool readOnly)
        {
            readOnly = false;
            if (IsValidSharePointContentType(sharePointSite, sharePointContentType, isRequired, credentialCache))
            {
                readOnly = true;
                designTimeSharePointContentType.Parts.Clear();
                return sharePointContentType;
            }
            else if (IsValidSharePointContentType(sharePointSite, designTimeSharePointContentType, isRequired, credentialCache))
            {
                readOnly = false;
                return designTimeSharePointContentType;
            }

            // return no valid instance
            return null;
        }

        /// <summary>
        /// Returns a value indicating whether the specified content type is valid for read-only
        /// data.
        /// </summary>
        /// <param name="sharePointSite">The SharePoint site containing it's values used to validate the content type.</param>
        /// <param name="sharePointContentType">The SharePoint content type containing it's values.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <returns></returns>
        private bool IsValidSharePointContentType(K2Field sharePointSite, K2Field sharePointContentType, bool isRequired, CredentialCache credentialCache)
        {
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;

            if (sharePointContentType.Parts.Count > 0)
            {
                // k2 text field must be populated and not empty
                if (sharePointContentType.Parts[0].DesignTimeValue.Length != 0)
                {
                    // k2 text field must be syntactically valid
                    if (IsValueTypePartField(sharePointContentType) && EvaluateSharePointContentTypeExpression((sharePointContentType.Parts)[0].DesignTimeValue))
                    {
                        return false;
                    }
                }
                else if (sharePointContentType.Parts.Count == 0)
                {
                    return false;
                }

                // conditional online validation (if previous validation failed) if specified
                if (isRequired)
                {
                    // Without a list, existence is checked against the site's content types.
                    if (!IsContentType(sharePointSite, sharePointContentType))
                    {
                        return false;
                    }
                }

                return true;
            }

            // return no valid instance
            return false;
        }

        /// <summary>
        /// Checks the specified SharePoint content type instance and obtains (if valid) at least
        /// it's string instance to replace the reference specified.
        /// </summary>
        /// <param name="InternalSharePointContentType">The SharePoint content type instance to be initialized.</param>
        /// <param name="sharePointSite">The source site object.</param>
        /// <param name="sharePointContentType">Source content type object.</param>
        /// <param name="designTimeSharePointContentType">Source design time content type object.</param>
        /// <param name="isRequired">Specifies whether data evaluation must undergo online validation if offline fails.</param>
        /// <param name="credentialCache">The K2 credentials to be used when accessing the site.</param>
        /// <param name="readOnly">Specifies the state of the content type object</param>
        /// <returns>True/False (instance or null) </returns>
        private bool InitializeInternalSharePointContentType(ref K2Field InternalSharePointContentType, K2Field sharePointSite, K2Field sharePointContentType, K2Field designTimeSharePointContentType, bool isRequired, CredentialCache credentialCache, out bool readOnly)
        {
            K2Field InternalContentTypeValidationResult;

            InternalContentTypeValidationResult = GetInternalSharePointContentType(sharePointSite, sharePointContentType, designTimeSharePointContentType, isRequired, credentialCache, out readOnly);
            if (InternalContentTypeValidationResult == null)
            {
                InternalSharePointContentType = designTimeSharePointContentType;
                RueseFieldInput(sharePointContentType, InternalSharePointContentType);
                readOnly = false;
                return false;
            }
            else
            {
                if (readOnly)
                {
                    InternalSharePointContentType = sharePointContentType;
                }
                else if (!readOnly)
                {
                    InternalSharePointContentType = designTimeSharePointContentType;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the content type according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointContentType">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design time field to eventually copy data into.</param>
        /// <returns></returns>
        public K2Field GetSharePointContentType(K2TextBox sharePointContentType, K2Field designTimeSharePointContentType)
        {
            return GetSharePointContentType(GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), designTimeSharePointContentType);
        }

        /// <summary>
        /// Gets the content type according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointContentType">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design time field to eventually copy data into.</param>
        /// <returns></returns>
        public K2Field GetSharePointContentType(K2Field sharePointContentType, K2Field designTimeSharePointContentType)
        {
            if (designTimeSharePointContentType.Parts.Count > 0)
            {
                return designTimeSharePointContentType;
            }
            else
            {
                return sharePointContentType;
            }
        }

        /// <summary>
        /// Gets the content type according to the off line validation contexts.
        /// </summary>
        /// <param name="sharePointContentType">The source field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design time field to eventually copy data into.</param>
        /// <param name="readOnly">Retuns a value indicating whether the specified SharePoint content type field can be modified.</param>
        /// <returns></returns>
        public K2Field GetSharePointContentType(K2Field sharePointContentType, K2Field designTimeSharePointContentType, out bool readOnly)
        {
            readOnly = false;
            if (designTimeSharePointContentType.Parts.Count > 0)
            {
                readOnly = false;
                return designTimeSharePointContentType;
            }
            else
            {
                readOnly = true;
                return sharePointContentType;
            }
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointFolder">The external SharePoint folder of the source field</param>
        public bool EvaluateDesignTimeSharePointFolder(K2TextBox sharePointFolder)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointFolder))
            {
                _errorMessage = SPSharedResources.errorEmptyFolder;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(GetK2TextBoxField(sharePointFolder, _persistableObject)))
            {
                returnValue = true;
            }
            else
            {
                returnValue = EvaluateDesignTimeSharePointFolder(GetK2TextBoxField(sharePointFolder, _persistableObject));
            }
            // all conditions have been evaluated 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointFolder">The external SharePoint folder of the source field</param>
        public bool EvaluateDesignTimeSharePointFolder(K2Field sharePointFolder)
        {
            bool returnValue = true;
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (sharePointFolder.Parts.Count == 0)
            {
                _errorMessage = SPSharedResources.errorEmptyFolder;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(sharePointFolder))
            {
                returnValue = true;
            }
                // k2 text field's empty is handled so now must be syntactically valid
            else if (!string.IsNullOrEmpty(sharePointFolder.Parts[0].DesignTimeValue))
            {
                if (EvaluateSharePointFolderExpression(sharePointFolder.Parts[0].DesignTimeValue))
                {
                    _errorMessage = SPSharedResources.errorInvalidFolder;
                    _exceptionMessage = string.Empty;
                    returnValue = false;
                }
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointGroup">The external SharePoint group of the source field</param>
        public bool EvaluateDesignTimeSharePointGroup(K2TextBox sharePointGroup)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointGroup))
            {
                _errorMessage = SPSharedResources.errorEmptyGroup;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(GetK2TextBoxField(sharePointGroup, _persistableObject)))
            {
                returnValue = true;
            }
            else
            {
                returnValue = EvaluateDesignTimeSharePointGroup(GetK2TextBoxField(sharePointGroup, _persistableObject));
            }

            // all conditions have been evaluated 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointGroup">The external SharePoint group of the source field</param>
        public bool EvaluateDesignTimeSharePointGroup(K2Field sharePointGroup)
        {
            bool returnValue = true;
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (sharePointGroup.Parts.Count == 0)
            {
                _errorMessage = SPSharedResources.errorEmptyGroup;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(sharePointGroup))
            {
                returnValue = true;
            }
                // k2 text field's empty is handled so now must be syntactically valid
            else if (!string.IsNullOrEmpty(sharePointGroup.Parts[0].DesignTimeValue))
            {
                // Groups use the shared expression check, not a SharePoint-specific one.
                // ExceptionMessage is not reset on failure.
                if (StandardValidation.EvaluateExpression(sharePointGroup.Parts[0].DesignTimeValue))
                {
                    _errorMessage = SPSharedResources.errorInvalidGroup;
                    returnValue = false;
                }
            }

            // return result of validation 
            return returnValue;
        }

            /// <summary>
            /// Evaluates the specified fields for valid design time data
            /// returns false if source fields are invalid.
            /// </summary>
            /// <param name="sharePointListItem">The external SharePoint listitem of the source field</param>
            /// <returns></returns>
            public bool EvaluateDesignTimeSharePointListItem(K2TextBox sharePointListItem)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointListItem))
            {
                _errorMessage = SPSharedResources.errorEmptyListItem;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(GetK2TextBoxField(sharePointListItem, _persistableObject)))
            {
                returnValue = true;
            }
            else
            {
                returnValue = EvaluateDesignTimeSharePointListItem(GetK2TextBoxField(sharePointListItem, _persistableObject));
            }
            // all conditions have been evaluated 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointListItem">The external SharePoint list item of the source field</param>
        public bool EvaluateDesignTimeSharePointListItem(K2Field sharePointListItem)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (sharePointListItem.Parts.Count == 0)
            {
                _errorMessage = SPSharedResources.errorEmptyListItem;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(sharePointListItem))
            {
                returnValue = true;
            }
                // k2 text field's empty is handled so now must be syntactically valid
            else if (!string.IsNullOrEmpty(sharePointListItem.Parts[0].DesignTimeValue))
            {
                if (EvaluateSharePointFileExpression(sharePointListItem.Parts[0].DesignTimeValue))
                {
                    _errorMessage = SPSharedResources.errorInvalidListItemName;
                    _exceptionMessage = string.Empty;
                    returnValue = false;
                }
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointListItem">The external SharePoint listitem of the source field</param>
        /// <param name="checkForMimeType">Specifies that mime type checking for the designtime value of the specified listitem field value be done.</param>
        /// <param name="mimeTypes">The mime type.</param>
        /// <returns></returns>
        public bool EvaluateDesignTimeSharePointListItem(K2TextBox sharePointListItem, bool checkForMimeType, SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType[] mimeTypes)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointListItem))
            {
                _errorMessage = SPSharedResources.errorEmptyListItem;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(GetK2TextBoxField(sharePointListItem, _persistableObject)))
            {
                returnValue = true;
            }
            else
            {
                // The item passes if it matches any one of the listed MIME types. With an empty
                // array the loop does not run and the result stays true.
                foreach (SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType type in mimeTypes)
                {
                    returnValue = EvaluateDesignTimeSharePointListItem(GetK2TextBoxField(sharePointListItem, _persistableObject), checkForMimeType, type);
                    if (returnValue)
                        break;
                }
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointListItem">The external SharePoint listitem of the source field</param>
        /// <param name="checkForMimeType">Specifies that mime type checking for the designtime value of the specified listitem field value be done.</param>
        /// <param name="mimeTypes">The mime type array.</param>
        /// <returns></returns>
        public bool EvaluateDesignTimeSharePointListItem(K2Field sharePointListItem, bool checkForMimeType, SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType[] mimeTypes)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // Stops at the first passing type, so ErrorMessage reflects the last type that failed
            // before it.
            foreach (SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType type in mimeTypes)
            {
                returnValue = EvaluateDesignTimeSharePointListItem(sharePointListItem, checkForMimeType, type);
                if (returnValue)
                    break;
            }
            // return result of validation 

            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointListItem">The external SharePoint listitem of the source field</param>
        /// <param name="checkForMimeType">Specifies that mime type checking for the designtime value of the specified listitem field value be done.</param>
        /// <param name="mimeType">The mime type.</param>
        /// <returns></returns>
        public bool EvaluateDesignTimeSharePointListItem(K2TextBox sharePointListItem, bool checkForMimeType, SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType mimeType)
        {
            bool returnValue = true;

            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointListItem))
            {
                _errorMessage = SPSharedResources.errorEmptyListItem;
                _exceptionMessage = string.Empty;
                returnValue = false;
            }
                // smart object type parts are always valid
            else if (IsSmartObjectTypePartField(GetK2TextBoxField(sharePointListItem, _persistableObject)))
            {
                returnValue = true;
            }
            else
            {
                returnValue = EvaluateDesignTimeSharePointListItem(GetK2TextBoxField(sharePointListItem, _persistableObject), checkForMimeType, mimeType);
            }

            // all conditions have been evaluated 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the specified fields for valid design time data
        /// returns false if source fields are invalid.
        /// </summary>
        /// <param name="sharePointListItem">The external SharePoint listitem of the source field</param>
        /// <param name="checkForMimeType">Specifies that mime type checking for the designtime value of the specified listitem field value be done.</param>
        /// <param name="mimeType">The mime type.</param>
        public bool EvaluateDesignTimeSharePointListItem(K2Field sharePointListItem, bool checkForMimeType, SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType mimeType)
        {
            bool returnValue = true;
            // Regardless of what the current field state is we must be able to 
            // specify that design time evaluation must always be deep (line).
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // The name checks run first. The MIME check below can override their result in either
            // direction.
            returnValue = EvaluateDesignTimeSharePointListItem(sharePointListItem);
            if (checkForMimeType)
            {
                // smart object type parts are always valid
                if (IsSmartObjectTypePartField(sharePointListItem))
                {
                    returnValue = true;
                }
                else if (!StandardValidation.IsMimeType(sharePointListItem.Parts[0].DesignTimeValue, mimeType))
                {
                    returnValue = false;
                }
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Evaluates the K2 text box field and returns the corresponding value and state
        /// of the K2 site field.
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="persistableObject"></param>
        /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
        /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
        /// <param name="credentialCache"></param>
        /// <param name="webTemplate"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes QuerySharePointSite(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, CredentialCache credentialCache, string webTemplate)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            K2Field blankK2Field = null;

            // Reopens the browser until the designer picks a site that is well formed, reachable
            // and of the required template, or dismisses the dialog.
            do
            {
              // Only the site pane is editable. The list and content type slots get a null
              // placeholder.
              returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref blankK2Field, false, ref blankK2Field, false, false, BrowserType.DocumentLibraries, webTemplate);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    // Parts[0] is read straight away, so the dialog must return at least one part
                    // on OK.
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }
                    else if (webTemplate.ToUpper() != "NONE")
                    {
                        if (!IsWebTemplateType(sharePointSite, webTemplate))
                        {
                            evalResult = false;
                        }
                        else
                        {
                            evalResult = true;
                        }
                    }
                    else
                    {
                        evalResult = true;
                    }
                }

                // Cancel and Close end the loop without validating, leaving whatever the dialog
                // returned in the field.
                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }

            } while (!evalResult);
            return returnValue;
        }

        /// <summary>
        /// Evaluates the K2 text box field and returns the corresponding value and state
        /// of the K2 list field.
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="persistableObject"></param>
        /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
        /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
        /// <param name="sharePointList">The returning K2 field representing the SharePoint list.</param>
        /// <param name="readOnlyList">Determines whether the returning SharePoint list must be read-only.</param>
        /// <param name="browserType"></param>
        /// <param name="credentialCache"></param>
        public ModalWindowButtonTypes QuerySharePointList(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, BrowserType browserType, CredentialCache credentialCache)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;

            K2Field blankK2Field = null;

            // Repeats until both site and list check out online, or the dialog is dismissed.
            do
            {
                returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref sharePointList, readOnlyList, ref blankK2Field, false, false, browserType);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }
                    else if (EvaluateSharePointListExpression(sharePointList.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsList(sharePointSite, sharePointList))
                    {
                        evalResult = false;
                    }
                    else
                    {
                        evalResult = true;
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }

            } while (!evalResult);
            return returnValue;
        }

            /// <summary>
            /// Evaluates the K2 text box field and returns the corresponding value and state
            /// of the K2 list field.
            /// </summary>
            /// <param name="wizardHost"></param>
            /// <param name="persistableObject"></param>
            /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
            /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
            /// <param name="sharePointList">The returning K2 field representing the SharePoint list.</param>
            /// <param name="readOnlyList">Determines whether the returning SharePoint list must be read-only.</param>
            /// <param name="browserType"></param>
            /// <param name="credentialCache"></param>
            /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
            public ModalWindowButtonTypes QuerySharePointList(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, BrowserType browserType, CredentialCache credentialCache, out List<SharePointEvaluationError> errorCollection)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            errorCollection = new List<SharePointEvaluationError>();

            K2Field blankK2Field = null;

            do
            {
                returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref sharePointList, readOnlyList, ref blankK2Field, false, false, browserType);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }
                    else if (EvaluateSharePointListExpression(sharePointList.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsList(sharePointSite, sharePointList))
                    {
                        evalResult = false;
                    }
                    else
                    {
                        evalResult = true;
                    }
                }

                // On Cancel the current site and list are checked once more, so the caller learns
                // why the selection was still invalid.
                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                    // Rebuilt on each Cancel so entries from earlier passes are not duplicated.
                    errorCollection = new List<SharePointEvaluationError>();

                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                        error.ErrorMessage = SPSharedResources.errorInvalidURL;
                        errorCollection.Add(error);
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                        error.ErrorMessage = SPSharedResources.errorInvalidURL;
                        errorCollection.Add(error);
                    }

                    // The list is checked even when the site failed, so both problems can be
                    // reported together.
                    if (EvaluateSharePointListExpression(sharePointList.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointList;
                        error.ErrorMessage = SPSharedResources.errorInvalidList;
                        errorCollection.Add(error);
                    }
                    else if (!IsList(sharePointSite, sharePointList))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointList;
                        error.ErrorMessage = SPSharedResources.errorInvalidList;
                        errorCollection.Add(error);
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }

            } while (!evalResult);

            return returnValue;
        }

        /// <summary>
        /// Evaluates the K2 text box fields and returns the corresponding value and state
        /// of the K2 site, list and content type fields.
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="persistableObject"></param>
        /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
        /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
        /// <param name="sharePointList">The returning K2 field representing the SharePoint list.</param>
        /// <param name="readOnlyList">Determines whether the returning SharePoint list must be read-only.</param>
        /// <param name="sharePointContentType">The returning K2 field representing the SharePoint content type.</param>
        /// <param name="readOnlyContentType">Determines whether the returning SharePoint content type must be read-only.</param>
        /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
        /// <param name="browserType"></param>
        /// <param name="credentialCache"></param>
        public ModalWindowButtonTypes QuerySharePointContentType(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, ref K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, BrowserType browserType, CredentialCache credentialCache)
        {
            return QuerySharePointContentType(wizardHost, persistableObject, ref sharePointSite, readOnlySite, ref sharePointList, readOnlyList, ref sharePointContentType, readOnlyContentType, isContentTypeRequired, browserType, BrowserType.ContentTypes, credentialCache);
        }

        /// <summary>
        /// Evaluates the K2 text box fields and returns the corresponding value and state
        /// of the K2 site, list and content type fields.
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="persistableObject"></param>
        /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
        /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
        /// <param name="sharePointList">The returning K2 field representing the SharePoint list.</param>
        /// <param name="readOnlyList">Determines whether the returning SharePoint list must be read-only.</param>
        /// <param name="sharePointContentType">The returning K2 field representing the SharePoint content type.</param>
        /// <param name="readOnlyContentType">Determines whether the returning SharePoint content type must be read-only.</param>
        /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
        /// <param name="browserType"></param>
        /// <param name="contentTypeBrowserType"></param>
        /// <param name="credentialCache"></param>
        public ModalWindowButtonTypes QuerySharePointContentType(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, ref K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType, CredentialCache credentialCache)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;

            do
            {
                returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref sharePointList, readOnlyList, ref sharePointContentType, readOnlyContentType, isContentTypeRequired, browserType, contentTypeBrowserType);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    evalResult = true;
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }
                    else if (EvaluateSharePointListExpression(sharePointList.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsList(sharePointSite, sharePointList))
                    {
                        evalResult = false;
                    }

                    // When a content type is required and the site and list passed, the result of
                    // this block decides.
                    if (evalResult && isContentTypeRequired)
                    {
                        if (EvaluateSharePointContentTypeExpression(sharePointContentType.Parts[0].DesignTimeValue))
                        {
                            evalResult = false;
                        }
                        else if (!IsContentType(sharePointSite, sharePointList, sharePointContentType))
                        {
                            evalResult = false;
                        }
                        else
                        {
                            evalResult = true;
                        }
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }
            } while (!evalResult);
            return returnValue;
        }

            /// <summary>
            /// Evaluates the K2 text box fields and returns the corresponding value and state
            /// of the K2 site, list and content type fields.
            /// </summary>
            /// <param name="wizardHost"></param>
            /// <param name="persistableObject"></param>
            /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
            /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
            /// <param name="sharePointList">The returning K2 field representing the SharePoint list.</param>
            /// <param name="readOnlyList">Determines whether the returning SharePoint list must be read-only.</param>
            /// <param name="sharePointContentType">The returning K2 field representing the SharePoint content type.</param>
            /// <param name="readOnlyContentType">Determines whether the returning SharePoint content type must be read-only.</param>
            /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
            /// <param name="browserType"></param>
            /// <param name="contentTypeBrowserType"></param>
            /// <param name="credentialCache"></param>
            /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
            /// <returns></returns>
            private ModalWindowButtonTypes QuerySharePointContentType(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointList, bool readOnlyList, ref K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, BrowserType browserType, CredentialCache credentialCache, BrowserType contentTypeBrowserType, out List<SharePointEvaluationError> errorCollection)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            errorCollection = new List<SharePointEvaluationError>();

            do
            {
                returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref sharePointList, readOnlyList, ref sharePointContentType, readOnlyContentType, isContentTypeRequired, browserType, contentTypeBrowserType);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    evalResult = true;
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }
                    else if (EvaluateSharePointListExpression(sharePointList.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsList(sharePointSite, sharePointList))
                    {
                        evalResult = false;
                    }

                    // The content type check runs only once the site and list checks passed.
                    if (evalResult && isContentTypeRequired)
                    {
                        // A list with no content types, or with content types switched off,
                        // accepts the selection without naming one.
                        if (!IsContentTypesInstalled(sharePointSite, sharePointList))
                        {
                            evalResult = true;
                        }
                        else if (!IsContentTypesEnabled(sharePointSite.Parts[0].DesignTimeValue, sharePointList.Parts[0].DesignTimeValue))
                        {
                            evalResult = true;
                        }
                        else if (EvaluateSharePointContentTypeExpression(sharePointContentType.Parts[0].DesignTimeValue))
                        {
                            evalResult = false;
                        }
                        else if (!IsContentType(sharePointSite, sharePointList, sharePointContentType))
                        {
                            evalResult = false;
                        }
                        else
                        {
                            evalResult = true;
                        }
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                    errorCollection = new List<SharePointEvaluationError>();

                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                        error.ErrorMessage = SPSharedResources.errorInvalidURL;
                        errorCollection.Add(error);
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                        error.ErrorMessage = SPSharedResources.errorInvalidURL;
                        errorCollection.Add(error);
                    }

                    if (EvaluateSharePointListExpression(sharePointList.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointList;
                        error.ErrorMessage = SPSharedResources.errorInvalidList;
                        errorCollection.Add(error);
                    }
                    else if (!IsList(sharePointSite, sharePointList))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointList;
                        error.ErrorMessage = SPSharedResources.errorInvalidList;
                        errorCollection.Add(error);
                    }

                    // On Cancel the content type is always checked, whether or not a content type
                    // was required.
                    if (EvaluateSharePointContentTypeExpression(sharePointContentType.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                        error.ErrorMessage = SPSharedResources.errorInvalidContentType;
                        errorCollection.Add(error);
                    }
                    else if (!IsContentType(sharePointSite, sharePointList, sharePointContentType))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                        error.ErrorMessage = SPSharedResources.errorInvalidContentType;
                        errorCollection.Add(error);
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }
            } while (!evalResult);

            return returnValue;
        }

        /// <summary>
        /// Evaluates the K2 text box fields and returns the corresponding value and state
        /// of the K2 list and content type fields.
        /// </summary>
        /// <param name="wizardHost"></param>
        /// <param name="persistableObject"></param>
        /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
        /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
        /// <param name="sharePointContentType">The returning K2 field representing the SharePoint content type.</param>
        /// <param name="readOnlyContentType">Determines whether the returning SharePoint content type must be read-only.</param>
        /// <param name="browserType"></param>
        /// <param name="credentialCache"></param>
        public ModalWindowButtonTypes QuerySharePointContentType(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointContentType, bool readOnlyContentType, BrowserType browserType, CredentialCache credentialCache)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            K2Field blankK2Field = null;

            do
            {
                returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref blankK2Field, false, ref sharePointContentType, readOnlyContentType, false, browserType);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }

                    // The content type result overwrites the site result, so a valid content type
                    // ends the loop even when the site check failed.
                    if (EvaluateSharePointContentTypeExpression(sharePointContentType.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsContentType(sharePointSite, sharePointContentType))
                    {
                        evalResult = false;
                    }
                    else
                    {
                        evalResult = true;
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }
            } while (!evalResult);
            return returnValue;
        }

            /// <summary>
            /// Evaluates the K2 text box fields and returns the corresponding value and state
            /// of the K2 list and content type fields.
            /// </summary>
            /// <param name="wizardHost"></param>
            /// <param name="persistableObject"></param>
            /// <param name="sharePointSite">The returning K2 field representing the SharePoint site.</param>
            /// <param name="readOnlySite">Determines whether the returning SharePoint site must be read-only.</param>
            /// <param name="sharePointContentType">The returning K2 field representing the SharePoint content type.</param>
            /// <param name="readOnlyContentType">Determines whether the returning SharePoint content type must be read-only.</param>
            /// <param name="browserType"></param>
            /// <param name="credentialCache"></param>
            /// <param name="errorCollection">Returns a error collection of validation reasons.</param>
        private ModalWindowButtonTypes QuerySharePointContentType(IWizardHostService wizardHost, PersistableContainerObject persistableObject, ref K2Field sharePointSite, bool readOnlySite, ref K2Field sharePointContentType, bool readOnlyContentType, BrowserType browserType, CredentialCache credentialCache, out List<SharePointEvaluationError> errorCollection)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool evalResult = true;
            string _errorMessage = string.Empty;
            string _exceptionMessage = string.Empty;
            errorCollection = new List<SharePointEvaluationError>();
            K2Field blankK2Field = null;

            do
            {
                returnValue = this.K2SPDialog.Show(ref sharePointSite, readOnlySite, ref blankK2Field, false, ref sharePointContentType, readOnlyContentType, false, browserType);

                if (returnValue == ModalWindowButtonTypes.OK)
                {
                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        evalResult = false;
                    }

                    // Same ordering as above: the content type outcome decides the loop.
                    if (EvaluateSharePointContentTypeExpression(sharePointContentType.Parts[0].DesignTimeValue))
                    {
                        evalResult = false;
                    }
                    else if (!IsContentType(sharePointSite, sharePointContentType))
                    {
                        evalResult = false;
                    }
                    else
                    {
                        evalResult = true;
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Cancel)
                {
                    evalResult = true;
                    errorCollection = new List<SharePointEvaluationError>();

                    if (EvaluateSharePointSiteExpression(sharePointSite.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                        error.ErrorMessage = SPSharedResources.errorInvalidURL;
                        errorCollection.Add(error);
                    }
                    else if (!IsSite(sharePointSite))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointSite;
                        error.ErrorMessage = SPSharedResources.errorInvalidURL;
                        errorCollection.Add(error);
                    }

                    if (EvaluateSharePointContentTypeExpression(sharePointContentType.Parts[0].DesignTimeValue))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                        error.ErrorMessage = SPSharedResources.errorInvalidContentType;
                        errorCollection.Add(error);
                    }
                    else if (!IsContentType(sharePointSite, sharePointContentType))
                    {
                        SharePointEvaluationError error = new SharePointEvaluationError();
                        error.SharePointErrorType = eSharePointErrorType.SharePointContentType;
                        error.ErrorMessage = SPSharedResources.errorInvalidContentType;
                        errorCollection.Add(error);
                    }
                }

                if (returnValue == ModalWindowButtonTypes.Close)
                {
                    evalResult = true;
                }
            } while (!evalResult);
            return returnValue;
        }

        /// <summary>
        /// Edits the specified K2 site field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        public ModalWindowButtonTypes EditSharePointSite(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite)
        {
            return EditSharePointSite(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, "None");
        }

        /// <summary>
        /// Edits the specified K2 site field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="webTemplate">The specified web template to enforce for SharePoint sites.</param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointSite(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, string webTemplate)
        {
            return EditSharePointSite(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, webTemplate);
        }

        /// <summary>
        /// Edits the specified K2 site field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        public ModalWindowButtonTypes EditSharePointSite(K2Field sharePointSite, ref K2Field designTimeSharePointSite)
        {
            return EditSharePointSite(sharePointSite, ref designTimeSharePointSite, "None");
        }

        /// <summary>
        /// Edits the specified K2 site field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="webTemplate">The specified web template to enforce for SharePoint sites.</param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointSite(K2Field sharePointSite, ref K2Field designTimeSharePointSite, string webTemplate)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            K2Field placeholder = null;
            bool readOnlySharePointSite = false;
            // The design-time value is edited when present. Otherwise the source is shown
            // read-only and the caller's field is left alone.
            K2Field sharePointSite2 = GetSharePointSite(sharePointSite, designTimeSharePointSite, out readOnlySharePointSite);
            returnValue = QuerySharePointSite(_wizardHost, _persistableObject, ref sharePointSite2, readOnlySharePointSite, _credentialCache, webTemplate);
            if (returnValue == ModalWindowButtonTypes.OK && !readOnlySharePointSite)
            {
                // When editable, sharePointSite2 is the caller's design-time object. The
                // assignment rebinds the ref to the same edited instance.
                designTimeSharePointSite = sharePointSite2;
            }
            return returnValue;
        }

        /// <summary>
        /// Edits the specified K2 list field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointList">The source list field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design list field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="browserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointList(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, BrowserType browserType)
        {
            return EditSharePointList(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, browserType);
        }

        /// <summary>
        /// Edits the specified K2 list field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointList">The source list field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design list field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="browserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointList(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, BrowserType browserType)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            K2Field placeholder = null;
            bool readOnlySharePointSite = false;
            bool readOnlySharePointList = false;
            K2Field sharePointSite2 = GetSharePointSite(sharePointSite, designTimeSharePointSite, out readOnlySharePointSite);
            K2Field sharePointList2 = GetSharePointList(sharePointList, designTimeSharePointList, out readOnlySharePointList);

            // The read-only flags come from which field held a value, so only design-time fields
            // are ever written back.
            returnValue = QuerySharePointList(_wizardHost, _persistableObject, ref sharePointSite2, readOnlySharePointSite, ref sharePointList2, readOnlySharePointList, browserType, _credentialCache);
            if (returnValue == ModalWindowButtonTypes.OK)
            {
                if (!readOnlySharePointSite)
                {
                    designTimeSharePointSite = sharePointSite2;
                }

                if (!readOnlySharePointList)
                {
                    designTimeSharePointList = sharePointList2;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Edits the specified K2 content type field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointList">The source list field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design list field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointContentType">The source content type field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design content type field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
        /// <param name="browserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isContentTypeRequired, BrowserType browserType)
        {
            return EditSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, isContentTypeRequired, browserType);
        }

        /// <summary>
        /// Edits the specified K2 content type field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointList">The source list field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design list field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointContentType">The source content type field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design content type field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
        /// <param name="browserType"></param>
        /// <param name="contentTypeBrowserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointList, ref K2Field designTimeSharePointList, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType)
        {
            return EditSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointList, designTimeSharePointList), ref designTimeSharePointList, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, isContentTypeRequired, browserType, contentTypeBrowserType);
        }

        /// <summary>
        /// Edits the specified K2 content type field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointList">The source list field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design list field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointContentType">The source content type field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design content type field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
        /// <param name="browserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isContentTypeRequired, BrowserType browserType)
        {
            return EditSharePointContentType(sharePointSite, ref designTimeSharePointSite, sharePointList, ref designTimeSharePointList, sharePointContentType, ref designTimeSharePointContentType,  isContentTypeRequired, browserType, BrowserType.ContentTypes);
        }

        /// <summary>
        /// Edits the specified K2 content type field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointList">The source list field to be evaluated against.</param>
        /// <param name="designTimeSharePointList">The design list field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointContentType">The source content type field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design content type field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="isContentTypeRequired">Specifies that content type is a required field.</param>
        /// <param name="browserType"></param>
        /// <param name="contentTypeBrowserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointList, ref K2Field designTimeSharePointList, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, bool isContentTypeRequired, BrowserType browserType, BrowserType contentTypeBrowserType)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            bool readOnlySharePointSite = false;
            bool readOnlySharePointList = false;
            bool readOnlySharePointContentType = false;
            K2Field sharePointSite2 = GetSharePointSite(sharePointSite, designTimeSharePointSite, out readOnlySharePointSite);
            K2Field sharePointList2 = GetSharePointList(sharePointList, designTimeSharePointList, out readOnlySharePointList);
            // Each field independently chooses its design-time or source value and its own
            // read-only flag.
            K2Field sharePointContentType2 = GetSharePointContentType(sharePointContentType, designTimeSharePointContentType, out readOnlySharePointContentType);

            returnValue = QuerySharePointContentType(_wizardHost, _persistableObject, ref sharePointSite2, readOnlySharePointSite, ref sharePointList2, readOnlySharePointList,
                ref sharePointContentType2, readOnlySharePointContentType, isContentTypeRequired, browserType, contentTypeBrowserType, _credentialCache);
            if (returnValue == ModalWindowButtonTypes.OK)
            {
                if (!readOnlySharePointSite)
                {
                    designTimeSharePointSite = sharePointSite2;
                }

                if (!readOnlySharePointList)
                {
                    designTimeSharePointList = sharePointList2;
                }

                if (!readOnlySharePointContentType)
                {
                    designTimeSharePointContentType = sharePointContentType2;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Edits the specified K2 content type field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointContentType">The source content type field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design content type field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="browserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointContentType(K2TextBox sharePointSite, ref K2Field designTimeSharePointSite, K2TextBox sharePointContentType, ref K2Field designTimeSharePointContentType, BrowserType browserType)
        {
            return EditSharePointContentType(GetK2TextBoxField(sharePointSite, designTimeSharePointSite), ref designTimeSharePointSite, GetK2TextBoxField(sharePointContentType, designTimeSharePointContentType), ref designTimeSharePointContentType, browserType);
        }

        /// <summary>
        /// Edits the specified K2 content type field and returns the eventual OK or Cancel button
        /// pressed.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="designTimeSharePointSite">The design field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="sharePointContentType">The source content type field to be evaluated against.</param>
        /// <param name="designTimeSharePointContentType">The design content type field to be evaluated against. And may eventually change to user selected value.</param>
        /// <param name="browserType"></param>
        /// <returns></returns>
        public ModalWindowButtonTypes EditSharePointContentType(K2Field sharePointSite, ref K2Field designTimeSharePointSite, K2Field sharePointContentType, ref K2Field designTimeSharePointContentType, BrowserType browserType)
        {
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            K2Field placeHolder = null;
            bool readOnlySharePointSite = false;
            bool readOnlySharePointContentType = false;
            K2Field sharePointSite2 = GetSharePointSite(sharePointSite, designTimeSharePointSite, out readOnlySharePointSite);
            K2Field sharePointContentType2 = GetSharePointContentType(sharePointContentType, designTimeSharePointContentType, out readOnlySharePointContentType);

            returnValue = QuerySharePointContentType(_wizardHost, _persistableObject, ref sharePointSite2, readOnlySharePointSite, ref sharePointContentType2, readOnlySharePointContentType, browserType, _credentialCache);
            if (returnValue == ModalWindowButtonTypes.OK)
            {
                if (!readOnlySharePointSite)
                {
                    designTimeSharePointSite = sharePointSite2;
                }

                if (!readOnlySharePointContentType)
                {
                    designTimeSharePointContentType = sharePointContentType2;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Replaces the text box field with the specified field when the text box
        /// holds only value parts.
        /// </summary>
        /// <param name="sharePointSite">The text box to be updated.</param>
        /// <param name="sharePointSite2">The field to assign to the text box.</param>
        private void EvaluateTextBoxUrl(K2TextBox sharePointSite, K2Field sharePointSite2)
        {
            bool bAllValues = true;

            // Replacing the text box field is only done when every part is a plain value, so
            // data-bound parts typed by the designer are not lost.
            foreach (K2FieldPart part in sharePointSite.K2Field.Parts)
            {
                if (part.GetType() != typeof(ValueTypePart))
                {
                    bAllValues = false;
                    break;
                }
            }

            if (bAllValues)
            {
                sharePointSite.K2Field = sharePointSite2;
                // Forces the control to redraw after its field is swapped.
                sharePointSite.UpdateLayout();
            }
        }

        /// <summary>
        /// Determines whether the specified SharePoint Url is active.
        /// </summary>
        /// <param name="Url">The url of the SharePoint resource to be tested.</param>
        /// <param name="credentialCache">The URL credentials to be used when testing the url.</param>
        public bool PingUrl(string Url, CredentialCache credentialCache)
        {
            try
            {
                Sites sharePointSites = new Sites(Url);
                // Any failure, including a malformed URL or network error, is reported as an
                // unreachable site.
                return sharePointSites.IsValid(credentialCache, true);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Helper routine to ensures that any site, list or other field that does not have a parts items 
        /// but does have text data in the text part is copied back into the design time field.
        /// </summary>
        /// <param name="liveSharePointField"></param>
        /// <param name="designTimeSharePointField"></param>
        private void RueseFieldInput(K2Field liveSharePointField, K2Field designTimeSharePointField)
        {
            // Only fills an empty design-time field. It needs the live field to have at least one
            // part, since Parts[0] is read.
            if (designTimeSharePointField.Parts.Count == 0 && liveSharePointField.Parts[0].DesignTimeValue.Length != 0)
            {
                // Only the text of the first live part is copied, as a plain value part.
                designTimeSharePointField.Parts.Add(new ValueTypePart(liveSharePointField.Parts[0].DesignTimeValue));
            }
        }

            
        /// <summary>
        /// Gets the K2 field representation of a Residing field.
        /// </summary>
        /// <param name="K2">Source type field.</param>
        /// <param name="persistableField">Field whose parent accommodates the parts to be copied.</param>
        private K2Field GetK2TextBoxField(K2TextBox K2, K2Field persistableField)
        {
            // A new field is created under the persistable field's parent, and the text box parts
            // are added to it. The text box's own field is not modified.
            K2Field sourceField = new K2Field(persistableField.Parent);
            sourceField.Parts.AddRange(K2.K2Field.Parts.ToArray());

            return sourceField;
        }

        /// <summary>
        /// Gets the K2 field representation of a Residing field.
        /// </summary>
        /// <param name="K2">Source type field.</param>
        /// <param name="persistableContainerObject"></param>
        private K2Field GetK2TextBoxField(K2TextBox K2, PersistableContainerObject persistableContainerObject)
        {
            K2Field sourceField = new K2Field(persistableContainerObject);
            sourceField.Parts.AddRange(K2.K2Field.Parts.ToArray());

            return sourceField;
        }

        /// <summary>
        /// Gets the K2 field representation of a Residing field.
        /// </summary>
        /// <param name="K2">Source type field.</param>
        private K2Field GetK2TextBoxField(K2TextBox K2)
        {
            K2Field sourceField;

            // The container is taken from the plugin context. Anything other than a process,
            // activity or event is rejected.
            if (K2.PluginContext is Process)
            {
                sourceField = new K2Field(((Process)K2.PluginContext).WizardDefinition);
            }
            else if (K2.PluginContext is Activity)
            {
                sourceField = new K2Field(((Activity)K2.PluginContext).WizardDefinition);
            }
            else if (K2.PluginContext is SourceCode.Workflow.Authoring.Event)
            {
                sourceField = new K2Field(((SourceCode.Workflow.Authoring.Event)K2.PluginContext).WizardDefinition);
            }
            else
            {
                // Thrown so a text box without a supported context fails immediately, instead of
                // producing a field with no container.
                throw new System.InvalidOperationException("GetK2TextBoxField failed: The K2Field must have an PluginContext of type Process or Event");
            }

            sourceField.Parts.AddRange(K2.K2Field.Parts.ToArray());

            return sourceField;
        }

        /// <summary>
        /// Evaluates the K2Field values internally to determine whether the
        /// PART site field is empty and therefore may be cleared on CANCEL
        /// </summary>
        /// <param name="isValueRequired">A parameter indicating whether the added site should be empty</param>
        /// <param name="sharePointSite">The source field to be evaluated.</param>
        /// <returns>Returns a value indicating whether this field may be cleared on cancel</returns>
        private bool CanClearSharePointSiteForCancel(bool isValueRequired, K2Field sharePointSite)
        {
            bool returnValue = false;

            // Clearing on cancel is only allowed for required fields. For an optional field the
            // result is always false.
            if (isValueRequired)
            {
                // designTimeSharePointSite is always empty then we can clear
                if (sharePointSite.Parts.Count == 0)
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Evaluates the K2Field values internally to determine whether the
        /// PART site and list fields are empty and therefore may be cleared on CANCEL
        /// </summary>
        /// <param name="isValueRequired">A parameter indicating whether the added site should be empty</param>
        /// <param name="sharePointSite">The internal site field to be evaluated.</param>
        /// <param name="sharePointList">The internal list field to be evaluated.</param>
        /// <returns>Returns a value indicating whether this field may be cleared on cancel</returns>
        private bool CanClearSharePointListForCancel(bool isValueRequired, K2Field sharePointSite, K2Field sharePointList)
        {
            bool returnSite = false;
            bool returnList = false;

            if (isValueRequired)
            {
                if (sharePointSite.Parts.Count == 0)
                {
                    returnSite = true;
                }
                else
                {
                    returnSite = false;
                }

                if (sharePointList.Parts.Count == 0)
                {
                    returnList = true;
                }
                else
                {
                    returnList = false;
                }
            }

            // Both flags must be true, so a site or list that already held a value blocks clearing
            // of either.
            return returnSite & returnList;
        }

        /// <summary>
        /// Evaluates the K2Field values internally to determine whether the
        /// PART site and content type fields are empty and therefore may be cleared on CANCEL
        /// </summary>
        /// <param name="isValueRequired">> A parameter indicating whether the added sites should be empty</param>
        /// <param name="sharePointSite">The internal site field to be evaluated.</param>
        /// <param name="sharePointContentType">The internal content type field to be evaluated.</param>
        /// <returns>Returns a value indicating whether this field may be cleared on Cancel</returns>
        private bool CanClearSharePointContentTypeForCancel(bool isValueRequired, K2Field sharePointSite, K2Field sharePointContentType)
        {
            bool returnSite = false;
            bool returnList = false;

            if (isValueRequired)
            {
                if (sharePointSite.Parts.Count == 0)
                {
                    returnSite = true;
                }
                else
                {
                    returnSite = false;
                }

                if (sharePointContentType.Parts.Count == 0)
                {
                    returnList = true;
                }
                else
                {
                    returnList = false;
                }
            }


            return returnSite & returnList;
        }

        /// <summary>
        /// Evaluates the K2Field values internally to determine whether the
        /// PART site, list and content type fields are empty and therefore may be cleared on CANCEL
        /// </summary>
        /// <param name="isValueRequired">A parameter indicating whether the added sites should be empty</param>
        /// <param name="sharePointSite">The internal site field to be evaluated.</param>
        /// <param name="sharePointList">The internal list field to be evaluated.</param>
        /// <param name="sharePointContentType">The internal content type field to be evaluated.</param>
        /// <returns>Returns a value indicating whether this field may be cleared on Cancel</returns>
        private bool CanClearSharePointContentTypeForCancel(bool isValueRequired, K2Field sharePointSite, K2Field sharePointList, K2Field sharePointContentType)
        {
            bool returnSite = false;
            bool returnList = false;
            bool returnContentType = false;

            if (isValueRequired)
            {
                if (sharePointSite.Parts.Count == 0)
                {
                    returnSite = true;
                }
                else
                {
                    returnSite = false;
                }

                if (sharePointList.Parts.Count == 0)
                {
                    returnList = true;
                }
                else
                {
                    returnList = false;
                }

                if (sharePointContentType.Parts.Count == 0)
                {
                    returnContentType = true;
                }
                else
                {
                    returnContentType = false;
                }
            }

            // True only when site, list and content type were all empty and the value is required.
            return returnSite && returnList && returnContentType;
        }

        /// <summary>
        /// Determines whether the field part contains a valid document library. Assumes that data
        /// are validate data types for the source and destination lists and may not be null.
        /// </summary>
        public bool IsValidSiteURLFieldPart(K2FieldPart part)
        {
            if (part is DataFieldPart)
            {
                DataFieldPart dataFieldPart = (DataFieldPart)part;

                // A data field counts as a site URL only if it is a string (this version's data
                // fields have no hyperlink type).
                if (dataFieldPart.Type == DataTypes.String)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (part is XmlFieldPart)
            {
                XmlFieldPart xmlFieldPart = (XmlFieldPart)part;

                // An XPath of one character or less is not accepted as pointing at a site URL.
                if (xmlFieldPart.XPath.Length > 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Other part kinds, including plain values, are accepted here and left to the text
                // checks.
                return true;
            }
        }

            /// <summary>
        /// Determines whether the specified expression contains
        /// mal-formed URL.
        /// </summary>
        /// <param name="expression"></param>
        public static bool EvaluateSharePointSiteExpression(string expression)
        {
            // Returns true when the expression is malformed. Callers treat true as an error, so
            // the sense is the inverse of a validity test.
            bool returnValue = false;
            // Regex metacharacters are escaped so each entry matches one literal character. A lone
            // brace in .NET regex matches itself, so "{" and "}" need no escape.
            string[] invalidExpressions = { @"\*", @"\?", "\"", @"<", @">", @"\|", "#", "{", "}", "&", "~","\\+" };

            // check for the configuration string to have been explicitely provided
            if (expression.Length == 0 || expression.StartsWith("_") || expression.StartsWith(".") ||
                expression.EndsWith(".") || expression.Contains(@"\") || expression.EndsWith("/") || expression.IndexOf("..") != -1)
            {
                returnValue = true;
            }

            foreach (string invalidExpression in invalidExpressions)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(invalidExpression.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                {
                    returnValue = true;
                }
            }

            // Checking for the first occurrence of a colon in the URL.            
            int startIndex = expression.IndexOf(":");

            // Strip ports
            if (startIndex != -1)
            {
                startIndex = expression.IndexOf(":", startIndex + 1);
            }

            int lastIndex = expression.LastIndexOf(":");

            //for all other colons return an error string.
            if (startIndex != -1 && lastIndex != -1)
            {
                // More than one colon after the scheme is reported as malformed.
                if (startIndex == lastIndex)
                {
                    // The port colon must sit between "//" and the next slash. In the example,
                    // "//" is at 5, the next "/" is at 18 and the colon is at 13, so the address
                    // is accepted.
                    int colonIndex = expression.IndexOf("//");

                    //Getting the first occurrence of "/" which is after "xxxx://"
                    int forwardSlashIndex = expression.IndexOf("/", colonIndex + 2);

                    // If there is an occurrence of forward slash
                    if (forwardSlashIndex != -1)
                    {
                        //The index of "Colon" must be greater than the index of "//" and lesser than the 
                        //index of the first occurrence of a "/" index starting from the index of "//".
                        if (startIndex > colonIndex && startIndex < forwardSlashIndex)
                        {
                            //This is for for a well Formed URL.
                            // the checks above stand: only a misplaced colon adds to them
                        }
                        else
                        {
                            //Colon found for Host Name.
                            returnValue = true;
                        }
                    }
                    else
                    {
                        // the checks above stand: only a misplaced colon adds to them
                    }
                }
                else
                {
                    //Multiple Colons found
                    returnValue = true;
                }
            }
            else
            {
                //No Colons found.
                // the checks above stand: only a misplaced colon adds to them
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified expression contains
        /// illegal SharePoint list name characters.
        /// </summary>
        /// <param name="expression"></param>
        public static bool EvaluateSharePointListExpression(string expression)
        {
            // The character list is empty, so only the length and dot checks below can reject a
            // list name.
            string[] invalidExpressions = {};

            // A list name is rejected when empty, longer than 255 characters, ending in a dot or
            // containing "..".
            if (expression.Length == 0 || expression.Length > 255 || expression.EndsWith(".") ||
                expression.IndexOf("..") != -1)
            {
                return true;
            }

            foreach (string invalidExpression in invalidExpressions)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(invalidExpression.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified expression contains illegal 
        /// SharePoint folder name characters.
        /// </summary>
        /// <param name="expression"></param>
        public static bool EvaluateSharePointFolderExpression(string expression)
        {
            string[] invalidExpressions = { "~", "#", "%", "&", @"\*", @"\+", "{", "}", ":", "<",
                                            ">", @"\?", @"\|", "\"" };

            // Folder names are limited to 123 characters and may not start or end with a dot,
            // contain "..", contain a backslash or end with a slash.
            if (expression.Length == 0 || expression.Length > 123 || expression.StartsWith(".") ||
                expression.EndsWith(".") || expression.IndexOf("..") != -1 || expression.Contains(@"\") || expression.EndsWith("/"))
            {
                return true;
            }

            foreach (string invalidExpression in invalidExpressions)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(invalidExpression.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified expression contains illegal SharePoint
        /// content type name characters.
        /// </summary>
        /// <param name="expression"></param>
        public static bool EvaluateSharePointContentTypeExpression(string expression)
        {
            // Content type names are checked against these characters, including DEL (0x7F). A
            // name longer than 128 characters or starting with an underscore is also rejected.
            string[] invalidExpressions = { "#", "%", "&", @"\*", ":", "<", ">", @"\?", "/", "{", @"\|", "}", "~", "\x7F" };

            if (expression.Length == 0 || expression.Length > 128 || expression.StartsWith("_") ||
                expression.EndsWith(".") || expression.IndexOf("..") != -1)
            {
                return true;
            }

            foreach (string invalidExpression in invalidExpressions)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(invalidExpression.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified expression contains illegal SharePoint
        /// file name characters.
        /// </summary>
        /// <param name="expression"></param>
        public static bool EvaluateSharePointFileExpression(string expression)
        {
            // File and list item names follow the content type character rules plus the double
            // quote. They may also not start or end with a comma or a dot.
            string[] invalidExpressions = { "#", "%", "&", @"\*", ":", "<", ">", @"\?", "/", "{", @"\|", "}", "~", "\"", "\x7F" };

            if (expression.Length == 0 || expression.Length > 128 || expression.StartsWith(",") ||
                expression.StartsWith(".") || expression.EndsWith(",") || expression.EndsWith(".") || expression.Contains(@"\") ||
                expression.IndexOf("..") != -1)
            {
                return true;
            }

            foreach (string invalidExpression in invalidExpressions)
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(invalidExpression.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (r.Match(expression).Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsWeb(K2TextBox sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                returnValue = false;
            }
            else
            {
                returnValue = IsWeb(GetK2TextBoxField(sharePointSite));
            }

            // return result of validation 
            return returnValue;

        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsWeb(K2Field sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // Reads Parts[0], so the field must have at least one part.
            returnValue = IsWeb(sharePointSite.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsWeb(string sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsSite(sharePointSite);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified url is a top level site collection K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsTopLevelSite(K2TextBox sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                returnValue = false;
            }
            else
            {
                returnValue = IsTopLevelSite(GetK2TextBoxField(sharePointSite));
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified url is a top level site collection K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsTopLevelSite(K2Field sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsTopLevelSite(sharePointSite.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified url is a top level site collection K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsTopLevelSite(string sharePointSite)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // The URL shape is checked before the web service call, so an obviously bad address
            // never goes to the network.
            if (StandardValidation.IsUrl(sharePointSite))
            {
                try
                {
                    using (Webs sharePointWebs = new Webs(sharePointSite))
                    {
                        K2SPWeb web = sharePointWebs.GetWeb(_credentialCache);

                        // A web with no parent web id is the root of its site collection.
                        if (web.ParentWebId == Guid.Empty)
                        {
                            returnValue = true;
                        }
                        else
                        {
                            _errorMessage = SPSharedResources.errorInvalidTopLevelSite;
                            returnValue = false;
                        }
                    }
                }
                catch
                {
                    _errorMessage = SPSharedResources.errorInvalidSite;
                    returnValue = false;
                }
            }
            else
            {
                _errorMessage = SPSharedResources.errorInvalidURL;
                returnValue = false;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a communications web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsSite(K2TextBox sharePointSite)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointSite))
            {
                _errorMessage = SPSharedResources.errorEmptySiteURL;
                returnValue = false;
            }
            else
            {
                returnValue = IsSite(GetK2TextBoxField(sharePointSite));
            }

            // return result of validation 
            return returnValue;

        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a communications web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsSite(K2Field sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsSite(sharePointSite.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsSite(string sharePointSite)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // IsWebServer writes its own reason into _errorMessage. The branch below only supplies
            // a default when it left that empty.
            if (StandardValidation.IsWebServer(sharePointSite, out _errorMessage))
            {
                try
                {
                    using (Webs sharePointWebs = new Webs(sharePointSite))
                    {
                        try
                        {
                            // Exists uses the cached credentials, so access failures surface as
                            // exceptions handled below.
                            returnValue = sharePointWebs.Exists(_credentialCache);
                        }
                        catch (WebException wex)
                        {
                            // HTTP status codes map to user-facing messages: forbidden and
                            // unauthorised give the access message, moved permanently gives the
                            // services message, and not found or unavailable give the no-server
                            // message.
                            HttpWebResponse httpWebResponse = (HttpWebResponse)wex.Response;

                            if (httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
                            {
                                _errorMessage = SPSharedResources.errorUnauthorisedException;
                            }

                            if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                            {
                                _errorMessage = SPSharedResources.errorK2Services;
                            }

                            if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                            {
                                _errorMessage = SPSharedResources.errorK2Services;
                            }

                            if (httpWebResponse.StatusCode == HttpStatusCode.NotFound)
                            {
                                _errorMessage = SPSharedResources.errorNoSharePointServer;
                            }

                            if (httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                            {
                                _errorMessage = SPSharedResources.errorNoSharePointServer;
                            }

                            if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                _errorMessage = SPSharedResources.errorUnauthorisedException;
                            }

                            returnValue = false;
                        }
                        catch (Exception ex)
                        {
                            // Some failures arrive as plain exceptions whose message carries the
                            // HTTP status text. They are matched case-insensitively to the access
                            // message.
                            if (ex.Message.ToUpper() == "401: UNAUTHORISED")
                            {
                                _errorMessage = SPSharedResources.errorUnauthorisedException;
                            }
                            else if (ex.Message.ToUpper() == "407: PROXY AUTHENTICATION REQUIRED")
                            {
                                _errorMessage = SPSharedResources.errorUnauthorisedException;
                            }
                            else
                            {
                                _errorMessage = SPSharedResources.errorSharePointSiteException;
                            }

                            returnValue = false;
                        }
                    }

                    // Any false result ends with the generic invalid-site message, which replaces
                    // the more specific message set in the inner handlers.
                    if (!returnValue)
                    {
                        _errorMessage = SPSharedResources.errorInvalidSite;
                    }
                }
                catch (WebException wex)
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)wex.Response;

                    if (httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
                    {
                        _errorMessage = SPSharedResources.errorUnauthorisedException;
                    }

                    if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                    {
                        _errorMessage = SPSharedResources.errorK2Services;
                    }

                    if (httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                    {
                        _errorMessage = SPSharedResources.errorK2Services;
                    }

                    if (httpWebResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        _errorMessage = SPSharedResources.errorNoSharePointServer;
                    }

                    if (httpWebResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        _errorMessage = SPSharedResources.errorNoSharePointServer;
                    }

                    if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        _errorMessage = SPSharedResources.errorUnauthorisedException;
                    }

                    returnValue = false;
                }
                catch (Exception ex)
                {
                    if (ex.Message.ToUpper() == "401: UNAUTHORISED")
                    {
                        _errorMessage = SPSharedResources.errorUnauthorisedException;
                    }
                    else if (ex.Message.ToUpper() == "407: PROXY AUTHENTICATION REQUIRED")
                    {
                        _errorMessage = SPSharedResources.errorUnauthorisedException;
                    }
                    else
                    {
                        _errorMessage = SPSharedResources.errorSharePointSiteException;
                    }

                    returnValue = false;
                }
            }
            else
            {
                if (_errorMessage == string.Empty)
                {
                    _errorMessage = SPSharedResources.errorNoSharePointServer;
                }

                returnValue = false;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site uses the specified web template.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsWebTemplateType(K2Field sharePointSite, string webTemplate)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsWebTemplateType(sharePointSite.Parts[0].DesignTimeValue, webTemplate);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site uses the specified web template.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="webTemplate">The webtemplate value.</param>
        public bool IsWebTemplateType(string sharePointSite, string webTemplate)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            if (StandardValidation.IsUrl(sharePointSite))
            {
                try
                {
                    using (Webs sharePointWebs = new Webs(sharePointSite))
                    {
                        K2SPWeb web = sharePointWebs.GetWeb(_credentialCache);

                        // Template names are compared without regard to letter case.
                        if (web.WebTemplate.ToUpper() == webTemplate.ToUpper())
                        {
                            returnValue = true;
                        }
                    }

                    if (!returnValue)
                    {
                        _errorMessage = SPSharedResources.errorSiteTemplateMismatch;
                    }
                }
                catch
                {
                    _errorMessage = SPSharedResources.errorInvalidSite;
                    returnValue = false;
                }
            }
            else
            {
                returnValue = false;
                _errorMessage = SPSharedResources.errorInvalidURL;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsList(K2TextBox sharePointSite, K2TextBox sharePointList)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointList))
            {
                _errorMessage = SPSharedResources.errorEmptyList;
                returnValue = false;
            }
            else
            {
                returnValue = IsList(GetK2TextBoxField(sharePointSite), GetK2TextBoxField(sharePointList));
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsList(K2Field sharePointSite, K2Field sharePointList)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsList(sharePointSite.Parts[0].DesignTimeValue, sharePointList.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsList(string sharePointSite, string sharePointList)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            if (StandardValidation.IsUrl(sharePointSite))
            {
                try
                {
                    using (Lists sharePointLists = new Lists(sharePointSite))
                    {
                        // Whether the list exists is decided by the list service under the cached
                        // credentials.
                        returnValue = sharePointLists.Exists(sharePointList, _credentialCache);
                    }

                    if (!returnValue)
                    {
                        _errorMessage = SPSharedResources.errorInvalidList;
                    }
                }
                catch
                {
                    _errorMessage = SPSharedResources.errorInvalidList;
                    returnValue = false;
                }
            }
            else
            {
                returnValue = false;
                _errorMessage = SPSharedResources.errorInvalidURL;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointFolder">The source and field to be evaluated against.</param>
        /// <returns></returns>
        public bool IsDocumentLibrary(K2TextBox sharePointSite, K2TextBox sharePointFolder)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointFolder">The source and field to be evaluated against.</param>
        /// <returns></returns>
        public bool IsDocumentLibrary(K2Field sharePointSite, K2Field sharePointFolder)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointFolder">The source and field to be evaluated against.</param>
        public bool IsDocumentLibrary(string sharePointSite, string sharePointFolder)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        /// <param name="sharePointFolder">The source and field to be evaluated against.</param>
        public bool IsFolder(K2TextBox sharePointSite, K2TextBox sharePointList, K2TextBox sharePointFolder)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            if (StandardValidation.IsEmpty(sharePointFolder))
            {
                _errorMessage = SPSharedResources.errorEmptyFolder;
                returnValue = false;
            }
            else
            {

                returnValue = IsFolder(GetK2TextBoxField(sharePointSite), GetK2TextBoxField(sharePointList), GetK2TextBoxField(sharePointFolder));
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Returns a value indicating whether the specified SharePoint site is a 
        /// K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        /// <param name="sharePointFolder">The source and field to be evaluated against.</param>
        public bool IsFolder(K2Field sharePointSite, K2Field sharePointList, K2Field sharePointFolder)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsFolder(sharePointSite.Parts[0].DesignTimeValue, sharePointList.Parts[0].DesignTimeValue, sharePointFolder.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Returns a value indicating whether the specified SharePoint site is a
        /// K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        /// <param name="sharePointFolder">The source and field to be evaluated against.</param>
        public bool IsFolder(string sharePointSite, string sharePointList, string sharePointFolder)
        {
            bool returnValue = false;
            bool listExists = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            if (StandardValidation.IsUrl(sharePointSite))
            {
                try
                {
                    using (Lists sharePointLists = new Lists(sharePointSite))
                    {
                        listExists = sharePointLists.Exists(sharePointList, _credentialCache);

                        // The folder is only looked up once the list is confirmed, and a missing
                        // list or folder gives the same message.
                        if (listExists)
                        {
                            returnValue = sharePointLists.FolderExists(sharePointList, sharePointFolder, _credentialCache);
                        }
                    }

                    if (!listExists || !returnValue)
                    {
                        _errorMessage = SPSharedResources.errorInvalidFolder;
                    }
                }
                catch
                {
                    _errorMessage = SPSharedResources.errorInvalidFolder;
                    returnValue = false;
                }
            }
            else
            {
                _errorMessage = SPSharedResources.errorInvalidURL;
                returnValue = false;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsFoldersEnabled(K2TextBox sharePointSite, K2TextBox sharePointList)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsFoldersEnabled(K2Field sharePointSite, K2Field sharePointList)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsFoldersEnabled(string sharePointSite, string sharePointList)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            try
            {
                K2SPList list = null;

                using (Lists sharePointLists = new Lists(sharePointSite))
                {
                    list = sharePointLists.GetList(sharePointList, false, false, false, _credentialCache);
                    // Any failure to read the list is treated as folders not enabled.
                    returnValue = list.EnableFolderCreation;
                }
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        /// <param name="sharePointContentType">The designtime source field to be evaluated against.</param>
        public bool IsContentType(K2TextBox sharePointSite, K2TextBox sharePointList, K2TextBox sharePointContentType)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointContentType))
            {
                _errorMessage = SPSharedResources.errorEmptyContentType;
                returnValue = false;
            }
            else
            {
                returnValue = IsContentType(GetK2TextBoxField(sharePointSite), GetK2TextBoxField(sharePointList), GetK2TextBoxField(sharePointContentType));
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        /// <param name="sharePointContentType">The designtime source field to be evaluated against.</param>
        public bool IsContentType(K2Field sharePointSite, K2Field sharePointList, K2Field sharePointContentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsContentType(sharePointSite.Parts[0].DesignTimeValue, sharePointList.Parts[0].DesignTimeValue, sharePointContentType.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        /// <param name="sharePointContentType">The designtime source field to be evaluated against.</param>
        public bool IsContentType(string sharePointSite, string sharePointList, string sharePointContentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            if (StandardValidation.IsUrl(sharePointSite))
            {
                try
                {
                    // first we need to get the content type enabled from the list first
                    K2SPList list = null;
                    using (Lists sharePointLists = new Lists(sharePointSite))
                    {
                        // The list is fetched with its content types so they can be matched by
                        // name below.
                        list = sharePointLists.GetList(sharePointList, false, true, false, _credentialCache);
                    }

                    foreach (K2SPContentType contenttype in list.ContentTypes)
                    {
                        // Names match case-insensitively, and all content types are scanned even
                        // after a match.
                        if (String.Compare(contenttype.Name, sharePointContentType, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            returnValue = true;
                        }
                    }

                    if (!returnValue)
                    {
                        _errorMessage = SPSharedResources.errorInvalidContentType;
                    }
                }
                catch
                {
                    _errorMessage = SPSharedResources.errorInvalidContentType;
                    returnValue = false;
                }
            }
            else
            {
                returnValue = false;
                _errorMessage = SPSharedResources.errorInvalidURL;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 site.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointContentType">The designtime source field to be evaluated against.</param>
        public bool IsContentType(K2TextBox sharePointSite, K2TextBox sharePointContentType)
        {
            bool returnValue = false;
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            // k2 text field may not be empty
            if (StandardValidation.IsEmpty(sharePointContentType))
            {
                _errorMessage = SPSharedResources.errorEmptyContentType;
                returnValue = false;
            }
            else
            {
                returnValue = IsContentType(GetK2TextBoxField(sharePointSite), GetK2TextBoxField(sharePointContentType));
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointContentType">The designtime source field to be evaluated against.</param>
        public bool IsContentType(K2Field sharePointSite, K2Field sharePointContentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            returnValue = IsContentType(sharePointSite.Parts[0].DesignTimeValue, sharePointContentType.Parts[0].DesignTimeValue);

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointContentType">The designtime source field to be evaluated against.</param>
        public bool IsContentType(string sharePointSite, string sharePointContentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            if (StandardValidation.IsUrl(sharePointSite))
            {
                try
                {
                    using (ContentTypes sharePointContentTypes = new ContentTypes(sharePointSite))
                    {
                        returnValue = sharePointContentTypes.Exists(sharePointContentType, _credentialCache);
                    }

                    if (!returnValue)
                    {
                        _errorMessage = SPSharedResources.errorInvalidContentType;
                    }
                }
                catch
                {
                    _errorMessage = SPSharedResources.errorInvalidContentType;
                    returnValue = false;
                }
            }
            else
            {
                returnValue = false;
                _errorMessage = SPSharedResources.errorInvalidURL;
            }

            // return result of validation 
            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsContentTypesEnabled(K2TextBox sharePointSite, K2TextBox sharePointList)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsContentTypesEnabled(K2Field sharePointSite, K2Field sharePointList)
        {
            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return true;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsContentTypesEnabled(string sharePointSite, string sharePointList)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            try
            {
                K2SPList list = null;
                using (Lists sharePointLists = new Lists(sharePointSite))
                {
                    list = sharePointLists.GetList(sharePointList, false, false, false, _credentialCache);
                    // Any failure to read the list is treated as content types disabled.
                    returnValue = list.ContentTypesEnabled;
                }
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsContentTypesInstalled(K2TextBox sharePointSite)
        {
            return false;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsContentTypesInstalled(K2Field sharePointSite)
        {
            return IsContentTypesInstalled(sharePointSite.Parts[0].DesignTimeValue);
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 web.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        public bool IsContentTypesInstalled(string sharePointSite)
        {
            bool returnValue = false;
            try
            {
                K2SPWeb web = null;
                using (Webs sharePointWebs = new Webs(sharePointSite))
                {
                    web = sharePointWebs.GetWeb(_credentialCache);
                    // A site is treated as having content types when its web reports at least one.
                    if (web.ContentTypes.Length > 0)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsContentTypesInstalled(K2TextBox sharePointSite, K2TextBox sharePointList)
        {
            return false;

        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsContentTypesInstalled(K2Field sharePointSite, K2Field sharePointList)
        {
            return IsContentTypesInstalled(sharePointSite.Parts[0].DesignTimeValue, sharePointList.Parts[0].DesignTimeValue);
        }

        /// <summary>
        /// Determines whether the specified SharePoint site is a K2 list.
        /// </summary>
        /// <param name="sharePointSite">The source and field to be evaluated against.</param>
        /// <param name="sharePointList">The source and field to be evaluated against.</param>
        public bool IsContentTypesInstalled(string sharePointSite, string sharePointList)
        {
            bool returnValue = false;

            try
            {
                K2SPList list = null;
                using (Lists sharePointLists = new Lists(sharePointSite))
                {
                    list = sharePointLists.GetList(sharePointList, false, false, false, _credentialCache);
                    // Any failure to read the list counts as having no content types.
                    if (list.HasContentTypes)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified contenttype is the default content type for
        /// a specified list.
        /// </summary>
        /// <param name="sharePointSite"></param>
        /// <param name="sharePointList"></param>
        /// <param name="contentType"></param>
        public bool IsDefaultContentType(K2TextBox sharePointSite, K2TextBox sharePointList, K2TextBox contentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified contenttype is the default content type for
        /// a specified list.
        /// </summary>
        /// <param name="sharePointSite"></param>
        /// <param name="sharePointList"></param>
        /// <param name="contentType"></param>
        public bool IsDefaultContentType(K2Field sharePointSite, K2Field sharePointList, K2Field contentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified contenttype is the default content type for
        /// a specified list.
        /// </summary>
        /// <param name="sharePointSite"></param>
        /// <param name="sharePointList"></param>
        /// <param name="contentType"></param>
        public bool IsDefaultContentType(string sharePointSite, string sharePointList, string contentType)
        {
            bool returnValue = false;

            _errorMessage = string.Empty;
            _exceptionMessage = string.Empty;

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified K2Field contains ONLY K2FieldValuePart items.
        /// </summary>
        /// <param name="sharePointField">The field to be evaluated.</param>
        public bool IsValueTypePartField(K2Field sharePointField)
        {
            // Returns true for a field with no parts, so callers test Parts.Count first where
            // emptiness matters.
            foreach (K2FieldPart part in sharePointField.Parts)
            {
                if (!(part is ValueTypePart))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified K2Field contains ONLY SmartObjectFieldPart items.
        /// </summary>
        /// <param name="sharePointField">The field to be evaluated.</param>
        public bool IsSmartObjectTypePartField(K2Field sharePointField)
        {
            // Also true for a field with no parts, which is why the folder, group and item checks
            // test for zero parts before calling it.
            foreach (K2FieldPart part in sharePointField.Parts)
            {
                if (!(part is SmartObjectFieldPart))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The environment settings connection string.
        /// </summary>
        private string ConnectionString
        {
            get 
            {
                return SourceCode.Configuration.ConfigurationManager.HostServer;  
            }
        }

        /// <summary>
        ///  Reads the default list and (if available) item field value 
        ///  from the environment settings database for the specified
        ///  sharePointSite.
        /// </summary>
        /// <param name="sharePointSite">The sharepoint site field to be populated.</param>
        /// <returns></returns>
        public bool ReadEnvironmentSharePointSite(K2Field sharePointSite)
        {
            // declare local references
            EnvironmentSettingsManager settingsManager = null;
            EnvironmentField field = null;

            // return settings manager referenced to server
            settingsManager = new EnvironmentSettingsManager(false);
            // The host server address from configuration serves as the environment settings
            // connection string.
            settingsManager.ConnectionString = ConnectionString;
            settingsManager.InitializeSettingsManager(false);

            // check whether to be sure whether to query for templates
            if (!string.IsNullOrEmpty(ConnectionString) && settingsManager.EnvironmentTemplates.Count <= 0)
            {
                // tempate with name not included so let's go get the settings
                settingsManager.ConnectToServer();
                settingsManager.InitializeSettingsManager(true);
                settingsManager.Disconnect();
            }

            // now get the specified list field
            field = settingsManager.CurrentEnvironment.GetDefaultField(typeof(SharePointURL));
            try
            {
                if (field != null && field.Value.Length > 0)
                {
                    // The site field is replaced, not appended, so it ends up holding only the
                    // environment value.
                    sharePointSite.Parts.Clear();
                    sharePointSite.Parts.Add(field.Value);
                }
                else
                {
                    return false;
                }
            }
            catch
            {
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager = null;
                }

                if (field != null)
                {
                    field = null;
                }
            }

            return true;
        }
        #endregion

        #region Dispose and Dead Methods

        /// <summary>
        /// Releases the resources held by the SharePointValidation class.
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless and stops the finalizer from running
            // afterwards.
            if (!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Exposes the ability to override dispose code for a collection
        /// of managed and unmanaged objects.
        /// </summary>
        /// <param name="disposing">A parameter indicating whether the method has been called 
        /// directly or indirectly by a user's code. Managed and unmanaged resources 
        /// can be disposed when disposing equals true. Only unmanaged resources can be 
        /// disposed when disposing equals false.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the dialog. The finalizer path drops references
            // without touching other managed objects.
            if (disposing)
            {
                // if disposing equals true, dispose all managed 
                // and unmanaged resources
                if (_k2SPDialog != null)
                {
                    _k2SPDialog.Dispose();
                }
            }

            // release unmanaged resources. If disposing is false, 
            // only the following code is executed
            _k2SPDialog               = null;
            _wizardHost               = null;
            _persistableObject        = null;
            _credentialCache          = null;
            _internalSharePointSite   = null;
            _internalSharePointList = null;
            _internalSharePointContentType = null;
        }

        /// <summary>
        /// Exposes the ability of the consumer class to determine whether this 
        /// class has been disposed of from memory.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion        
    }
}
