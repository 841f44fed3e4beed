/*
 * Edits the property list of a SmartObject definition inside a visual designer. Initialize stores
 * a SmartObjectGridView and subscribes to its selection service, to the definition's
 * PropertyChanged event and, when present, to the component change service. List rows are added,
 * refreshed and removed only from those change notifications, while the add, edit, delete, move
 * and SmartBox commands change the SmartObjectDefinition, mostly inside designer transactions.
 * Deleting a property first clears every mapping to its name in the methods' execution blocks.
 * SmartBox options are stored as named service elements on the extending object's property of the
 * same name. Initialize must run before any other member, because nearly all of them read the grid
 * view it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.VisualDesigners.Properties;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using SourceCode.Common;

namespace SourceCode.SmartObjects.VisualDesigners
{
	/// <summary>
	/// Interaction logic for PropertiesSection.xaml
	/// </summary>
	public partial class PropertiesSection : Grid, IDisposable
	{
		#region Fields
		/// <summary>
		/// Maps each PropertyDefinitionType name to its localised display text. It is filled in
		/// Initialize and searched by value in GetKeyFromValue, which turns a type text from the
		/// add dialog back into an enum name.
		/// </summary>
		NameValueCollection _propTypes;
		/// <summary>
		/// The component this section edits. Initialize sets it and Dispose(bool) clears it, so any
		/// member that reads it only works between those two calls.
		/// </summary>
		SmartObjectGridView _propertiesGridView;
		/// <summary>
		/// Selection service taken from the grid view. Its SelectionChanged event drives the icons
		/// and enabled state of the toolbar buttons.
		/// </summary>
		ISelectionService _selectionService;
		/// <summary>
		/// Content of the edit dialog. It exists only while EditProperty shows its modal window, so
		/// that propertyWindow_OKClicked can read the user's input from it.
		/// </summary>
		EditProperty _editProperty;
		/// <summary>
		/// True only while MovePropertyUp or MovePropertyDown is running. It is read through
		/// IsMovingProperty.
		/// </summary>
		bool _isMovingProperty = false;
		/// <summary>
		/// SmartBox tick state. SetAdvancedSettings uses the six-column SmartBox layout only when
		/// this is true and the definition is in Advanced mode.
		/// </summary>
		bool _isSmartBoxTick;
		/// <summary>
		/// Whether the section is shown maximised. PropMinMax_Click flips it and Initialize resets
		/// it to false.
		/// </summary>
		bool isMax = false;
		/// <summary>
		/// Content of the SmartBox settings dialog. Like its window below, it lives only while
		/// SmartBoxPropertySettings runs, so that LoadSmartBoxSettings and the OK handler can reach
		/// it.
		/// </summary>
		SbAdvancedSettings _sbAdvanced;
		ModalWindow _advancedSBSettingsPopup;
		/// <summary>
		/// Content of the add dialog. It is read by propertyAddWindow_OKClicked while AddProperty()
		/// is showing its window.
		/// </summary>
		AddProperty _addProperty;
		ModalWindow _propertyWindow;
		ModalWindow _propertyAddWindow;
		/// <summary>
		/// Set when either Ctrl key goes down, not Shift. Preview_KeyDown uses it so that only a C
		/// pressed straight after Ctrl copies the selected property's details. Any other key clears
		/// it.
		/// </summary>
		bool _shiftDown = false;
		/// <summary>
		/// Change service found in Initialize. If it is null, properties added, changed or removed
		/// outside this section never reach the list.
		/// </summary>
		IComponentChangeService _changeService;
		/// <summary>
		/// Makes Dispose a no-op after the first call and lets callers check IsDisposed.
		/// </summary>
		bool _isDisposed;
		#endregion

		#region Constructors
		/// <summary>
		/// Only builds the controls declared in XAML. The section has no grid view until Initialize
		/// is called.
		/// </summary>
		public PropertiesSection()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Write-only. It sets the same flag as SetSmartBoxTick but does not resize columns or
		/// touch the extending object.
		/// </summary>
		internal bool IsSmartBoxTick
		{
			set
			{
				_isSmartBoxTick = value;
			}
		}

		internal bool IsMax
		{
			get
			{
				return isMax;
			}
		}

		internal bool IsMovingProperty
		{
			get
			{
				return _isMovingProperty;
			}
		}

		#endregion

		#region Event Handlers
		/// <summary>
		/// Only a change of Mode matters here: the columns and SmartBox button are relaid for the
		/// new mode, and every other property name is ignored.
		/// </summary>
		void gridView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Mode")
			{
				SetAdvancedSettings();
			}
		}

		/// <summary>
		/// Recomputes every toolbar icon and enabled state from the selection service. Move Up
		/// needs a list index above 0 and Move Down any index other than the last. With three rows,
		/// index 1 enables both, index 0 only Move Down and index 2 only Move Up.
		/// </summary>
		void Selection_SelectionChanged(object sender, EventArgs e)
		{
			if (HasSelectedProperty())
			{
				EditImage.Source = SOImage.GetItemPicture("Edit.gif");
				RemoveImage.Source = SOImage.GetItemPicture("Remove.gif");
				RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
				RemoveAllButton.IsEnabled = true;
				if (PropertiesListView.SelectedIndex > 0)
				{
					MoveUpImage.Source = SOImage.GetItemPicture("arrowup.gif");
					MoveUpPropertyButton.IsEnabled = true;
				}
				else
				{
					MoveUpImage.Source = SOImage.GetItemPicture("arrowupdim.gif");
					MoveUpPropertyButton.IsEnabled = false;
				}
				if (PropertiesListView.SelectedIndex != PropertiesListView.Items.Count - 1)
				{
					MoveDownImage.Source = SOImage.GetItemPicture("arrowdown.gif");
					MoveDownPropertyButton.IsEnabled = true;
				}
				else
				{
					MoveDownImage.Source = SOImage.GetItemPicture("arrowdowndim.gif");
					MoveDownPropertyButton.IsEnabled = false;
				}
				EditPropertyButton.IsEnabled = true;
				DeletePropertyButton.IsEnabled = true;
				// SmartBox settings need a SmartBox property in Advanced mode, and even then File,
				// Image, MultiValue and Memo types are refused. These are the same types
				// SmartBoxPropertySettings and the settings OK handler skip.
				if (GetSelectedProperty().IsSmartBoxProperty && _propertiesGridView.SmartObjectDefinition.Mode == SmartObjectDefinitionMode.Advanced)
				{
					SmartObjectGridViewProperty prop = GetSelectedProperty();
					if ((prop.Type != PropertyDefinitionType.File) && (prop.Type != PropertyDefinitionType.Image) && (prop.Type != PropertyDefinitionType.MultiValue) && (prop.Type != PropertyDefinitionType.Memo))
					{
						SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettings.gif");
						SmartBoxPropertyButton.IsEnabled = true;
					}
					else
					{
						SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
						SmartBoxPropertyButton.IsEnabled = false;
					}
				}
				else
				{
					SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
					SmartBoxPropertyButton.IsEnabled = false;
				}
				// Pushes the selected property into the list's SelectedItem whenever the two are
				// not the same object.
				if (PropertiesListView.SelectedItem != GetSelectedProperty())
				{
					PropertiesListView.SelectedItem = GetSelectedProperty();
				}
			}
			else
			{
				// With no property selected, every per-row command is dimmed. Remove All stays
				// enabled as long as the grid view still holds at least one property.
				if (_propertiesGridView.GridViewProperties.Count == 0)
				{
					EditImage.Source = SOImage.GetItemPicture("EditDim.gif");
					RemoveImage.Source = SOImage.GetItemPicture("RemoveDim.gif");
					RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAllDim.gif");
					SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
					MoveUpImage.Source = SOImage.GetItemPicture("arrowupdim.gif");
					MoveDownImage.Source = SOImage.GetItemPicture("arrowdowndim.gif");
					EditPropertyButton.IsEnabled = false;
					DeletePropertyButton.IsEnabled = false;
					SmartBoxPropertyButton.IsEnabled = false;
					MoveDownPropertyButton.IsEnabled = false;
					MoveUpPropertyButton.IsEnabled = false;
					RemoveAllButton.IsEnabled = false;
				}
				else
				{
					EditImage.Source = SOImage.GetItemPicture("EditDim.gif");
					RemoveImage.Source = SOImage.GetItemPicture("RemoveDim.gif");
					RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
					SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
					MoveUpImage.Source = SOImage.GetItemPicture("arrowupdim.gif");
					MoveDownImage.Source = SOImage.GetItemPicture("arrowdowndim.gif");
					EditPropertyButton.IsEnabled = false;
					DeletePropertyButton.IsEnabled = false;
					SmartBoxPropertyButton.IsEnabled = false;
					MoveDownPropertyButton.IsEnabled = false;
					MoveUpPropertyButton.IsEnabled = false;
					RemoveAllButton.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// This is the only place rows appear after Initialize. The add dialog's OK handler adds
		/// definitions but never adds a row itself.
		/// </summary>
		void changeService_ComponentAdded(object sender, ComponentEventArgs e)
		{
			// Handle properties that may be added externally...
			if (e.Component is SmartObjectGridViewProperty)
			{
				SmartObjectGridViewProperty prop = (SmartObjectGridViewProperty)e.Component;
				this.AddProperty(prop);
			}
		}

		/// <summary>
		/// A change to a property definition, or to a metadata definition whose parent is a
		/// property definition, is traced back to its grid view property and that row is
		/// reinitialised. The search is linear and compares Property with Equals. Changes to
		/// anything else, or to definitions with no matching grid view property, are ignored.
		/// </summary>
		void changeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			// Handle properties that may be changed externally...
			if (e.Component is SmartPropertyDefinition || e.Component is MetaDataDefinition)
			{
				SmartPropertyDefinition spd = null;
				if (e.Component is MetaDataDefinition)
				{
					if (((MetaDataDefinition)e.Component).Parent is SmartPropertyDefinition)
					{
						spd = ((MetaDataDefinition)e.Component).Parent as SmartPropertyDefinition;
					}
				}
				else
				{
					spd = e.Component as SmartPropertyDefinition;
				}
				if (spd != null)
				{
					SmartObjectGridViewProperty prop = null;
					for (int i = 0; i < _propertiesGridView.GridViewProperties.Count; i++)
					{
						if (_propertiesGridView.GridViewProperties[i].Property.Equals(spd))
						{
							prop = _propertiesGridView.GridViewProperties[i];
							break;
						}
					}
					if (prop != null)
					{
						UpdateProperty(prop);
					}
				}
			}
		}

		/// <summary>
		/// Removes the row of a grid view property removed by anyone. DeleteProperty also moves the
		/// list selection when the removed row was the selected one.
		/// </summary>
		void changeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
			// Handle properties that may be removed externally...
			if (e.Component is SmartObjectGridViewProperty)
			{
				SmartObjectGridViewProperty prop = (SmartObjectGridViewProperty)e.Component;
				this.DeleteProperty(prop);
			}
		}
		#endregion

		#region IDesignerComponent Members

		/// <summary>
		/// Call once before using the section. Resources and single selection come first, then the
		/// grid view and its event subscriptions, the default dimmed icons, the type map, a
		/// SetAdvancedSettings pass that reads the grid view and the tick flag, and last the change
		/// service. It does not fill the list; rows come from RefreshSmartBoxTick or from the
		/// ComponentAdded handler.
		/// </summary>
		internal void Initialize(SmartObjectGridView component)
		{
			InitializeResources();
			PropertiesListView.SelectionMode = SelectionMode.Single;
			_propertiesGridView = component;
			_propertiesGridView.SmartObjectDefinition.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(gridView_PropertyChanged);
			_selectionService = _propertiesGridView.Selection;
			_selectionService.SelectionChanged += new EventHandler(Selection_SelectionChanged);
			isMax = false;
			AddImage.Source = SOImage.GetItemPicture("Add.gif");
			EditImage.Source = SOImage.GetItemPicture("EditDim.gif");
			RemoveImage.Source = SOImage.GetItemPicture("RemoveDim.gif");
			RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAllDim.gif");
			SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
			MoveUpImage.Source = SOImage.GetItemPicture("arrowupdim.gif");
			MoveDownImage.Source = SOImage.GetItemPicture("arrowdowndim.gif");
			// The minimize icon resource is saved into a memory stream and decoded, and its first
			// frame becomes the min/max button image. PropMinMax_Click repeats this each time it
			// toggles.
			MemoryStream stream = new MemoryStream();
			SmartObjectResources.minimize.Save(stream);
			IconBitmapDecoder icoDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
			PropMinMaxImage.Source = icoDecoder.Frames[0];
			EditPropertyButton.IsEnabled = false;
			DeletePropertyButton.IsEnabled = false;
			SmartBoxPropertyButton.IsEnabled = false;
			MoveDownPropertyButton.IsEnabled = false;
			MoveUpPropertyButton.IsEnabled = false;
			RemoveAllButton.IsEnabled = false;
			// Remove All is the only command that can be enabled without a selection, so it is lit
			// here when properties already exist.
			if (_propertiesGridView.GridViewProperties.Count > 0)
			{
				RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
				RemoveAllButton.IsEnabled = true;
			}
			// Keys are enum names and values are display texts. Both the add dialog's table and
			// its type box supply display text, which GetKeyFromValue maps back to a key that
			// Enum.Parse accepts.
			_propTypes = new NameValueCollection();
			_propTypes.Add(PropertyDefinitionType.Guid.ToString(), SmartObjectResources.PropTypeAutoGuid);
			_propTypes.Add(PropertyDefinitionType.Autonumber.ToString(), SmartObjectResources.PropTypeAutonumber);
			_propTypes.Add(PropertyDefinitionType.DateTime.ToString(), SmartObjectResources.PropTypeDateTime);
			_propTypes.Add(PropertyDefinitionType.Date.ToString(), SmartObjectResources.PropTypeDate);
			_propTypes.Add(PropertyDefinitionType.Time.ToString(), SmartObjectResources.PropTypeTime);
			_propTypes.Add(PropertyDefinitionType.Decimal.ToString(), SmartObjectResources.PropTypeDecimal);
			_propTypes.Add(PropertyDefinitionType.File.ToString(), SmartObjectResources.PropTypeFile);
			_propTypes.Add(PropertyDefinitionType.GenericGuid.ToString(), SmartObjectResources.PropTypeGuid);
			_propTypes.Add(PropertyDefinitionType.Link.ToString(), SmartObjectResources.PropTypeLink);
			_propTypes.Add(PropertyDefinitionType.Image.ToString(), SmartObjectResources.PropTypeImage);
			_propTypes.Add(PropertyDefinitionType.Memo.ToString(), SmartObjectResources.PropTypeMemo);
			_propTypes.Add(PropertyDefinitionType.MultiValue.ToString(), SmartObjectResources.PropTypeMultivalue);
			_propTypes.Add(PropertyDefinitionType.Number.ToString(), SmartObjectResources.PropTypeNumber);
			_propTypes.Add(PropertyDefinitionType.Text.ToString(), SmartObjectResources.PropTypeText);
			_propTypes.Add(PropertyDefinitionType.YesNo.ToString(), SmartObjectResources.PropTypeYesNo);
			// Sizes the columns and the SmartBox button for the definition's current mode.
			SetAdvancedSettings();
			// The service comes from the definition, not from the grid view. When no change
			// service is found, no change handlers are attached.
			_changeService = _propertiesGridView.SmartObjectDefinition.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if (_changeService != null)
			{
				_changeService.ComponentAdded += new ComponentEventHandler(changeService_ComponentAdded);
				_changeService.ComponentChanged += new ComponentChangedEventHandler(changeService_ComponentChanged);
				_changeService.ComponentRemoved += new ComponentEventHandler(changeService_ComponentRemoved);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Shows the Add a new Property popup
		/// </summary>
		internal void AddProperty()
		{
			// The dialog is told whether the definition is in Advanced mode. All the code after
			// Show unhooks the OK handler, then disposes and nulls both the window and the dialog
			// content. The OK handler can therefore use _addProperty only while Show is running,
			// and Dispose(bool) finds nothing left afterwards.
			_addProperty = new AddProperty(_propertiesGridView.SmartObjectDefinition, _propertiesGridView.SmartObjectDefinition.Mode == SmartObjectDefinitionMode.Advanced);
			this._propertyAddWindow = (ModalWindow)ModalWindow.ShowModalWindow(getHandle(), this._addProperty, new Size(this._addProperty.Width, this._addProperty.Height), false);
			// Gives the dialog content a reference to the window that hosts it.
			this._addProperty.Window = this._propertyAddWindow;
			this._propertyAddWindow.CreateButtonArea(true);
			this._propertyAddWindow.OKClicked += propertyAddWindow_OKClicked;
			this._propertyAddWindow.SetTitle(SmartObjectResources.PropertyAddHeading1);
			this._propertyAddWindow.ShowButton(ModalWindowButtonTypes.OK);
			this._propertyAddWindow.ShowButton(ModalWindowButtonTypes.Cancel);
			this._propertyAddWindow.IsDefaultButtonBehaviourEnabled = false;
			this._propertyAddWindow.Show();
			this._propertyAddWindow.OKClicked -= propertyAddWindow_OKClicked;
			this._propertyAddWindow.Dispose();
			this._propertyAddWindow = null;
			this._addProperty.Dispose();
			this._addProperty = null;
		}

		/// <summary>
		/// Shows the Edit Property popup
		/// </summary>
		internal void EditProperty()
		{
			// Does nothing without a selected property. The dialog is filled from the grid view
			// property, and the definition is then looked up by system name to decide whether the
			// Key box may be used.
			if (HasSelectedProperty())
			{
				SmartObjectGridViewProperty prop = GetSelectedProperty();
				_editProperty = new EditProperty(_propertiesGridView.SmartObjectDefinition.Mode == SmartObjectDefinitionMode.Advanced, false, _propertiesGridView.SmartObjectDefinition.IsExtendible, prop.MetaData.DisplayName);
				// The name editor's K2Field is read, given the current display name as an extra
				// part and assigned back. ConcatFieldParts later joins the parts into the edited
				// name.
				SourceCode.Workflow.Authoring.K2Field k2Field = _editProperty.NameText.K2Field;
				k2Field.Parts.Add(prop.MetaData.DisplayName);
				_editProperty.NameText.K2Field = k2Field;
				_editProperty.DescriptionText.Text = prop.MetaData.Description;
				// The combo is set to the enum name, and propertyWindow_OKClicked parses
				// SelectedValue back with Enum.Parse.
				_editProperty.TypeCombo.SelectedValue = prop.Type.ToString();
				_editProperty.KeyCheck.IsChecked = prop.IsUnique;
				_editProperty.PropName = prop.Name;
				_editProperty.SmartBoxCheck.IsChecked = prop.IsSmartBoxProperty;
				_editProperty.TitleBarContent = SmartObjectResources.PropertyEditHeading;
				SmartPropertyDefinition prpDef = _propertiesGridView.SmartObjectDefinition.Properties[prop.Name];
				// Autonumber, Image, File, MultiValue and Memo properties open with the Key box
				// disabled, so their unique flag cannot be changed from this dialog.
				if ((prpDef.Type == PropertyDefinitionType.Autonumber) ||
					(prpDef.Type == PropertyDefinitionType.Image) ||
					(prpDef.Type == PropertyDefinitionType.File) ||
					(prpDef.Type == PropertyDefinitionType.MultiValue) ||
					(prpDef.Type == PropertyDefinitionType.Memo))
				{
					_editProperty.KeyCheck.IsEnabled = false;
				}
				this._propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(getHandle(), this._editProperty, new Size(this._editProperty.Width, this._editProperty.Height), false);
				this._propertyWindow.CreateButtonArea(true);
				this._propertyWindow.OKClicked += propertyWindow_OKClicked;
				this._propertyWindow.SetTitle(SmartObjectResources.PropertyEditHeading);
				this._propertyWindow.ShowButton(ModalWindowButtonTypes.OK);
				this._propertyWindow.ShowButton(ModalWindowButtonTypes.Cancel);
				this._propertyWindow.Show();
				// After the dialog closes, cleanup runs in order: the field is released, then the
				// OK handler is detached, then the window and the dialog content are disposed and
				// nulled.
				k2Field.Dispose();
				k2Field = null;
				this._propertyWindow.OKClicked -= propertyWindow_OKClicked;
				this._propertyWindow.Dispose();
				this._propertyWindow = null;
				this._editProperty.Dispose();
				this._editProperty = null;
			}
		}

		/// <summary>
		/// Removes a property
		/// </summary>
		internal void RemoveProperty()
		{
			// Needs a selected property and an OK on the warning, whose message carries the
			// display name. The extended property and all mappings to the name are removed in one
			// designer transaction. Any exception cancels it and is rethrown to the caller.
			if (HasSelectedProperty())
			{
				// Ask confimation before deleting
				SmartObjectGridViewProperty prop = GetSelectedProperty();
				if (ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Warning, SmartObjectResources.WarningHead, string.Concat(string.Format(SmartObjectResources.DeletePropMessage, prop.MetaData.DisplayName)), ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.OK)
				{
					using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertyTrans))
					{
						try
						{
							// When the definition extends an object that holds a property of the
							// same name, that extended property is removed before the mappings and
							// the definition itself.
							if (_propertiesGridView.SmartObjectDefinition.ExtendingObject != null)
							{
								if (_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Contains(prop.Name))
								{
									List<string> list = new List<string>();
									list.Add(prop.Name);
									_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Remove(_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[prop.Name]);
								}
							}
							// DeleteFromSO clears every mapping to the name and only then removes
							// the property from the definition. The commit follows only if both
							// steps succeed.
							DeleteFromSO(prop.Name);
							tran.Commit();
						}
						catch
						{
							tran.Cancel();
							throw;
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes all properties
		/// </summary>
		internal void RemoveProperties()
		{
			// Ask confimation before deleting
			if (ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Warning, SmartObjectResources.WarningHead, SmartObjectResources.DeletePropsMessage, ModalWindowButtonTypes.OK, ModalWindowButtonTypes.Cancel) == ModalWindowButtonTypes.OK)
			{
				// Every property is deleted inside one transaction, with the same steps per
				// property as RemoveProperty. The loop runs from the last index down, so index i
				// stays valid if a removal also shrinks GridViewProperties. With three properties
				// it visits 2, 1, then 0.
				using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertiesTrans))
				{
					try
					{
						for (int i = _propertiesGridView.GridViewProperties.Count - 1; i >= 0; i--)
						{
							SmartObjectGridViewProperty prop = _propertiesGridView.GridViewProperties[i];
							if (_propertiesGridView.SmartObjectDefinition.ExtendingObject != null)
							{
								if (_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Contains(prop.Name))
								{
									List<string> list = new List<string>();
									list.Add(prop.Name);
									_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Remove(_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[prop.Name]);
								}
							}
							DeleteFromSO(prop.Name);
						}
						tran.Commit();
					}
					catch
					{
						tran.Cancel();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Only a selected SmartBox property opens the dialog. File, Image, MultiValue and Memo
		/// types get no dialog, but the transaction is still committed, so the settings OK
		/// handler's changes fall inside it.
		/// </summary>
		internal void SmartBoxPropertySettings()
		{
			if (this.HasSelectedProperty() && this.GetSelectedProperty().IsSmartBoxProperty)
			{
				using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertyTrans))
				{
					SmartObjectGridViewProperty prop = GetSelectedProperty();
					if ((prop.Type != PropertyDefinitionType.File) && (prop.Type != PropertyDefinitionType.Image) && (prop.Type != PropertyDefinitionType.MultiValue) && (prop.Type != PropertyDefinitionType.Memo))
					{
						_sbAdvanced = new SbAdvancedSettings();
						// The window must exist before LoadSmartBoxSettings, because that method
						// hands _advancedSBSettingsPopup to the dialog's SetProperty.
						this._advancedSBSettingsPopup = (ModalWindow)ModalWindow.ShowModalWindow(getHandle(), this._sbAdvanced, new Size(this._sbAdvanced.Width, this._sbAdvanced.Height), false);
						LoadSmartBoxSettings(prop);
						this._advancedSBSettingsPopup.CreateButtonArea(true);
						this._advancedSBSettingsPopup.OKClicked += _advancedSBSettingsPopup_OKClicked;
						this._advancedSBSettingsPopup.SetTitle(string.Format(SmartObjectResources.AdvancedPropertySBHeading, prop.MetaData.DisplayName));
						this._advancedSBSettingsPopup.ShowButton(ModalWindowButtonTypes.OK);
						this._advancedSBSettingsPopup.ShowButton(ModalWindowButtonTypes.Cancel);
						this._advancedSBSettingsPopup.Show();
						this._advancedSBSettingsPopup.OKClicked -= _advancedSBSettingsPopup_OKClicked;
						this._advancedSBSettingsPopup.Dispose();
						this._advancedSBSettingsPopup = null;
						this._sbAdvanced.Dispose();
						this._sbAdvanced = null;
					}
					tran.Commit();
				}
			}
		}

		/// <summary>
		/// Moves a property to up one position
		/// </summary>
		internal void MovePropertyUp()
		{
			// The flag is set before and cleared after the move, so IsMovingProperty reads true
			// for every collection change the move causes.
			_isMovingProperty = true;
			if (HasSelectedProperty())
			{
				if (PropertiesListView.SelectedIndex > 0)
				{
					// NewIndex is the list position and CurrentIndex the position in the
					// definition. The property is swapped with its predecessor, then removed and
					// reinserted at NewIndex minus one, and the list selection follows it.
					// Selecting row 2 ends with the property at index 1 and SelectedIndex 1.
					int NewIndex = PropertiesListView.SelectedIndex;
					SmartObjectGridViewProperty CurrentProperty = ((PropertyRowItemDesigner)PropertiesListView.SelectedItem).Component as SmartObjectGridViewProperty;
					int CurrentIndex = _propertiesGridView.SmartObjectDefinition.Properties.IndexOf(CurrentProperty.Property);
					SmartPropertyDefinition SwappedProperty = _propertiesGridView.SmartObjectDefinition.Properties[CurrentIndex - 1];
					_propertiesGridView.SmartObjectDefinition.Properties.Swap(SwappedProperty, CurrentProperty.Property);
					_propertiesGridView.SmartObjectDefinition.Properties.Remove(CurrentProperty.Property);
					_propertiesGridView.SmartObjectDefinition.Properties.Insert(NewIndex - 1, CurrentProperty.Property);
					PropertiesListView.SelectedIndex = NewIndex - 1;
				}
			}
			_isMovingProperty = false;
		}

		/// <summary>
		/// Moves a property to down one position
		/// </summary>
		internal void MovePropertyDown()
		{
			// Mirror of MovePropertyUp, with the same flag bracketing the whole move.
			_isMovingProperty = true;
			if (HasSelectedProperty())
			{
				if (PropertiesListView.SelectedIndex < PropertiesListView.Items.Count - 1)
				{
					// The property is swapped with its successor, then removed and reinserted at
					// NewIndex plus one. With four rows and row 1 selected, it lands at index 2
					// and row 2 becomes selected. The last row fails the check above and does not
					// move.
					int NewIndex = PropertiesListView.SelectedIndex;
					SmartObjectGridViewProperty CurrentProperty = ((PropertyRowItemDesigner)PropertiesListView.SelectedItem).Component as SmartObjectGridViewProperty;
					int CurrentIndex = _propertiesGridView.SmartObjectDefinition.Properties.IndexOf(CurrentProperty.Property);
					SmartPropertyDefinition SwappedProperty = _propertiesGridView.SmartObjectDefinition.Properties[CurrentIndex + 1];
					_propertiesGridView.SmartObjectDefinition.Properties.Swap(CurrentProperty.Property, SwappedProperty);
					_propertiesGridView.SmartObjectDefinition.Properties.Remove(CurrentProperty.Property);
					_propertiesGridView.SmartObjectDefinition.Properties.Insert(NewIndex + 1, CurrentProperty.Property);
					PropertiesListView.SelectedIndex = NewIndex + 1;
				}
			}
			_isMovingProperty = false;
		}

		/// <summary>
		/// Called to handle commands from the designer's command handler
		/// </summary>
		/// <param name="id">The CommandID to be handled</param>
		internal QueryCommandResult QueryState(DesignerCommandId id)
		{
			// Commands are matched on the string form of their numeric ID. Id 4 is always enabled.
			// Ids 5 and 6 need a selected property, 7 at least one property, 8 a selected SmartBox
			// property, 9 a list index above 0, and 10 a selected property that is not last. A
			// command whose condition fails still reports Supported, and any other id reports
			// Unknown.
			switch (id.ID.ToString())
			{
				case "4":
					return QueryCommandResult.SupportedAndEnabled;
				case "5":
					if (HasSelectedProperty())
					{
						return QueryCommandResult.SupportedAndEnabled;
					}
					else
					{
						return QueryCommandResult.Supported;
					}
				case "6":
					if (HasSelectedProperty())
					{
						return QueryCommandResult.SupportedAndEnabled;
					}
					else
					{
						return QueryCommandResult.Supported;
					}
				case "7":
					if (_propertiesGridView.GridViewProperties.Count > 0)
					{
						return QueryCommandResult.SupportedAndEnabled;
					}
					else
					{
						return QueryCommandResult.Supported;
					}
				case "8":
					if (HasSelectedProperty() && GetSelectedProperty().IsSmartBoxProperty)
					{
						return QueryCommandResult.SupportedAndEnabled;
					}
					else
					{
						return QueryCommandResult.Supported;
					}
				case "9":
					if (PropertiesListView.SelectedIndex > 0)
					{
						return QueryCommandResult.SupportedAndEnabled;
					}
					else
					{
						return QueryCommandResult.Supported;
					}
				case "10":
					// With three properties and list index 1, 2 > 1 enables the command. At index
					// 2 the test fails and only Supported is returned.
					if (HasSelectedProperty() && (_propertiesGridView.GridViewProperties.Count - 1) > PropertiesListView.SelectedIndex)
					{
						return QueryCommandResult.SupportedAndEnabled;
					}
					else
					{
						return QueryCommandResult.Supported;
					}
				default:
					return QueryCommandResult.Unknown;
			}
		}

		internal void SetHeight(double height)
		{
			Height = height;
		}

		internal void SetWidth(double width)
		{
			// The section is 10 narrower than the width passed in, and columns 0 to 2 share that
			// width in thirds less margins. Passing 610 gives Width 600 and columns 0 and 1 at 175
			// each, while columns 3 and 4 get a fixed 40 and 60. SetAdvancedSettings then resizes
			// the columns again for the current mode.
			Width = width - 10;
			(PropertiesListView.View as GridView).Columns[0].Width = (Width / 3) - 25;
			(PropertiesListView.View as GridView).Columns[1].Width = (Width / 3) - 25;
			(PropertiesListView.View as GridView).Columns[2].Width = (Width / 4) - 25;
			(PropertiesListView.View as GridView).Columns[2].Width = (Width / 3) - 80;
			(PropertiesListView.View as GridView).Columns[3].Width = 40;
			(PropertiesListView.View as GridView).Columns[4].Width = 60;
			SetAdvancedSettings();
		}

		/// <summary>
		/// Ticking only widens the SmartBox column to 60. Unticking hides it, clears the SmartBox
		/// flag on each definition property that also exists on the extending object, and clears
		/// those names' mappings. It then empties the extending object's property list and marks
		/// the definition as not extendible.
		/// </summary>
		internal void SetSmartBoxTick(bool isTicked)
		{
			_isSmartBoxTick = isTicked;
			if (isTicked)
			{
				(PropertiesListView.View as GridView).Columns[5].Width = 60;
			}
			else
			{
				(PropertiesListView.View as GridView).Columns[5].Width = 0;
				if (this._propertiesGridView.SmartObjectDefinition.ExtendingObject != null)
				{
					List<string> list = new List<string>();
					// Every extended property name is collected, even one the definition no longer
					// holds. Only names the definition still contains get IsSmartBox set to false.
					for (int i = this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Count - 1; i >= 0; i--)
					{
						ExtendObjectProperty prop = this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[i];
						string propertyName = prop.Name;
						list.Add(propertyName);
						if (this._propertiesGridView.SmartObjectDefinition.Properties.ContainsName(propertyName))
						{
							this._propertiesGridView.SmartObjectDefinition.Properties[propertyName].IsSmartBox = false;
						}
					}
					// One pass over all methods clears the mappings for every collected name at
					// once.
					DeleteFromSmartBox(list);
				}
				if (this._propertiesGridView.SmartObjectDefinition.ExtendingObject != null)
				{
					this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Clear();
				}
				this._propertiesGridView.SmartObjectDefinition.IsExtendible = false;
			}
		}

		/// <summary>
		/// Rebuilds the rows from the grid view's current properties in their collection order.
		/// </summary>
		internal void RefreshSmartBoxTick()
		{
			// Delete existing properties
			PropertiesListView.Items.Clear();
			// Adding in collection order means each row's index is its position in
			// GridViewProperties, so AddProperty appends every row except where it inserts.
			AddProperties(_propertiesGridView.GridViewProperties);
		}

		/// <summary>
		/// Set the Toolbar visibility
		/// </summary>
		/// <param name="showToolbar"></param>
		internal void ToggleToolbar(bool showToolbar)
		{
			if (showToolbar)
			{
				this.toolbar.Visibility = Visibility.Visible;
			}
			else
			{
				this.toolbar.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Set the UI to the mode of the SmartObject
		/// </summary>
		private void SetAdvancedSettings()
		{
			// Advanced mode with the tick shows all six columns, with the first four sharing the
			// width in quarters. At Width 600 they are 150, 125, 125 and 70, followed by 40 and
			// 60. Otherwise column 1 (system name) and column 5 (SmartBox) collapse to 0 and
			// column 4 keeps its previous width.
			if ((_propertiesGridView.SmartObjectDefinition.Mode == SmartObjectDefinitionMode.Advanced) && _isSmartBoxTick)
			{
				(PropertiesListView.View as GridView).Columns[0].Width = this.Width / 4;
				(PropertiesListView.View as GridView).Columns[1].Width = (Width / 4) - 25;
				(PropertiesListView.View as GridView).Columns[2].Width = (Width / 4) - 25;
				(PropertiesListView.View as GridView).Columns[3].Width = (Width / 4) - 80;
				(PropertiesListView.View as GridView).Columns[4].Width = 40;
				(PropertiesListView.View as GridView).Columns[5].Width = 60;
				// In the advanced layout this can only light the button. Dimming it again is left
				// to Selection_SelectionChanged.
				if (HasSelectedProperty() && GetSelectedProperty().IsSmartBoxProperty)
				{
					SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettings.gif");
					SmartBoxPropertyButton.IsEnabled = true;
				}
			}
			else
			{
				// Outside the advanced layout the SmartBox button is always dimmed and disabled,
				// whatever is selected.
				SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
				SmartBoxPropertyButton.IsEnabled = false;
				(PropertiesListView.View as GridView).Columns[0].Width = (Width / 3) - 25;
				(PropertiesListView.View as GridView).Columns[2].Width = (Width / 3) - 25;
				(PropertiesListView.View as GridView).Columns[3].Width = (Width / 3) - 80;
				(PropertiesListView.View as GridView).Columns[5].Width = 0;
				(PropertiesListView.View as GridView).Columns[1].Width = 0;
				SmartBoxImage.Source = SOImage.GetItemPicture("smartboxsettingsdim.gif");
				SmartBoxPropertyButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Joins each part's Value in order with no separator. A field with no parts gives an empty
		/// string, which propertyWindow_OKClicked rejects as a missing name.
		/// </summary>
		private string ConcatFieldParts(SourceCode.Workflow.Authoring.K2Field k2Field)
		{
			StringBuilder retVal = new StringBuilder();
			for (int row = 0; row < k2Field.Parts.Count; row++)
			{
				retVal.Append(k2Field.Parts[row].Value);
			}
			return retVal.ToString();
		}

		/// <summary>
		/// Add_Property ignores both arguments, so passing nulls simply opens the add dialog.
		/// </summary>
		private void ShowCreateProperty()
		{
			this.Add_Property(null, null);
		}

		/// <summary>
		/// Each property gets its own row through AddProperty, which places it by collection index.
		/// </summary>
		private void AddProperties(SmartObjectGridViewPropertyCollection properties)
		{
			foreach (SmartObjectGridViewProperty property in properties)
			{
				this.AddProperty(property);
			}
		}

		private void AddProperty(SmartObjectGridViewProperty property)
		{
			// Builds a row and places it at the property's index in GridViewProperties: the last
			// index appends, any other index inserts, and a property not in the collection gets no
			// row. With the collection holding A, B and C and B new, the row is inserted at list
			// position 1. This assumes the existing rows already follow collection order.
			PropertyRowItemDesigner row = new PropertyRowItemDesigner();
			row.Initialize(property);
			int index = _propertiesGridView.GridViewProperties.IndexOf(property);
			if (index != -1)
			{
				if (index == (_propertiesGridView.GridViewProperties.Count - 1))
				{
					PropertiesListView.Items.Add(row);
				}
				else
				{
					PropertiesListView.Items.Insert(index, row);
				}
			}
		}

		private void DeleteProperty(SmartObjectGridViewProperty property)
		{
			// Removes the row. Only when the removed row was the selected one does the selection
			// move, to the row that took its place or, if it was last, to the row before it. With
			// rows 0 to 3, removing selected row 3 selects 2, and removing selected row 1 keeps
			// index 1.
			PropertyRowItemDesigner row = FindPropertyRowItemDesigner(property);
			int oldIndex = PropertiesListView.SelectedIndex;
			int newIndex = PropertiesListView.Items.IndexOf(row);
			PropertiesListView.Items.Remove(row);
			if (newIndex == oldIndex)
			{
				if (PropertiesListView.Items.Count - 1 >= oldIndex)
				{
					PropertiesListView.SelectedIndex = newIndex;
				}
				else
				{
					PropertiesListView.SelectedIndex = newIndex - 1;
				}
			}
			// Remove All is dimmed once the collection is empty. The other buttons are left to the
			// selection change.
			if (_propertiesGridView.GridViewProperties.Count == 0)
			{
				RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAllDim.gif");
				RemoveAllButton.IsEnabled = false;
			}
		}

		private void UpdateProperty(SmartObjectGridViewProperty property)
		{
			// Re-runs Initialize on the existing row instead of replacing it, so the row keeps its
			// position in the list.
			FindPropertyRowItemDesigner(property).Initialize(property);
		}

		private PropertyRowItemDesigner FindPropertyRowItemDesigner(SmartObjectGridViewProperty property)
		{
			// Linear search that compares each row's Component with Equals. Items that are not row
			// designers are skipped, and null is returned when no row matches.
			for (int i = 0; i < PropertiesListView.Items.Count; i++)
			{
				PropertyRowItemDesigner row = PropertiesListView.Items[i] as PropertyRowItemDesigner;
				if (row != null)
				{
					if (row.Component.Equals(property))
					{

						return row;
					}
				}
			}
			return null;
		}

		private bool HasSelectedProperty()
		{
			{
				// True as soon as any selected component is a grid view property, whatever else is
				// also selected.
				foreach (object obj in _propertiesGridView.Selection.GetSelectedComponents())
				{
					if (obj is SmartObjectGridViewProperty)
					{
						return true;
					}
				}
			}
			return false;
		}

		private SmartObjectGridViewProperty GetSelectedProperty()
		{
			// Returns the first grid view property in the selection service's order, or null when
			// none is selected.
			object[] selectionArray = _propertiesGridView.Selection.GetSelectedComponents().OfType<object>().ToArray<object>();
			for (int i = 0; i < selectionArray.Length; i++)
			{
				if (selectionArray[i] is SmartObjectGridViewProperty)
				{
					return selectionArray[i] as SmartObjectGridViewProperty;
				}
			}
			return null;
		}

		private void InitializeResources()
		{
			// These headers fix the column order that SetWidth, SetAdvancedSettings and
			// SetSmartBoxTick rely on: 0 display name, 1 system name, 2 description, 3 type, 4
			// unique and 5 SmartBox.
			PropertiesHead.Text = SmartObjectResources.PropertyHeading;
			AddProp.Content = SmartObjectResources.PropAdd;
			EditProp.Content = SmartObjectResources.PropEdit;
			RemoveProp.Content = SmartObjectResources.PropRemove;
			RemoveAllProps.Content = SmartObjectResources.PropRemoveAll;
			SmartBoxSettings.Content = SmartObjectResources.PropSBSettings;
			MoveDownProp.Content = SmartObjectResources.PropMoveDown;
			MoveUpProp.Content = SmartObjectResources.PropMoveUp;
			GridView view = PropertiesListView.View as GridView;
			view.Columns[0].Header = SmartObjectResources.PropNameHead;
			view.Columns[1].Header = SmartObjectResources.PropSysNameHead;
			view.Columns[2].Header = SmartObjectResources.PropDescHead;
			view.Columns[3].Header = SmartObjectResources.PropTypeHead;
			view.Columns[4].Header = SmartObjectResources.PropUniqueHead;
			view.Columns[5].Header = SmartObjectResources.PropSBHead;
		}
		/// <summary>
		/// Returns the property type number from the input value
		/// </summary>
		/// <param name="value">Property type text</param>
		/// <returns>Property type number</returns>
		private string GetKeyFromValue(string value)
		{
			// Reverse lookup that compares values exactly and returns the key of the first match.
			// Text that matches no value returns an empty string, which makes Enum.Parse in the
			// add handler throw, so the catch there reports an error and cancels the OK.
			for (int i = 0; i < _propTypes.Count; i++)
			{
				if (_propTypes[i] == value)
				{
					return _propTypes.GetKey(i);
				}
			}
			return "";
		}

		/// <summary>
		/// Remove the Smart Box properties from the defined service instance
		/// </summary>
		/// <param name="propertyList"></param>
		private void DeleteFromSmartBox(List<string> propertyList)
		{
			// Visits every execution block of every method. A block matches when its service
			// instance GUID equals the configured default and the name of its first service object
			// equals the extending object's name. In a matching block, each listed name is
			// unmapped both on the service object property and on the block. ExtendingObject must
			// not be null when a block's GUID matches.
			foreach (SmartMethodDefinition method in this._propertiesGridView.SmartObjectDefinition.Methods)
			{
				foreach (ExecutionBlock execBlock in method.ExecutionBlocks)
				{
					// The GUID is read from configuration again for each block, and new Guid
					// throws a FormatException if the setting is not a valid GUID.
					Guid guid = new Guid(SourceCode.Configuration.ConfigurationManager.Settings["SmartObject Default ServiceInstance GUID"].Value);

					if ((execBlock.ServiceInstance.Guid == guid) && (this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Name == execBlock.ServiceInstance.ServiceObjects[0].Name))
					{
						// Walks backwards over the first service object's properties, so the
						// indices stay valid even if clearing a mapping shrinks the collection.
						for (int i = execBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
						{
							if (propertyList.Contains(execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Name))
							{
								execBlock.ServiceInstance.ServiceObjects[0].Properties[i].ClearMapping();
								execBlock.ClearPropertyMapping(execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Name);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the Property from the Service Object
		/// </summary>
		/// <param name="propertyName">Name of the Property to remove</param>
		private void DeleteFromSO(string propertyName)
		{
			// For each execution block, first the first service object's properties are checked. A
			// direct property mapping to the name is cleared on both the property and the block,
			// and otherwise an XML mapping list holding the name is cleared by name. Then the
			// first service method's parameters that map to the name are cleared. Only after every
			// method has been visited is the property removed from the definition, and only if it
			// is still there.
			foreach (SmartMethodDefinition method in this._propertiesGridView.SmartObjectDefinition.Methods)
			{
				foreach (ExecutionBlock execBlock in method.ExecutionBlocks)
				{
					for (int i = execBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
					{
						// All four tests are needed: a mapping must exist, have a name, be of the
						// Property kind and carry exactly this property name before it is cleared.
						if ((execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null) && (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name != null) && (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.MappingType == PropertyMappingType.Property) && (propertyName == execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name))
						{
							execBlock.ServiceInstance.ServiceObjects[0].Properties[i].ClearMapping();
							execBlock.ClearPropertyMapping(propertyName);
						}
						else if ((execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null) && (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty != null))
						{
							for (int j = 0; j < execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings.Count; j++)
							{
								if ((execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].MappingType == PropertyMappingType.Property) && (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].Name == propertyName))
								{
									execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.ClearMapping(propertyName);
									// Stops at the first matching XML mapping. ClearMapping is
									// called with the property name, not with the index j.
									break;
								}
							}
						}
					}
					// Parameters of the first service method are also walked backwards, and only
					// mappings of the Property kind that carry this name are cleared.
					for (int i = execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters.Count - 1; i >= 0; i--)
					{
						if ((execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map != null) && (execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name != null) && (execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.MappingType == PropertyMappingType.Property) && (propertyName == execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name))
						{
							execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].ClearMapping();
							execBlock.ClearParameterMapping(propertyName);
						}
					}
				}
			}

			// Remove the metadata property
			if (this._propertiesGridView.SmartObjectDefinition.Properties.Contains(propertyName))
			{
				this._propertiesGridView.SmartObjectDefinition.Properties.Remove(this._propertiesGridView.SmartObjectDefinition.Properties[propertyName]);
			}
		}

		/// <summary>
		/// Loads the Smart Box Advanced Property setting popup
		/// </summary>
		/// <param name="property">Property object</param>
		private void LoadSmartBoxSettings(SmartObjectGridViewProperty property)
		{
			// Reads each setting from the extending property's service element of that name. Any
			// exception while reading or parsing one element keeps its default: false for the
			// flags and -1 for the numbers. The property must exist on the extending object,
			// because this lookup is not guarded.
			ExtendObjectProperty prop = this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[property.Name];
			bool uniqueCheck = false;
			bool sortCheck = false;
			bool constantSizeCheck = false;
			int maxSizeCheck = -1;
			int decimalPlaces = -1;
			int timePrecision = -1;
			bool isEncrypted = false;
			try
			{
				// Boolean.Parse ignores case, so it accepts the "True" and "False" text that the
				// settings OK handler stores with bool.ToString.
				uniqueCheck = System.Boolean.Parse(prop.Metadata.ServiceElements["unique"].Value);
			}
			catch
			{
				// Do nothing
			}
			try
			{
				sortCheck = System.Boolean.Parse(prop.Metadata.ServiceElements["sortby"].Value);
			}
			catch
			{
				// Do nothing
			}
			try
			{
				constantSizeCheck = System.Boolean.Parse(prop.Metadata.ServiceElements["constantsize"].Value);
			}
			catch
			{
				// Do nothing
			}
			try
			{
				// Int32.Parse is culture-sensitive and throws on empty or non-numeric text, which
				// leaves maxsize at -1.
				maxSizeCheck = System.Int32.Parse(prop.Metadata.ServiceElements["maxsize"].Value);
			}
			catch
			{
				// Do nothing
			}
			try
			{
				decimalPlaces = System.Int32.Parse(prop.Metadata.ServiceElements["decimalplaces"].Value);
			}
			catch
			{
				// Do nothing
			}
			try
			{
				timePrecision = System.Int32.Parse(prop.Metadata.ServiceElements["timeprecision"].Value);
			}
			catch
			{
				// Do nothing
			}
			try
			{
				isEncrypted = System.Boolean.Parse(prop.Metadata.ServiceElements["encrypted"].Value);
			}
			catch
			{
				// Do nothing
			}

			// All seven values, together with the property and the popup window, go to the dialog
			// in one call. The popup must already exist at this point.
			this._sbAdvanced.SetProperty(property, this._advancedSBSettingsPopup, uniqueCheck, sortCheck, constantSizeCheck, maxSizeCheck, decimalPlaces, timePrecision, isEncrypted);
		}

		private bool IsSmartBoxProperty(string propertyName)
		{
			try
			{
				// A name counts as a SmartBox property only when an extending object exists and
				// holds it. Any exception from the lookup gives false.
				if ((this._propertiesGridView.SmartObjectDefinition.ExtendingObject != null) && (this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Contains(propertyName)))
				{
					return true;
				}
			}
			catch
			{
				// property not found
			}
			return false;
		}

		/// <summary>
		/// Makes sure the new Property Name is unique
		/// </summary>
		/// <param name="property">Property object</param>
		private void CreateUniquePropDispName(SmartPropertyDefinition property)
		{
			// Compares the display name, ignoring case, with every grid view property and checks
			// it against the parameter display names. On a clash, a number in the last pair of
			// parentheses is incremented, or "(1)" is appended, and the method recurses. "Name"
			// becomes "Name(1)" and then "Name(2)", while "Size(abc)" becomes "Size(abc)(1)".
			for (int i = 0; i < _propertiesGridView.GridViewProperties.Count; i++)
			{
				// After a recursive call returns, the outer loop goes on, so the remaining entries
				// are also compared with the final name.
				if (String.Compare(_propertiesGridView.GridViewProperties[i].MetaData.DisplayName, property.Metadata.DisplayName, true) == 0 || _propertiesGridView.SmartObjectDefinition.CheckForParameterDisplayName(property.Metadata.DisplayName))
				{
					// Search for the parenthesis in the name indicating a conflict with the name
					int lastIndexOfStart = property.Metadata.DisplayName.LastIndexOf('(');
					int lastIndexOfEnd = property.Metadata.DisplayName.LastIndexOf(')');
					int intValue = 0;
					if (lastIndexOfStart > -1 && lastIndexOfEnd > lastIndexOfStart && property.Metadata.DisplayName.Length >= 2 && Int32.TryParse(property.Metadata.DisplayName.Substring(lastIndexOfStart + 1, lastIndexOfEnd - lastIndexOfStart - 1), out intValue))
					{
						intValue = intValue + 1;
						// Anything after the closing parenthesis is dropped when the number is
						// bumped: "A(1)b" becomes "A(2)".
						property.Metadata.DisplayName = property.Metadata.DisplayName.Substring(0, lastIndexOfStart) + "(" + intValue + ")";
						CreateUniquePropDispName(property);
					}
					else
					{
						property.Metadata.DisplayName = property.Metadata.DisplayName + "(1)";
						CreateUniquePropDispName(property);
					}
				}
			}
		}

		/// <summary>
		/// Makes sure the new Property Name is unique
		/// </summary>
		/// <param name="property">Property object</param>
		private void CreateUniquePropName(SmartPropertyDefinition property)
		{
			// Search for the parenthesis in the name indicating a conflict with the name
			if (_propertiesGridView.GridViewProperties.Contains(property.Name) || _propertiesGridView.SmartObjectDefinition.CheckForParameterName(property.Name))
			{
				// System names use underscore suffixes and are checked against grid view property
				// names and parameter names until one is free. "Code" becomes "Code_1" and then
				// "Code_2", and "First_Name" becomes "First_Name_1" because "Name" is not a
				// number. "Item_5" becomes "Item_6" even when "Item_1" is free.
				int lastIndexOfStart = property.Name.LastIndexOf('_');
				int intValue;
				if (lastIndexOfStart > -1 && Int32.TryParse(property.Name.Substring(lastIndexOfStart + 1), out intValue))
				{
					intValue = intValue + 1;
					property.Name = property.Name.Substring(0, lastIndexOfStart) + "_" + intValue;
					CreateUniquePropName(property);
				}
				else
				{
					property.Name = property.Name + "_1";
					CreateUniquePropName(property);
				}
			}
		}

		private IntPtr getHandle()
		{
			// The dialog owner handle comes from the definition's designer through the designer
			// host. IntPtr.Zero is returned when the site offers no host.
			IDesignerHost host = this._propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				return ((host.GetDesigner(_propertiesGridView.SmartObjectDefinition) as SODDesigner)).DialogHandle;
			}
			return IntPtr.Zero;
		}

		private string CreateUniquePropDispName(string name)
		{
			// Uses the same parenthesis suffix scheme as the other overload, but checks the
			// definition's Properties by display name and returns the new name instead of
			// assigning it. With "Total" and "Total(1)" both taken, "Total" returns "Total(2)".
			if (_propertiesGridView.SmartObjectDefinition.Properties.ContainsDisplayName(name) || _propertiesGridView.SmartObjectDefinition.CheckForParameterDisplayName(name))
			{
				// Search for the parenthesis in the name indicating a conflict with the name
				int lastIndexOfStart = name.LastIndexOf('(');
				int lastIndexOfEnd = name.LastIndexOf(')');
				int intValue = 0;
				if (lastIndexOfStart > -1 && lastIndexOfEnd > lastIndexOfStart && name.Length >= 2 && Int32.TryParse(name.Substring(lastIndexOfStart + 1, lastIndexOfEnd - lastIndexOfStart - 1), out intValue))
				{
					intValue = intValue + 1;
					name = name.Substring(0, lastIndexOfStart) + "(" + intValue + ")";
					name = CreateUniquePropDispName(name);
				}
				else
				{
					name += "(1)";
					name = CreateUniquePropDispName(name);
				}
			}
			return name;
		}
		#endregion

		void Preview_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Enter edits and Delete removes the selected property. A Ctrl key down arms
			// _shiftDown, and a C that follows copies the selected property's display name, system
			// name and type to the clipboard as text. LeftCtrl then C copies, but LeftCtrl, A, C
			// does not, because A clears the flag.
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.Edit_Property(sender, e);
				_shiftDown = false;
			}
			else if (e.Key == System.Windows.Input.Key.Delete)
			{
				this.Delete_Property(sender, e);
				_shiftDown = false;
			}
			else if (e.Key == System.Windows.Input.Key.C && _shiftDown)
			{
				ListView lv = sender as ListView;
				if (lv != null)
				{
					// Copying needs the list to have a selected row. The details themselves come
					// from the selection service.
					if (lv.SelectedIndex > -1)
					{
						SmartObjectGridViewProperty property = GetSelectedProperty();
						StringBuilder builder = new StringBuilder();
						builder.Append("Name: ");
						builder.Append(property.MetaData.DisplayName);
						builder.Append(" System Name: ");
						builder.Append(property.Name);
						builder.Append(" Type: ");
						builder.Append(property.Type);
						System.Windows.Clipboard.SetData("Text", builder.ToString());
					}
				}
				_shiftDown = false;
			}
			else if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
			{
				_shiftDown = true;
			}
			else
			{
				if (_shiftDown)
				{
					_shiftDown = false;
				}
			}
		}

		/// <summary>
		/// Attached to the Add control; it opens the add dialog.
		/// </summary>
		void Add_Property(object sender, EventArgs e)
		{
			AddProperty();
		}

		void propertyAddWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// Runs while the add dialog is open. Each row of the dialog's table, plus one more
			// property if the name box is filled, becomes a new definition inside one transaction.
			// A blank name in any table row shows an error and sets e.Cancelled before anything is
			// added.
			using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.AddPropertiesTrans))
			{
				try
				{
					DataTable table = _addProperty.PropTable;
					bool hasEmptyName = false;
					for (int row = 0; row < table.Rows.Count; row++)
					{
						if (table.Rows[row]["name"].ToString() == "")
						{
							hasEmptyName = true;
							break;
						}
					}
					if (hasEmptyName)
					{
						ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Error, SmartObjectResources.ErrorHead, SmartObjectResources.NoPropertyName, ModalWindowButtonTypes.OK);
						e.Cancelled = true;
						return;
					}
					for (int row = 0; row < table.Rows.Count; row++)
					{
						SmartPropertyDefinition spd = new SmartPropertyDefinition();
						// Table rows keep the names they were given. Only the property from the
						// name box goes through the two uniqueness helpers further down.
						spd.Metadata.DisplayName = table.Rows[row]["name"].ToString().Trim();
						spd.Metadata.Description = table.Rows[row]["description"].ToString();
						// The type text is mapped back to an enum name. Text that matches no known
						// type makes Enum.Parse throw, and the catch below reports it.
						spd.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), GetKeyFromValue(table.Rows[row]["type"].ToString()));
						// Both the key and smartbox columns count as set only when their text,
						// lowercased, is exactly "true".
						spd.IsUnique = table.Rows[row]["key"].ToString().ToLower() == "true";
						// The system name is derived from the trimmed display text by
						// FormatSmartObject.FormatSystemName.
						System.String sName = SourceCode.Common.FormatSmartObject.FormatSystemName(table.Rows[row]["name"].ToString().Trim());
						spd.Name = sName;
						_propertiesGridView.SmartObjectDefinition.Properties.Add(spd);
						SOContentGridDesigner parent = (SOContentGridDesigner)this.Parent;
						// A new property joins the SmartBox only when its row asks for it, the
						// methods section's default tick is set and the definition has a non-empty
						// base service instance GUID. The parent must be an SOContentGridDesigner
						// for the cast to succeed.
						if ((table.Rows[row]["smartbox"].ToString().ToLower() == "true" && parent.MethodsSection.DefaultTick) && (!_propertiesGridView.SmartObjectDefinition.GetBaseServiceInstanceGuid().Equals(Guid.Empty)))
						{
							_propertiesGridView.SmartObjectDefinition.AddSmartObjectProperties(new SmartPropertyDefinition[] { spd });
						}
					}
					// A filled name box holds one more property that was not moved into the table,
					// and it is added the same way.
					if (_addProperty.NameProp.Text != "")
					{
						SmartPropertyDefinition spd = new SmartPropertyDefinition();
						spd.Metadata.DisplayName = _addProperty.NameProp.Text.Trim();
						spd.Metadata.Description = _addProperty.DescriptionProp.Text;
						spd.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), GetKeyFromValue(_addProperty.TypeProp.Text));
						spd.IsUnique = _addProperty.UniqueProp.IsChecked == true;
						System.String sName = SourceCode.Common.FormatSmartObject.FormatSystemName(_addProperty.NameProp.Text.Trim());
						spd.Name = sName;
						// The display name and then the system name are made unique before the
						// definition is added to the collection.
						CreateUniquePropDispName(spd);
						CreateUniquePropName(spd);
						_propertiesGridView.SmartObjectDefinition.Properties.Add(spd);
						SOContentGridDesigner parent = (SOContentGridDesigner)this.Parent;
						if ((_addProperty.SmartBoxProp.IsChecked == true && parent.MethodsSection.DefaultTick) && (!_propertiesGridView.SmartObjectDefinition.GetBaseServiceInstanceGuid().Equals(Guid.Empty)))
						{
							_propertiesGridView.SmartObjectDefinition.AddSmartObjectProperties(new SmartPropertyDefinition[] { spd });
						}
					}
					// Remove All needs no selection, so it is lit as soon as any property exists.
					if (_propertiesGridView.GridViewProperties.Count > 0)
					{
						RemoveAllImage.Source = SOImage.GetItemPicture("RemoveAll.gif");
						RemoveAllButton.IsEnabled = true;
					}
				}
				catch (Exception ex)
				{
					// Any failure cancels the transaction that covers every property added so far,
					// shows the exception message and sets e.Cancelled.
					tran.Cancel();
					ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Error, SmartObjectResources.ErrorHead, ex.Message, ModalWindowButtonTypes.OK);
					e.Cancelled = true;
					return;
				}
				// Reached only when every row and the name box property were added without error.
				tran.Commit();
			}
		}

		void Edit_Property(object sender, EventArgs e)
		{
			this.EditProperty();
		}

		void listView_DoubleClick(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Opens the edit dialog only for double clicks on a Border, TextBlock or CheckBox
			// while a property is selected. A Border with a gradient background, or a TextBlock
			// whose text equals one of the compared header texts, counts as a header click and is
			// ignored.
			if (HasSelectedProperty())
			{
				if (e.OriginalSource is Border || e.OriginalSource is TextBlock || e.OriginalSource is CheckBox)
				{
					if (e.OriginalSource is Border && ((Border)e.OriginalSource).Background is LinearGradientBrush)
					{
						return;
					}
					else if (e.OriginalSource is TextBlock && (((TextBlock)e.OriginalSource).Text == SmartObjects.VisualDesigners.Properties.SmartObjectResources.PropNameHead || ((TextBlock)e.OriginalSource).Text == SmartObjects.VisualDesigners.Properties.SmartObjectResources.PropDescHead || ((TextBlock)e.OriginalSource).Text == SmartObjects.VisualDesigners.Properties.SmartObjectResources.PropTypeHead || ((TextBlock)e.OriginalSource).Text == SmartObjects.VisualDesigners.Properties.SmartObjectResources.PropUniqueHead || ((TextBlock)e.OriginalSource).Text == SmartObjects.VisualDesigners.Properties.SmartObjectResources.PropSBHead))
					{
						return;
					}
					else
					{
						this.Edit_Property(sender, e);
					}
				}
			}
		}

		void propertyWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// Applies the edit dialog to the definition found through the dialog's PropName. A
			// name whose parts join to an empty string shows an error and sets e.Cancelled.
			// Otherwise the display name, description, type, key and SmartBox flag are written in
			// that order inside one transaction.
			using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.EditPropertyTrans))
			{
				try
				{
					if (ConcatFieldParts(_editProperty.NameText.K2Field) == "")
					{
						ModalWindow.ShowMessage(getHandle(), ModalWindowIconTypes.Error, SmartObjectResources.ErrorHead, SmartObjectResources.EditPropMessage, ModalWindowButtonTypes.OK);
						e.Cancelled = true;
						return;
					}
					SmartPropertyDefinition property = _propertiesGridView.GridViewProperties[_editProperty.PropName].Property;
					// The display name is rewritten only when NameHasChanged reports true. When
					// WordHasChanged is also true, the joined and trimmed name first passes
					// through CreateUniquePropDispName.
					if (_editProperty.NameHasChanged())
					{
						if (_editProperty.WordHasChanged())
						{
							property.Metadata.DisplayName = CreateUniquePropDispName(ConcatFieldParts(_editProperty.NameText.K2Field).Trim());
						}
						else
						{
							property.Metadata.DisplayName = ConcatFieldParts(_editProperty.NameText.K2Field).Trim();
						}
					}
					// When the type changes on a property that also exists on the extending
					// object, all of its service elements are removed, so SmartBox settings stored
					// under the old type are dropped.
					if (_editProperty.TypeHasChanged() && (_propertiesGridView.SmartObjectDefinition.ExtendingObject != null) && (_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.ContainsName(property.Name)))
					{
						ExtendObjectProperty prop = _propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[property.Name];
						// Walking backwards keeps the remaining indices valid while elements are
						// removed.
						for (int i = prop.Metadata.ServiceElements.Count - 1; i >= 0; i--)
						{
							ServiceElementDefinition se = prop.Metadata.ServiceElements[i];
							prop.Metadata.RemoveServiceElement(se);
						}
					}
					property.Metadata.Description = _editProperty.DescriptionText.Text;
					// SelectedValue holds the enum name that EditProperty put there, so it parses
					// straight back to PropertyDefinitionType.
					property.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), _editProperty.TypeCombo.SelectedValue.ToString());
					// IsChecked.Value throws when a checkbox is indeterminate, and that exception
					// lands in the catch below.
					property.IsUnique = _editProperty.KeyCheck.IsChecked.Value;
					property.IsSmartBox = _editProperty.SmartBoxCheck.IsChecked.Value;
					// Runs after IsSmartBox is assigned, so it works from the new SmartBox flag.
					property.UpdateSmartBoxProperty();
				}
				catch
				{
					tran.Cancel();
				}
				tran.Commit();
			}
		}

		/// <summary>
		/// Attached to the Delete control and also called for the Delete key; it asks before
		/// deleting the selected property.
		/// </summary>
		void Delete_Property(object sender, EventArgs e)
		{
			this.RemoveProperty();
		}

		void DeleteAll_Property(object sender, EventArgs e)
		{
			this.RemoveProperties();
		}

		void SmartBox_Property(object sender, EventArgs e)
		{
			this.SmartBoxPropertySettings();
		}

		void _advancedSBSettingsPopup_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			// If the dialog's values are not valid, e.Cancelled is set and nothing changes.
			// Otherwise the unique, sortby, constantsize, maxsize, decimalplaces and timeprecision
			// elements are removed and rewritten by type. Unique and sortby go on every type
			// except File, Image, MultiValue and Memo. Text adds constantsize, maxsize and
			// encrypted, Decimal adds decimalplaces and encrypted, Number adds encrypted, and Time
			// adds timeprecision.
			if (_sbAdvanced.IsValidValues())
			{
				SmartObjectGridViewProperty selectedProp = GetSelectedProperty();
				ExtendObjectProperty prop = _propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[selectedProp.Name];
				for (int i = prop.Metadata.ServiceElements.Count - 1; i >= 0; i--)
				{
					ServiceElementDefinition se = prop.Metadata.ServiceElements[i];
					if (se.Name == "unique" || se.Name == "sortby" || se.Name == "constantsize" || se.Name == "maxsize" || se.Name == "decimalplaces" || se.Name == "timeprecision")
					{
						prop.Metadata.RemoveServiceElement(se);
					}
				}
				if ((selectedProp.Type != PropertyDefinitionType.File) && (selectedProp.Type != PropertyDefinitionType.Image) && (selectedProp.Type != PropertyDefinitionType.MultiValue) && (selectedProp.Type != PropertyDefinitionType.Memo))
				{
					// KeyCheck sets IsUnique and the extend type. Checked gives Indexed, or
					// Primary for Autonumber and Guid. Unchecked gives Normal, or Identity for
					// Guid. This is the same mapping Key_Checked and Key_UnChecked use.
					GetSelectedProperty().IsUnique = _sbAdvanced.KeyCheck;

					// Change the extended type if the unique has been set
					if (_sbAdvanced.KeyCheck)
					{
						prop.ExtendType = ExtendPropertyType.Indexed;
						if (selectedProp.Type == PropertyDefinitionType.Autonumber || selectedProp.Type == PropertyDefinitionType.Guid)
						{
							prop.ExtendType = ExtendPropertyType.Primary;
						}
					}
					else
					{
						prop.ExtendType = ExtendPropertyType.Normal;
						if (selectedProp.Type == PropertyDefinitionType.Guid)
						{
							prop.ExtendType = ExtendPropertyType.Identity;
						}
					}
					// Values are stored with bool.ToString as "True" or "False", which
					// LoadSmartBoxSettings parses back.
					prop.Metadata.AddServiceElement("unique", _sbAdvanced.UniqueCheck.ToString());
					prop.Metadata.AddServiceElement("sortby", _sbAdvanced.SortCheck.ToString());
				}
				if (selectedProp.Type == PropertyDefinitionType.Text)
				{
					prop.Metadata.AddServiceElement("constantsize", _sbAdvanced.ConstantSizeCheck.ToString());
					prop.Metadata.AddServiceElement("maxsize", _sbAdvanced.MaxSizeCheck.ToString());
					prop.Metadata.AddServiceElement("encrypted", (_sbAdvanced.encryptedCheck.IsChecked == true).ToString());
				}
				else if (selectedProp.Type == PropertyDefinitionType.Decimal)
				{
					prop.Metadata.AddServiceElement("decimalplaces", _sbAdvanced.DecimalPlaces.ToString());
					prop.Metadata.AddServiceElement("encrypted", (_sbAdvanced.encryptedCheck.IsChecked == true).ToString());
				}
				else if (selectedProp.Type == PropertyDefinitionType.Number)
				{
					prop.Metadata.AddServiceElement("encrypted", (_sbAdvanced.encryptedCheck.IsChecked == true).ToString());
				}
				else if (selectedProp.Type == PropertyDefinitionType.Time)
				{
					prop.Metadata.AddServiceElement("timeprecision", _sbAdvanced.TimePrecision.ToString());
				}
			}
			else
			{
				e.Cancelled = true;
			}
		}

		void MoveUp_Property(object sender, EventArgs e)
		{
			MovePropertyUp();
		}

		void MoveDown_Property(object sender, EventArgs e)
		{
			MovePropertyDown();
		}

		/// <summary>
		/// Pushes the list selection into the selection service. Each selected grid view property
		/// is removed one at a time, and then the property at the list's index in
		/// GridViewProperties is added. Other selected components are left alone. This relies on
		/// list order matching collection order.
		/// </summary>
		void PropertiesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored until Initialize has set the grid view.
			if (_propertiesGridView != null)
			{
				int newIndex = PropertiesListView.SelectedIndex;
				object[] selectedObjs = _propertiesGridView.Selection.GetSelectedComponents().OfType<object>().ToArray<object>();
				if (selectedObjs.Length > 0)
				{
					for (int i = 0; i < selectedObjs.Length; i++)
					{
						if (selectedObjs[i] is SmartObjectGridViewProperty)
						{
							_propertiesGridView.Selection.SetSelectedComponents(new object[] { selectedObjs[i] }, SelectionTypes.Remove);
						}
					}
				}
				if (newIndex > -1)
				{
					_propertiesGridView.Selection.SetSelectedComponents(new object[] { _propertiesGridView.GridViewProperties[newIndex] }, SelectionTypes.Add);
				}
			}
		}

		void PropMinMax_Click(object sender, EventArgs e)
		{
			// Asks the parent, which must be an SOContentGridDesigner, to maximise or restore this
			// section. The button image then switches: the maximize icon is shown while maximised
			// and the minimize icon while restored.
			if (!isMax)
			{
				(this.Parent as SOContentGridDesigner).MinMaxProperty(true);
				isMax = true;
				MemoryStream stream = new MemoryStream();
				SmartObjectResources.maximize.Save(stream);
				IconBitmapDecoder icoDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				PropMinMaxImage.Source = icoDecoder.Frames[0];
			}
			else
			{
				(this.Parent as SOContentGridDesigner).MinMaxProperty(false);
				isMax = false;
				MemoryStream stream = new MemoryStream();
				SmartObjectResources.minimize.Save(stream);
				IconBitmapDecoder icoDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				PropMinMaxImage.Source = icoDecoder.Frames[0];
			}
		}

		void ListViewItemMouseMove(object sender, System.Windows.Input.MouseEventArgs args)
		{
			// Any mouse move with the left button down over a row starts a drag carrying that
			// row's grid view property. The sender must be a Border whose child is a
			// GridViewRowPresenter whose content is a PropertyRowItemDesigner.
			if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				SmartObjectGridViewProperty p = ((PropertyRowItemDesigner)((GridViewRowPresenter)((Border)sender).Child).Content).Component as SmartObjectGridViewProperty;
				DragDrop.DoDragDrop(sender as Border, p, DragDropEffects.Copy | DragDropEffects.Move);
			}
		}

		void ListViewItemDragOver(object sender, System.Windows.DragEventArgs args)
		{
			// Rows accept only data of the grid view property type and report Copy for it, though
			// the drag source also allows Move. Every row the drag passes over is shaded.
			if (args.Data.GetDataPresent(typeof(SmartObjectGridViewProperty)))
			{
				args.Effects = System.Windows.DragDropEffects.Copy;
			}
			else
			{
				args.Effects = System.Windows.DragDropEffects.None;
			}
			(sender as Border).Background = System.Windows.Media.Brushes.Gainsboro;
		}

		/// <summary>
		/// Restores the white background that DragOver replaced.
		/// </summary>
		void ListViewItemDragLeave(object sender, System.Windows.DragEventArgs args)
		{
			(sender as Border).Background = System.Windows.Media.Brushes.White;
		}

		void ListViewItemDrop(object sender, System.Windows.DragEventArgs args)
		{
			if (args.Data.GetDataPresent(typeof(SmartObjectGridViewProperty)))
			{
				// Clears the list selection, then moves the dragged property one step at a time
				// toward the drop target, using GridViewProperties indices to move it within the
				// definition. Dragging index 4 onto index 1 reinserts it at 3, then 2, then 1, so
				// it takes the target's place and the target shifts down. Dragging 1 onto 3 ends
				// at 3, and a drop on itself changes nothing.
				PropertiesListView.SelectedIndex = -1;
				SmartObjectGridViewProperty p = (SmartObjectGridViewProperty)args.Data.GetData(typeof(SmartObjectGridViewProperty));
				SmartObjectGridViewProperty dropTarget = ((PropertyRowItemDesigner)((GridViewRowPresenter)((Border)sender).Child).Content).Component as SmartObjectGridViewProperty;
				int dropIndex = _propertiesGridView.GridViewProperties.IndexOf(dropTarget);
				int dragIndex = _propertiesGridView.GridViewProperties.IndexOf(p);
				if (dragIndex > dropIndex)
				{
					while (dragIndex > dropIndex)
					{
						dragIndex -= 1;
						_propertiesGridView.SmartObjectDefinition.Properties.Remove(p.Property);
						_propertiesGridView.SmartObjectDefinition.Properties.Insert(dragIndex, p.Property);
					}
				}
				else if (dragIndex < dropIndex)
				{
					while (dragIndex < dropIndex)
					{
						dragIndex += 1;
						_propertiesGridView.SmartObjectDefinition.Properties.Remove(p.Property);
						_propertiesGridView.SmartObjectDefinition.Properties.Insert(dragIndex, p.Property);
					}
				}
			}
			else
			{
				args.Effects = System.Windows.DragDropEffects.None;
			}
		}

		void SmartBox_Checked(object sender, EventArgs e)
		{
			// The checkbox Tag holds the property's system name. The property joins the SmartBox
			// only when the definition has a non-empty base service instance GUID; otherwise the
			// transaction commits with no change.
			using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertyTrans))
			{
				string name = (sender as CheckBox).Tag.ToString();
				if (_propertiesGridView.SmartObjectDefinition.GetBaseServiceInstanceGuid().Equals(Guid.Empty) == false)
				{
					_propertiesGridView.SmartObjectDefinition.AddSmartObjectProperties(new SmartPropertyDefinition[] { _propertiesGridView.SmartObjectDefinition.Properties[name] });
				}
				tran.Commit();
			}
		}

		void SmartBox_UnChecked(object sender, EventArgs e)
		{
			// Clears the mappings for the tagged name first, then removes the extended property of
			// the same name if the extending object holds it. The list contains only that one
			// name.
			using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertyTrans))
			{
				string name = (sender as CheckBox).Tag.ToString();
				List<string> list = new List<string>();
				list.Add(name);
				DeleteFromSmartBox(list);
				foreach (string propertyName in list)
				{
					if (this._propertiesGridView.SmartObjectDefinition.ExtendingObject != null)
					{
						if (this._propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Contains(name))
						{
							_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.Remove(_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[name]);
						}
					}
				}
				tran.Commit();
			}
		}

		void Key_Checked(object sender, EventArgs e)
		{
			// Marks the tagged grid view property as unique. An extended property of the same name
			// becomes Indexed, or Primary for Autonumber and Guid types.
			using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertyTrans))
			{
				string name = (sender as CheckBox).Tag.ToString();
				_propertiesGridView.GridViewProperties[name].IsUnique = true;
				if ((_propertiesGridView.SmartObjectDefinition.ExtendingObject != null) && (_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.ContainsName(name)))
				{
					_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[name].ExtendType = ExtendPropertyType.Indexed;
					if ((_propertiesGridView.GridViewProperties[name].Type == PropertyDefinitionType.Autonumber) || (_propertiesGridView.GridViewProperties[name].Type == PropertyDefinitionType.Guid))
					{
						_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[name].ExtendType = ExtendPropertyType.Primary;
					}
				}
				tran.Commit();
			}
		}

		void Key_UnChecked(object sender, EventArgs e)
		{
			// Clears the unique flag. An extended property of the same name becomes Normal, or
			// Identity for a Guid type.
			using (DesignerTransaction tran = (_propertiesGridView.SmartObjectDefinition.Site.GetService(typeof(IDesignerHost)) as IDesignerHost).CreateTransaction(SmartObjectResources.DeletePropertyTrans))
			{
				string name = (sender as CheckBox).Tag.ToString();
				_propertiesGridView.GridViewProperties[name].IsUnique = false;
				if ((_propertiesGridView.SmartObjectDefinition.ExtendingObject != null) && (_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties.ContainsName(name)))
				{
					_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[name].ExtendType = ExtendPropertyType.Normal;
					if (_propertiesGridView.GridViewProperties[name].Type == PropertyDefinitionType.Guid)
					{
						_propertiesGridView.SmartObjectDefinition.ExtendingObject.Properties[name].ExtendType = ExtendPropertyType.Identity;
					}
				}
				tran.Commit();
			}
		}

		#region IDisposable Members
		/// <summary>
		/// Destructor
		/// </summary>
		~PropertiesSection()
		{
			// The finalizer path passes false, so only the grid view and change service references
			// are dropped: no dialog is disposed and no event is unhooked.
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Repeat calls return at once. GC.SuppressFinalize stops the finalizer from running
			// after an explicit dispose.
			if (_isDisposed)
				return;
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// With disposing true, any dialog or window still held is released with its OK handler
			// detached. The definition, selection and change service subscriptions made in
			// Initialize are removed, and rows are disposed from last to first before the list is
			// cleared.
			if (disposing)
			{
				if (_editProperty != null)
				{
					_editProperty.Dispose();
					_editProperty = null;
				}
				if (this._sbAdvanced != null)
				{
					this._sbAdvanced.Dispose();
					this._sbAdvanced = null;
				}
				if (this._advancedSBSettingsPopup != null)
				{
					this._advancedSBSettingsPopup.OKClicked -= _advancedSBSettingsPopup_OKClicked;
					this._advancedSBSettingsPopup.Dispose();
					this._advancedSBSettingsPopup = null;
				}
				if (this._addProperty != null)
				{
					this._addProperty.Dispose();
					this._addProperty = null;
				}
				if (this._propTypes != null)
				{
					this._propTypes.Clear();
					this._propTypes = null;
				}
				if (this._propertyAddWindow != null)
				{
					this._propertyAddWindow.OKClicked -= propertyAddWindow_OKClicked;
					this._propertyAddWindow.Dispose();
					this._propertyAddWindow = null;
				}
				if (this._propertyWindow != null)
				{
					this._propertyWindow.OKClicked -= propertyWindow_OKClicked;
					this._propertyWindow.Dispose();
					this._propertyWindow = null;
				}
				if (this._propertiesGridView != null && this._propertiesGridView.SmartObjectDefinition != null)
				{
					// The definition is still reachable here because _propertiesGridView is only
					// cleared at the very end.
					this._propertiesGridView.SmartObjectDefinition.PropertyChanged -= gridView_PropertyChanged;
				}
				if (this._selectionService != null)
				{
					this._selectionService.SelectionChanged -= Selection_SelectionChanged;
				}
				this._selectionService = null;
				if (this._changeService != null)
				{
					this._changeService.ComponentAdded -= changeService_ComponentAdded;
					this._changeService.ComponentChanged -= changeService_ComponentChanged;
					this._changeService.ComponentRemoved -= changeService_ComponentRemoved;
				}
				if (this.PropertiesListView != null)
				{
					for (int i = this.PropertiesListView.Items.Count - 1; i >= 0; i--)
					{
						PropertyRowItemDesigner row = this.PropertiesListView.Items[i] as PropertyRowItemDesigner;
						if (row != null)
						{
							row.Dispose();
						}
					}
					this.PropertiesListView.Items.Clear();
				}
			}
			// Both paths drop these references, so no member that reads the grid view can be used
			// after disposal.
			_propertiesGridView = null;
			_changeService = null;
		}

		/// <summary>
		/// Dispose status
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
	}
}
