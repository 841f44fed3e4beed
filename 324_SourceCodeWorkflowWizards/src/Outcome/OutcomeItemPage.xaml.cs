/*
 * A wizard page that edits one outcome item's name, description and rule. The constructor builds
 * the page, limits both text boxes to typed text and places a rule editor grid in the layout. Each
 * activation calls LoadData, which fills the boxes from the item and sets up the grid on the first
 * activation only. On validation, ValidData checks the name, and only if it passes does SaveData
 * write the name, display name, description and rule back into the same item object. The
 * _hasInitialized flag is set by LoadData and controls both the one-time grid setup and which name
 * a new item shows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Design.Outcome.Base;

namespace SourceCode.Workflow.Wizards.Outcome
{
	/// <summary>
	/// Interaction logic for OutcomeItemPage.xaml
	/// </summary>
	public partial class OutcomeItemPage : WizardFramework.WizardPage
	{
		private bool _newitem;
		private SimpleRules.RuleEditorGrid _editorGrid;
        /// <summary>
        /// Becomes true after the first LoadData that has a grid, and stays true for the life of
        /// the page.
        /// </summary>
        private bool _hasInitialized = false;
        private IWizardHostService _host;

        private Design.Outcome.Base.OutcomeItem _outcomeitem;
		
		/// <summary>
		/// When newitem is true, the name box starts empty on the first load instead of showing the
		/// item's current name.
		/// </summary>
		public OutcomeItemPage(IWizardHostService host, PersistableContainerObject dataObject, Design.Outcome.Base.OutcomeItem outcomeitem, bool newitem)
			:base(dataObject)
		{
			InitializeComponent();
            InitializeResources();
            InitializeK2TextBox();
			
			_newitem = newitem;
			_outcomeitem = outcomeitem;
            _host = host;

			// The grid is created in code rather than markup and added as a child of
			// grdRuleEditorGrid; Focusable is false so the grid element itself takes no keyboard
			// focus.
			_editorGrid = new SimpleRules.RuleEditorGrid();
			_editorGrid.Focusable = false;
            grdRuleEditorGrid.Children.Add(_editorGrid);

            PageHelpIndex = "39004";
			
		}

		protected override bool OnActivate()
		{
            LoadData();
			return true;
		}

		protected override bool OnDeactivate()
		{
			return true;
		}

		protected override bool OnValidate()
		{
			// SaveData runs only after validation succeeds, so an invalid name is never written to
			// the item.
			bool result = ValidData();
			if (result)
			{
				SaveData();
			}
			return result;
		}

		private void InitializeResources()
		{
			try
			{
				using (WizardFramework.Localization.ResManager resmgr = new WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.Outcome.Resources.Resource"))
				{
					resmgr.InitializeResources(this);
				}
			}
			catch (Exception ex)
			{
				// A failure while loading resources is shown to the user as an error dialog and is
				// not rethrown, so construction continues.
				global::SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, global::SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(),
                    new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
		}

        public void InitializeK2TextBox()
        {            
            // Only ValueTypePart is allowed, so each box holds plain typed text, and the default
            // info message is replaced with the typed-text hint.
            this.k2txtName.FieldPartFilter = new Type[]{typeof(Design.ValueTypePart)};
            this.k2txtName.OverrideInfoMessage = true;
            this.k2txtName.InfoMessage = Wizards.Resources.k2textbox_TypeText;

            this.k2txtDescription.FieldPartFilter = new Type[] { typeof(Design.ValueTypePart) };
            this.k2txtDescription.OverrideInfoMessage = true;
            this.k2txtDescription.InfoMessage = Wizards.Resources.k2textbox_TypeText;
        }

		public void LoadData()
		{            
			// For example, a new item on its first activation gets an empty name box, but on any
			// later activation the item's current Name is shown.
			if (!_newitem || _hasInitialized)
            {
                this.k2txtName.K2Field = new Authoring.K2Field(new Design.ValueTypePart(((SourceCode.Framework.Design.NamedObject)_outcomeitem).Name));
            }
            else
            {
                this.k2txtName.K2Field = new Authoring.K2Field();
            }

            this.k2txtDescription.K2Field = new Authoring.K2Field(new Design.ValueTypePart(((SourceCode.Framework.Design.NamedObject)_outcomeitem).Description));

            if (this._editorGrid != null)
            {
                if (!_hasInitialized)
                {
                    // The grid gets the item's rule only once, so edits made in the grid survive
                    // later activations instead of being reset.
                    this._editorGrid.Initialize(_host.WindowHandle, DataObject, _outcomeitem.Rule);
                    _hasInitialized = true;
                }
            }
        }

        public bool ValidData()
		{
			bool isvalid = true;
            #region Name Validation
            if (this.k2txtName.IsEmpty)
            {
                ShowK2Error(this.k2txtName, Outcome.Resources.Resource.errOutcomeItemPage_Name);
                isvalid = false;
            }
            else
            {
                string errormessage = String.Empty;
                // A non-empty name must also pass the object-name check for this item; the check's
                // message is shown as the error, and HideK2Error clears any earlier error once the
                // name is valid.
                if (!Validation.StandardValidation.IsValidK2ObjectName(_outcomeitem, this.k2txtName.DesignTimeValue, out errormessage))
                {
                    ShowK2Error(this.k2txtName, errormessage);
                    isvalid = false;
                }
                else
                {
                    HideK2Error(this.k2txtName);
                }
            }
            #endregion

            return isvalid;
		}

		/// <summary>
		/// Name and DisplayName both take the value of the name box.
		/// </summary>
		public void SaveData()
		{
            ((SourceCode.Framework.Design.NamedObject)_outcomeitem).Name = this.k2txtName.DesignTimeValue;
            ((SourceCode.Framework.Design.NamedObject)_outcomeitem).DisplayName = this.k2txtName.DesignTimeValue;
            ((SourceCode.Framework.Design.NamedObject)_outcomeitem).Description = this.k2txtDescription.DesignTimeValue;
            // GetRule reads the grid, which LoadData must have initialized first.
            this._outcomeitem.Rule = this._editorGrid.GetRule();            
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
            this.k2txtName.Focus();		
		}

        /// <summary>
        /// Returns the same item passed to the constructor, with any SaveData changes applied in
        /// place.
        /// </summary>
        public Design.Outcome.Base.OutcomeItem GetOutcomItem
        {
            get
            {
                return _outcomeitem;
            }
        }   
	}
}
