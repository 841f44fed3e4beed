/*
 * Lists a SmartObject event's input or return properties in a sortable grid. The user binds each
 * one to workflow field parts through a modal assign page, drag and drop, clearing, or
 * auto-mapping by name to activity or process data fields. Each grid row keeps a reference to its
 * Input or Return object, so ribbon, drag-drop and modal actions edit those objects in place, then
 * call RefreshDataSet to rebuild the rows and SortListView to reapply the current sort. The mode
 * is chosen at construction. Under a SmartObjectEventWizard in FieldPart mode the page reads the
 * field part's properties and, for returns, turns row selection into IsSelected flags on
 * deactivation. Data fields created by auto-mapping are tracked and removed again on deactivation
 * if no property still uses them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
	public partial class SmartObjectEventItemPropertyMappingPage : WizardPage
	{
		#region Private Members
		/// <summary>
		/// Decides whether the page works on Properties.Inputs or Properties.Returns. Resource
		/// setup, list view setup, row building, validation and saving all read it, so it must be
		/// set before any of them run.
		/// </summary>
		private PropertyToDisplay _proptodisplay;
		/// <summary>
		/// An explicitly set event takes precedence over the one EventObject derives from
		/// DataObject; while this is null the getter works it out again on each read.
		/// </summary>
		private Authoring.Event _event;
		/// <summary>
		/// Modal assign page for the row being edited; it exists only while AssignModalScreen runs
		/// and is disposed in that method's finally block or in Dispose.
		/// </summary>
		private SmartObjectPropertyAssignPage assignPage;
		/// <summary>
		/// Clone of the property taken before the assign page opens; the Cancel handler copies its
		/// parts back into assignObjectCurrent.
		/// </summary>
		private SourceCode.Framework.PersistableContainerObject assignObjectOldValue;
		/// <summary>
		/// The live property object the assign page edits; cleared together with
		/// assignObjectOldValue when AssignModalScreen finishes.
		/// </summary>
		private SourceCode.Framework.PersistableContainerObject assignObjectCurrent;
		/// <summary>
		/// Data fields added to the activity by auto-map with creation; the list is created lazily,
		/// then checked and discarded by CheckForUnusedAutoGenDataFields on deactivation.
		/// </summary>
		private List<Authoring.DataField> autoGenDataFields;

		/// <summary>
		/// Kept so Dispose can remove the same delegate that the constructor registered for
		/// ButtonBase.ClickEvent.
		/// </summary>
		private RoutedEventHandler _gridViewColumnHeaderClickHandler;
		/// <summary>
		/// Binding path of the column currently sorted on; while it is null or empty, SortListView
		/// does nothing.
		/// </summary>
		private string _colNameSortedAs;
		private ListSortDirection _directionSortedAs;
		#endregion

		/// <summary>
		/// Mode of the page: InputProperty shows and binds the method's inputs, ReturnProperty its
		/// returns.
		/// </summary>
		public enum PropertyToDisplay
		{
			InputProperty = 0,
			ReturnProperty = 1
		}

		#region Constructor
		/// <summary>
		/// The mode is set before InitializeComponent and the initialize helpers because
		/// InitializeResources and InitializeListView branch on it to choose titles, columns and
		/// default sort. Rows are only loaded when an event is given; otherwise the grid stays
		/// empty until OnActivate calls LoadData.
		/// </summary>
		public SmartObjectEventItemPropertyMappingPage(SmartObjectEvent soEvent, PropertyToDisplay proptodisplay)
			: base(soEvent == null ? null : soEvent)
		{
			PropToDisplay = proptodisplay;
			InitializeComponent();
			InitializeResources();
			InitializeListView();

			if (soEvent != null)
			{
				LoadData();
			}

			// Registered on ButtonBase.ClickEvent for the whole page because GridViewColumnHeader
			// derives from ButtonBase, so header clicks bubble up here. GridViewColumnHeader_Click
			// ignores any click whose original source is not a header.
			_gridViewColumnHeaderClickHandler = new RoutedEventHandler(this.GridViewColumnHeader_Click);
			this.AddHandler(ButtonBase.ClickEvent, _gridViewColumnHeaderClickHandler);

			// Each mode sets its own help index; only input mode schedules the extra deferred
			// sort.
			switch (PropToDisplay)
			{
				case PropertyToDisplay.InputProperty:
					base.PageHelpIndex = "22003";
					//we need to defer the sorting until the gridViewColumnHandlerClickHandler is completely hooked up since
					//we are doing this programmatically we need to set the arrows in code. it is easier to allow the base
					//page to render and then sort the list programmatically
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)delegate { this.SortListView(); });
					break;
				case PropertyToDisplay.ReturnProperty:
					base.PageHelpIndex = "22004";
					break;
			}
		}
		#endregion

		#region Overriden Methods

		/// <summary>
		/// In FieldPart mode the page takes its properties from the wizard's field part and adjusts
		/// the ribbon. Otherwise it pins the list's minimum size to its current rendered size, so
		/// rebuilt rows cannot shrink it, and then reloads the rows. Activation is always allowed.
		/// </summary>
		protected override bool OnActivate()
		{
			if (SmartObjectWizard != null && SmartObjectWizard.Mode == SmartObjectWizardMode.FieldPart)
			{
				ActivateWithFieldPart();
			}
			else
			{
				lvProperties.MinWidth = lvProperties.ActualWidth;
				lvProperties.MinHeight = lvProperties.ActualHeight;
				LoadData();
			}
			return true;
		}
		protected override bool OnDeactivate()
		{
			SaveData();
			CheckForUnusedAutoGenDataFields();
			return true;
		}
		/// <summary>
		/// Blocks navigation when ValidData reports a required input with no binding or, in
		/// FieldPart return mode, no chosen return.
		/// </summary>
		protected override bool OnValidate()
		{
			return ValidData();
		}
		protected override void OnAfterPageDisplayed()
		{
			base.OnAfterPageDisplayed();
		}
		/// <summary>
		/// Ribbon items, any open assign page and the header click handler are released only when
		/// disposing is true. The handler reference is cleared in both cases before the base class
		/// disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeRibbon();
				if (assignPage != null)
				{
					assignPage.Dispose();
					assignPage = null;
				}

				if (this._gridViewColumnHeaderClickHandler != null)
				{
					this.RemoveHandler(ButtonBase.ClickEvent, _gridViewColumnHeaderClickHandler);
				}
			}
			_gridViewColumnHeaderClickHandler = null;
			base.Dispose(disposing);
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Applies localized strings to the page through the resource manager, then sets ribbon
		/// labels and images and the mode-specific title and info bar. Any exception is shown in an
		/// error box rather than thrown, so construction continues with whatever was already
		/// applied.
		/// </summary>
		private void InitializeResources()
		{
			try
			{
				using (SourceCode.Workflow.WizardFramework.Localization.ResManager rm = 
					new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource"))
				{
					rm.InitializeResources(this);
                    assignRibbonItem.SetContent(Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonAssign, GetImage(Wizards.SmartObjects.Resources.Resource.AssignImage));
					clearRibbonItem.SetContent(Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonClear, GetImage(Wizards.SmartObjects.Resources.Resource.ClearImage));
					clearAllRibbonItem.SetContent(Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonClearAll, GetImage(Wizards.SmartObjects.Resources.Resource.ClearAllImage));
					refreshRibbonItem.SetContent(Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonRefresh, GetImage(Wizards.SmartObjects.Resources.Resource.RefreshImage));
					autoMapRibbonItem.SetContent(Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonAutoMap, GetImage(Wizards.SmartObjects.Resources.Resource.AutoMapImage));
					mapOnlyMenuItem.Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonAutoMap_MapOnly;
					mapAndCreateMenuItem.Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_ribbonAutoMap_MapAndCreate;
					switch (PropToDisplay)
					{
						case PropertyToDisplay.InputProperty:
							base.TitleBarContent = Wizards.SmartObjects.Resources.Resource.pagePropertyMapping_TitleBarContent_Input;
							base.InfoBarContent = Wizards.SmartObjects.Resources.Resource.pagePropertyMapping_InfoBarContent_Input;
							break;
						case PropertyToDisplay.ReturnProperty:
							base.TitleBarContent = Wizards.SmartObjects.Resources.Resource.pagePropertyMapping_TitleBarContent_Output;
							base.InfoBarContent = Wizards.SmartObjects.Resources.Resource.pagePropertyMapping_InfoBarContent_Output;
							break;
					}
					
				}
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle,
								Framework.ModalWindowIconTypes.Error,
								Wizards.Resources.MessageBoxTitle_General,
								ex.Message.ToString(),
								Framework.ModalWindowButtonTypes.OK);
			}
		}

		public PropertyToDisplay PropToDisplay
		{
			get
			{
				return _proptodisplay;
			}
			set
			{
				_proptodisplay = value;
			}
		}
		private SourceCode.Workflow.Design.SmartFormatProperties _properties;
		/// <summary>
		/// Resolves the SmartFormatProperties being edited. While no value has been set, the getter
		/// finds them on each read, either on DataObject itself or on the EventItem of an Event
		/// DataObject, and throws when neither yields properties. The first set writes the value
		/// through to that same object; later sets only replace the cached field. For example, the
		/// first time RefreshProperties stores a refreshed clone here, that clone also replaces the
		/// properties on the data object.
		/// </summary>
		private SourceCode.Workflow.Design.SmartFormatProperties Properties
		{
			get
			{
				if (_properties == null)
				{
					SourceCode.Workflow.Design.SmartFormatProperties properties = null;
					if (DataObject is ISmartFormat)
					{
						properties = (DataObject as ISmartFormat).Properties;
					}
					else if (DataObject is Event && (DataObject as Event).EventItem is ISmartFormat)
					{
						properties = ((DataObject as Event).EventItem as ISmartFormat).Properties;
					}
					if (properties == null)
					{
						throw new Exception("ISmartFormat interface not implemented on DataObject.");
					}
					return properties;
				}
				return _properties;
			}
			set
			{
				if (_properties == null)
				{
					if (DataObject is ISmartFormat)
					{
						(DataObject as ISmartFormat).Properties = value;
					}
					else if (DataObject is Event && (DataObject as Event).EventItem is ISmartFormat)
					{
						((DataObject as Event).EventItem as ISmartFormat).Properties = value;
					}
				}
				_properties = value;
			}
		}
		/// <summary>
		/// Returns the explicitly set event when there is one. Otherwise it derives the event from
		/// DataObject (an Event itself, or an EventItem's parent Event) and returns null for any
		/// other object. Auto-map, drop handling and RefreshProperties all reach data fields or
		/// context through it.
		/// </summary>
		public Event EventObject
		{
			get
			{
				if (_event == null)
				{
					if (DataObject is Event)
					{
						return (Event)DataObject;
					}
					else if (DataObject is EventItem)
					{
						return ((EventItem)DataObject).Event;
					}
					else
					{
						return null;
					}
				}
				return _event;
			}
			set
			{
				_event = value;
			}
		}
		#endregion

		#region Events

		#region "Ribbon Events"
		/// <summary>
		/// Opens the assign modal for the selected row and rebuilds the rows afterwards; the ribbon
		/// state is updated even when nothing was selected.
		/// </summary>
		private void assignRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			if (lvProperties.SelectedItem != null)
			{
				AssignModalScreen(GetPropertyItemFromDataRow(((DataRowView)lvProperties.SelectedItem).Row));
				RefreshDataSet();
			}
			SetRibbonButtonsAccordingToSelectedItem();
		}
		/// <summary>
		/// Relies on the ribbon state: Clear is only enabled when a row is selected and its binding
		/// has parts.
		/// </summary>
		private void clearRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			ClearStoredValue(GetPropertyItemFromDataRow(((DataRowView)lvProperties.SelectedItem).Row));
			RefreshDataSet();
			SetRibbonButtonsAccordingToSelectedItem();
		}
		/// <summary>
		/// Clears the bindings of every listed row, not only the selected one, then rebuilds the
		/// rows once.
		/// </summary>
		private void clearAllRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			foreach (DataRowView row in lvProperties.Items)
			{
				ClearStoredValue(GetPropertyItemFromDataRow(row.Row));
			}

			RefreshDataSet();
			SetRibbonButtonsAccordingToSelectedItem();
		}
		/// <summary>
		/// Reloads property definitions through RefreshProperties, which also rebuilds the rows.
		/// </summary>
		private void refreshRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			RefreshProperties();
			SetRibbonButtonsAccordingToSelectedItem();
		}
		/// <summary>
		/// Map-only auto-map binds unbound properties to existing data fields with matching names
		/// and creates none.
		/// </summary>
		private void autoMapRibbonItem_MapOnly_Click(object sender, RoutedEventArgs e)
		{
			AutoMapPropertiesToDataFields(false);
			SetRibbonButtonsAccordingToSelectedItem();
		}
		/// <summary>
		/// Works like map-only, but also creates a local activity data field for each unmatched
		/// name.
		/// </summary>
		private void autoMapRibbonItem_MapAndCreate_Click(object sender, RoutedEventArgs e)
		{
			AutoMapPropertiesToDataFields(true);
			SetRibbonButtonsAccordingToSelectedItem();
		}
		#endregion "Ribbon Events"

		#region "ListView Events"
		private void lvProperties_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			SetRibbonButtonsAccordingToSelectedItem();
		}
		/// <summary>
		/// In FieldPart return mode a double-click is ignored because the row selection itself is
		/// what SaveData stores. Otherwise only double-clicks on a cell text block inside a row
		/// presenter, a FieldPartVisual or a Border open the assign modal; clicks on other elements
		/// of the list do nothing.
		/// </summary>
		private void lvProperties_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (SmartObjectWizard != null && SmartObjectWizard.Mode == SmartObjectWizardMode.FieldPart && PropToDisplay == PropertyToDisplay.ReturnProperty)
			{
				return;
			}
			if ((e.Device.Target is System.Windows.Controls.TextBlock && ((System.Windows.Controls.TextBlock)e.Device.Target).Parent is GridViewRowPresenter) ||
				(e.Device.Target is FieldPartVisual ||
				e.Device.Target is System.Windows.Controls.Border))
			{
				if (lvProperties.SelectedItem != null)
				{
					AssignModalScreen(GetPropertyItemFromDataRow(((DataRowView)lvProperties.SelectedItem).Row));
					RefreshDataSet();
					SetRibbonButtonsAccordingToSelectedItem();
				}
			}
		}
		/// <summary>
		/// Returns false for a WorkflowContextFieldPart and true for every other part.
		/// </summary>
		private bool k2textbox_FieldPartDrop(object sender, Authoring.K2FieldPart part)
		{
			if (part is WorkflowContextFieldPart)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Deserializes the dragged persistable object from its clipboard format. When it is a
		/// WorkflowContextFieldPart, the handler shows the no-drop effect and marks the event
		/// handled; other data is left to default handling.
		/// </summary>
		private void k2textbox_PreviewDragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat))
			{
				MemoryStream stream = (MemoryStream)e.Data.GetData(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat);
				SourceCode.Framework.SerializationInfoProvider sip = new SourceCode.Framework.SerializationInfoProvider();
				Authoring.K2FieldPart part = (Authoring.K2FieldPart)sip.Load(stream);

				if (part is WorkflowContextFieldPart)
				{
					e.Effects = DragDropEffects.None;
					e.Handled = true;
					return;
				}
			}
		}
		/// <summary>
		/// Saves the assign page only when it validates; otherwise nothing is written and the rows
		/// stay as they were. Exceptions from validation or saving are shown in an error box. The
		/// handler reads assignPage, which AssignModalScreen disposes in its finally block, so it
		/// only works while that method is still inside Show.
		/// </summary>
		private void AssignModalPage_OKClicked(object sender, Framework.ModalWindowButtonClickEventArgs e)
		{
			try
			{
				if (assignPage.ValidData())
				{
					assignPage.SaveData();
					RefreshDataSet();
					SetRibbonButtonsAccordingToSelectedItem();
				}
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle,
								Framework.ModalWindowIconTypes.Error,
								Wizards.Resources.MessageBoxTitle_General,
								ex.Message.ToString(),
								Framework.ModalWindowButtonTypes.OK);
			}
		}
		/// <summary>
		/// Restores the property's bound parts from the clone taken before the modal opened,
		/// through Values[0] for inputs and Value for returns. It clears the current parts and adds
		/// the cloned ones back. Like the OK handler, it depends on fields that AssignModalScreen
		/// clears once Show returns.
		/// </summary>
		private void AssignModalPage_CancelClicked(object sender, Framework.ModalWindowButtonClickEventArgs e)
		{
			switch (PropToDisplay)
			{
				case PropertyToDisplay.InputProperty:
					((Design.Input)assignObjectCurrent).Values[0].Parts.Clear();
					((Design.Input)assignObjectCurrent).Values[0].Parts.AddRange(((Design.Input)assignObjectOldValue).Values[0].Parts.ToArray());
					break;
				case PropertyToDisplay.ReturnProperty:
					((Design.Return)assignObjectCurrent).Value.Parts.Clear();
					((Design.Return)assignObjectCurrent).Value.Parts.AddRange(((Design.Return)assignObjectOldValue).Value.Parts.ToArray());
					break;
			}
			RefreshDataSet();
			SetRibbonButtonsAccordingToSelectedItem();
		}

		/// <summary>
		/// InitializeListView attaches this to each ListViewItem, so sender is the row container
		/// and its Content is the DataRowView. The row's Type string is parsed into PropertyType;
		/// Enum.Parse throws if the string is not a member name. e.Handled is set from whether
		/// SmartObjectEventHelper accepts the dropped field part for that type; any other data
		/// leaves Handled false.
		/// </summary>
		private void lvProperties_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat))
			{
				MemoryStream stream = (MemoryStream)e.Data.GetData(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat);
				Framework.SerializationInfoProvider sip = new Framework.SerializationInfoProvider();
				object obj = sip.Load(stream);

				if (obj is Authoring.K2FieldPart)
				{
					PropertyType propType = PropertyType.Unknown;
					object oPropItem = GetPropertyItemFromDataRow(((DataRowView)((ListViewItem)sender).Content).Row);
					if (oPropItem is Design.Input)
					{
						propType = (PropertyType)Enum.Parse(typeof(PropertyType), ((Design.Input)oPropItem).Type);
					}
					if (oPropItem is Design.Return)
					{
						propType = (PropertyType)Enum.Parse(typeof(PropertyType), ((Design.Return)oPropItem).Type);
					}
					e.Handled = SmartObjectEventHelper.ValidK2FieldPartForProperty((Authoring.K2FieldPart)obj, propType);
				}
				else
				{
					e.Handled = false;
				}
			}
			else
			{
				e.Handled = false;
			}
		}
		/// <summary>
		/// Also attached per row, so the drop target is the row under the pointer. For an input, a
		/// part implementing IWizardConfigurable with a wizard definition runs that wizard first,
		/// and its result is bound unless the wizard is cancelled. A configurable part without a
		/// definition binds nothing, and any other part is wrapped as is. For a return, only a
		/// DataFieldPart or XmlFieldPart is accepted. In every case the property's whole binding is
		/// replaced by a single-part field rather than extended.
		/// </summary>
		private void lvProperties_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat))
			{
				MemoryStream stream = (MemoryStream)e.Data.GetData(Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat);
				Framework.SerializationInfoProvider sip = new Framework.SerializationInfoProvider();
				object obj = sip.Load(stream);
				lvProperties.TranslatePoint(e.GetPosition(lvProperties), lvProperties);

				//Dropped on a property
				object oPropItem = GetPropertyItemFromDataRow(((DataRowView)((ListViewItem)sender).Content).Row);

				if (obj is Authoring.K2FieldPart)
				{
					if (oPropItem is Design.Input)
					{
						Authoring.K2Field field = null;
						if (obj is Framework.IWizardConfigurable)
						{
							if (((Framework.IWizardConfigurable)obj).WizardDefinition != null)
							{
								K2FieldPartWizard wizard = ((Framework.IWizardConfigurable)obj).WizardDefinition.CreateInstance() as K2FieldPartWizard;

								// The wizard only runs when the host and event are available,
								// because Run needs the host window handle and the event's
								// IServiceProvider container.
								if (Wizard != null && Wizard.Host != null && EventObject != null)
								{
									wizard.InitializeFieldPart((Authoring.K2FieldPart)obj);
									wizard.Run(EventObject.FindContainerOfType<IServiceProvider>(), EventObject, Wizard.Host.WindowHandle);
									if (!wizard.Cancelled)
									{
										field = new Authoring.K2Field(new Authoring.K2FieldPart[] { wizard.FieldPart });
									}
								}
							}
						}
						else
						{
							field = new Authoring.K2Field(new Authoring.K2FieldPart[] { (Authoring.K2FieldPart)obj });
						}

						if (field != null)
						{
							((Design.Input)oPropItem).Values[0] = field;
						}
					}
					if (oPropItem is Design.Return)
					{
						if (obj is DataFieldPart || obj is XmlFieldPart)
						{
							((Design.Return)oPropItem).Value = new Authoring.K2Field(new Authoring.K2FieldPart[] { (Authoring.K2FieldPart)obj });
						}
					}

					RefreshDataSet();
				}
			}
		}
		#endregion "ListView Events"

		#endregion

		#region Master Combination Methods

		/// <summary>
		/// Converts a resource bitmap into a WPF Image through CommonMethods, encoded as PNG, for
		/// use as ribbon item content.
		/// </summary>
		private System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
		{
			System.Windows.Controls.Image img = new System.Windows.Controls.Image();
			img.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
			return img;
		}

		/// <summary>
		/// Hides any earlier error before checking. Input mode fails when any required input has no
		/// parts in its first value. Return mode is only checked in FieldPart mode, and every other
		/// case passes.
		/// </summary>
		private bool ValidData()
		{
			bool isValid = true;
			this.HideK2Error(lvProperties);
			switch (PropToDisplay)
			{
				case PropertyToDisplay.InputProperty:
					//Ensure all required input properties have at least one field part bound
					foreach (Design.Input input in this.Properties.Inputs.Values)
					{
						if (input.IsRequired)
						{
							if (input.Values[0].Parts.Count == 0)
							{
								this.ShowK2Error(lvProperties, Wizards.SmartObjects.Resources.Resource.errSmartObjectEventItemPropertyMappingPage_RequiredProperties);
								isValid = false;
							}
						}
					}
					break;
				case PropertyToDisplay.ReturnProperty:
					if (SmartObjectWizard != null && SmartObjectWizard.Mode == SmartObjectWizardMode.FieldPart)
					{
						//For Method with External File/Image as Return type, 
						//the Return option selection validation shouldn't be applied
						isValid = ValidateWithFieldPart();
					}
					break;
			}
			return isValid;
		}
		/// <summary>
		/// Acts only in FieldPart return mode, turning the grid selection into IsSelected flags on
		/// the field part's returns. With no row selected it returns and leaves the flags as they
		/// were. Otherwise the return whose Name equals the selected row's Return name is flagged
		/// and all others are cleared; selecting the row of a return named Total leaves only Total
		/// flagged.
		/// </summary>
		private void SaveData()
		{
			if (PropToDisplay == PropertyToDisplay.ReturnProperty && SmartObjectWizard != null
				&& SmartObjectWizard.Mode == SmartObjectWizardMode.FieldPart)
			{
				string name = string.Empty;
				if (lvProperties.SelectedItem != null)
				{
					DataRowView drv = (DataRowView)lvProperties.SelectedItem;
					SourceCode.Workflow.Design.Return retSelected = drv["colPropertyItem"] as SourceCode.Workflow.Design.Return;
					if (retSelected != null)
					{
						name = retSelected.Name;
					}
				}
				else
				{
					return;
				}

				foreach (string val in SmartObjectWizard.SmartObjectFieldPart.Properties.Returns.Keys)
				{
					SourceCode.Workflow.Design.Return ret = SmartObjectWizard.SmartObjectFieldPart.Properties.Returns[val];
					ret.IsSelected = false;
					if (ret.Name == name)
					{
						ret.IsSelected = true;
					}
				}
			}
		}
		/// <summary>
		/// Rebuilds the rows from Properties and then syncs the ribbon buttons; called from
		/// construction and activation.
		/// </summary>
		private void LoadData()
		{
			RefreshDataSet();
			SetRibbonButtonsAccordingToSelectedItem();
		}

		/// <summary>
		/// Refreshes the input or return properties.
		/// </summary>
		private void RefreshProperties()
		{
			SourceCode.Workflow.Design.SmartObjectFieldPart fp = null;
			try
			{
				// Works on a clone. The current properties are wrapped in a new
				// SmartObjectFieldPart, placed in a field created for EventObject and refreshed
				// through the host's service provider, and a clone of the refreshed result
				// replaces Properties. A failure is rethrown, but the finally block still rebuilds
				// the rows from whatever Properties then holds.
				Authoring.K2Field fld = new Authoring.K2Field(EventObject);
				fp = new SourceCode.Workflow.Design.SmartObjectFieldPart(this.Properties.Clone<SourceCode.Workflow.Design.SmartFormatProperties>());
				fld.Parts.Add(fp);
				fp.Refresh(Wizard.Host.ServiceProvider);
				this.Properties = fp.Properties.Clone<SourceCode.Workflow.Design.SmartFormatProperties>();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				fp = null;
				RefreshDataSet();
			}
		}

		/// <summary>
		/// Flags the input property as required if its contained in the SmartObject's "required" property collection.
		/// </summary>
		/// <param name="soRequiredPropertyCollection"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		private bool RequiredProperty(PropertyReferenceCollection soRequiredPropertyCollection, string propertyName)
		{
			// Scans the collection in order and compares each reference's Name with propertyName
			// using exact, case-sensitive string equality; a null collection or no match gives
			// false.
			if (soRequiredPropertyCollection != null)
			{
				for (Int32 index = 0; index < soRequiredPropertyCollection.Count; index++)
				{
					if (soRequiredPropertyCollection[index].Name.ToString() == propertyName)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Clones the property first so Cancel can restore it, then builds the assign page and
		/// picks its Context. Context is the event in Wizard mode and the SmartObject wizard's own
		/// context in other modes; under a SmartObjectEventItemPropertyWizard it is an ancestor of
		/// the wizard definition's container. The modal's OK and Cancel buttons are wired to this
		/// page's handlers. Errors are shown in a message box. The finally block always disposes
		/// the page and the window, unhooks the handlers and clears both saved property references.
		/// </summary>
		private void AssignModalScreen(Framework.PersistableContainerObject obj)
		{
			Framework.IModalWindow window = null;
			try
			{
				this.assignObjectOldValue = obj.Clone<SourceCode.Framework.PersistableContainerObject>();
				this.assignObjectCurrent = obj;
				assignPage = new SmartObjectPropertyAssignPage(obj, Wizard.Host);

				// Check whether the dataobject belongs to mehtod or service
				if (this.SmartObjectWizard != null)
                {
                    // method 
                    if (this.SmartObjectWizard.Mode == SmartObjectWizardMode.Wizard)
                        assignPage.Context = this.EventObject;
                    else
                        assignPage.Context = this.SmartObjectWizard.Context;

                }
                else if (base.Wizard is SmartObjectEventItemPropertyWizard)
                {
                 	//service
                    if (base.Wizard.Definition != null)
                    {
                        Framework.PersistableObject container = base.Wizard.Definition.Container;                  
                        // Walks up the container chain while the next container is not an Event
                        // and the current object is a PersistableContainerObject, stopping at the
                        // object whose parent is the Event. A non-container object ends the walk
                        // where it stands; for a chain A → B → Event, the walk ends at B.
                        for (; !(container.Container is Event); )
                        {
                            if (container is Framework.PersistableContainerObject)
                            {
                                container = container.Container;
                                continue;
                            }
                            break;
                        }
                        assignPage.Context =container;
                    }
                }
				// The modal size comes from the assign page's own Width and Height, truncated to
				// integers.
				window = Wizard.Host.ShowModalWindow(
							new Framework.IWizardPage[] { assignPage },
							new System.Drawing.Size((int)assignPage.Width, (int)assignPage.Height),
							false);
				window.ShowButton(Framework.ModalWindowButtonTypes.OK);
				window.ShowButton(Framework.ModalWindowButtonTypes.Cancel);
				window.OKClicked += new EventHandler<Framework.ModalWindowButtonClickEventArgs>(AssignModalPage_OKClicked);
				window.CancelClicked += new EventHandler<Framework.ModalWindowButtonClickEventArgs>(AssignModalPage_CancelClicked);
				window.SetTitle(Wizards.SmartObjects.Resources.Resource.AssignPage_ModalWindowTitle);
				window.Show();
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle,
								Framework.ModalWindowIconTypes.Error,
								Wizards.Resources.MessageBoxTitle_General,
								ex.Message.ToString(),
								Framework.ModalWindowButtonTypes.OK);
			}
			finally
			{
				if (assignPage != null)
				{
					assignPage.Dispose();
					assignPage = null;
				}
				if (window != null)
				{
					window.OKClicked -= new EventHandler<Framework.ModalWindowButtonClickEventArgs>(AssignModalPage_OKClicked);
					window.CancelClicked -= new EventHandler<Framework.ModalWindowButtonClickEventArgs>(AssignModalPage_CancelClicked);
					window.Dispose();
					window = null;
				}

				this.assignObjectOldValue = null;
				this.assignObjectCurrent = null;
			}
		}

		/// <summary>
		/// Sets the enabled/disabled states of the ribbon buttons based on if there are no selected properties.
		/// </summary>
		private void SetRibbonButtonsAccordingToSelectedItem()
		{
			// Items.Refresh runs first so the counts and the selected item reflect rows that were
			// just rebuilt. With rows present, Clear All and Auto Map are enabled; Assign needs a
			// selection, and Clear also needs the selected property's binding to have at least one
			// part. An empty list disables all four buttons.
			lvProperties.Items.Refresh();
			if (lvProperties.Items.Count > 0)
			{
				clearAllRibbonItem.IsEnabled = true;
				autoMapRibbonItem.IsEnabled = true;
				if (lvProperties.SelectedItems.Count == 0)
				{
					assignRibbonItem.IsEnabled = false;
					clearRibbonItem.IsEnabled = false;
				}
				else
				{
					assignRibbonItem.IsEnabled = true;
					object selectedData = GetPropertyItemFromDataRow(((DataRowView)lvProperties.SelectedItem).Row);
					if (selectedData is Design.Input)
					{
						if (((Design.Input)selectedData).Values[0].Parts.Count > 0)
						{
							clearRibbonItem.IsEnabled = true;
						}
						else
						{
							clearRibbonItem.IsEnabled = false;
						}
					}
					if (selectedData is Design.Return)
					{
						if (((Design.Return)selectedData).Value.Parts.Count > 0)
						{
							clearRibbonItem.IsEnabled = true;
						}
						else
						{
							clearRibbonItem.IsEnabled = false;
						}
					}
				}
			}
			else
			{
				assignRibbonItem.IsEnabled = false;
				clearRibbonItem.IsEnabled = false;
				clearAllRibbonItem.IsEnabled = false;
				autoMapRibbonItem.IsEnabled = false;
			}
		}

		/// <summary>
		/// Empties the parts of the property's binding in place, Values[0] for inputs and Value for
		/// returns; any other object is left unchanged.
		/// </summary>
		private void ClearStoredValue(Framework.PersistableContainerObject obj)
		{
			if (obj is Design.Input)
			{
				((Design.Input)obj).Values[0].Parts.Clear();
			}
			if (obj is Design.Return)
			{
				((Design.Return)obj).Value.Parts.Clear();
			}
		}

		/// <summary>
		/// Removes every character listed in symbols from the name; letters, digits and spaces are
		/// kept, and the result is the name auto-map looks up and creates. For example, "Order_ID#"
		/// becomes "OrderID".
		/// </summary>
		private string GetFixedDataFieldName(string name)
		{
			string symbols = @"&!@#$%^&*()+=[]\';,./{}|"":<>?_";
			foreach (char c in symbols)
			{
				if (name.Contains(c))
					name = name.Replace(c.ToString(), string.Empty);
			}
			return name;
		}

		/// <summary>
		/// Looks up the cleaned name first among the activity's data fields and then among the
		/// process's. If SmartObjectEventHelper rejects a found field's type for propType, the
		/// field is not bound: the line "\n -Name (Scope)" is appended to message and an empty
		/// K2Field is returned. With no match and generateIfNotExists set, a local activity field
		/// is created, bound and recorded in autoGenDataFields. With no match otherwise, the empty
		/// field is returned and message is untouched.
		/// </summary>
		private Authoring.K2Field GetAutoMapDataField(string name, PropertyType propType, bool generateIfNotExists, ref string message)
		{
			Authoring.K2Field dataField = new Authoring.K2Field();
			StringBuilder mismatchFields = new StringBuilder();
			name = GetFixedDataFieldName(name);
			if (EventObject.Activity.DataFields.Contains(name))
			{
				Design.DataFieldPart dataFieldPart = new Design.DataFieldPart(EventObject.Activity.DataFields[name]);
				if (SmartObjectEventHelper.ValidK2FieldPartForProperty(dataFieldPart, propType))
				{
					dataField = new Authoring.K2Field(new Authoring.K2FieldPart[] { dataFieldPart });
				}
				else
				{
					mismatchFields.Append("\n -");
					mismatchFields.Append(EventObject.Activity.DataFields[name].Name);
					mismatchFields.Append(" (");
					mismatchFields.Append(EventObject.Activity.DataFields[name].Scope);
					mismatchFields.Append(")");
				}
			}
			else if (EventObject.Activity.Process.DataFields.Contains(name))
			{
				Design.DataFieldPart dataFieldPart = new Design.DataFieldPart(EventObject.Activity.Process.DataFields[name]);
				if (SmartObjectEventHelper.ValidK2FieldPartForProperty(dataFieldPart, propType))
				{
					dataField = new Authoring.K2Field(new Authoring.K2FieldPart[] { dataFieldPart });
				}
				else
				{
					mismatchFields.Append("\n -");
					mismatchFields.Append(EventObject.Activity.Process.DataFields[name].Name);
					mismatchFields.Append(" (");
					mismatchFields.Append(EventObject.Activity.Process.DataFields[name].Scope);
					mismatchFields.Append(")");
				}
			}
			else
			{
				if (generateIfNotExists)
				{
					// For example, an unbound Number property named "Order_ID" with no matching
					// field produces a new local Integer field named "OrderID" on the activity.
					Authoring.DataField field = new Authoring.DataField();
					field.Name = name;
					field.Scope = Authoring.FieldScope.Local;
					// A number maps to an integer field; any type not listed here gets
					// a text field.
					switch (propType)
					{
						case PropertyType.Number:
							field.Type = Authoring.DataTypes.Integer;
							break;
						case PropertyType.DateTime:
							field.Type = Authoring.DataTypes.Date;
							break;
						case PropertyType.YesNo:
							field.Type = Authoring.DataTypes.Boolean;
							break;
						case PropertyType.Memo:
							field.Type = Authoring.DataTypes.Memo;
							break;
						default:
							field.Type = Authoring.DataTypes.String;
							break;
					}
					EventObject.Activity.DataFields.Add(field);
					dataField = new Authoring.K2Field(new Authoring.K2FieldPart[] { new Design.DataFieldPart(field) });
					if (autoGenDataFields == null)
					{
						autoGenDataFields = new List<Authoring.DataField>();
					}
					autoGenDataFields.Add(field);
				}
			}

			message += mismatchFields.ToString();

			return dataField;
		}

		/// <summary>
		/// Only properties whose binding has no parts are mapped, using each property's DisplayName
		/// and its Type parsed into PropertyType, so existing bindings are never overwritten.
		/// Mismatch text from all rows is gathered and shown once in an information box after the
		/// rows are rebuilt.
		/// </summary>
		private void AutoMapPropertiesToDataFields(bool generateIfNotExists)
		{
			string mismatchFields = string.Empty;
			foreach (DataRowView view in lvProperties.Items)
			{
				Framework.PersistableContainerObject obj = GetPropertyItemFromDataRow(view.Row);
				if (obj is Design.Input)
				{
					if (((Design.Input)obj).Values[0].Parts.Count == 0)
					{
						((Design.Input)obj).Values[0] = GetAutoMapDataField(((Design.Input)obj).DisplayName, (PropertyType)(Enum.Parse(typeof(PropertyType), ((Design.Input)obj).Type)), generateIfNotExists, ref mismatchFields);
					}
				}
				if (obj is Design.Return)
				{
					if (((Design.Return)obj).Value.Parts.Count == 0)
					{
						((Design.Return)obj).Value = GetAutoMapDataField(((Design.Return)obj).DisplayName, (PropertyType)(Enum.Parse(typeof(PropertyType), ((Design.Return)obj).Type)), generateIfNotExists, ref mismatchFields);
					}
				}
			}
			RefreshDataSet();

			if (!string.IsNullOrEmpty(mismatchFields))
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Framework.ModalWindowIconTypes.Information,
								Wizards.Resources.MessageBoxTitle_General,
								string.Format(Wizards.SmartObjects.Resources.Resource.infoSmartObjectEventItemPropertyMappingPage_AutoMap, mismatchFields),
								Framework.ModalWindowButtonTypes.OK);
			}
		}

		private void CheckForUnusedAutoGenDataFields()
		{
			if (autoGenDataFields != null)
			{
				foreach (Authoring.DataField field in autoGenDataFields)
				{
					bool bFound = false;
					if (this.PropToDisplay == PropertyToDisplay.InputProperty)
					{
						foreach (Design.Input input in this.Properties.Inputs.Values)
						{
							foreach (Authoring.K2FieldPart part in input.Values[0].Parts)
							{
								if (part is Design.DataFieldPart)
								{
									if (((Authoring.K2FieldPart)(part as Design.DataFieldPart)).Value is Authoring.DataField)
									{
										if (field == ((Authoring.K2FieldPart)(part as Design.DataFieldPart)).Value)
										{
											//Its Used
											bFound = true;
										}
									}
								}
							}
						}
					}
					if (PropToDisplay == PropertyToDisplay.ReturnProperty)
					{
						foreach (Design.Return ret in this.Properties.Returns.Values)
						{
							foreach (Authoring.K2FieldPart part in ret.Value.Parts)
							{
								if (part is Design.DataFieldPart)
								{
									if (((Authoring.K2FieldPart)(part as Design.DataFieldPart)).Value is Authoring.DataField)
									{
										if (field == ((Authoring.K2FieldPart)(part as Design.DataFieldPart)).Value)
										{
											//Its Used
											bFound = true;
										}
									}
								}
							}
						}
					}
					if (!bFound)
					{
						EventObject.Activity.DataFields.Remove(field);
					}
				}
				autoGenDataFields.Clear();
				autoGenDataFields = null;
			}
		}

		/// <summary>
		/// Unhooks each ribbon item's Click handler, disposes the item and removes it from
		/// actionRibbon, then clears and drops the ribbon itself. The removal delegates match the
		/// registered ones because delegates built from the same method on the same instance
		/// compare equal. The auto-map menu items are released and the menu emptied before the
		/// auto-map button itself.
		/// </summary>
		private void DisposeRibbon()
		{
			if (assignRibbonItem != null)
			{
				assignRibbonItem.Click -= new RoutedEventHandler(assignRibbonItem_Click);
				assignRibbonItem.Dispose();
				if (actionRibbon != null)
				{
					actionRibbon.Items.Remove(assignRibbonItem);
				}
				assignRibbonItem = null;
			}
			if (clearRibbonItem != null)
			{
				clearRibbonItem.Click -= new RoutedEventHandler(clearRibbonItem_Click);
				clearRibbonItem.Dispose();
				if (actionRibbon != null)
				{
					actionRibbon.Items.Remove(clearRibbonItem);
				}
				clearRibbonItem = null;
			}
			if (clearAllRibbonItem != null)
			{
				clearAllRibbonItem.Click -= new RoutedEventHandler(clearAllRibbonItem_Click);
				clearAllRibbonItem.Dispose();
				if (actionRibbon != null)
				{
					actionRibbon.Items.Remove(clearAllRibbonItem);
				}
				clearAllRibbonItem = null;
			}
			if (refreshRibbonItem != null)
			{
				refreshRibbonItem.Click -= new RoutedEventHandler(refreshRibbonItem_Click);
				refreshRibbonItem.Dispose();
				if (actionRibbon != null)
				{
					actionRibbon.Items.Remove(refreshRibbonItem);
				}
				refreshRibbonItem = null;
			}
			if (autoMapRibbonItem != null)
			{
				if (autoMapMenu != null)
				{
					if (mapOnlyMenuItem != null)
					{
						mapOnlyMenuItem.Click -= new RoutedEventHandler(autoMapRibbonItem_MapOnly_Click);
						mapOnlyMenuItem.Dispose();
						mapOnlyMenuItem = null;
					}
					if (mapAndCreateMenuItem != null)
					{
						mapAndCreateMenuItem.Click -= new RoutedEventHandler(autoMapRibbonItem_MapAndCreate_Click);
						mapAndCreateMenuItem.Dispose();
						mapAndCreateMenuItem = null;
					}
					autoMapMenu.Items.Clear();
				}
				autoMapRibbonItem.Click -= new RoutedEventHandler(autoMapRibbonItem_MapOnly_Click);
				autoMapRibbonItem.Dispose();
				if (actionRibbon != null)
				{
					actionRibbon.Items.Remove(autoMapRibbonItem);
				}
				autoMapRibbonItem = null;
			}
			if (actionRibbon != null)
			{
				actionRibbon.Items.Clear();
				actionRibbon = null;
			}
		}

		/// <summary>
		/// Builds the in-memory table the list binds to, with one row per property. colID is
		/// auto-numbered from 1, colType holds an input's IsParameter flag, and colPropReq holds
		/// "Yes" or an empty string. colBoundTo holds the K2Field shown in the Bound To column, and
		/// colPropertyItem holds the Input or Return object itself. The table's default view is
		/// sorted by property name.
		/// </summary>
		private DataSet InitializeDataSet()
		{
			DataSet tempDataSet = new DataSet();
			DataTable tempPropertiesTable = tempDataSet.Tables.Add("Properties");
			DataColumn tempDataColumn;

			tempDataColumn = new DataColumn("colID");
			tempDataColumn.DataType = typeof(System.Int32);
			tempDataColumn.AutoIncrement = true;
			tempDataColumn.AutoIncrementSeed = 1;
			tempDataColumn.AutoIncrementStep = 1;
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempDataColumn = new DataColumn("colPropName");
			tempDataColumn.DataType = typeof(string);
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempDataColumn = new DataColumn("colType");
			tempDataColumn.DataType = typeof(bool);
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempDataColumn = new DataColumn("colPropType");
			tempDataColumn.DataType = typeof(string);
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempDataColumn = new DataColumn("colPropReq");
			tempDataColumn.DataType = typeof(string);
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempDataColumn = new DataColumn("colBoundTo");
			tempDataColumn.DataType = typeof(Authoring.K2Field);
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempDataColumn = new DataColumn("colPropertyItem");
			tempDataColumn.DataType = typeof(object);
			tempPropertiesTable.Columns.Add(tempDataColumn);

			tempPropertiesTable.DefaultView.Sort = "colPropName";

			return tempDataSet;
		}

		/// <summary>
		/// Clears the rows and refills them from Properties for the current mode, then reapplies
		/// the current sort. Rows hold the live Input or Return objects, so edits made through
		/// GetPropertyItemFromDataRow show up after a rebuild. Return rows leave colType unset.
		/// Exceptions are rethrown, and the sort is then not reached.
		/// </summary>
		private void RefreshDataSet()
		{
			DataTable propertiesTable = null;
			DataRow newRow = null;
			try
			{
				propertiesTable = ((DataSet)lvProperties.DataContext).Tables["Properties"];
				propertiesTable.Rows.Clear();

				switch (PropToDisplay)
				{
					case PropertyToDisplay.InputProperty:
						// For a list method in FieldPart mode, the inputs are first copied into a
						// list through their keys; the rows built are the same as in the other
						// branch.
						if (SmartObjectWizard != null && SmartObjectWizard.Mode == SmartObjectWizardMode.FieldPart && SmartObjectWizard.SmartObjectFieldPart.IsListMethod)
						{
							List<Design.Input> iList = new List<Design.Input>();
							foreach (string val in this.Properties.Inputs.Keys)
							{
								Design.Input theInput = this.Properties.Inputs[val];
								iList.Add(theInput);
							}

							foreach (Design.Input input in iList)
							{
								string requiredProperty = string.Empty;
								if (input.IsRequired)
								{
									//required in both SMO and CALRELIO
									requiredProperty = "Yes";
								}

								newRow = propertiesTable.NewRow();
								newRow["colPropName"] = input.DisplayName;
								newRow["colType"] = input.IsParameter;
								newRow["colPropReq"] = requiredProperty;
								newRow["colPropType"] = input.Type;
								newRow["colBoundTo"] = input.Values[0];
								newRow["colPropertyItem"] = input;

								propertiesTable.Rows.Add(newRow);
							}
						}
						else
						{
							foreach (Design.Input input in this.Properties.Inputs.Values)
							{
								string requiredProperty = string.Empty;
								if (input.IsRequired)
									//required in both SMO and CALRELIO
									requiredProperty = "Yes";

								newRow = propertiesTable.NewRow();
								newRow["colPropName"] = input.DisplayName;
								newRow["colType"] = input.IsParameter;
								newRow["colPropReq"] = requiredProperty;
								newRow["colPropType"] = input.Type;
								newRow["colBoundTo"] = input.Values[0];
								newRow["colPropertyItem"] = input;

								propertiesTable.Rows.Add(newRow);
							}
						}
						break;
					case PropertyToDisplay.ReturnProperty:
						foreach (Design.Return ret in this.Properties.Returns.Values)
						{
							newRow = propertiesTable.NewRow();
							newRow["colPropName"] = ret.DisplayName;
							newRow["colPropType"] = ret.Type;
							newRow["colPropReq"] = string.Empty;
							newRow["colBoundTo"] = ret.Value;
							newRow["colPropertyItem"] = ret;

							propertiesTable.Rows.Add(newRow);
						}
						break;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				propertiesTable = null;
			}
			SortListView();
		}

		/// <summary>
		/// Returns the Input or Return stored in the row's colPropertyItem cell; if the lookup or
		/// cast fails, the error is shown and null is returned.
		/// </summary>
		private SourceCode.Framework.PersistableContainerObject GetPropertyItemFromDataRow(DataRow row)
		{
			try
			{
				return (SourceCode.Framework.PersistableContainerObject)row["colPropertyItem"];
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle,
								Framework.ModalWindowIconTypes.Error,
								Wizards.Resources.MessageBoxTitle_General,
								ex.Message.ToString(),
								Framework.ModalWindowButtonTypes.OK);
			}
			return null;
		}

		/// <summary>
		/// Sets a new data set as the list's DataContext and applies localized headers. Any
		/// exception is shown in an error box, and the list keeps whatever setup was already done.
		/// </summary>
		private void InitializeListView()
		{
			try
			{
				lvProperties.DataContext = InitializeDataSet();
				GridView gvColumns = (GridView)lvProperties.View;

                gvColumns.Columns[0].Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvPropertyName; //"Property Name";
                gvColumns.Columns[1].Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvType; //"Type";
                gvColumns.Columns[2].Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvRequired; //"Required";
                gvColumns.Columns[3].Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvBoundTo; //"Bound To";

				// Input mode inserts a Type column at index 1, which shifts the XAML columns right
				// and leaves five columns. The new column shows colType through InputTypeConverter
				// as both text and tooltip, and its binding path becomes the default sort,
				// descending.
				if (this._proptodisplay == PropertyToDisplay.InputProperty)
				{
					GridViewColumn typeColumn = new GridViewColumn();
                    typeColumn.Header = Wizards.SmartObjects.Resources.Resource.lvSmartObjectEventItemPropertyMappingPage_Type;
					typeColumn.Width = 60;
					gvColumns.Columns.Insert(1, typeColumn);

					FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
					Binding typeBinding = new Binding("colType");
					typeBinding.Converter = new InputTypeConverter();
					textBlockFactory.SetValue(System.Windows.Controls.TextBlock.TextProperty, typeBinding);
					textBlockFactory.SetValue(System.Windows.Controls.TextBlock.ToolTipProperty, typeBinding);
					DataTemplate tableDataTemplate = new DataTemplate(typeof(TextBlock));
					tableDataTemplate.VisualTree = textBlockFactory;

					typeColumn.DisplayMemberBinding = typeBinding;
					typeColumn.CellTemplate = tableDataTemplate;

					//we need a set a default sort column in case the user uses the keyboard to select a property rather
					//than clicking the column header.
					this.ColNameSortedAs = ((Binding)gvColumns.Columns[1].DisplayMemberBinding).Path.Path;
					this.DirectionSortedAs = ListSortDirection.Descending;
				}
				else
				{
                    // Return mode keeps the four XAML columns and relabels the first two; the
                    // default sort is the first column's binding path, ascending.
                    gvColumns.Columns[0].Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvReturnPropertyName;
                    gvColumns.Columns[1].Header = Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvReturnPropertyType;

					this.ColNameSortedAs = ((Binding)gvColumns.Columns[0].DisplayMemberBinding).Path.Path;
					this.DirectionSortedAs = ListSortDirection.Ascending;
				}

				// Cells in the Bound To column are drawn by a FieldPartRenderer bound to
				// colBoundTo. The column is found by comparing upper-cased header text with the
				// localized Bound To label, and only the first match gets the template.
				FrameworkElementFactory fieldPartRendererFactory = new FrameworkElementFactory(typeof(FieldPartRenderer));
				fieldPartRendererFactory.SetValue(FieldPartRenderer.K2FieldProperty, new Binding("colBoundTo"));
				DataTemplate fieldPartDataTemplate = new DataTemplate(typeof(FieldPartRenderer));
				fieldPartDataTemplate.VisualTree = fieldPartRendererFactory;

                foreach (GridViewColumn column in gvColumns.Columns)
				{
                    if (column.Header.ToString().ToUpper(CultureInfo.CurrentCulture).Equals(Wizards.SmartObjects.Resources.Resource.lblSmartObjectEventItemPropertyMappingPage_lvBoundTo.ToUpper()))
					{
						column.CellTemplate = fieldPartDataTemplate;
						break;
					}
				}

				//Customize ListView for Property/Output mode
				if (PropToDisplay == PropertyToDisplay.ReturnProperty)
				{
					// With a data object, the Required column at index 2 is hidden and half its
					// width goes to each of the name and Bound To columns; widths 100, 80, 60 and
					// 150 become 130, 80, 0 and 180. Without a data object, only name and type
					// stay visible, at 380 and 120.
					if (DataObject != null)
					{
						gvColumns.Columns[0].Width = gvColumns.Columns[0].Width + (gvColumns.Columns[2].Width / 2);
						gvColumns.Columns[3].Width = gvColumns.Columns[3].Width + (gvColumns.Columns[2].Width / 2);
						gvColumns.Columns[2].Width = 0;
					}
					else
					{
						gvColumns.Columns[0].Width = 380;
						gvColumns.Columns[1].Width = 120;
						gvColumns.Columns[2].Width = 0;
						gvColumns.Columns[3].Width = 0;
					}
				}
				else if (_proptodisplay == PropertyToDisplay.InputProperty)
				{
					// Fixed widths for the five input-mode columns.
					gvColumns.Columns[0].Width = 96;
					gvColumns.Columns[1].Width = 78;
					gvColumns.Columns[2].Width = 99;
					gvColumns.Columns[3].Width = 73;
					gvColumns.Columns[4].Width = 154;
				}

				//Tie event of individual List Item
				if (lvProperties.ItemContainerStyle == null)
				{
					lvProperties.ItemContainerStyle = new Style(typeof(ListViewItem));
				}
				// Each row container gets DragOver and Drop handlers, so those handlers receive
				// the ListViewItem under the pointer as sender.
				lvProperties.ItemContainerStyle.Setters.Add(new EventSetter(ListViewItem.DragOverEvent, new DragEventHandler(lvProperties_DragOver)));
				lvProperties.ItemContainerStyle.Setters.Add(new EventSetter(ListViewItem.DropEvent, new DragEventHandler(lvProperties_Drop)));
				SortListView();
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle,
								Framework.ModalWindowIconTypes.Error,
								Wizards.Resources.MessageBoxTitle_General,
								ex.Message.ToString(),
								Framework.ModalWindowButtonTypes.OK);
			}
		}

		private string ColNameSortedAs
		{
			get
			{
				return this._colNameSortedAs;
			}
			set
			{
				this._colNameSortedAs = value;
			}
		}
		private ListSortDirection DirectionSortedAs
		{
			get
			{
				return this._directionSortedAs;
			}
			set
			{
				this._directionSortedAs = value;
			}
		}
		/// <summary>
		/// Clicking a new column sorts it ascending, and clicking the current column again flips
		/// the direction. For example, name ascending, then a click on name gives descending, then
		/// a click on type gives type ascending. Headers of columns without a DisplayMemberBinding
		/// are ignored.
		/// </summary>
		private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
			if (header != null && header.Column != null && header.Column.DisplayMemberBinding != null)
			{
				string colName = ((Binding)header.Column.DisplayMemberBinding).Path.Path;
				if (colName != this.ColNameSortedAs)
				{
					this.DirectionSortedAs = ListSortDirection.Ascending;
				}
				else
				{
					if (this.DirectionSortedAs == ListSortDirection.Ascending)
						this.DirectionSortedAs = ListSortDirection.Descending;
					else
						this.DirectionSortedAs = ListSortDirection.Ascending;
				}

				this.ColNameSortedAs = colName;
				this.SortListView();
			}
		}
		/// <summary>
		/// Sorts the ListView bases on the currently specified sort field/direction. If not specified no sorting will 
		/// occur
		/// </summary>
		/// <remarks>
		/// This is a public member since the SmartObjectEventItemPropertyMappingPage page doesn't always sort the list properly when switching between the input and output
		/// property mapping views.
		/// </remarks>
		public void SortListView()
		{
			// Applies a single sort description to the default collection view of ItemsSource,
			// replacing any earlier ones, and refreshes the view. Nothing happens without an
			// ItemsSource or a sort column.
			if (this.lvProperties.ItemsSource != null && !string.IsNullOrEmpty(this.ColNameSortedAs))
			{
				System.ComponentModel.ICollectionView cv = System.Windows.Data.CollectionViewSource.GetDefaultView(this.lvProperties.ItemsSource);
				cv.SortDescriptions.Clear();
				System.ComponentModel.SortDescription sd = new System.ComponentModel.SortDescription(this.ColNameSortedAs, this.DirectionSortedAs);
				cv.SortDescriptions.Add(sd);
				cv.Refresh();
			}
		}

		#region wizard helpers for condition FieldPartWizards
		/// <summary>
		/// Null whenever the page is hosted by any other wizard type; the FieldPart-mode checks
		/// throughout the page then fall back to the normal behavior.
		/// </summary>
		private SmartObjectEventWizard SmartObjectWizard
		{
			get
			{
				return this.Wizard as SmartObjectEventWizard;
			}
		}

		/// <summary>
		/// Takes its properties from the wizard's SmartObject field part and loads rows from them.
		/// Return mode becomes a pick-one list: it gets new title and info text and a collapsed
		/// ribbon, and if the grid has more than one row definition, the first two are removed.
		/// Rows whose Return is flagged IsSelected are then set as the selected item in list order.
		/// Input mode only hides auto-map, refresh and their separators.
		/// </summary>
		private void ActivateWithFieldPart()
		{
			lvProperties.MinWidth = lvProperties.ActualWidth;
			lvProperties.MinHeight = lvProperties.ActualHeight;
			this.Properties = SmartObjectWizard.SmartObjectFieldPart.Properties;
			LoadData();
			if (PropToDisplay == PropertyToDisplay.ReturnProperty)
			{
				TitleBarContent = Wizards.SmartObjects.Resources.Resource.SmartObjectFieldPartReturnPageTitle;
				InfoBarContent = Wizards.SmartObjects.Resources.Resource.SmartObjectFieldPartReturnPageInfoMessage;
				actionRibbon.Visibility = Visibility.Collapsed;
				if (gridMain.RowDefinitions.Count > 1)
				{
					gridMain.RowDefinitions.RemoveAt(0);
					gridMain.RowDefinitions.RemoveAt(0);
				}

				List<string> selectedRetKeys = new List<string>();
				foreach (string val in SmartObjectWizard.SmartObjectFieldPart.Properties.Returns.Keys)
				{
					Design.Return ret = SmartObjectWizard.SmartObjectFieldPart.Properties.Returns[val];
					if (ret.IsSelected)
					{
						selectedRetKeys.Add(ret.Name);
					}
				}

				if (selectedRetKeys.Count > 0)
				{
					foreach (DataRowView view in lvProperties.Items)
					{
						foreach (string key in selectedRetKeys)
						{
							Design.Return viewRet = view["colPropertyItem"] as Design.Return;
							if (viewRet != null && viewRet.Name == key)
							{
								lvProperties.SelectedItem = view;
								break;
							}
						}
					}
				}
			}
			else
			{
				autoMapRibbonItem.Visibility = Visibility.Collapsed;
				refreshRibbonItem.Visibility = Visibility.Collapsed;
				sepAutoMap.Visibility = Visibility.Collapsed;
				sepRefresh.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Passes without checks when the field part has no returns or its Properties contain a
		/// "File" or "Image" key. Otherwise, in FieldPart return mode, it needs either a return
		/// already flagged IsSelected or a selected row, and shows an error on the list when
		/// neither exists.
		/// </summary>
		private bool ValidateWithFieldPart()
		{
			// For Method with File (handled in a different wizard) as Return type, the Return option shouldn't be
			// present. So nothing to be validated.
			if (SmartObjectWizard.SmartObjectFieldPart.Properties.Returns.Count == 0 ||
				SmartObjectWizard.SmartObjectFieldPart.Properties.Properties.ContainsKey("File") ||
				SmartObjectWizard.SmartObjectFieldPart.Properties.Properties.ContainsKey("Image"))
			{
				return true;
			}
			
			if (SmartObjectWizard != null && SmartObjectWizard.Mode == SmartObjectWizardMode.FieldPart && PropToDisplay == PropertyToDisplay.ReturnProperty)
			{
				bool isSelected = false;
				foreach (string val in SmartObjectWizard.SmartObjectFieldPart.Properties.Returns.Keys)
				{
					Design.Return ret = SmartObjectWizard.SmartObjectFieldPart.Properties.Returns[val];
					if (ret.IsSelected)
					{
						isSelected = true;
						break;
					}
				}
				if (!isSelected && lvProperties.SelectedItem == null)
				{
					base.ShowK2Error(lvProperties, Wizards.SmartObjects.Resources.Resource.errorSelectReturn);
					return false;
				}
			}
			return true;
		}

		private void DeactivateWithFieldPart()
		{

		}
		#endregion
		#endregion
	}
}
