/*
 * Drives a wizard page that lists the input or return properties of a SmartObject method source
 * and lets the user assign or clear a value for each one. The constructor flag picks which
 * property collection is used throughout. Each activation fills a three-column DataTable from that
 * collection, and deactivation writes the read-only checkbox back to the source. Assign opens a
 * modal single-textbox page on a clone of the selected property's value; if the modal closes
 * without Cancel, a non-empty result is cloned back into the collection and the table is rebuilt.
 * MenuCleanUp enables or disables the ribbon buttons after reloads, selection changes and
 * mouse-downs in the list.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;

namespace SourceCode.Workflow.Wizards.SharePoint
{
	/// <summary>
	/// Page that maps values to the input or return properties of a SmartObject method.
	/// </summary>
	public partial class SmartObjectPropertySettingPage : WizardPage
	{
		#region Private Members

		/// <summary>
		/// Holds the modal page created by the latest assign, so the close handler can read its
		/// ReturnValue.
		/// </summary>
		private SingleTextBox _singleTextBoxPage;
		private IModalWindow _modal;
		/// <summary>
		/// Rows are added in the same order as the property collection, and the handlers index the
		/// collection with the list's SelectedIndex on that basis.
		/// </summary>
		private DataTable _PropertyTable;
		private DataSet _PropertyDataset;
		private ASPNETSmartObjectSource _aspnetSmartObjectSource;
		private K2RibbonItem assignMenuButton;
		private K2RibbonItem clearMenuButton;
		private K2RibbonItem clearAllMenuButton;
		private K2RibbonItem refreshMenuButton;
		/// <summary>
		/// Reset at the start of each assign and set by the Cancel handler; when it is true, the
		/// close handler writes nothing back.
		/// </summary>
		private bool _modalCanceled;
		private ResManager _resMngr;
		private K2Ribbon _listRibbon = new K2Ribbon();
		/// <summary>
		/// True selects MethodInputProperties and shows the read-only checkbox; false selects
		/// MethodReturnProperties and hides it.
		/// </summary>
		private bool _IsInputs = true;

		#endregion

		#region Constructors

		/// <summary>
		/// Only stores the wizard, the mode and the source; the list stays empty until OnActivate
		/// loads it.
		/// </summary>
		public SmartObjectPropertySettingPage(PropertyWizard Wizard, ASPNETSmartObjectSource ASPNETSmartObjectSource, bool IsInputs)
		{
			base.Wizard = Wizard;
			_IsInputs = IsInputs;
			_aspnetSmartObjectSource = ASPNETSmartObjectSource;
			InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Null when the wizard's data object is of another type, because of the as cast.
		/// </summary>
		private WFIntegrationPropertyWizardDefinition Definition
		{
			get
			{
				return base.DataObject as WFIntegrationPropertyWizardDefinition;
			}
		}

		/// <summary>
		/// Creates the resource manager on first use, and later reads share that one instance.
		/// </summary>
		public ResManager ResMngr
		{
			get
			{
				if (_resMngr == null)
				{
					_resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.FormsGeneration.Resources.Resource");
				}
				return _resMngr;
			}
		}

		public CultureInfo CI
		{
			get
			{
				return CultureInfo.CurrentUICulture;
			}
		}

		#endregion

		#region IWizardPage Overridable Methods

		/// <summary>
		/// In input mode, refuses to leave the page when a property flagged unique has no value
		/// parts, unless the method type is exactly "create" or "list". For example, a unique
		/// property left empty on a method of any other type shows the error on the list and
		/// returns false. Return properties are not checked.
		/// </summary>
		protected override bool OnValidate()
		{
			if (_IsInputs)
			{
				ASPNETPropertyCollection properties = GetCollectionToUse();
				foreach (ASPNETProperty property in properties)
				{
					if (property.IsUnique && property.DefaultValue.Parts.Count == 0 && _aspnetSmartObjectSource.MethodType != "create" && _aspnetSmartObjectSource.MethodType != "list")
					{
						base.ShowK2Error(lstProperties, GetResString("errorUniquePropertyNeeded"));
						return false;
					}
				}
			}
			return base.OnActivate();
		}

		/// <summary>
		/// Property values are already written to the source when they are assigned or cleared, so
		/// only the read-only flag is persisted here.
		/// </summary>
		protected override bool OnDeactivate()
		{
			SaveData();
			return base.OnActivate();
		}

		/// <summary>
		/// Reloads on each activation so the title, the checkbox and the rows reflect the current
		/// state of the source.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();
			return base.OnActivate();
		}

		/// <summary>
		/// Loads localized resources into the page, builds the ribbon and the table once, and wires
		/// the list events.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			ResMngr.InitializeResources(this);
			SetContextMenu();
			lstProperties.SelectionChanged += new SelectionChangedEventHandler(lstProperties_SelectionChanged);
			lstProperties.MouseDoubleClick += new MouseButtonEventHandler(lstProperties_MouseDoubleClick);
			lstProperties.MouseDown += new MouseButtonEventHandler(lstProperties_MouseDown);
			base.OnInitialized(e);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Sets the title, info text and checkbox for the mode, then rebuilds the rows and the
		/// button states.
		/// </summary>
		private void LoadData()
		{
			if (_IsInputs)
			{
				base.TitleBarContent = ResMngr.GetString("pageSmartObjectPropertySettingPage_TitleBarContent_Inputs");
				base.InfoBarContent = ResMngr.GetString("pageSmartObjectPropertySettingPage_InfoBarContent_Inputs");
				chkReadOnly.Visibility = Visibility.Visible;
				chkReadOnly.IsChecked = _aspnetSmartObjectSource.IsFieldsReadOnly;
			}
			else
			{
				base.TitleBarContent = ResMngr.GetString("pageSmartObjectPropertySettingPage_TitleBarContent_Returns");
				base.InfoBarContent = ResMngr.GetString("pageSmartObjectPropertySettingPage_InfoBarContent_Returns");
				chkReadOnly.Visibility = Visibility.Hidden;
			}
			PopulatePropertyTable();
			MenuCleanUp();
		}

		/// <summary>
		/// Only input mode shows the checkbox, so the flag is written back only in that mode.
		/// </summary>
		private void SaveData()
		{
			if (_IsInputs)
			{
				_aspnetSmartObjectSource.IsFieldsReadOnly = chkReadOnly.IsChecked.Value;
			}
		}

		/// <summary>
		/// Single switch used by validation, reloading and the modal close handler, so they all
		/// work on the same collection.
		/// </summary>
		private ASPNETPropertyCollection GetCollectionToUse()
		{
			if (_IsInputs)
			{
				return _aspnetSmartObjectSource.MethodInputProperties;
			}
			return _aspnetSmartObjectSource.MethodReturnProperties;
		}

		private string GetResString(string field)
		{
			return ResMngr.GetString(field);
		}

		/// <summary>
		/// Edits a copy of the selected property's value in a modal single-textbox page; the
		/// property itself changes only in _modal_WindowClosed.
		/// </summary>
		private void RunDataFieldWiz()
		{
			try
			{
				_modalCanceled = false;
				if (lstProperties.SelectedIndex == -1)
				{
					return;
				}

				// Limits what the value may contain to data fields, XML fields and literal values.
				Type[] acceptableParts = new Type[] { typeof(DataFieldPart), typeof(XmlFieldPart), typeof(ValueTypePart) };
				K2Field field = new K2Field();
				string infoText = "";
				string titleText = "";
				bool isInput = false;

				if (_IsInputs)
				{
					infoText = GetResString("errorSpecifyValue");
					titleText = GetResString("errorSpecifyValue");
					isInput = true;
				}
				else
				{
					infoText = GetResString("errorSpecifyValue");
					titleText = GetResString("errorSpecifyValue");
					isInput = false;
				}

				if (lstProperties.SelectedIndex != -1)
				{
					if (_IsInputs)
					{
						// Cloned so that a cancelled modal leaves the stored value untouched.
						field = _aspnetSmartObjectSource.MethodInputProperties[lstProperties.SelectedIndex].DefaultValue.Clone<K2Field>();
					}
					else
					{
						field = _aspnetSmartObjectSource.MethodReturnProperties[lstProperties.SelectedIndex].DefaultValue.Clone<K2Field>();
					}
				}

				_singleTextBoxPage = new SingleTextBox(base.Wizard.Host, field, infoText, true, isInput, false, acceptableParts, "");
				_singleTextBoxPage.ValidFieldScopeType = K2FieldScopeTypes.None;

				// Opens a 350 by 70 modal window that hosts only this one page.
				_modal = base.Wizard.Host.ShowModalWindow(new IWizardPage[] { _singleTextBoxPage }, new System.Drawing.Size(350, 70), false);
				_singleTextBoxPage.ControlParentWindow = (Window)_modal.AvalonWindowObject;
				_modal.WindowClosed += new EventHandler(_modal_WindowClosed);
				_modal.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(_modal_CancelClicked);
				_modal.SetTitle(titleText);
				_modal.ShowButton(ModalWindowButtonTypes.OK);
				_modal.ShowButton(ModalWindowButtonTypes.Cancel);
				_modal.Show();
				// The handlers are detached as soon as Show returns, so they do not pile up over
				// repeated assigns.
				_modal.WindowClosed -= new EventHandler(_modal_WindowClosed);
				_modal.CancelClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(_modal_CancelClicked);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns the translated image to be used in the ribbon
		/// </summary>
		/// <param name="image">The image to convert</param>
		/// <returns></returns>
		private Image GetImage(System.Drawing.Bitmap image)
		{
			Image ribbonImage = new Image();
			ribbonImage.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
			return ribbonImage;
		}

		/// <summary>
		/// Places the ribbon with Assign, Clear and Clear All in the grid's first row across two
		/// columns. Then it builds the three-column table that the list's templates draw.
		/// </summary>
		private void SetContextMenu()
		{
			assignMenuButton = new K2RibbonItem();
			assignMenuButton.SetContent("Assign", GetImage(SPSharedResources.Add));
			assignMenuButton.Click += new RoutedEventHandler(assignMenuButton_Click);
			_listRibbon.Items.Add(assignMenuButton);
			_listRibbon.Items.Add(new K2RibbonSeperator());

			clearMenuButton = new K2RibbonItem();
			clearMenuButton.SetContent("Clear", GetImage(SPSharedResources.Delete));
			clearMenuButton.Click += new RoutedEventHandler(clearMenuButton_Click);
			_listRibbon.Items.Add(clearMenuButton);
			_listRibbon.Items.Add(new K2RibbonSeperator());

			clearAllMenuButton = new K2RibbonItem();
			clearAllMenuButton.SetContent("Clear All", GetImage(SPSharedResources.DeleteAll));
			clearAllMenuButton.Click += new RoutedEventHandler(clearAllMenuButton_Click);
			_listRibbon.Items.Add(clearAllMenuButton);

			refreshMenuButton = new K2RibbonItem();
			refreshMenuButton.SetContent("Refresh", GetImage(SPSharedResources.Refresh));
			refreshMenuButton.Click += new RoutedEventHandler(refreshMenuButton_Click);

			Grid.SetColumn(_listRibbon, 0);
			Grid.SetRow(_listRibbon, 0);
			Grid.SetColumnSpan(_listRibbon, 2);
			grdMain.Children.Add(_listRibbon);

			_PropertyTable = new DataTable();
			_PropertyDataset = new DataSet();
			// The table lives inside a DataSet under the name "tbl1", and that DataSet becomes the
			// list's DataContext.
			_PropertyTable = _PropertyDataset.Tables.Add("tbl1");
			lstProperties.Focusable = false;

			// Every column holds a K2Field, so the same FieldPartRenderer template can draw name,
			// type and value alike.
			_PropertyTable.Columns.Add("Col1", typeof(K2Field));
			_PropertyTable.Columns.Add("Col2", typeof(K2Field));
			_PropertyTable.Columns.Add("Col3", typeof(K2Field));

			FrameworkElementFactory nameFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));
			FrameworkElementFactory typeFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));
			FrameworkElementFactory valueFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));
			// Each renderer's K2Field property binds to its own column of the row.
			nameFactory.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Col1"));
			typeFactory.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Col2"));
			valueFactory.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("Col3"));

			DataTemplate nameTemplate = new DataTemplate(typeof(FieldPartRenderer));
			nameTemplate.VisualTree = nameFactory;
			DataTemplate typeTemplate = new DataTemplate(typeof(FieldPartRenderer));
			typeTemplate.VisualTree = typeFactory;
			DataTemplate valueTemplate = new DataTemplate(typeof(FieldPartRenderer));
			valueTemplate.VisualTree = valueFactory;

			(lstProperties.View as GridView).Columns[0].CellTemplate = nameTemplate;
			(lstProperties.View as GridView).Columns[1].CellTemplate = typeTemplate;
			(lstProperties.View as GridView).Columns[2].CellTemplate = valueTemplate;

			lstProperties.DataContext = _PropertyDataset;
		}

		/// <summary>
		/// Wraps plain text, such as a property name or type, in a one-part field so it fits a
		/// K2Field column.
		/// </summary>
		private K2Field GenK2Field(string value)
		{
			K2Field field = new K2Field();
			field.Parts.Add(new ValueTypePart(value));
			return field;
		}

		/// <summary>
		/// Rebuilds every row from the current collection. For example, two properties give two
		/// rows, each holding the name, the type and the stored DefaultValue object itself rather
		/// than a copy, in collection order.
		/// </summary>
		private void PopulatePropertyTable()
		{
			try
			{
				ASPNETPropertyCollection properties = GetCollectionToUse();
				if (properties.Count != 0)
				{
					_PropertyTable.Rows.Clear();

					DataRow row;
					for (int i = 0; i <= properties.Count - 1; i++)
					{
						row = _PropertyTable.NewRow();
						row[0] = GenK2Field(properties[i].PropertyName);
						row[1] = GenK2Field(properties[i].PropertyType);
						row[2] = properties[i].DefaultValue;
						_PropertyTable.Rows.Add(row);
						MenuCleanUp();
					}
				}
				else
				{
					_PropertyTable.Rows.Clear();
				}
				MenuCleanUp();
			}
			catch
			{
			}
		}

		private void ToggleButtonAssign(bool Enabled)
		{
			assignMenuButton.IsEnabled = Enabled;
		}

		private void ToggleButtonClear(bool Enabled)
		{
			clearMenuButton.IsEnabled = Enabled;
		}

		private void ToggleButtonClearAll(bool Enabled)
		{
			clearAllMenuButton.IsEnabled = Enabled;
		}

		/// <summary>
		/// Return properties of a list method cannot be edited, so all three buttons are turned
		/// off. Otherwise, with no selection only Clear All can be on, and only when the list has
		/// items. For example, three rows with none selected give Assign off, Clear off and Clear
		/// All on. Any selection turns all three on.
		/// </summary>
		private void MenuCleanUp()
		{
			if (!_IsInputs && _aspnetSmartObjectSource.MethodType.ToLower() == "list")
			{
				ToggleButtonAssign(false);
				ToggleButtonClear(false);
				ToggleButtonClearAll(false);
				return;
			}

			if (lstProperties.SelectedIndex == -1)
			{
				ToggleButtonAssign(false);
				ToggleButtonClear(false);
				if (lstProperties.Items.Count > 0)
				{
					ToggleButtonClearAll(true);
					return;
				}
				ToggleButtonClearAll(false);
				return;
			}

			ToggleButtonAssign(true);
			ToggleButtonClear(true);
			ToggleButtonClearAll(true);
		}

		#endregion

		#region Events

		/// <summary>
		/// A double-click behaves like Assign, including its guard for list-method return
		/// properties.
		/// </summary>
		private void lstProperties_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			assignMenuButton_Click(sender, e);
		}

		/// <summary>
		/// Cancel ends here without changes. An empty result is ignored rather than clearing the
		/// value, though the table is still rebuilt. A non-empty result is cloned into the property
		/// at the selected index.
		/// </summary>
		private void _modal_WindowClosed(object sender, EventArgs e)
		{
			if (_modalCanceled)
			{
				return;
			}

			K2Field returnValue = _singleTextBoxPage.ReturnValue;
			if (returnValue.Parts.Count > 0)
			{
				ASPNETPropertyCollection properties = GetCollectionToUse();
				properties[lstProperties.SelectedIndex].DefaultValue = returnValue.Clone<K2Field>();
			}
			PopulatePropertyTable();
		}

		private void assignMenuButton_Click(object sender, RoutedEventArgs e)
		{
			// Matches the rule in MenuCleanUp, so a double-click cannot get past the disabled
			// Assign button.
			if (!_IsInputs && _aspnetSmartObjectSource.MethodType.ToLower() == "list")
			{
				return;
			}
			RunDataFieldWiz();
		}

		private void _modal_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			_modalCanceled = true;
		}

		private void refreshMenuButton_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Empties the parts of each value in the current mode's collection in place, then rebuilds
		/// the rows to show the cleared values.
		/// </summary>
		private void clearAllMenuButton_Click(object sender, RoutedEventArgs e)
		{
			if (_IsInputs)
			{
				for (int i = 0; i <= _aspnetSmartObjectSource.MethodInputProperties.Count - 1; i++)
				{
					_aspnetSmartObjectSource.MethodInputProperties[i].DefaultValue.Parts.Clear();
				}
			}
			else
			{
				for (int i = 0; i <= _aspnetSmartObjectSource.MethodReturnProperties.Count - 1; i++)
				{
					_aspnetSmartObjectSource.MethodReturnProperties[i].DefaultValue.Parts.Clear();
				}
			}
			PopulatePropertyTable();
		}

		/// <summary>
		/// Clears only the parts of the selected property's value and keeps the value object
		/// itself, then rebuilds the table.
		/// </summary>
		private void clearMenuButton_Click(object sender, RoutedEventArgs e)
		{
			if (lstProperties.SelectedIndex == -1)
			{
				return;
			}

			if (_IsInputs)
			{
				_aspnetSmartObjectSource.MethodInputProperties[lstProperties.SelectedIndex].DefaultValue.Parts.Clear();
			}
			else
			{
				_aspnetSmartObjectSource.MethodReturnProperties[lstProperties.SelectedIndex].DefaultValue.Parts.Clear();
			}
			PopulatePropertyTable();
		}

		/// <summary>
		/// Re-evaluates the button states on any mouse-down in the list, not only when the
		/// selection changes.
		/// </summary>
		private void lstProperties_MouseDown(object sender, MouseButtonEventArgs e)
		{
			MenuCleanUp();
		}

		/// <summary>
		/// Keeps Assign and Clear in step with whether a row is selected.
		/// </summary>
		private void lstProperties_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MenuCleanUp();
		}

		#endregion
	}
}
