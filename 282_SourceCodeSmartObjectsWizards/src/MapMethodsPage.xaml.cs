/*
 * Lets the user map the methods of one SmartObject definition in an association onto target method
 * names, through a list view bound to a DataTable named methodlist. The page keeps its working
 * tables in a private DataSet, and on activation and deactivation writes the first table back to
 * the association item's MappedMethods, so the mappings survive moving between wizard pages.
 * Activate takes the definition from the association side (current or associated), builds a fresh
 * mapping table when none exists, or reuses the one being edited. Rows change through a modal
 * editor for one row, through clear and clear-all confirmations, or through auto-mapping by method
 * type, and each path writes the mappedname, mappeddisplayname and linkedsvcobj columns together.
 * Validation needs at least one mapped row and asks for confirmation when fewer than five are
 * mapped.
 */
#region

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Wizards.Associations;
using SourceCode.SmartObjects.Wizards.Associations.Resources;
using SourceCode.SmartObjects.Wizards.Pages;
using SourceCode.SmartObjects.Wizards.Properties;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

using Label=System.Windows.Controls.Label;
using CommonMethods=SourceCode.Workflow.WizardFramework.Controls.CommonMethods;
using ModalWindow=SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow;

#endregion

namespace SourceCode.SmartObjects.Wizards
{
	namespace Pages
	{
		/// <summary>
		/// Interaction logic for MapMethodsPage.xaml
		/// </summary>
		public partial class MapMethodsPage : WizardPage
		{
			/// <summary>
			/// Working tables for the page; the table at index 0 is the one published to the
			/// association item as its mapped methods, while the handlers look rows up by the table
			/// name methodlist.
			/// </summary>
			private DataSet _set;
			/// <summary>
			/// Only one of the two definitions supplies the method rows and the editor's method,
			/// chosen by IsAssocOnCurrent; _associatedDef is read from the wizard again on each
			/// activation.
			/// </summary>
			private SmartObjectDefinition _currentDef;
			private SmartObjectDefinition _associatedDef;
			/// <summary>
			/// Editor for one row's mapping; it is disposed when Assign replaces it, on OK with a
			/// valid choice, on Cancel and in Dispose.
			/// </summary>
			private MapAssocMethod _mappMethodEdit;
			private AssociationItem _assocItem;
			/// <summary>
			/// Non-null only while Assign_Method is showing the editor; it is disposed and nulled
			/// once Show returns.
			/// </summary>
			private ModalWindow _propertyWindow;

			/// <summary>
			/// Initializes a new instance of the MapMethodsPage class.
			/// </summary>
			public MapMethodsPage(AssociationItem assocItem, SmartObjectDefinition currentDef)
			{
				InitializeComponent();
				this._assocItem = assocItem;

				PageHelpIndex = "24005";

				this.listView1.SelectionMode = SelectionMode.Single;

				InfoBarContent = Resource.MapMethodsInfoBarContent;
				GridView view = listView1.View as GridView;
				view.Columns[0].Header = Resource.MapMethodSO;
				view.Columns[1].Header = Resource.MapMethodType;
				view.Columns[2].Header = Resource.MapMethodSvc;

				AssignMapping.Content = Resource.AssignMapping;
				ClearMapping.Content = Resource.ClearMapping;
				ClearAllMappings.Content = Resource.ClearAllMappings;
				AutoMapMappings.Content = Resource.AutoMap;

				this._set = new DataSet();
				this._currentDef = currentDef;

				// The images start as the dim variants to match the disabled Assign, Clear and
				// Remove All buttons set below; only AutoMap starts enabled with its normal image.
				AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.AddDim, ImageFormat.Gif);
				RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
				RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
				AutoMapImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Automap, ImageFormat.Gif);

				//define the states of the buttons, for th 1st load
				AssignButton.IsEnabled = false;
				ClearButton.IsEnabled = false;
				RemoveAllButton.IsEnabled = false;
				AutoMapButton.IsEnabled = true;
			}

			#region Override

			protected override bool OnActivate()
			{
				return Activate();
			}

			protected override bool OnDeactivate()
			{
				// Leaving the page is never blocked; deactivation only publishes the current
				// table.
				Deactivate();
				return true;
			}

