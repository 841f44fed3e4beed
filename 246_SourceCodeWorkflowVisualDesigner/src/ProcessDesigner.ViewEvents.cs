/*
 * Keeps the process canvas in step with view commands and object-model change events. It toggles
 * grab-screen and line modes, refreshes activity, event and line designers when executable items
 * change on a non-default execution layer, and mirrors note layout changes onto the note labels.
 * It also keeps the properties toolbar matched to the process's property wizard definitions: each
 * toolbar item holds its PropertyWizardDefinition in Tag, which the click and removal handlers use
 * to find it. Many handlers act only when this designer's view is the process's current view, and
 * copy/paste goes through the system clipboard with a growing indent offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Xml.XPath;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.DesignerFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Common;
using System.ComponentModel.Design;

namespace SourceCode.Workflow.VisualDesigners
{
	public partial class ProcessDesigner : BaseDesigner, IDisposable
	{
		#region --------------- Private Methods ---------------

		void View_CollectCopyToggle(object sender, ViewCommandEventArgs e)
		{
			// Acts only when this designer's view is the process's current view, compared as
			// brace-format Guid strings; for any other view the command is ignored.
			if (View.Guid.ToString("B") == View.Process.CurrentView.Guid.ToString("B"))
				ToggleCollectCopy(false);
		}

		/// <summary>
		/// With true the toggle is sent to the view as a command; with false, as
		/// View_CollectCopyToggle passes, only the local _isInGrabScreenMode flag is flipped.
		/// </summary>
		private void ToggleCollectCopy(bool sendMessageToView)
		{
			if (sendMessageToView)
			{
				View.ExecuteCommand(StandardCommandIdentifiers.ToggleCollectCopyCommand);
			}
			else
				_isInGrabScreenMode = !_isInGrabScreenMode;
		}

		void View_LineToggle(object sender, ViewCommandEventArgs e)
		{
			if (View.Guid.ToString("B") == View.Process.CurrentView.Guid.ToString("B"))
				ToggleLineMode(false);
		}

		void OnDesignSurfaceLoaded(object sender, System.ComponentModel.Design.LoadedEventArgs e)
		{
			// The current execution layer is shown only when a layer container exists, but loading
			// is marked finished in either case.
			if(_executionLayerContainer != null)
				ShowLayer(View.Process.CurrentExecutionLayer);

			_hasFinishedLoading = true;
		}

		void Process_AnyItemRemoving(object sender, ItemChangeEventArgs e)
		{
			// Only reacts when a layer container exists, a process is present, a non-default
			// execution layer is current and the removed item is executable; the designer that
			// owns the item's parent is then set up again for the current layer with false.
			if (_executionLayerContainer != null)
			if (View.Process != null)
			if (View.Process.CurrentExecutionLayer != View.Process.DefaultExecutionLayer)
			if (e.Item is ExecutableItem)
			{
				ExecutableItem ei = e.Item as ExecutableItem;

				if (ei.Parent is SourceCode.Workflow.Authoring.Activity)
				{
					GetProcessActivityDesigner(ei.Parent as SourceCode.Workflow.Authoring.Activity).
						SetupForCurrentLayer(false);
				}
				else
					if (ei.Parent is SourceCode.Workflow.Authoring.Event)
					{
						GetProcessActivityDesigner((ei.Parent as SourceCode.Workflow.Authoring.Event).Activity).
							GetProcessEventDesigner(ei.Parent as SourceCode.Workflow.Authoring.Event).
							SetupForCurrentLayer(false);
					}
					else
						if (ei.Parent is SourceCode.Workflow.Authoring.Line)
						{
							GetProcessLineDesigner(ei.Parent as SourceCode.Workflow.Authoring.Line).
								SetupForCurrentLayer(false);
						}
			}
		}

		void WizardDefinition_ItemRemoved(object sender, ItemChangeEventArgs e)
		{
			if (e.Item is PropertyWizardDefinition)
			{
				// Toolbar items are found by Tag equality with the removed definition; the break
				// after Remove stops the foreach before it touches the modified collection, which
				// would otherwise throw.
				foreach (K2RibbonItem toolBarItem in KPRContainer.RootEditor.PropertiesToolBar.Items)
				{
					if (toolBarItem.Tag.Equals(e.Item))
					{
						KPRContainer.RootEditor.PropertiesToolBar.Items.Remove(toolBarItem);
						break;
					}
				}
			}
		}

		internal void AddProcessPropertyWizardToToolBar(PropertyWizardDefinition pwd)
		{
			// Definitions with no RegisteredItem are skipped, since the tooltip is read from its
			// Text.
			if (pwd.RegisteredItem == null)
				return;

			K2RibbonItem toolStripItem = new K2RibbonItem(); 
			toolStripItem.Tag = pwd;
			toolStripItem.ToolTip = pwd.RegisteredItem.Text;
			toolStripItem.Click += new RoutedEventHandler(ProcessStripItem_Click);

			FrameworkElement img = Utilities.GetK2Image(pwd);
			if (img != null)
			{
				// Scales the image to a 16x16 box: a 32x32 image gets a scale of 0.5 on each axis.
				img.LayoutTransform = new ScaleTransform(16d / img.Width, 16d / img.Height);
				toolStripItem.Header = img;
				KPRContainer.RootEditor.PropertiesToolBar.Items.Add(toolStripItem);
			}
			else
			{
				// Falls back to the definition's own image; the item is added to the toolbar only
				// for the Icon, Png and Xaml types, so with no image or another type nothing is
				// added.
				if (pwd.Image != null)
				{
					switch (pwd.Image.Type)
					{
						case K2ImageType.Icon:
							toolStripItem.SetIcon(pwd.Image.Icon.ToBitmap());
							KPRContainer.RootEditor.PropertiesToolBar.Items.Add(toolStripItem);
							break;
						case K2ImageType.Png:
							toolStripItem.SetIcon(System.Drawing.Image.FromStream(pwd.Image.PngStream) as System.Drawing.Bitmap);
							KPRContainer.RootEditor.PropertiesToolBar.Items.Add(toolStripItem);
							break;
						case K2ImageType.Xaml:
						case K2ImageType.XamlBytes:
							Border shape = new Border();
							shape.Width = 16;
							shape.Height = 16;
							// In this overload XAML images are not rendered; a 16x16 green square
							// stands in as the header.
							shape.Background = Brushes.Green;
							toolStripItem.Header = shape;
							KPRContainer.RootEditor.PropertiesToolBar.Items.Add(toolStripItem);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Overload for when there is a toolbar in KPR that is not the one on the main Editors container
		/// </summary>
		internal void AddProcessPropertyWizardToToolBar(PropertyWizardDefinition pwd, K2Ribbon toolBar)
		{
			// Same flow as the other overload, but the item goes to the given toolbar, and PNG and
			// XAML images are rendered as real WPF elements.
			if (pwd.RegisteredItem == null)
				return;

			K2RibbonItem toolStripItem = new K2RibbonItem();
			toolStripItem.Tag = pwd;
			toolStripItem.ToolTip = pwd.RegisteredItem.Text;
			toolStripItem.Click += new RoutedEventHandler(ProcessStripItem_Click);

			FrameworkElement img = Utilities.GetK2Image(pwd);
			if (img != null)
			{
				img.LayoutTransform = new ScaleTransform(16d / img.Width, 16d / img.Height);
				toolStripItem.Header = img;
				toolBar.Items.Add( toolStripItem);
			}
			else
			{
				if (pwd.Image != null)
				{
					switch (pwd.Image.Type)
					{
						case K2ImageType.Icon:
							toolStripItem.SetIcon(pwd.Image.Icon.ToBitmap());
							toolBar.Items.Add(toolStripItem);
							break;
						case K2ImageType.Png:
                            
                            // The PNG stream is loaded into a BitmapImage between BeginInit and
                            // EndInit, then shown in a 16x16 Image control used as the header.
                            System.Windows.Media.Imaging.BitmapImage iPNG = new BitmapImage();
                            iPNG.BeginInit();
                            iPNG.StreamSource = pwd.Image.PngStream;
                            iPNG.EndInit();
                            System.Windows.Controls.Image pngImage = new System.Windows.Controls.Image();
                            pngImage.Source = iPNG;
                            pngImage.Width = 16;
                            pngImage.Height = 16;
                            toolStripItem.Header = pngImage;
							toolBar.Items.Add(toolStripItem);
							break;
						case K2ImageType.Xaml:
						case K2ImageType.XamlBytes:
							FrameworkElement gdiPlusImage = KPREditorsContainer.GetXAMLObject(pwd.Image.XamlBytes);
							// An unset (NaN) width or height counts as 16, giving a scale of 1 on
							// that axis; a 48-wide drawing gets 16/48, a third.
							double xamlWidth = double.IsNaN(gdiPlusImage.Width) ? 16d : gdiPlusImage.Width;
							double xamlHeight = double.IsNaN(gdiPlusImage.Height) ? 16d : gdiPlusImage.Height;
							gdiPlusImage.LayoutTransform = new ScaleTransform(16d / xamlWidth, 16d / xamlHeight);
							toolStripItem.Header = gdiPlusImage;
							toolBar.Items.Add(toolStripItem);
							break;
					}
				}
			}
		}

		void WizardDefinition_ItemAdded(object sender, ItemChangeEventArgs e)
		{
			if (e.Item is PropertyWizardDefinition)
			{
				// Rather than adding only the new item, every definition on the process is
				// rescanned and added when no toolbar item is tagged with it, so existing items
				// are not added twice.
				foreach (PropertyWizardDefinition pwd in View.Process.WizardDefinition.PropertyWizardDefinitions)
				{
					bool foundItem = false;
					foreach (K2RibbonItem toolStripItem in KPRContainer.RootEditor.PropertiesToolBar.Items)
					{
						if ((toolStripItem.Tag as PropertyWizardDefinition) == pwd)
						{
							foundItem = true;
							break;
						}
					}

					if (!foundItem)
					{
						//add item
						AddProcessPropertyWizardToToolBar(pwd);
					}
				}
			}
		}

		void ProcessStripItem_Click(object sender, RoutedEventArgs e)
		{
			// Declared outside the try so the finally block can dispose the init args even when
			// creating or running the wizard throws.
			IPropertyWizard pw = null;
			WizardInitializeArgs initArgs = null;

			try
			{
				K2RibbonItem tsi = sender as K2RibbonItem;
				// The clicked item's Tag carries the definition set when the item was added to the
				// toolbar.
				PropertyWizardDefinition pwd = (tsi.Tag as PropertyWizardDefinition);
				pw = pwd.CreateInstance();

				// The wizard is started for the whole process and run at point (0,0); any
				// exception is shown to the user instead of propagating.
				initArgs = new WizardInitializeArgs(ProcessView.Process, false, 0);
				RunWizard(pw, initArgs, ProcessView.Process, false, new Point(0, 0),true,false);
			}
			catch (Exception ex)
			{
				Utilities.DisplayError(ex);
			}
			finally
			{
				pw = null;

				if (initArgs != null)
					initArgs.Dispose();
				initArgs = null;
			}
			
		}

		void Process_AnyItemAdded(object sender, ItemChangeEventArgs e)
		{
			// Unlike removal, only executable items on the current execution layer are handled,
			// and each looked-up designer is checked for null before being set up with true.
			if (_executionLayerContainer != null)
			if (View != null)
			if (View.Process != null)
			if (View.Process.CurrentExecutionLayer != View.Process.DefaultExecutionLayer)
			    if (e.Item is ExecutableItem)
			        if ((e.Item as ExecutableItem).ExecutionLayer == View.Process.CurrentExecutionLayer)
			        {
			            ExecutableItem ei = e.Item as ExecutableItem;

			            if (ei.Parent is SourceCode.Workflow.Authoring.Activity)
			            {
			                ProcessActivityDesigner ad = GetProcessActivityDesigner(
			                    ei.Parent as SourceCode.Workflow.Authoring.Activity);

			                if (ad != null)
			                    ad.SetupForCurrentLayer(true);
			            }
			            else
			                if (ei.Parent is SourceCode.Workflow.Authoring.Event)
			                {
			                    ProcessActivityDesigner ad = GetProcessActivityDesigner(
			                        (ei.Parent as SourceCode.Workflow.Authoring.Event).Activity);

			                    if (ad != null)
			                    {
			                        ProcessEventDesigner ed = ad.GetProcessEventDesigner(ei.Parent as SourceCode.Workflow.Authoring.Event);

			                        if (ed != null)
			                            ed.SetupForCurrentLayer(true);
			                    }
			                }
			                else
			                    if (ei.Parent is SourceCode.Workflow.Authoring.Line)
			                    {
			                        ProcessLineDesigner ld = GetProcessLineDesigner(ei.Parent as SourceCode.Workflow.Authoring.Line);

			                        if (ld != null)
			                            ld.SetupForCurrentLayer(true);
			                    }
			        }

			// Notes are handled apart from the layer checks; only notes whose parent view is this
			// designer's view are added to its canvas.
			if (e.Item is ProcessViewNoteLayoutData)
				if (((e.Item as ProcessViewNoteLayoutData).ParentView).Guid.ToString("B") == View.Guid.ToString("B"))
				{
					ProcessViewNoteLayoutData lay = e.Item as ProcessViewNoteLayoutData;
					TextLabel nl = AddNote(lay.Name, lay.K2Object, lay.Text, Utilities.ConvertToSystemWindowsPoint(lay.Location), Utilities.ConvertToSystemWindowsSize(lay.Size), lay.Visible, false);

					if (nl != null)
						nl.BringIntoView();

					// Subscribing here routes later Name, Size, Location and Visible changes of
					// this note's layout data into ProcessViewNotePropertyChanged.
					lay.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(ProcessViewNotePropertyChanged);
				}
		}

		void ProcessViewNotePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The flag is cleared while the label is updated from the model and set back to true
			// at the end of the method.
			_sendMessageToObjectModelForNotePropertyChanges = false;
			if (e.PropertyName == "Name")
			{
				foreach (TextLabel nl in _notes)
				{
					ProcessViewNoteLayoutData pvnal = e.Item as ProcessViewNoteLayoutData;
					// A label is matched to the changed layout data by the K2Object and Name held
					// in its Tag; only the first match is updated.
					if ((nl.Tag as ProcessViewNoteLayoutData).K2Object == pvnal.K2Object &&
						(nl.Tag as ProcessViewNoteLayoutData).Name == pvnal.Name)
					{
						nl.Text = (e.NewValue as string);
						break;
					}
				}
			}

			if (e.PropertyName == "Size")
			{
				foreach (TextLabel nl in _notes)
				{
					ProcessViewNoteLayoutData pvnal = e.Item as ProcessViewNoteLayoutData;
					if ((nl.Tag as ProcessViewNoteLayoutData).K2Object == pvnal.K2Object &&
						(nl.Tag as ProcessViewNoteLayoutData).Name == pvnal.Name)
					{
						// The new value is a System.Drawing.Size, converted to a WPF size; note
						// links are refreshed afterwards so connected lines follow the resized
						// label.
						nl.SetSize(Utilities.ConvertToSystemWindowsSize((System.Drawing.Size)e.NewValue));
						break;
					}
				}
				RefreshNoteLinesLinks();
			}

			if (e.PropertyName == "Location")
			{
				foreach (TextLabel nl in _notes)
				{
					ProcessViewNoteLayoutData pvnal = e.Item as ProcessViewNoteLayoutData;
					if ((nl.Tag as ProcessViewNoteLayoutData).K2Object == pvnal.K2Object &&
						(nl.Tag as ProcessViewNoteLayoutData).Name == pvnal.Name)
					{
						// The new value is a System.Drawing.Point whose X and Y become the label's
						// Canvas offsets.
						Canvas.SetLeft(nl, ((System.Drawing.Point)e.NewValue).X);
						Canvas.SetTop(nl, ((System.Drawing.Point)e.NewValue).Y);
						break;
					}
				}
				RefreshNoteLinesLinks();
			}

			if (e.PropertyName == "Visible")
			{
				// Set on every pass, so when a match is found it refers to the matched label
				// itself.
				TextLabel lastNoteFromView = null;
				foreach (TextLabel nl in _notes)
				{
					lastNoteFromView = nl;
					ProcessViewNoteLayoutData pvnal = e.Item as ProcessViewNoteLayoutData;
					if ((nl.Tag as ProcessViewNoteLayoutData).K2Object == pvnal.K2Object &&
						(nl.Tag as ProcessViewNoteLayoutData).Name == pvnal.Name)
					{
						if ((bool)e.NewValue)
						{
							// Contains guards keep repeated true or false values from adding the
							// label twice or removing one that is not there; there is no break, so
							// every matching label is updated.
							if (!_notesContainer.Children.Contains(nl))
								_notesContainer.Children.Add(nl);

							if (lastNoteFromView != null)
								lastNoteFromView.BringIntoView();
						}
						else
						{
							if (_notesContainer.Children.Contains(nl))
								_notesContainer.Children.Remove(nl);
						}
					}
				}
				RefreshNoteLinesLinks();
			}

			_sendMessageToObjectModelForNotePropertyChanges = true;
		}

		#endregion

		#region --------------- Public Methods ---------------

		internal override void OnKPRContainerSet()
		{
			base.OnKPRContainerSet();

			if (_executionLayerContainer != null)
			{
				// The execution-layer container is placed in the root editor only once the KPR
				// container is available, after the base setup.
				KPRContainer.RootEditor.Children.Add(_executionLayerContainer);
				_executionLayerContainer.KPRContainerSet();
			}
		}

		public override void OnContainerSizeChanged(double newWidth, double newHeight)
		{
			base.OnContainerSizeChanged(newWidth, newHeight);

			// Only the new width is passed on; the layer container gets no height.
			if (_executionLayerContainer != null)
				_executionLayerContainer.UpdateWidth(newWidth);
		}

		/// <summary>
		/// Read-only view of the line-mode flag that ToggleLineMode flips.
		/// </summary>
		internal bool IsInLineMode
		{
			get
			{
				return _isInLineMode;
			}
		}

		private void ToggleLineMode(bool sendMessageToView)
		{
			if (sendMessageToView)
			{
				View.ExecuteCommand(StandardCommandIdentifiers.ToggleLineCommand);
				return;
			}

			// The flag and every activity designer's mode are switched together, so all activities
			// share the designer's line mode.
			if (!_isInLineMode)
			{
				_isInLineMode = true;

				foreach (ProcessActivityDesigner ad in _activityDesigners)
					ad.SwitchToLineMode(true);
			}
			else
			{
				_isInLineMode = false;

				foreach (ProcessActivityDesigner ad in _activityDesigners)
					ad.SwitchToNonLineMode(true);
			}
		}

		public void ShowCurrentBreakpoint(SourceCode.Workflow.Authoring.Activity activity)
		{
			// Marks as current the breakpoint of the activity whose Guid matches and hides the
			// current marker on every other activity.
			foreach (ProcessActivityDesigner ad in _activityDesigners)
				if (ad.Activity.Guid.ToString("B") == activity.Guid.ToString("B"))
					ad.MainArea.ShowBreakpointAsCurrent();
				else
					ad.MainArea.HideBreakpointAsCurrent();
		}

		public void ShowCurrentBreakpoint(SourceCode.Workflow.Authoring.Event @event)
		{
			// Walks the events of every activity, so exactly the events with the matching Guid are
			// shown as current.
			foreach (ProcessActivityDesigner ad in _activityDesigners)
				foreach (ProcessEventDesigner ed in ad.MainArea.EventsArea.EventDesigners)
					if (ed.Event.Guid.ToString("B") == @event.Guid.ToString("B"))
						ed.ShowBreakpointAsCurrent();
					else
						ed.HideBreakpointAsCurrent();
		}

		public void ShowCurrentBreakpoint(SourceCode.Workflow.Authoring.Line line)
		{
			foreach (ProcessLineDesigner ld in _lineDesigners)
				if (ld.Line.Guid.ToString("B") == line.Guid.ToString("B"))
					ld.ShowBreakpointAsCurrent();
				else
					ld.HideBreakpointAsCurrent();
		}

		void ProcessDesigner_Copy(object sender, ViewCommandEventArgs args)
		{
			CopyPasteCommandEventArgs e = args as CopyPasteCommandEventArgs;

			// Copy runs only for the current view and when the designer is not read-only; the
			// indent is reset to 20 so the first paste after a copy is offset by 40.
			if (View.Guid.ToString("B") == View.Process.CurrentView.Guid.ToString("B"))
			if (!_isReadonly)
			{
				_copyActivityIndentSize = 20;

				// Only the persistable-object-list format of the drag data is put on the
				// clipboard.
				System.Windows.Clipboard.SetData(ClipBoardFormats.CF_PersistableObjectFormatList, 
					GetDragDropData(e.ViewCopyObject).GetData(ClipBoardFormats.CF_PersistableObjectFormatList));
			}
		}

		void ProcessDesigner_Paste(object sender, ViewCommandEventArgs args)
		{
			if (View.Guid.ToString("B") == View.Process.CurrentView.Guid.ToString("B"))
			if (!_isReadonly)
			{
				if (System.Windows.Clipboard.ContainsData(ClipBoardFormats.CF_PersistableObjectFormatList))
				{
					// Each paste adds 20 to the offset: the first paste after a copy uses 40, the
					// next 60, so repeated pastes are staggered instead of stacked.
					_copyActivityIndentSize += 20;
					_pastePoint = Mouse.GetPosition(this);

					// The clipboard data is cast to a stream list and dropped at the current mouse
					// position relative to this designer.
					DropPersistableObjectList(System.Windows.Clipboard.GetData(
						ClipBoardFormats.CF_PersistableObjectFormatList) as List<Stream>,
						Mouse.GetPosition(this), _copyActivityIndentSize);
				}
				else
					if (System.Windows.Clipboard.ContainsData(ClipBoardFormats.CF_ArtifactFormat))
				{
					string xml = System.Windows.Clipboard.GetData(
						ClipBoardFormats.CF_ArtifactFormat).ToString();
					_copyActivityIndentSize += 20;
					_pastePoint = Mouse.GetPosition(this);
				}
			}
		}

		private void icgs_ComponentRemoving(object sender, ComponentEventArgs e)
		{
			try
			{
				// Everything is deselected before the designer is removed; it is then unbound,
				// dropped from the designer list and its canvas container, and its layout data is
				// removed from the view.
				DeselectAll();
				if (e.Component is SourceCode.Workflow.Authoring.Activity)
				{
					ProcessActivityDesigner activityDesigner = GetProcessActivityDesigner(e.Component as SourceCode.Workflow.Authoring.Activity);

					DeselectObject(activityDesigner);

					activityDesigner.FullyUnbind();
					_activityDesigners.Remove(activityDesigner);
					_activitiesContainer.Children.Remove(activityDesigner);
					ProcessView.RemoveLayoutData(e.Component as SourceCode.Workflow.Authoring.Activity);
				}
				else
				{
					if (e.Component is SourceCode.Workflow.Authoring.Line)
					{
						ProcessLineDesigner lineDesigner = GetProcessLineDesigner(e.Component as SourceCode.Workflow.Authoring.Line);

						lineDesigner.FullyUnbind();
						_lineDesigners.Remove(lineDesigner);
						_linesContainer.Children.Remove(lineDesigner);
						ProcessView.RemoveLayoutData(e.Component as SourceCode.Workflow.Authoring.Line);
					}
				}
			}
			catch(Exception ex)
			{
				// Errors during removal are shown to the user instead of being rethrown to the
				// component service.
				Utilities.DisplayError(ex);
			}
		}

		internal void NotifyOfNewObjectAdded(object o)
		{
			// Only K2Object instances are recorded, and only while the wizard-added list exists;
			// other objects and nulls are ignored.
			if (o != null)
				if (o is K2Object)
					if (_wizardAddedObjects != null)
						_wizardAddedObjects.Add(o as K2Object);
		}
		#endregion
	}
}
