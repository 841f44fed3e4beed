/*
 * Lets the user name a records-management event and pick its action from a tree, then stores both
 * on the wizard's event. OnInitialized builds the tree once in AddActions, with a record category
 * and a hold category. In runtime mode, SetActionStates hangs SharePoint and process-field origin
 * children under the four record actions. Each activation calls ConfigurePageView, which reloads
 * the name box and re-selects the tree item that matches the stored action. OnValidate checks the
 * name and then calls SaveData, which maps the selected item back to an ActionTypes value and the
 * IsProcessField flag.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
	#region Using Directives

	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Wizards.Validation;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
	using SourceCode.Workflow.WizardFramework.Panels;

	#endregion // Using Directives

	#region ActionSelectPage Class

	/// <summary>
	/// Interaction logic for ActionSelectPage.xaml
	/// </summary>
	public partial class ActionSelectPage : WizardPage
	{
		#region Private Fields

		/// <summary>
		/// Tree control created by AddActions and null until then; its SelectedItem is the single
		/// value that SaveData, the double-click handler and the selection handler compare against
		/// the item fields below.
		/// </summary>
		public K2ActionSelector _k2ActionSelector;

		/// <summary>
		/// Category nodes only group items: no branch in SaveData matches them, so selecting one
		/// leaves the stored action as it was.
		/// </summary>
		private K2ActionItem _k2ActionItemHoldCategory;
		private K2ActionItem _k2ActionItemRecordCategory;

		/// <summary>
		/// Action nodes; the four record actions (send, delete, hold, remove hold) become parents
		/// of origin children in runtime mode and stay leaves otherwise.
		/// </summary>
		private K2ActionItem _k2ActionItemCreateHold;
		private K2ActionItem _k2ActionItemReleaseHold;
		private K2ActionItem _k2ActionItemDeleteHold;
		private K2ActionItem _k2ActionItemHoldRecord;
		/// <summary>
		/// Origin children are created only by AddSubSubActions, so they stay null outside runtime
		/// mode and are replaced with new instances on every runtime refresh.
		/// </summary>
		private K2ActionItem _k2ActionItemHoldRecordSourceSharePoint;
		private K2ActionItem _k2ActionItemHoldRecordProcessFields;
		private K2ActionItem _k2ActionItemRemoveHold;
		private K2ActionItem _k2ActionItemRemoveHoldSourceSharePoint;
		private K2ActionItem _k2ActionItemRemoveHoldProcessFields;
		private K2ActionItem _k2ActionItemSendDocument;
		private K2ActionItem _k2ActionItemSendDocumentSourceSharePoint;
		private K2ActionItem _k2ActionItemSendDocumentSourceProcessFields;
		private K2ActionItem _k2ActionItemDelete;
		private K2ActionItem _k2ActionItemDeleteSourceSharePoint;
		private K2ActionItem _k2ActionItemDeleteSourceProcessFields;

		/// <summary>
		/// Created in OnInitialized from the wizard's resource path; GetResString reads through it,
		/// so it must exist before any item text is set.
		/// </summary>
		private ResManager _resourceManager;

		/// <summary>
		/// True when the chosen record action takes its document from process fields rather than
		/// SharePoint; written by SaveData from the selected origin child and by ConfigurePageView.
		/// </summary>
		private bool _IsProcessField;
		#endregion // Private Fields

		#region Constructor

		/// <summary>
		/// constructor
		/// </summary>
		public ActionSelectPage(SourceCode.Framework.PersistableContainerObject obj)
			: base(obj)
		{
			this.InitializeComponent();
			this.PageHelpIndex = "17002";
		}

		private void SetIndex()
		{

		}

		#endregion // Contructor

		#region Properties

		/// <summary>
		/// Uses an 'as' cast, so it is null when the data object is another type; OnValidate is the
		/// only method here that checks for null and falls back, and the others dereference it
		/// directly.
		/// </summary>
		private RecordsManagementWizard RecordsManagementWizard
		{
			get
			{
				return this.DataObject as RecordsManagementWizard;
			}
		}

		/// <summary>
		/// Read only by OnValidate, when the page's data object is not a RecordsManagementWizard.
		/// </summary>
		private RecordsManagementPropertyWizard RecordsManagementPropertyWizard
		{
			get
			{
				return this.DataObject as RecordsManagementPropertyWizard;
			}
		}

		public bool IsProcessField
		{
			get { return _IsProcessField; }
			set { _IsProcessField = value; }
		}

		#endregion Properties

		#region Methods

		#region Protected Methods

		/// <summary>
		/// Order matters here: the resource manager must exist before AddActions reads item texts
		/// through GetResString, and AddActions must build the items before ConfigurePageView
		/// dereferences them; the catch rethrows the exception unchanged.
		/// </summary>
		protected override void OnInitialized(System.EventArgs e)
		{
			try
			{
				base.OnInitialized(e);

				// The name box takes typed input as one field, refuses dropped values and is
				// marked required.
				this.txtEventName.AllowUserInput = true;
				this.txtEventName.SingleField = true;
				this.txtEventName.AllowDrop = false;
				this.txtEventName.IsRequired = true;

				_resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
				_resourceManager.InitializeResources(this);

				AddActions();

				ConfigurePageView(this.IsProcessField);
			}
			catch
			{
				throw;
			}
		}

		#endregion // Protected Methods

		#region OnActivate

		/// <summary>
		/// Points the name box at the host window handle and then resyncs the tree with the stored
		/// action; always returns true, so activation is never refused.
		/// </summary>
		protected override bool OnActivate()
		{
			this.txtEventName.ParentWindowHandle = this.Wizard.Host.WindowHandle;

			LoadData();

			return true;
		}

		#endregion // OnActivate

		#region OnDeactivate

		/// <summary>
		/// Nothing is saved when the page is left this way; data reaches the wizard only through
		/// OnValidate.
		/// </summary>
		protected override bool OnDeactivate()
		{
			return true;
		}

		#endregion OnDeactivate

		#region OnValidate

		/// <summary>
		/// The checks run in order and stop at the first failure, showing the error on the name box
		/// and skipping SaveData. For example, a name of "   " trims to empty and gives the
		/// invalid-format error, while a field with zero parts gives the no-value error; only when
		/// all checks pass is the error hidden and the data saved.
		/// </summary>
		protected override bool OnValidate()
		{
			string errorMessage = "";

			if (this.txtEventName.DesignTimeValue.Trim() == String.Empty)
			{
				ShowK2Error(this.txtEventName, Wizards.SharePoint.RecordsManagement.Resources.Resource.errorInvalidEventNameFormat);
				return false;
			}
			
			if (txtEventName.K2Field.Parts.Count.Equals(0))
			{
				ShowK2Error(this.txtEventName, Wizards.SharePoint.RecordsManagement.Resources.Resource.errorNoFieldValueSupplied);
				return false;
			}

			// The name is validated against whichever event object the hosting wizard owns: the
			// RecordsManagementWizard's when that is the data object, otherwise the property
			// wizard's.
			K2Object k2Object = null;

			if (this.RecordsManagementWizard != null)
			{
				k2Object = this.RecordsManagementWizard.RecordsManagementEvent;
			}
			else
			{
				k2Object = this.RecordsManagementPropertyWizard.RecordsManagementEvent;
			}

			if (!StandardValidation.IsValidK2ObjectName(k2Object, this.txtEventName.DesignTimeValue, out errorMessage))
			{
				ShowK2Error(this.txtEventName, errorMessage);
				return false;
			}

			HideK2Error(this.txtEventName);

			SaveData();

			return true;
		}

		#endregion OnValidate

		#region Dispose

		/// <summary>
		/// Inside the managed branch, each item is disposed and then its handler is detached, and
		/// every field is nulled so the page drops its references; the resource manager field is
		/// nulled in both branches before the base class runs last.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Free other state (managed objects).

				if (_k2ActionSelector != null)
				{
					_k2ActionSelector.Dispose();
					_k2ActionSelector.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(this.K2ActionSelector_SelectedItemChanged);
					_k2ActionSelector.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(k2ActionSelector_MouseDown);
				}

				if (_resourceManager != null)
				{
					_resourceManager.Dispose();
				}

				if (_k2ActionItemHoldCategory != null)
				{
					_k2ActionItemHoldCategory.Dispose();
				}

				if (_k2ActionItemRecordCategory != null)
				{
					_k2ActionItemRecordCategory.Dispose();
				}

				if (_k2ActionItemCreateHold != null)
				{
					_k2ActionItemCreateHold.Dispose();
					_k2ActionItemCreateHold.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemReleaseHold != null)
				{
					_k2ActionItemReleaseHold.Dispose();
					_k2ActionItemReleaseHold.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemHoldRecord != null)
				{
					_k2ActionItemHoldRecord.Dispose();
					_k2ActionItemHoldRecord.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemHoldRecordSourceSharePoint != null)
				{
					_k2ActionItemHoldRecordSourceSharePoint.Dispose();
					_k2ActionItemHoldRecordSourceSharePoint.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemHoldRecordProcessFields != null)
				{
					_k2ActionItemHoldRecordProcessFields.Dispose();
					_k2ActionItemHoldRecordProcessFields.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemSendDocument != null)
				{
					_k2ActionItemSendDocument.Dispose();
					_k2ActionItemSendDocument.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemSendDocumentSourceSharePoint != null)
				{
					_k2ActionItemSendDocumentSourceSharePoint.Dispose();
					_k2ActionItemSendDocumentSourceSharePoint.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemSendDocumentSourceProcessFields != null)
				{
					_k2ActionItemSendDocumentSourceProcessFields.Dispose();
					_k2ActionItemSendDocumentSourceProcessFields.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemDelete != null)
				{
					_k2ActionItemDelete.Dispose();
					_k2ActionItemDelete.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemDeleteSourceSharePoint != null)
				{
					_k2ActionItemDeleteSourceSharePoint.Dispose();
					_k2ActionItemDeleteSourceSharePoint.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemDeleteSourceProcessFields != null)
				{
					_k2ActionItemDeleteSourceProcessFields.Dispose();
					_k2ActionItemDeleteSourceProcessFields.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemRemoveHold != null)
				{
					_k2ActionItemRemoveHold.Dispose();
					_k2ActionItemRemoveHold.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemRemoveHoldProcessFields != null)
				{
					_k2ActionItemRemoveHoldProcessFields.Dispose();
					_k2ActionItemRemoveHoldProcessFields.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				if (_k2ActionItemRemoveHoldSourceSharePoint != null)
				{
					_k2ActionItemRemoveHoldSourceSharePoint.Dispose();
					_k2ActionItemRemoveHoldSourceSharePoint.DoubleClick -= new System.Windows.Input.MouseButtonEventHandler(K2ActionItem_DoubleClick);
				}

				this.txbEventName = null;
				this.txtEventName = null;

				_k2ActionSelector = null;

				_k2ActionItemHoldCategory = null;
				_k2ActionItemRecordCategory = null;
				_k2ActionItemCreateHold = null;
				_k2ActionItemReleaseHold = null;
				_k2ActionItemHoldRecord = null;
				_k2ActionItemHoldRecordSourceSharePoint = null;
				_k2ActionItemHoldRecordProcessFields = null;
				_k2ActionItemSendDocument = null;
				_k2ActionItemSendDocumentSourceSharePoint = null;
				_k2ActionItemSendDocumentSourceProcessFields = null;
				_k2ActionItemDelete = null;
				_k2ActionItemDeleteSourceSharePoint = null;
				_k2ActionItemDeleteSourceProcessFields = null;
				_k2ActionItemRemoveHold = null;
				_k2ActionItemRemoveHoldProcessFields = null;
				_k2ActionItemRemoveHoldSourceSharePoint = null;
			}

			_resourceManager = null;
			base.Dispose(disposing);
		}

		#endregion Dispose

		#region LoadData

		/// <summary>
		/// The page is rebuilt from the current IsProcessField value, so each activation reflects
		/// the action already stored on the wizard.
		/// </summary>
		private void LoadData()
		{
			ConfigurePageView(this.IsProcessField);
		}

		#endregion LoadData

		#region SaveData

		/// <summary>
		/// Any exception from setting the event name is swallowed, which leaves the old name in
		/// place. The selected item is then tested against each action field in turn, and a later
		/// match overwrites an earlier one. Parent record actions set only Action; origin children
		/// also set IsProcessField. For example, in runtime mode the process-fields child under
		/// Delete gives Action = Delete and IsProcessField = true. If nothing matches, as with a
		/// category node, Action keeps its previous value.
		/// </summary>
		private void SaveData()
		{

			if (this.txtEventName.DesignTimeValue.ToString() != String.Empty)
			{
				try
				{
					RecordsManagementWizard.RecordsManagementEvent.Name = this.txtEventName.DesignTimeValue.ToString();
				}
				catch
				{
				}
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemCreateHold)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.CreateHold;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemReleaseHold)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.ReleaseHold;
			}

			if (_k2ActionItemDeleteHold != null && _k2ActionSelector.SelectedItem == _k2ActionItemDeleteHold)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.DeleteHold;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemHoldRecord)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.HoldRecord;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemHoldRecordSourceSharePoint)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.HoldRecord;
				IsProcessField = false;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemHoldRecordProcessFields)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.HoldRecord;
				IsProcessField = true;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemRemoveHold)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.RemoveHold;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemRemoveHoldSourceSharePoint)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.RemoveHold;
				IsProcessField = false;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemRemoveHoldProcessFields)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.RemoveHold;
				IsProcessField = true;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemSendDocument)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.SendDocument;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemSendDocumentSourceSharePoint)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.SendDocument;
				IsProcessField = false;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemSendDocumentSourceProcessFields)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.SendDocument;
				IsProcessField = true;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemDelete)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.Delete;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemDeleteSourceSharePoint)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.Delete;
				IsProcessField = false;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemDeleteSourceProcessFields)
			{
				RecordsManagementWizard.EventProperties.Action = ActionTypes.Delete;
				IsProcessField = true;
			}

			// Called with true here, after the final choice is saved; the selection handler calls
			// the overload with no argument.
			this.RecordsManagementWizard.ToggleCorrectPages(true);

		}

		#endregion SaveData

		#region K2ActionSelector_SelectedItemChanged

		/// <summary>
		/// In advanced mode the action is stored as soon as the selection changes, and the pages
		/// are toggled so later pages follow it before validation. The match is on the item's
		/// display text against fixed English strings, so any text that matches no case, such as an
		/// origin child, changes nothing.
		/// </summary>
		private void K2ActionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			object newItem = _k2ActionSelector.SelectedItem;
			if (((RecordsManagementWizard)base.DataObject).RunAdvancedMode)
			{
				switch (((K2ActionItem)newItem).Text)
				{
					case @"Create a Record":
						RecordsManagementWizard.EventProperties.Action = ActionTypes.SendDocument;
						this.RecordsManagementWizard.ToggleCorrectPages();
						break;
					case @"Delete a Record":
						RecordsManagementWizard.EventProperties.Action = ActionTypes.Delete;
						this.RecordsManagementWizard.ToggleCorrectPages();
						break;
					case @"Place a Record on Hold":
						RecordsManagementWizard.EventProperties.Action = ActionTypes.HoldRecord;
						this.RecordsManagementWizard.ToggleCorrectPages();
						break;
					case @"Remove a Record Hold":
						RecordsManagementWizard.EventProperties.Action = ActionTypes.RemoveHold;
						this.RecordsManagementWizard.ToggleCorrectPages();
						break;
					case @"Create Hold":
						RecordsManagementWizard.EventProperties.Action = ActionTypes.CreateHold;
						this.RecordsManagementWizard.ToggleCorrectPages();
						break;
					case @"Release Hold":
						RecordsManagementWizard.EventProperties.Action = ActionTypes.ReleaseHold;
						this.RecordsManagementWizard.ToggleCorrectPages();
						break;
				}
			}
			else
			{
				// Outside advanced mode, only one move sets an action: from an item not titled
				// "Create a Record" to one titled "From SharePoint Document". The old value is
				// null on the first selection, so that first selection never matches.
				object oldItem = e.OldValue;

				if ((oldItem != null) && (((K2ActionItem)oldItem).Text != "Create a Record") && (((K2ActionItem)newItem).Text == @"From SharePoint Document"))
				{
					RecordsManagementWizard.EventProperties.Action = ActionTypes.SendDocument;
					this.RecordsManagementWizard.ToggleCorrectPages();
				}
			}
		}

		#endregion // K2ActionSelector_SelectedItemChanged

		#region k2ActionSelector_MouseDown

		private void k2ActionSelector_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		#endregion // k2ActionSelector_MouseDown

		#region K2ActionItem_DoubleClick

		/// <summary>
		/// Create-hold and release-hold advance in every mode. Parent record actions advance only
		/// outside runtime mode, and origin children advance only in runtime mode. So in runtime
		/// mode a double-click on a parent record action passes every branch and does nothing.
		/// </summary>
		private void K2ActionItem_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			bool isRuntimeMode = (this.Wizard.WizardMode == WizardModes.Runtime);

			if (_k2ActionSelector.SelectedItem == _k2ActionItemCreateHold)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemReleaseHold)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}

			// _k2ActionItemDeleteHold is never assigned on this page, so it stays null, and a null
			// item must not match an empty selection.
			if (_k2ActionItemDeleteHold != null && _k2ActionSelector.SelectedItem == _k2ActionItemDeleteHold)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}

			// For example, in design mode the origin fields are null and a selected Hold Record
			// parent takes this branch; in runtime mode this test fails and only its two children
			// below can advance.
			if (_k2ActionSelector.SelectedItem == _k2ActionItemHoldRecord && !isRuntimeMode)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemHoldRecordSourceSharePoint)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemHoldRecordProcessFields)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemRemoveHold && !isRuntimeMode)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemRemoveHoldSourceSharePoint)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemRemoveHoldProcessFields)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemSendDocument && !isRuntimeMode)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemSendDocumentSourceSharePoint)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemSendDocumentSourceProcessFields)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}

			if (_k2ActionSelector.SelectedItem == _k2ActionItemDelete && !isRuntimeMode)
			{
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemDeleteSourceSharePoint)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}
			else if (_k2ActionSelector.SelectedItem == _k2ActionItemDeleteSourceProcessFields)
			{
				if (!isRuntimeMode) { return; }
				this.Wizard.Host.ShowNextPage();
				return;
			}
		}

		#endregion // K2ActionItem_DoubleClick

		#region AddActions

		/// <summary>
		/// The guard makes the tree a one-time build, so a repeated initialization adds no
		/// duplicate items. Both categories are added expanded, record category first. Double-click
		/// handlers go on the action items but not on the category nodes. Origin children are not
		/// created here; SetActionStates adds them later.
		/// </summary>
		private void AddActions()
		{
			if (_k2ActionSelector != null) { return; }

			_k2ActionSelector = new K2ActionSelector();

			_k2ActionSelector.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(K2ActionSelector_SelectedItemChanged);

			_k2ActionItemHoldCategory = new K2ActionItem();
			_k2ActionItemHoldCategory.Text = GetResString("actionCategory2");

			_k2ActionItemCreateHold = new K2ActionItem();
			_k2ActionItemCreateHold.Text = GetResString("actionCategory2Action1");
			_k2ActionItemCreateHold.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemReleaseHold = new K2ActionItem();
			_k2ActionItemReleaseHold.Text = GetResString("actionCategory2Action2");
			_k2ActionItemReleaseHold.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemHoldCategory.Items.Add(_k2ActionItemCreateHold);
			_k2ActionItemHoldCategory.Items.Add(_k2ActionItemReleaseHold);


			_k2ActionItemRecordCategory = new K2ActionItem();
			_k2ActionItemRecordCategory.Text = GetResString("actionCategory1");

			_k2ActionItemSendDocument = new K2ActionItem();
			_k2ActionItemSendDocument.Text = GetResString("actionCategory1SubAction1");
			_k2ActionItemSendDocument.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemDelete = new K2ActionItem();
			_k2ActionItemDelete.Text = GetResString("actionCategory1SubAction2");
			_k2ActionItemDelete.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemHoldRecord = new K2ActionItem();
			_k2ActionItemHoldRecord.Text = GetResString("actionCategory1SubAction3");
			_k2ActionItemHoldRecord.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemRemoveHold = new K2ActionItem();
			_k2ActionItemRemoveHold.Text = GetResString("actionCategory1SubAction4");
			_k2ActionItemRemoveHold.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemRecordCategory.Items.Add(_k2ActionItemSendDocument);
			_k2ActionItemRecordCategory.Items.Add(_k2ActionItemDelete);
			_k2ActionItemRecordCategory.Items.Add(_k2ActionItemHoldRecord);
			_k2ActionItemRecordCategory.Items.Add(_k2ActionItemRemoveHold);

			_k2ActionSelector.Items.Add(_k2ActionItemRecordCategory);
			_k2ActionItemRecordCategory.IsExpanded = true;

			 
			_k2ActionSelector.Items.Add(_k2ActionItemHoldCategory);
			_k2ActionItemHoldCategory.IsExpanded = true;

			_k2ActionSelector.MouseDown += new MouseButtonEventHandler(this.k2ActionSelector_MouseDown);

			// Places the tree in the page grid at row 2, column 0, spanning four columns.
			Grid.SetColumn(_k2ActionSelector, 0);
			Grid.SetRow(_k2ActionSelector, 2);
			Grid.SetColumnSpan(_k2ActionSelector, 4);
			this.grdMain.Children.Add(_k2ActionSelector);
		}

		#endregion

		#region Page_Loaded

		protected void Page_Loaded(object sender, System.EventArgs e)
		{
		}

		#endregion // Page_Loaded

		#region GetResString


		/// <summary>
		/// Looks up a resource key through the manager created in OnInitialized; any call made
		/// before that dereferences a null field.
		/// </summary>
		System.String GetResString(System.String field)
		{
			return _resourceManager.ResMngr.GetString(field);
		}

		#endregion // GetResString

		#region ConfigurePageView

		/// <summary>
		/// Stores processPart first, because the switch below reads IsProcessField. In runtime mode
		/// the origin child is chosen by that flag, and otherwise the parent is chosen;
		/// hold-category actions pick the same item in both modes. For example, HoldRecord in
		/// runtime mode with the flag false selects the SharePoint child under Hold Record. When
		/// Wizard is null, nothing is selected.
		/// </summary>
		public void ConfigurePageView(bool processPart)
		{
			this.IsProcessField = processPart;

			// A new single-part field built from the event's stored name replaces the box's
			// content, so text typed but not yet saved through OnValidate is lost on reactivation.
			K2Field k2Field = new K2Field();
			k2Field.Parts.Add(new ValueTypePart(this.RecordsManagementWizard.RecordsManagementEvent.Name));

			this.txtEventName.K2Field = k2Field;

			this._k2ActionItemHoldCategory.IsExpanded = true;


			// Must run before the selection switch, because in runtime mode it clears and
			// recreates the origin children that the switch selects.
			SetActionStates();

			if (this.Wizard != null)
			{
				switch (this.RecordsManagementWizard.EventProperties.Action)
				{
					case ActionTypes.SendDocument:
						if (this.Wizard.WizardMode == WizardModes.Runtime)
						{
							if (this.IsProcessField)
							{
								_k2ActionItemSendDocumentSourceProcessFields.IsSelected = true;
								break;
							}
							else
							{
								_k2ActionItemSendDocumentSourceSharePoint.IsSelected = true;
								break;
							}
						}
						else
						{
							_k2ActionItemSendDocument.IsSelected = true;
							break;
						}

					case ActionTypes.CreateHold:
						_k2ActionItemCreateHold.IsSelected = true;
						break;

					case ActionTypes.ReleaseHold:
						_k2ActionItemReleaseHold.IsSelected = true;
						break;

					case ActionTypes.DeleteHold:
						_k2ActionItemDeleteHold.IsSelected = true;
						break;

					case ActionTypes.HoldRecord:
						if (this.Wizard.WizardMode == WizardModes.Runtime)
						{
							if (this.IsProcessField)
							{
								_k2ActionItemHoldRecordProcessFields.IsSelected = true;
								break;
							}
							else
							{
								_k2ActionItemHoldRecordSourceSharePoint.IsSelected = true;
								break;
							}
						}
						else
						{
							_k2ActionItemHoldRecord.IsSelected = true;
							break;
						}

					case ActionTypes.RemoveHold:
						
						if (this.Wizard.WizardMode == WizardModes.Runtime)
						{
							if (this.IsProcessField)
							{
								_k2ActionItemRemoveHoldProcessFields.IsSelected = true;
								break;
							}
							else
							{
								_k2ActionItemRemoveHoldSourceSharePoint.IsSelected = true;
								break;
							}
						}
						else
						{
							_k2ActionItemRemoveHold.IsSelected = true;
							break;
						}

					case ActionTypes.Delete:
						if (this.Wizard.WizardMode == WizardModes.Runtime)
						{
							if (this.IsProcessField)
							{
								_k2ActionItemDeleteSourceProcessFields.IsSelected = true;
								break;
							}
							else
							{
								_k2ActionItemDeleteSourceSharePoint.IsSelected = true;
								break;
							}
						}
						else
						{
							_k2ActionItemDelete.IsSelected = true;
							break;
						}

				}
			}
		}

		#endregion // ConfigurePageView

		#region AddSubSubActions

		/// <summary>
		/// Creates a SharePoint child and a process-fields child under each of the four record
		/// actions, all sharing the double-click handler. The send-document SharePoint child uses
		/// resource key actionOrigin1 while the other SharePoint children use actionOrigin2, and
		/// every process-fields child uses actionOrigin3. Each parent is expanded or collapsed
		/// according to whether the stored action matches it.
		/// </summary>
		private void AddSubSubActions()
		{
			_k2ActionItemHoldRecordSourceSharePoint = new K2ActionItem();
			_k2ActionItemHoldRecordSourceSharePoint.Text = GetResString("actionOrigin2");
			_k2ActionItemHoldRecordSourceSharePoint.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemHoldRecordProcessFields = new K2ActionItem();
			_k2ActionItemHoldRecordProcessFields.Text = GetResString("actionOrigin3");
			_k2ActionItemHoldRecordProcessFields.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemHoldRecord.Items.Add(_k2ActionItemHoldRecordSourceSharePoint);
			_k2ActionItemHoldRecord.Items.Add(_k2ActionItemHoldRecordProcessFields);

			if (this.RecordsManagementWizard.EventProperties.Action == ActionTypes.HoldRecord)
			{
				_k2ActionItemHoldRecord.IsExpanded = true;	
			}
			else
			{
				_k2ActionItemHoldRecord.IsExpanded = false;	
			}

			_k2ActionItemRemoveHoldSourceSharePoint = new K2ActionItem();
			_k2ActionItemRemoveHoldSourceSharePoint.Text = GetResString("actionOrigin2");
			_k2ActionItemRemoveHoldSourceSharePoint.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemRemoveHoldProcessFields = new K2ActionItem();
			_k2ActionItemRemoveHoldProcessFields.Text = GetResString("actionOrigin3");
			_k2ActionItemRemoveHoldProcessFields.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemRemoveHold.Items.Add(_k2ActionItemRemoveHoldSourceSharePoint);
			_k2ActionItemRemoveHold.Items.Add(_k2ActionItemRemoveHoldProcessFields);

			if (this.RecordsManagementWizard.EventProperties.Action == ActionTypes.RemoveHold)
			{
				_k2ActionItemRemoveHold.IsExpanded = true;
			}
			else
			{
				_k2ActionItemRemoveHold.IsExpanded = false;
			}


			_k2ActionItemSendDocumentSourceSharePoint = new K2ActionItem();
			_k2ActionItemSendDocumentSourceSharePoint.Text = GetResString("actionOrigin1");
			_k2ActionItemSendDocumentSourceSharePoint.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemSendDocumentSourceProcessFields = new K2ActionItem();
			_k2ActionItemSendDocumentSourceProcessFields.Text = GetResString("actionOrigin3");
			_k2ActionItemSendDocumentSourceProcessFields.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemSendDocument.Items.Add(_k2ActionItemSendDocumentSourceSharePoint);
			_k2ActionItemSendDocument.Items.Add(_k2ActionItemSendDocumentSourceProcessFields);

			if (this.RecordsManagementWizard.EventProperties.Action == ActionTypes.SendDocument)
			{
				_k2ActionItemSendDocument.IsExpanded = true;
			}
			else
			{
				_k2ActionItemSendDocument.IsExpanded = true;
			}

			_k2ActionItemDeleteSourceSharePoint = new K2ActionItem();
			_k2ActionItemDeleteSourceSharePoint.Text = GetResString("actionOrigin2");
			_k2ActionItemDeleteSourceSharePoint.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemDeleteSourceProcessFields = new K2ActionItem();
			_k2ActionItemDeleteSourceProcessFields.Text = GetResString("actionOrigin3");
			_k2ActionItemDeleteSourceProcessFields.DoubleClick += new MouseButtonEventHandler(this.K2ActionItem_DoubleClick);

			_k2ActionItemDelete.Items.Add(_k2ActionItemDeleteSourceSharePoint);
			_k2ActionItemDelete.Items.Add(_k2ActionItemDeleteSourceProcessFields);

			if (this.RecordsManagementWizard.EventProperties.Action == ActionTypes.Delete)
			{
				_k2ActionItemDelete.IsExpanded = true;
			}
			else
			{
				_k2ActionItemDelete.IsExpanded = false;
			}
		}

		#endregion // AddSubSubActions

		#region SetActionStates

		/// <summary>
		/// Clears the four parents' children on every call and rebuilds them only in runtime mode,
		/// so outside runtime the parents are leaves; it returns before clearing when there is no
		/// wizard.
		/// </summary>
		private void SetActionStates()
		{
			if (this.Wizard == null) { return; }

			this._k2ActionItemHoldRecord.Items.Clear();
			this._k2ActionItemRemoveHold.Items.Clear();
			this._k2ActionItemSendDocument.Items.Clear();
			this._k2ActionItemDelete.Items.Clear();

			if (this.Wizard.WizardMode == WizardModes.Runtime)
			{
				AddSubSubActions();
			}
		}

		#endregion // SetActionStates

		#endregion // Methods
	}

	#endregion // ActionSelectPage Class
}