			protected override bool OnValidate()
			{
				bool returnValue = false;
				//check the number of tables in the _set and if under 1 then it is not OK
				if (this._set.Tables.Count == 0)
				{
					// On an empty set the association item's existing table is adopted so its rows
					// can be checked; with no table at all the result stays false and the error
					// below is shown.
					if (this._assocItem.MappedMethods != null)
					{
						this._set.Tables.Add(this._assocItem.MappedMethods);
					}
					else
					{
						returnValue = false;
					}
				}

				List<string> mappedNames = new List<string>();
				if (this._set.Tables.Count > 0)
				{
					// Every row with a non-empty mappedname is counted, and one such row is enough
					// to pass this stage.
					for (int i = 0; i < this._set.Tables[0].Rows.Count; i++)
					{
						if (!string.IsNullOrEmpty(this._set.Tables[0].Rows[i]["mappedname"].ToString()))
						{
							returnValue = true;
							mappedNames.Add(this._set.Tables[0].Rows[i]["mappedname"].ToString());
						}
					}
				}
				if (!returnValue)
				{
					ShowK2Error(this.listView1, Resource.NoMethodMappingError);
				}

				// With fewer than five mapped rows the user is asked whether to continue: Yes
				// passes validation and No fails it. For example, three rows mapped to Create,
				// Save and Load give a prompt listing Delete, Get List.
				if ((returnValue) && (mappedNames.Count < 5))
				{
					ModalWindowButtonTypes[] types = new ModalWindowButtonTypes[2];
					types[0] = ModalWindowButtonTypes.Yes;
					types[1] = ModalWindowButtonTypes.No;
					if (
						ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead,
						                        string.Format(Resource.NotAllMethodMappings, GetUnmappedMethods(mappedNames)), types) ==
						ModalWindowButtonTypes.Yes)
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

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (this._set != null)
					{
						// Rows are cleared before the set is disposed, except in the table held
						// by the association item as its mapped methods.
						for (int i = 0; i < this._set.Tables.Count; i++)
						{
							// The association item's table is skipped so the item keeps its
							// mapping rows after the page is disposed.
							if (this._set.Tables[i] != this._assocItem.MappedMethods)
								this._set.Tables[i].Rows.Clear();
						}
						this._set.Dispose();
					}
					if (this._mappMethodEdit != null)
						this._mappMethodEdit.Dispose();
					if (this._propertyWindow != null)
					{
						this._propertyWindow.OKClicked -= propertyWindow_OKClicked;
						this._propertyWindow.CancelClicked -= propertyWindow_CancelClicked;
						this._propertyWindow.Dispose();
					}
				}
				// These references are dropped whether or not disposing is true.
				this._currentDef = null;
				this._associatedDef = null;
				this._assocItem = null;
				this._set = null;
				this._mappMethodEdit = null;
				this._propertyWindow = null;

