/*
 * Lets the user choose one SmartObject method in a field box and writes that choice into an
 * ASPNETSmartObjectSource. Activating the page loads the source's field into the box. Leaving the
 * page refreshes the chosen part and copies its name, server, method name and method type into the
 * source. SyncMethods then reconciles the source's input and return property lists with the part's
 * fields. WizardPages must be assigned before validation, because OnValidate reads its Length.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using InputField = SourceCode.Workflow.Design.Input;
using ReturnField = SourceCode.Workflow.Design.Return;
using PropertyCollection = SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared.ASPNETPropertyCollection;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint
{
    public partial class SmartObjectSelectionPage : WizardPage
    {
        private ASPNETSmartObjectSource _aspnetSmartObjectSource;
        private ResManager _resMngr;
        private IWizardPage[] _wizardPages;
        private Button _btnContextSmartObject = new Button();

        public SmartObjectSelectionPage(PropertyWizard Wizard, ASPNETSmartObjectSource ASPNETSmartObjectSource)
        {
            // Wizard is set before InitializeComponent because WPF raises OnInitialized while the
            // XAML loads, and InitializeControls passes Wizard to AddContextService.
            base.Wizard = Wizard;
            _aspnetSmartObjectSource = ASPNETSmartObjectSource;
            InitializeComponent();
            PageHelpIndex = "07001";
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    // Built on first access and reused by every later call, including
                    // GetResString.
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.FormsGeneration.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public IWizardPage[] WizardPages
        {
            get { return _wizardPages; }
            set { _wizardPages = value; }
        }

        protected override bool OnActivate()
        {
            LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            SaveData();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            HideK2Error(txtSmartObject);

            // The third page is made visible again first, so a list method chosen earlier does not
            // leave it hidden after the user picks a different method; it also stays visible when
            // validation fails below.
            if (WizardPages.Length > 2)
            {
                WizardPages[2].Visible = true;
            }

            if (txtSmartObject.K2Field.Parts.Count == 0)
            {
                ShowK2Error(txtSmartObject, GetResString("errorSpecifyValue"));
                return false;
            }

            // A selection that names a SmartObject but no method is rejected with the same error
            // as an empty box.
            if ((txtSmartObject.K2Field.Parts[0] as SmartObjectFieldPart).IsSmartObjectOnly)
            {
                ShowK2Error(txtSmartObject, GetResString("errorSpecifyValue"));
                return false;
            }

            // List methods hide the third page, but only when at least three pages are registered.
            if (((SmartObjectFieldPart)txtSmartObject.K2Field.Parts[0]).IsListMethod && WizardPages.Length > 2)
            {
                WizardPages[2].Visible = false;
            }

            return base.OnValidate();
        }

        protected override void OnInitialized(EventArgs e)
        {
            ResMngr.InitializeResources(this);
            InitializeControls();
            base.OnInitialized(e);
        }

        private void LoadData()
        {
            txtSmartObject.ParentWindowHandle = Wizard.Host.WindowHandle;
            txtSmartObject.K2Field = _aspnetSmartObjectSource.SmartObjectField;
            txtSmartObject.DisableSmartWindow = true;
        }

        private void SaveData()
        {
            // An empty box, or a first part that is not a SmartObject part, leaves every stored
            // value in the source unchanged.
            if (txtSmartObject.K2Field.Parts.Count == 0)
            {
                return;
            }

            SmartObjectFieldPart smartObjectPart = txtSmartObject.K2Field.Parts[0] as SmartObjectFieldPart;
            if (smartObjectPart == null)
            {
                return;
            }

            try
            {
                // A failed refresh is ignored and saving continues with whatever data the part
                // already holds.
                smartObjectPart.Refresh(Wizard.Host.ServiceProvider);
            }
            catch
            {
            }

            // When the selection text differs from the stored field, for example after switching
            // from one method to another, both stored lists are emptied, so SyncMethods rebuilds
            // them only from the new method instead of merging old entries.
            if (((K2FieldPart)_aspnetSmartObjectSource.SmartObjectField).Text != ((K2FieldPart)smartObjectPart).Text)
            {
                _aspnetSmartObjectSource.MethodInputProperties.Clear();
                _aspnetSmartObjectSource.MethodReturnProperties.Clear();
            }

            _aspnetSmartObjectSource.SmartObjectField = txtSmartObject.K2Field;
            _aspnetSmartObjectSource.SmartObjectName = ((K2FieldPart)smartObjectPart.Name).DesignTimeValue;
            // The server field is stored as a clone rather than as the part's own Server object.
            _aspnetSmartObjectSource.SmartObjectServer = smartObjectPart.Server.Clone<K2Field>();
            _aspnetSmartObjectSource.MethodName = ((K2FieldPart)smartObjectPart.MethodName).DesignTimeValue;
            _aspnetSmartObjectSource.MethodType = ((K2FieldPart)smartObjectPart.MethodType).DesignTimeValue;

            SyncMethods(_aspnetSmartObjectSource.MethodInputProperties, smartObjectPart.Properties.Inputs);
            SyncMethods(_aspnetSmartObjectSource.MethodReturnProperties, smartObjectPart.Properties.Returns);
        }

        /// <summary>
        /// Adds each SmartObject input whose name is missing, removes stored properties whose name
        /// is gone, and corrects the converted type of properties that remain.
        /// </summary>
        private void SyncMethods(PropertyCollection aspnetProperties, PersistableObjectDictionary<InputField> smartProperties)
        {
            foreach (InputField input in smartProperties.Values)
            {
                if (!aspnetProperties.Contains(input.Name))
                {
                    aspnetProperties.Add(CreateASPNETProperty(input.Name, input.Type, input.IsUnique));
                }
            }

            // The loop runs backward so that removing an item does not shift indexes still to be
            // visited. With stored [a, b, c] and inputs {a, c}: i=2 keeps c, i=1 removes b, i=0
            // keeps a.
            for (int i = aspnetProperties.Count - 1; i >= 0; i--)
            {
                ASPNETProperty property = aspnetProperties[i];
                if (!smartProperties.ContainsKey(property.PropertyName))
                {
                    aspnetProperties.Remove(property);
                }
                else if (!property.PropertyType.Equals(ASPNETHelper.GetCorrectType(smartProperties[property.PropertyName].Type)))
                {
                    // Only PropertyType is brought up to date; SmartObjType and IsUnique keep the
                    // values they were created with.
                    property.PropertyType = ASPNETHelper.GetCorrectType(smartProperties[property.PropertyName].Type);
                }
            }
        }

        /// <summary>
        /// Same reconciliation as the input overload, applied to return fields.
        /// </summary>
        private void SyncMethods(PropertyCollection aspnetProperties, PersistableObjectDictionary<ReturnField> smartProperties)
        {
            foreach (ReturnField returnField in smartProperties.Values)
            {
                if (!aspnetProperties.Contains(returnField.Name))
                {
                    aspnetProperties.Add(CreateASPNETProperty(returnField.Name, returnField.Type, returnField.IsUnique));
                }
            }

            for (int i = aspnetProperties.Count - 1; i >= 0; i--)
            {
                ASPNETProperty property = aspnetProperties[i];
                if (!smartProperties.ContainsKey(property.PropertyName))
                {
                    aspnetProperties.Remove(property);
                }
                else if (!property.PropertyType.Equals(ASPNETHelper.GetCorrectType(smartProperties[property.PropertyName].Type)))
                {
                    property.PropertyType = ASPNETHelper.GetCorrectType(smartProperties[property.PropertyName].Type);
                }
            }
        }

        /// <summary>
        /// Keeps the raw SmartObject type string in SmartObjType and its converted form in
        /// PropertyType, which SyncMethods compares on later saves.
        /// </summary>
        private ASPNETProperty CreateASPNETProperty(string name, string type, bool isUnique)
        {
            ASPNETProperty property = new ASPNETProperty();
            property.PropertyName = name;
            property.SmartObjType = type;
            property.PropertyType = ASPNETHelper.GetCorrectType(type);
            property.IsUnique = isUnique;
            return property;
        }

        private void InitializeControls()
        {
            try
            {
                // The box accepts a single SmartObject part, chosen by browsing or drag and drop,
                // never typed text.
                Type[] fieldPartFilter = new Type[] { typeof(SmartObjectFieldPart) };
                txtSmartObject.FieldPartFilter = fieldPartFilter;
                txtSmartObject.AllowUserInput = false;
                txtSmartObject.IsRequired = true;
                txtSmartObject.AllowDrop = true;
                txtSmartObject.SingleField = true;

                // The context button is placed in column 3, row 2 of grdMain and linked to the box
                // as its browser button.
                Grid.SetColumn(_btnContextSmartObject, 3);
                Grid.SetRow(_btnContextSmartObject, 2);
                grdMain.Children.Add(_btnContextSmartObject);
                _btnContextSmartObject.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
                txtSmartObject.ContextBrowserButton = _btnContextSmartObject;

                Common.Shared.AddContextService(txtSmartObject, Wizard);

                // Every text change calls PopulateMethodsList.
                txtSmartObject.TextChanged += txtSmartObject_TextChanged;
            }
            catch
            {
            }
        }

        private void txtSmartObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            PopulateMethodsList();
        }

        private string GetResString(string field)
        {
            return ResMngr.GetString(field);
        }

        private void PopulateMethodsList()
        {
            int partCount = txtSmartObject.K2Field.Parts.Count;
        }
    }
}
