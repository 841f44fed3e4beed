/*
 * A wizard page that binds a process association to a SmartObject, names the association and sets
 * whether each side of the link is one-to-one or one-to-many. The constructor stores the
 * association, its definition and the process. OnInitialized loads the controls from any existing
 * binding, and OnActivate points the SmartObject field at the process. Adding a SmartObject part
 * goes through txtSmartObject_AddingFieldPart, then txtSmartObject_FieldPartAdded and
 * InitializeRelationshipContent, which shows the relationship grid, suggests a unique name and
 * relabels the radio buttons using _soName. OnValidate writes the binding, name and cardinalities
 * back to the association.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Design;
using SourceCode.SharePoint.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Plugins;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Interaction logic for AssociationsDetailPage.xaml
    /// </summary>
    public partial class AssociationsDetailPage : WizardPage
    {
        #region Class Members
        /// <summary>
        /// The association being edited; OnInitialized reads it and OnValidate writes the user's
        /// choices into it.
        /// </summary>
        private Association _processAssociation;
        /// <summary>
        /// Holds the existing associations, which are searched by alias name to keep names unique.
        /// </summary>
        AssociationsPropertyDefinition _processAssociationDefinition;
        private Process _process;
        /// <summary>
        /// Concatenated text of the SmartObject field's parts, set by InitializeRelationshipContent
        /// and used in the radio labels; null until a SmartObject has been processed.
        /// </summary>
        string _soName;
        #endregion

        #region Constructors
        /// <summary>
        /// The fields are assigned before InitializeComponent because OnInitialized, which reads
        /// _processAssociation, can run while the XAML loads.
        /// </summary>
        public AssociationsDetailPage(AssociationsPropertyDefinition processAssociationDefinition, Association processAssociation, Process process)
        {
            _processAssociation = processAssociation;
            _processAssociationDefinition = processAssociationDefinition;
            _process = process;

            InitializeComponent();

            PageHelpIndex = "23002";
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Fills the controls from the association; any exception is shown in a message box instead
        /// of propagating.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            try
            {
                base.OnInitialized(e);

                Enabled = true;

                Common.InitializeResources(this);

                K2Field field = new K2Field();
                field.Parts.Add(_processAssociation.AliasName);
                txtAssocName.K2Field = field;

                txtSmartObject.ContextBrowserButton = btContextSmartObject;
                txtSmartObject.OverrideInfoMessage = true;
                txtSmartObject.InfoMessage = global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.txtSmartObject_InfoMessage;

                // When a binding already exists, the SmartObject is restored and the grid is
                // shown; the radio buttons are set after InitializeRelationshipContent because
                // that call resets both of them to one-to-one.
                if (_processAssociation.BindingObject != null)
                {
                    K2Field onlyOneField = new K2Field();
                    onlyOneField.Parts.Add(_processAssociation.BindingObject);
                    txtSmartObject.K2Field = onlyOneField;

                    // With ignoreValueParts true, a default name is offered only if some part is
                    // not a ValueTypePart, and only if the alias name set above was empty.
                    InitializeRelationshipContent(Visibility.Visible, true);

                    if (_processAssociation.ProcessAssociationType == Association.AssociationTypes.OneToMany)
                        rbOneProcManySO.IsChecked = true;
                    else
                        rbOneProcOneSO.IsChecked = true;

                    if (_processAssociation.SmartObjectAssociationType == Association.AssociationTypes.OneToMany)
                        rbOneSOManyProc.IsChecked = true;
                    else
                        rbOneSOOneProc.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                //Show Messagebox
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Clearing the SmartObject hides the grid and empties the name, so the next selection can
        /// suggest a fresh default name.
        /// </summary>
        private void SmartObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtSmartObject.DesignTimeValue))
            {
                grdRelationshipDef.Visibility = Visibility.Hidden;
                txtAssocName.Clear();
            }
        }

        /// <summary>
        /// Runs on each activation, limiting the SmartObject picker to SmartObjectFieldPart items;
        /// if there is no host, nothing is configured but the page still activates.
        /// </summary>
        protected override bool OnActivate()
        {
            if (Wizard.Host != null)
            {
                this.txtSmartObject.PluginContext = this._process;
                this.txtSmartObject.FieldPartFilter = new Type[] { typeof(SmartObjectFieldPart) };
                this.txtSmartObject.ParentWindowHandle = Wizard.Host.WindowHandle;
                DataContext = this;
            }
            return true;
        }

        /// <summary>
        /// Checks run in order: SmartObject, then name uniqueness, then cardinalities and alias are
        /// written. The binding is stored before the name check, so a failed name check still
        /// leaves the new binding on the association.
        /// </summary>
        protected override bool OnValidate()
        {
            if (txtSmartObject.IsEmpty)
            {
                ShowK2Error(txtSmartObject, global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblErrorSmartObject);
                return false;
            }
            else
            {
                // Only the first part is inspected, since txtSmartObject_AddingFieldPart leaves
                // the field holding a single part.
                K2FieldPart part = txtSmartObject.K2Field.Parts[0];

                if (part is SmartObjectFieldPart)
                {
                    if (_processAssociation.BindingObject != null)
                    {
                        // The binding is replaced with a clone only when the SmartObject text
                        // differs, ignoring case, so the association does not hold the text box's
                        // own part instance.
                        if (!_processAssociation.BindingObject.Text.Equals(part.Text, StringComparison.InvariantCultureIgnoreCase))
                            _processAssociation.BindingObject = part.Clone<K2FieldPart>() as SmartObjectFieldPart;
                    }
                    else
                        _processAssociation.BindingObject = part.Clone<K2FieldPart>() as SmartObjectFieldPart;
                }
                else
                {
                    ShowK2Error(txtSmartObject, global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblErrorSmartObject);
                    return false;
                }
            }

            string aliasName = txtAssocName.K2Field.Text;

            // A name match is allowed only when it is this same association, compared by Guid
            // string.
            Association checkExist = _processAssociationDefinition.FindAssociation(aliasName);
            if (checkExist != null)
            {
                if (!string.Equals(checkExist.Guid.ToString(), _processAssociation.Guid.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    ShowK2Error(txtAssocName, global::SourceCode.Workflow.Wizards.Associations.Resources.Resources.lblAssocName);
                    return false;
                }
            }

            // One SmartObject to one process maps to OneToOne; the other radio button maps to
            // OneToMany. The process side below follows the same rule.
            if (rbOneSOOneProc.IsChecked.Value)
                _processAssociation.SmartObjectAssociationType = Association.AssociationTypes.OneToOne;
            else
                _processAssociation.SmartObjectAssociationType = Association.AssociationTypes.OneToMany;

            if (rbOneProcOneSO.IsChecked.Value)
                _processAssociation.ProcessAssociationType = Association.AssociationTypes.OneToOne;
            else
                _processAssociation.ProcessAssociationType = Association.AssociationTypes.OneToMany;

            _processAssociation.AliasName = aliasName;

            return base.OnValidate();
        }

        /// <summary>
        /// Both field controls are disposed and set to null, after which the handlers that use them
        /// without null checks would fail.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (txtSmartObject != null)
                {
                    txtSmartObject.Dispose();
                    txtSmartObject = null;
                }

                if (txtAssocName != null)
                {
                    txtAssocName.Dispose();
                    txtAssocName = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProcessName
        {
            get { return _process.Name; }
        }

        /// <summary>
        /// Returns _soName, which is null before any SmartObject has been handled.
        /// </summary>
        public string SmartObjectName
        {
            get { return _soName; }
        }

        /// <summary>
        /// Accepts only a SmartObjectFieldPart, clearing its selected returns and method so that
        /// only the object itself is bound. Returning false rejects the part and shows an error,
        /// and any exception is shown on the field.
        /// </summary>
        private bool txtSmartObject_AddingFieldPart(object sender, K2FieldPart part)
        {
            bool addPart = false;
            try
            {
                if (part is SmartObjectFieldPart)
                {
                    foreach (PersistableObjectDictionaryEntry rde in (part as SmartObjectFieldPart).Properties.Returns)
                    {
                        Return r = (Return)rde.Value;
                        r.IsSelected = false;
                    }

                    (part as SmartObjectFieldPart).MethodName = new K2Field();
                    (part as SmartObjectFieldPart).MethodDisplayName = new K2Field();

                    // Replaces the whole field rather than appending, so it never holds more than
                    // this one part.
                    txtSmartObject.K2Field = new K2Field(new K2FieldPart[] { part });
                    addPart = true;
                }

                if (addPart)
                    HideK2Error(txtSmartObject);
                else
                {
                    ShowK2Error(txtSmartObject, SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.errSmartObjectEventItemSelectionPage_SmartObject);
                }
            }
            catch (Exception ex)
            {
                ShowK2Error(txtSmartObject, ex.Message);
            }

            return addPart;
        }

        /// <summary>
        /// Runs after a part is accepted: a non-empty field reveals the relationship grid, and an
        /// empty one resets the grid and name as clearing does.
        /// </summary>
        private void txtSmartObject_FieldPartAdded(object sender, K2FieldPart part)
        {
            if (!txtSmartObject.IsEmpty)
            {
                InitializeRelationshipContent(Visibility.Visible, true);
            }
            else
            {
                grdRelationshipDef.Visibility = Visibility.Hidden;
                txtAssocName.Clear();
            }
        }

        /// <summary>
        /// Shows or hides the grid and always resets both radio groups to one-to-one. When visible
        /// with a SmartObject, it rebuilds _soName and, if the name box is empty, suggests "process
        /// - SmartObject" made unique by appending "1". For example, process Leave and SmartObject
        /// Employee with "Leave - Employee" taken gives "Leave - Employee1".
        /// </summary>
        private void InitializeRelationshipContent(Visibility visibility, bool ignoreValueParts)
        {
            this.grdRelationshipDef.Visibility = visibility;

            this.rbOneProcOneSO.IsChecked = true;
            this.rbOneSOOneProc.IsChecked = true;

            if (visibility == Visibility.Visible && !txtSmartObject.IsEmpty)
            {
                string prevSOName = _soName;
                string soName = string.Empty;
                bool showMessage = false;
                if (!ignoreValueParts)
                    showMessage = true;

                foreach (SourceCode.Workflow.Authoring.K2FieldPart part in txtSmartObject.K2Field.Parts)
                {
                    soName += part.Text;
                    if (!(part is ValueTypePart) || showMessage)
                        showMessage = true;
                }

                _soName = soName;

                if (txtAssocName.IsEmpty)
                {
                    soName = ProcessName + " - " + soName;

                    // Each collision appends another "1", so "Leave - Employee1" being taken too
                    // gives "Leave - Employee11".
                    while (_processAssociationDefinition.FindAssociation(soName) != null)
                        soName += "1";

                    if (!string.IsNullOrEmpty(soName) && showMessage)
                    {
                        K2Field field = new K2Field();
                        field.Parts.Add(new ValueTypePart(soName));
                        txtAssocName.K2Field = field;
                    }
                }

                // On the first call prevSOName is null, so the labels are always built once; after
                // that they are rebuilt only when the SmartObject text changes.
                if (!string.Equals(prevSOName, _soName))
                {
                    rbOneSOOneProc.Content = this.GetRadioContent(rbOneSOOneProc);
                    rbOneSOManyProc.Content = this.GetRadioContent(rbOneSOManyProc);
                    rbOneProcOneSO.Content = this.GetRadioContent(rbOneProcOneSO);
                    rbOneProcManySO.Content = this.GetRadioContent(rbOneProcManySO);
                }
            }
        }

        /// <summary>
        /// Looks up a format string keyed by the radio button's Name and fills {0} with the process
        /// name and {1} with _soName; a new resource manager is created and disposed on each call.
        /// </summary>
        private string GetRadioContent(RadioButton rb)
        {
            using (SourceCode.Workflow.WizardFramework.Localization.ResManager resManager = new SourceCode.Workflow.WizardFramework.Localization.ResManager(Common.LocalizationResourcesBaseName))
            {
                string content = resManager.GetString(rb.Name);
                string radioContent = string.Format(content, ProcessName, _soName);
                return radioContent;
            }
        }
    }
}