				base.Dispose(disposing);
			}

			#endregion

			#region Methods

			//when activated
			internal bool Activate()
			{
				// A missing associated definition sends the wizard to the page at index 1 and
				// still reports a successful activation.
				this._associatedDef = ((AssociationDefaultWizard)Wizard).AssocDef;
				if (this._associatedDef == null)
				{
					Wizard.CurrentPage = Wizard.Pages[1];
					return true;
				}

				// Assign and Clear are enabled only when a mapping table already exists and a row
				// is selected.
				if (this._assocItem.MappedMethods == null)
				{
					AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.AddDim, ImageFormat.Gif);
					RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
					AssignButton.IsEnabled = false;
					ClearButton.IsEnabled = false;
				}
				else
				{
					if (this.listView1.SelectedIndex > -1)
					{
						AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, ImageFormat.Gif);
						RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, ImageFormat.Gif);
						AssignButton.IsEnabled = true;
						ClearButton.IsEnabled = true;
					}
					else
					{
						AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.AddDim, ImageFormat.Gif);
						RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveDim, ImageFormat.Gif);
						AssignButton.IsEnabled = false;
						ClearButton.IsEnabled = false;
					}
				}

				if (this._assocItem.IsAssocOnCurrent) //associating on the current SmartObject
				{
					// A new table is built from the current definition only when the item has none
					// yet; when the item already has mappings, Remove All is enabled instead.
					if (this._assocItem.MappedMethods == null)
					{
						DataTable dt = ((AssociationDefaultWizard)Wizard).CreateMappedMethodsTable(this._currentDef);
						this._set.Tables.Add(dt);
					}
					else
					{
						RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
						RemoveAllButton.IsEnabled = true;
					}
					// When editing an existing association its table is added only once; the
					// DataSet check stops a second Add of a table this set already owns, which the
					// DataTableCollection would reject.
					if ((this._assocItem.EditPosition > -1) && (this._assocItem.MappedMethods != null) && (this._assocItem.MappedMethods.DataSet != this._set))
					{
						this._set.Tables.Add(this._assocItem.MappedMethods);
					}
					TitleBarContent = string.Format(Resource.MapMethodTitleBarContent, this._currentDef.Metadata.DisplayName);
				}
				else //associating on the associated smartobject instead
				{
					// Same steps as above, but the table is built from the associated definition
					// and Remove All is left as it was.
					if (this._assocItem.MappedMethods == null)
					{
						DataTable dt = ((AssociationDefaultWizard)Wizard).CreateMappedMethodsTable(this._associatedDef);
						this._set.Tables.Add(dt);
					}
					if ((this._assocItem.EditPosition > -1) && (this._assocItem.MappedMethods != null) && (this._assocItem.MappedMethods.DataSet != this._set))
					{
						this._set.Tables.Add(this._assocItem.MappedMethods);
					}
					TitleBarContent = string.Format(Resource.MapMethodTitleBarContent, this._associatedDef.Metadata.DisplayName);
				}
				// Index 0 is either the table just built or the adopted one, and it is published
				// back so the item and this page share the same table object.
				this._assocItem.MappedMethods = this._set.Tables[0];

				// The list binds by name, so the table must be named methodlist, the name every
				// handler below also uses.
				this.listView1.DataContext = this._set.Tables["methodlist"];
				return true;
			}

			internal void Deactivate()
			{
				// Guarded because the set can still be empty if the page is left before a table
				// was added.
				if (this._set.Tables.Count > 0)
					this._assocItem.MappedMethods = this._set.Tables[0];
			}

			private object GetDisplayType(PropertyDefinitionType propertyDefinitionType)
			{
				// Selects the PropertyTypes rows whose name column equals the enum value's name
				// and returns the second column of the first match as text.
				return this._assocItem.PropertyTypes.Select("name = '" + propertyDefinitionType.ToString() + "'")[0].ItemArray[1].ToString();
			}

			private string GetUnmappedMethods(List<string> mappedNames)
			{
				// Builds a comma-separated list of the five standard names missing from
				// mappedNames, in a fixed order, then cuts the trailing comma and space; GetList
				// is reported as Get List. The only caller passes fewer than five names, so at
				// least one of the five is missing and the cut string is never empty. For example,
				// Create and Load give Save, Delete, Get List.
				string returnValue = "";
				if (!mappedNames.Contains("Create"))
				{
					returnValue = returnValue + "Create" + ", ";
				}
				if (!mappedNames.Contains("Save"))
				{
					returnValue = returnValue + "Save" + ", ";
				}
				if (!mappedNames.Contains("Delete"))
				{
					returnValue = returnValue + "Delete" + ", ";
				}
				if (!mappedNames.Contains("Load"))
				{
					returnValue = returnValue + "Load" + ", ";
				}
				if (!mappedNames.Contains("GetList"))
				{
					returnValue = returnValue + "Get List" + ", ";
				}
				return returnValue.Substring(0, (returnValue.Length - 2));
			}

			#endregion

			#region Event Handlers

			private void Preview_KeyDown(object sender, KeyEventArgs e)
			{
				// Return opens the editor for the selected row and Delete asks to clear it; other
				// keys are ignored here.
				if (e.Key == Key.Return)
				{
					Assign_Method(sender, e); //assign mapping
				}
				else if (e.Key == Key.Delete)
				{
					Clear_Method(sender, e); // clear mapping
				}
			}

			private void Assign_Method(object sender, EventArgs e)
			{
				if (this.listView1.SelectedIndex > -1)
				{
					// Any earlier editor is disposed first, so only one exists at a time.
					if (this._mappMethodEdit != null)
					{
						this._mappMethodEdit.Dispose();
						this._mappMethodEdit = null;
					}
					// The editor gets the row index, the method definition named by the row's name
					// column in whichever definition is on the association side, and the row's
					// current mapped name.
					this._mappMethodEdit = new MapAssocMethod(this.listView1.SelectedIndex, (this._assocItem.IsAssocOnCurrent ? this._currentDef : this._associatedDef).Methods[this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["name"].ToString()], this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["mappedname"].ToString());

					// The row's type column is handed to the editor's SetDefault.
					this._mappMethodEdit.SetDefault(this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["type"].ToString());
					this._propertyWindow = (ModalWindow)ModalWindow.ShowModalWindow(Wizard.Host.WindowHandle, this._mappMethodEdit, new Size(this._mappMethodEdit.Width, this._mappMethodEdit.Height), false);
					this._propertyWindow.CreateButtonArea(true);
					// The handlers are attached only for this showing; they are removed and the
					// window disposed as soon as Show returns, so Dispose(bool) normally finds no
					// window left.
					this._propertyWindow.OKClicked += propertyWindow_OKClicked;
					this._propertyWindow.CancelClicked += propertyWindow_CancelClicked;
					// The title uses the first column of the selected row view.
					this._propertyWindow.SetTitle(string.Format(Resource.mapMethod, ((DataRowView)this.listView1.SelectedValue)[0]));
					this._propertyWindow.ShowButton(ModalWindowButtonTypes.OK);
					this._propertyWindow.ShowButton(ModalWindowButtonTypes.Cancel);
					this._propertyWindow.Show();
					this._propertyWindow.OKClicked -= propertyWindow_OKClicked;
					this._propertyWindow.CancelClicked -= propertyWindow_CancelClicked;
					this._propertyWindow.Dispose();
					this._propertyWindow = null;
				}
			}

			private void propertyWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
			{
				if (this._mappMethodEdit != null)
				{
					this._mappMethodEdit.Dispose();
					this._mappMethodEdit = null;
				}
			}

			private void propertyWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
			{
				if (this._mappMethodEdit.IsValid()) //make sure the selected method is different then one of the other mapped ones.
				{
					//Update the mapped 
					RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
					RemoveAllButton.IsEnabled = true;
					// RowNumber is the index captured when the editor was created, not the current
					// selection. The three columns are written together from the editor's selected
					// row, and linkedsvcobj gets the composite object's display name followed by a
					// colon and a space.
					this._set.Tables["methodlist"].Rows[this._mappMethodEdit.RowNumber]["mappedname"] = ((DataRowView)this._mappMethodEdit.methodsList.SelectedItem)["name"];
					this._set.Tables["methodlist"].Rows[this._mappMethodEdit.RowNumber]["mappeddisplayname"] = ((DataRowView)this._mappMethodEdit.methodsList.SelectedItem)["displayname"];
					this._set.Tables["methodlist"].Rows[this._mappMethodEdit.RowNumber]["linkedsvcobj"] = this._assocItem.CompositeObjectDisplayName + ": ";

					if (this._mappMethodEdit != null)
					{
						this._mappMethodEdit.Dispose();
						this._mappMethodEdit = null;
					}
				}
				else
				{
					// An invalid choice shows an error and marks the click as cancelled; the
					// editor is kept and not disposed here.
					ModalWindowButtonTypes[] types = new ModalWindowButtonTypes[1];
					types[0] = ModalWindowButtonTypes.OK;
					ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Exclamation, Resource.ErrorHead, Resource.mapErrorMessage, types);
					e.Cancelled = true;
				}
			}

			private void Clear_Method(object sender, EventArgs e)
			{
				if (this.listView1.SelectedIndex > -1)
				{
					// The confirmation names the row's method, and only Yes blanks its three
					// mapping columns.
					ModalWindowButtonTypes[] types = new ModalWindowButtonTypes[2];
					types[0] = ModalWindowButtonTypes.Yes;
					types[1] = ModalWindowButtonTypes.No;
					if (
						ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead,
						                        string.Format(Resource.ClearMappingMessage, this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["name"].ToString()), types) ==
						ModalWindowButtonTypes.Yes)
					{
						this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["mappedname"] = "";
						this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["mappeddisplayname"] = "";
						this._set.Tables["methodlist"].Rows[this.listView1.SelectedIndex]["linkedsvcobj"] = "";
					}
				}
				// Remove All is dimmed only when nothing is selected, not when the last mapping is
				// cleared.
				if (this.listView1.SelectedIndex == -1)
				{
					RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
					RemoveAllButton.IsEnabled = false;
				}
			}

			private void ClearAll_Methods(object sender, EventArgs e)
			{
				// After Yes every row is blanked and Remove All is disabled; No leaves the rows
				// and buttons unchanged.
				ModalWindowButtonTypes[] types = new ModalWindowButtonTypes[2];
				types[0] = ModalWindowButtonTypes.Yes;
				types[1] = ModalWindowButtonTypes.No;
				if (
					ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, Resource.WarningHead, Resource.ClearAllMappingsMessage, types) ==
					ModalWindowButtonTypes.Yes)
				{
					for (int i = 0; i < this._set.Tables["methodlist"].Rows.Count; i++)
					{
						this._set.Tables["methodlist"].Rows[i]["mappedname"]
							= "";
						this._set.Tables["methodlist"].Rows[i]["mappeddisplayname"] = "";
						this._set.Tables["methodlist"].Rows[i]["linkedsvcobj"] = "";
					}
					RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAllDim, ImageFormat.Gif);
					RemoveAllButton.IsEnabled = false;
				}
			}

			private void listView1_SelectionChanged(object sender, EventArgs e)
			{
				// Selection only enables Assign and Clear; this handler does not disable them when
				// the selection is lost.
				if (this.listView1.SelectedIndex > -1)
				{
					AddImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Add, ImageFormat.Gif);
					RemoveImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.Remove, ImageFormat.Gif);
					AssignButton.IsEnabled = true;
					ClearButton.IsEnabled = true;
				}
			}

			private void listView_DoubleClick(object sender, MouseEventArgs e)
			{
				if (this.listView1.SelectedIndex > -1)
				{
					// Only double-clicks that land on a Border or a TextBlock open the editor, and
					// a Border whose background is a LinearGradientBrush is excluded. For example,
					// a hit on a TextBlock assigns, while a hit on a gradient Border does nothing.
					if ((e.OriginalSource is Border) || (e.OriginalSource is TextBlock))
					{
						if (!(e.OriginalSource is Border) ||
						    !(((Border)e.OriginalSource).Background is System.Windows.Media.LinearGradientBrush))
						{
							Assign_Method(sender, e);
						}
					}
				}
			}

			internal void AutoMap_Methods(object sender, EventArgs e)
			{
				//This method will attempt to automap one or more methods from the current definition
				for (int i = 0; i < this._set.Tables["methodlist"].Rows.Count; i++)
				{
					// Rows are matched on their type column with case-sensitive equality: create
					// to Create, update to Save, delete to Delete, read to Load, and list to
					// GetList, shown as Get List. Rows of any other type keep their current
					// mapping, and these are the same five names OnValidate checks through
					// GetUnmappedMethods.
					if (this._set.Tables["methodlist"].Rows[i]["type"].ToString() == "create")
					{
						this._set.Tables["methodlist"].Rows[i]["mappedname"] = "Create";
						this._set.Tables["methodlist"].Rows[i]["mappeddisplayname"] = "Create";
						this._set.Tables["methodlist"].Rows[i]["linkedsvcobj"] = this._assocItem.CompositeObjectDisplayName + ": ";
					}
					else if (this._set.Tables["methodlist"].Rows[i]["type"].ToString() == "update")
					{
						this._set.Tables["methodlist"].Rows[i]["mappedname"] = "Save";
						this._set.Tables["methodlist"].Rows[i]["mappeddisplayname"] = "Save";
						this._set.Tables["methodlist"].Rows[i]["linkedsvcobj"] = this._assocItem.CompositeObjectDisplayName + ": ";
					}
					else if (this._set.Tables["methodlist"].Rows[i]["type"].ToString() == "delete")
					{
						this._set.Tables["methodlist"].Rows[i]["mappedname"] = "Delete";
						this._set.Tables["methodlist"].Rows[i]["mappeddisplayname"] = "Delete";
						this._set.Tables["methodlist"].Rows[i]["linkedsvcobj"] = this._assocItem.CompositeObjectDisplayName + ": ";
					}
					else if (this._set.Tables["methodlist"].Rows[i]["type"].ToString() == "read")
					{
						this._set.Tables["methodlist"].Rows[i]["mappedname"] = "Load";
						this._set.Tables["methodlist"].Rows[i]["mappeddisplayname"] = "Load";
						this._set.Tables["methodlist"].Rows[i]["linkedsvcobj"] = this._assocItem.CompositeObjectDisplayName + ": ";
					}
					else if (this._set.Tables["methodlist"].Rows[i]["type"].ToString() == "list")
					{
						this._set.Tables["methodlist"].Rows[i]["mappedname"] = "GetList";
						this._set.Tables["methodlist"].Rows[i]["mappeddisplayname"] = "Get List";
						this._set.Tables["methodlist"].Rows[i]["linkedsvcobj"] = this._assocItem.CompositeObjectDisplayName + ": ";
					}
				}
				// Remove All is enabled after every run, even when no row matched a type.
				RemoveAllImage.Source = CommonMethods.CreateBitmapFromSource(WizardSmartObjectResources.RemoveAll, ImageFormat.Gif);
				RemoveAllButton.IsEnabled = true;
			}

			#endregion

		}
	}
}
