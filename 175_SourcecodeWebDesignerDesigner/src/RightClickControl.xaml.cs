/*
 * Implements a context menu whose buttons record a result, usually act on the current process
 * through its tool service, and then raise Closed so the host can dismiss the menu and read Result
 * or CopyMoveResult. The constructor builds each button's icon and text, then sets visibility,
 * enabled state and opacity from the tool service's Can* flags. The host can then call one Set...
 * method to reshape the menu for a particular context: a copy/move choice, delete/edit, data
 * fields, a context browser item, a category tree node or a process list item. These setters store
 * target objects in fields that the matching click handlers later use, so the setter must run
 * before those buttons are clicked. Cut, delete, save, add data field and add category open a
 * message or popup and finish their work in one-shot handlers that unsubscribe themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.Category;
using System.Xml.Linq;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class RightClickControl : UserControl, IDisposable
    {
        /// <summary>
        /// Starts as None in the constructor. It stays None if the menu closes without a click, and
        /// also when Delete acts on a context browser item, because that path never assigns it.
        /// </summary>
        private RightClickMenuResults _result;
        /// <summary>
        /// Set by SetCopyMoveOnly. It switches Copy from calling the tool service to only recording
        /// the choice in _copyMoveResult.
        /// </summary>
        private bool _isCopyMove;
        /// <summary>
        /// Set by SetDeleteEditOnly. Delete_Click then records the result without its own
        /// confirmation prompt and leaves the deletion to the host.
        /// </summary>
        private bool _isDeleteEdit;
        /// <summary>
        /// Only assigned when _isCopyMove is true. Until Copy or Move is clicked it holds the
        /// enum's default value.
        /// </summary>
        private CopyMoveResults _copyMoveResult;
        /// <summary>
        /// Line to be split by the pasted activity, supplied through InsertActivityOnPaste. When
        /// null, Paste is a plain paste.
        /// </summary>
        private Line _insertActivityOnPaste;

        /// <summary>
        /// Stored by SetDataFieldsMenu or SetDeleteableContextBrowserMenu. Delete_Click takes the
        /// context-browser path only when this and _contextBrowserItem are both set, and the
        /// add-data-field handler clears it once its popup is finished.
        /// </summary>
        private ContextBrowser _contextBrowser;
        private ContextRuleGroupItemControl _contextBrowserItem;

        /// <summary>
        /// Stored by SetAddCategoryMenu. AddCategory_Click parses its Data as an int parent id and
        /// adds the new category under it, so it must be set before AddCategory can be clicked.
        /// </summary>
        private TreeviewItemControl _categoryTreeViewItemControl;

        /// <summary>
        /// Stored by SetProcessListMenu. UnlockProcess_Click uses its ID and reloads its list.
        /// </summary>
        private ProcessListItemControl _processListItem;

        /// <summary>
        /// Raised by each click handler that has a body, after null-checking for subscribers, so
        /// the host can close the menu and read the results.
        /// </summary>
        public event EventHandler Closed;

        public RightClickControl()
        {
            _result = RightClickMenuResults.None;
            InitializeComponent();
            this.Copy.Content = new IconTextContentControl(new RightClickIcons.CopyIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Copy);
            this.Cut.Content = new IconTextContentControl(new RightClickIcons.CutIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Cut);
            this.Delete.Content = new IconTextContentControl(new RightClickIcons.DeleteIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Delete);
            this.Paste.Content = new IconTextContentControl(new RightClickIcons.PasteIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Paste);
            this.Save.Content = new IconTextContentControl(new RightClickIcons.SaveIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Save);
            this.Move.Content = new IconTextContentControl(new RightClickIcons.CopyIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Move);
            this.Edit.Content = new IconTextContentControl(new RightClickIcons.CopyIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_Edit);
            this.AddCategory.Content = new IconTextContentControl(new RightClickIcons.AddCategory(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_AddCategory);
            this.Edit.Visibility = Visibility.Collapsed;

            this.UnlockProcess.Content = new IconTextContentControl(new ActivityPopupIcons.CredentialsIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_UnlockProcess);

            this.AddDataField.Content = new IconTextContentControl(new RightClickIcons.AddDataFieldIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_AddDataField);
            this.AddDataField.Visibility = Visibility.Collapsed;
            this.EditDataField.Content = new IconTextContentControl(new RightClickIcons.CopyIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_EditDataField);
            this.EditDataField.Visibility = Visibility.Collapsed;
            this.DeleteDataField.Content = new IconTextContentControl(new RightClickIcons.CopyIcon(), Sourcecode.WebDesigner.Designer.Resources.RightClickMenu_DeleteDataField);
            this.DeleteDataField.Visibility = Visibility.Collapsed;

            // Copy, Delete, Cut and Save are hidden outright when the tool service reports them
            // unavailable. Paste's visibility is not changed here; only its enabled state and
            // opacity follow CanPaste.
            this.Copy.Visibility = MainApplication.MainApplicationControl.Process.ToolService.CanCopy ? Visibility.Visible : Visibility.Collapsed;
            this.Delete.Visibility = MainApplication.MainApplicationControl.Process.ToolService.CanDelete ? Visibility.Visible : Visibility.Collapsed;
            this.Cut.Visibility = MainApplication.MainApplicationControl.Process.ToolService.CanCut ? Visibility.Visible : Visibility.Collapsed;
            this.Save.Visibility = MainApplication.MainApplicationControl.Process.ToolService.CanSave ? Visibility.Visible : Visibility.Collapsed;

            this.Copy.IsEnabled = MainApplication.MainApplicationControl.Process.ToolService.CanCopy;
            this.Paste.IsEnabled = MainApplication.MainApplicationControl.Process.ToolService.CanPaste;
            this.Delete.IsEnabled = MainApplication.MainApplicationControl.Process.ToolService.CanDelete;
            this.Cut.IsEnabled = MainApplication.MainApplicationControl.Process.ToolService.CanCut;
            this.Save.IsEnabled = MainApplication.MainApplicationControl.Process.ToolService.CanSave;

            // These lines must run after IsEnabled is assigned because they copy it: an enabled
            // item gets opacity 1, and a disabled item gets 0.4 so it looks dimmed.
            this.Copy.Opacity = this.Copy.IsEnabled ? 1 : 0.4;
            this.Paste.Opacity = this.Paste.IsEnabled ? 1 : 0.4;
            this.Cut.Opacity = this.Cut.IsEnabled ? 1 : 0.4;
            this.Delete.Opacity = this.Delete.IsEnabled ? 1 : 0.4;
            this.Save.Opacity = this.Save.IsEnabled ? 1 : 0.4;
        }

        public RightClickMenuResults Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Keeps Copy as the constructor left it, hides the other actions and shows Move in bold.
        /// From then on Copy and Move only record the choice in CopyMoveResult, which the host
        /// reads after Closed.
        /// </summary>
        internal void SetCopyMoveOnly()
        {
            _isCopyMove = true;
            Cut.Visibility = Visibility.Collapsed;
            Delete.Visibility = Visibility.Collapsed;
            Paste.Visibility = Visibility.Collapsed;
            Save.Visibility = Visibility.Collapsed;
            Move.Visibility = Visibility.Visible;//copymove operation

            (Move.Content as IconTextContentControl).BoldText();
        }

        /// <summary>
        /// Shows only Delete and Edit. Delete is forced enabled whatever CanDelete said, while Edit
        /// is enabled only when allowEdit is true.
        /// </summary>
        internal void SetDeleteEditOnly(bool allowEdit)
        {
            _isDeleteEdit = true;
            Copy.Visibility = Visibility.Collapsed;
            Cut.Visibility = Visibility.Collapsed;
            Delete.Visibility = Visibility.Visible;
            Paste.Visibility = Visibility.Collapsed;
            Save.Visibility = Visibility.Collapsed;
            Move.Visibility = Visibility.Collapsed;
            Edit.Visibility = Visibility.Visible;
            Delete.IsEnabled = true;
            Delete.Opacity = Edit.IsEnabled ? 1 : 0.4;
            Edit.IsEnabled = allowEdit;
            Edit.Opacity = Edit.IsEnabled ? 1 : 0.4;
        }

        public CopyMoveResults CopyMoveResult
        {
            get { return _copyMoveResult; }
        }

        /// <summary>
        /// Result is Copy in both modes. In normal mode the selection is copied through the tool
        /// service; in copy/move mode the choice is only recorded for the host.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            _result = RightClickMenuResults.Copy;
            if (!_isCopyMove)
            {
                MainApplication.MainApplicationControl.Process.ToolService.OnCopy();
            }
            else
            {
                _copyMoveResult = CopyMoveResults.Copy;
            }

            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Move becomes visible only through SetCopyMoveOnly, so _isCopyMove is normally true here.
        /// Result is set to Move either way.
        /// </summary>
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            _result = RightClickMenuResults.Move;
            if (_isCopyMove)
            {
                _copyMoveResult = CopyMoveResults.Move;
            }

            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Result becomes Cut immediately, but the cut itself runs only when the user answers yes.
        /// The menu raises Closed without waiting for the answer.
        /// </summary>
        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            _result = RightClickMenuResults.Cut;

            var mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_AreYouSureYouWantToCut, true);
            EventHandler yes = null;
            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe. It then disposes the message control, so one confirmation triggers at
            // most one cut.
            yes = (a, b) =>
            {
                MainApplication.MainApplicationControl.Process.ToolService.OnCut();
                mc.YesClicked -= yes;
                yes = null;
                mc.Dispose();
                mc = null;
            };
            mc.YesClicked += yes;

            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Called by the host before the menu is used. Paste_Click then detaches this line from its
        /// target, pastes, and reconnects the flow through the pasted activity.
        /// </summary>
        internal void InsertActivityOnPaste(Line line)
        {
            _insertActivityOnPaste = line;
        }

        /// <summary>
        /// With no line set, this pastes the clipboard text and refreshes. With a line set, the
        /// line is cut loose from its target first and selected alone so the paste attaches to it.
        /// Afterwards a new line links the line's new target to the remembered original target, and
        /// activity levels are recalculated.
        /// </summary>
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            Activity activity = null;
            //If the option to insert activity is chosen then we need to move the line to a new
            //activity while pasting
            if (_insertActivityOnPaste != null)
            {
                // Remember the original target, drop the line from that activity's incoming lines,
                // and clear To so the line is left open for the paste.
                activity = _insertActivityOnPaste.To;
                activity.FromLines.Remove(_insertActivityOnPaste);
                _insertActivityOnPaste.To = null;

                // Pushes the original target one level down to make room for the activity inserted
                // above it. The loop after the paste corrects any level this leaves inconsistent.
                activity.Level = activity.Level + 1;

                // The code after the paste reads _insertActivityOnPaste.To as the pasted activity,
                // so it relies on OnPaste having connected the selected line to it.
                MainApplication.MainApplicationControl.Process.SelectionService.Clear();
                MainApplication.MainApplicationControl.Process.SelectionService.Add(_insertActivityOnPaste);
            }

            _result = RightClickMenuResults.Paste;
            // The clipboard content is passed to the tool service as text.
            MainApplication.MainApplicationControl.Process.ToolService.OnPaste(Page.MainPage.Clipboard.GetText());

            //After the paste has been done, create a new line to join the activites together
            if (_insertActivityOnPaste != null)
            {
                // Links the pasted activity to the original target. The new activity's actions and
                // the new line's display name, action and first rule's selected action all get the
                // unknown placeholder for the user to fill in.
                Line line = new Line(_insertActivityOnPaste.To, activity);
                _insertActivityOnPaste.To.Actions = Sourcecode.WebDesigner.Designer.Resources.InsertActivity_UnknownActionAndOutcome;
                line.DisplayName = Sourcecode.WebDesigner.Designer.Resources.InsertActivity_UnknownActionAndOutcome;
                line.Action = Sourcecode.WebDesigner.Designer.Resources.InsertActivity_UnknownActionAndOutcome;
                ((ActionRule)line.Rules[0]).SelectedAction = Sourcecode.WebDesigner.Designer.Resources.InsertActivity_UnknownActionAndOutcome;
                // The Contains checks register the new line at most once in the target's incoming
                // list, the source's outgoing list and the process line list, even if the Line
                // constructor or earlier code already added it.
                if (!activity.FromLines.Contains(line))
                {
                    activity.FromLines.Add(line);
                }
                if (!_insertActivityOnPaste.To.Lines.Contains(line))
                {
                    _insertActivityOnPaste.To.Lines.Add(line);
                }
                if (!MainApplication.MainApplicationControl.Process.Lines.Contains(line))
                {
                    MainApplication.MainApplicationControl.Process.Lines.Add(line);
                }
                //The levels have to be rationalised now
                var rationalised = false;
                // Lowers one activity's level by one per pass and restarts the scan, so levels
                // settle only when every non-start activity with incoming lines has at least one
                // from the level directly above it. An activity with no source above it moves to
                // just below its shallowest source instead. Each pass changes a single level.
                while (!rationalised)
                {
                    // Example: start at 0 and A at 1, with A feeding B at 3. B has no source at 2
                    // but does have one below 2, so B moves to 2 and the scan restarts; on the
                    // next pass A at 1 satisfies B. Another case: B at 1 whose only source is at 2
                    // has none below 0, so B jumps to 2 + 1 = 3.
                    rationalised = true;
                    // The start activity is skipped so it stays the fixed root. Activities without
                    // incoming lines keep their level. The break after a change restarts the scan
                    // from the first activity, since moving one activity can break the rule for
                    // the activities it feeds.
                    foreach (var a in MainApplication.MainApplicationControl.Process.Activities)
                    {
                        if (a != MainApplication.MainApplicationControl.Process.StartActivity)
                        {
                            var foundLevel = false;
                            foreach (var fl in a.FromLines)
                            {
                                if (fl.From.Level == a.Level - 1)
                                {
                                    foundLevel = true;
                                    break;
                                }
                            }
                            if (!foundLevel && a.FromLines.Any())
                            {
                                a.Level = a.FromLines.Any(fl => fl.From.Level < a.Level - 1) ? a.Level - 1 : a.FromLines.Min(fl => fl.From.Level) + 1;
                                rationalised = false;
                                break;
                            }
                        }
                    }
                }
            }

            // Redraws the designer after either kind of paste so the changed model and levels are
            // shown.
            MainApplication.MainApplicationControl.Designer.Refresh();

            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// For a context browser item, deletion is delegated to the item's DoDelete and Result is
        /// not set. Otherwise Result becomes Delete. In normal mode a yes answer deletes through
        /// the tool service and refreshes; in delete/edit mode the click is only recorded.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (_contextBrowser != null && _contextBrowserItem != null)
            {
                _contextBrowserItem.DoDelete();
            }
            else
            {
                _result = RightClickMenuResults.Delete;
                if (!_isDeleteEdit)//if true this already has message prompt
                {
                    var mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_AreYouSureYouWantToDelete, true);
                    EventHandler yes = null;
                    yes = (a, b) =>
                    {
                        MainApplication.MainApplicationControl.Process.ToolService.OnDelete();
                        MainApplication.MainApplicationControl.Designer.Refresh();
                        mc.YesClicked -= yes;
                        yes = null;
                        mc.Dispose();
                        mc = null;
                    };
                    mc.YesClicked += yes;
                }
            }

            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Result becomes SaveTemplate first. If clearing the clipboard fails, the method returns
        /// without raising Closed. Otherwise the process XML is loaded into a save-template popup,
        /// and the menu closes whether that succeeds or throws.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            _result = RightClickMenuResults.SaveTemplate;
            if (!Page.MainPage.Clipboard.SetText(String.Empty))
            {
                //Silverlight works with std clipboard data format
                return;
            }
            try
            {
                var xml = (MainApplication.MainApplicationControl.Process.ToolService as ProcessToolsService).GetProcessFromClipboard();
                var popContainer = new SaveProcessTemplateControl();
                popContainer.SetProcessXml(xml);
                var popup = Page.MainPage.ShowPopup(popContainer, null, true);
                EventHandler closedDel = null;
                // Runs when the template control closes: it hides the popup and unsubscribes
                // itself so the handler fires once.
                closedDel = (a, b) =>
                {
                    popContainer.Dispose();
                    popup.IsOpen = false;
                    popContainer.Closed -= closedDel;
                    closedDel = null;
                    popContainer.Dispose();
                    popContainer = null;
                    popup = null;
                };
                popContainer.Closed += closedDel;

                if (Closed != null)
                {
                    Closed(this, new EventArgs());
                }
            }
            catch(Exception ex)
            {
                // Closed is raised before the error message is shown, so the menu is dismissed in
                // the failure case too.
                if (Closed != null)
                {
                    Closed(this, new EventArgs());
                }
                Page.MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Only records Edit. Whatever editing happens is left to the host after Closed.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            _result = RightClickMenuResults.Edit;
            
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Stores the browser for AddDataField_Click and shows only AddDataField. EditDataField and
        /// DeleteDataField are enabled and dimmed according to allowDataFieldEdit, but their
        /// visibility is not changed here.
        /// </summary>
        internal void SetDataFieldsMenu(ContextBrowser contextBrowser, bool allowDataFieldEdit)
        {
            _contextBrowser = contextBrowser;

            Width = 130;
            Copy.Visibility = Visibility.Collapsed;
            Cut.Visibility = Visibility.Collapsed;
            Delete.Visibility = Visibility.Collapsed;
            Paste.Visibility = Visibility.Collapsed;
            Save.Visibility = Visibility.Collapsed;
            Move.Visibility = Visibility.Collapsed;
            Edit.Visibility = Visibility.Collapsed;
            AddDataField.Visibility = Visibility.Visible;

            EditDataField.IsEnabled = DeleteDataField.IsEnabled = allowDataFieldEdit;
            EditDataField.Opacity = DeleteDataField.Opacity = EditDataField.IsEnabled ? 1 : 0.4;
        }

        /// <summary>
        /// Closes the menu first, then opens a one-page wizard popup for a new data field. The
        /// outcome is handled when the wizard closes.
        /// </summary>
        private void AddDataField_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }

            var dataFieldPopup = new DataFieldControl();
            var popContainer = new WizardContainer();
            popContainer.AddPage(dataFieldPopup);
            var popup = Page.MainPage.ShowPopup(popContainer, null, true);
            var dragPanel = Page.MainPage.GetPopupDragPanel(popup);
            popContainer.SetDragPanel(dragPanel);

            EventHandler closedDel = null;
            // On finish with a complete page, the name is checked case-insensitively against the
            // browser's added data fields. For example, "Total" matches an existing "total", so a
            // message is shown and the handler stays subscribed. A new name is added to the
            // process and to the browser's temporary list, then the popup is torn down. If
            // finished with an incomplete page, nothing is cleaned up.
            closedDel = (a, b) =>
                {
                    if (popContainer.Finished)
                    {
                        if (dataFieldPopup.IsComplete(true))
                        {
                            var dataFieldName = dataFieldPopup.NameText.Text;
                            var exists = false;
                            foreach (var dataField in _contextBrowser.AddedDataFields)
                            {
                                if (dataFieldName.ToLower() == dataField.Name.ToLower())
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            
                            if (!exists)
                            {
                                MainApplication.MainApplicationControl.Process.DataFields.Add(dataFieldPopup.GetDataFieldListItem().DataField);
                                _contextBrowser.AddTempDataField(dataFieldPopup.GetDataFieldListItem().DataField);

                                dataFieldPopup.Dispose();
                                dataFieldPopup = null;
                                popContainer.Dispose();
                                popup.IsOpen = false;
                                popup.Child = null;
                                popContainer.Closed -= closedDel;
                                closedDel = null;
                                popContainer = null;
                                popup = null;
                                // Releases the browser only after the popup is done. A later
                                // Delete_Click on this instance will therefore not take the
                                // context-browser path.
                                _contextBrowser = null;
                            }
                            else
                            {
                                Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.DataField_ExistingDataFieldName, dataFieldName), false);
                            }
                        }
                    }
                    else
                    {
                        dataFieldPopup.Dispose();
                        dataFieldPopup = null;
                        popContainer.Dispose();
                        popup.IsOpen = false;
                        popup.Child = null;
                        popContainer.Closed -= closedDel;
                        closedDel = null;
                        popContainer = null;
                        popup = null;
                        _contextBrowser = null;
                    }
                    
                };
            popContainer.Closed += closedDel;
        }

        private void EditDataField_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DeleteDataField_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the menu, then opens a wizard whose add-category page gets the parent id from the
        /// tree node's Data. int.Parse throws if that value is not an integer string.
        /// </summary>
        private void AddCategory_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }

            var addCategory = new Sourcecode.WebDesigner.Designer.Category.AddCategoryControl(int.Parse(_categoryTreeViewItemControl.Data.ToString()));
            var popContainer = new WizardContainer();
            popContainer.AddPage(addCategory);
            var popup = Page.MainPage.ShowPopup(popContainer, null, true);
            var dragPanel = Page.MainPage.GetPopupDragPanel(popup);

            EventHandler closedDel = null;
            closedDel = (a, b) =>
            {
                if (popContainer.Finished)
                {
                    if (addCategory.IsComplete(true))
                    {
                        // Adds the new category under the node with open and closed folder icons,
                        // and shows its description as the heading's tooltip.
                        var item = _categoryTreeViewItemControl.AddItem(addCategory.NameText.Text, addCategory.CategoryId, "FolderOpen16flat.png", "FolderClosed16flat.png");
                        ToolTipService.SetToolTip(item.GroupHeading, addCategory.CategoryDescription);

                        //Order items
                        var list = new List<TreeviewItemControl>();
                        // The children are copied out first because the stack is cleared before
                        // being refilled in Heading order. For example, headings C, A, B come back
                        // as A, B, C, so the new item lands in its sorted place.
                        for (int i = 0; i < _categoryTreeViewItemControl.ItemsStack.Children.Count; i++)
                        {
                            list.Add((_categoryTreeViewItemControl.ItemsStack.Children[i] as TreeviewItemControl));
                        }
                        _categoryTreeViewItemControl.ItemsStack.Children.Clear();
                        foreach (var x in list.OrderBy(x => x.Heading))
                        {
                            _categoryTreeViewItemControl.ItemsStack.Children.Add(x);
                        }
                        // Expands every ancestor so the new item is visible, then selects it.
                        item.ExpandAllParentItems();
                        item.Select();
                    }
                }
                // Unlike the data-field handler, this teardown runs whether the wizard was
                // finished or cancelled.
                popContainer.Dispose();
                popup.IsOpen = false;
                popup.Child = null;
                popContainer.Closed -= closedDel;
                closedDel = null;
                popContainer = null;
                popup = null;
            };
            popContainer.Closed += closedDel;
        }

        /// <summary>
        /// Stores the browser and item for Delete_Click's delegating path and shows only Delete,
        /// forced enabled.
        /// </summary>
        internal void SetDeleteableContextBrowserMenu(ContextBrowser contextBrowser, ContextRuleGroupItemControl contextBrowserItem)
        {
            _contextBrowser = contextBrowser;
            _contextBrowserItem = contextBrowserItem;

            Width = 130;
            Copy.Visibility = Visibility.Collapsed;
            Cut.Visibility = Visibility.Collapsed;
            Delete.Visibility = Visibility.Visible;
            Paste.Visibility = Visibility.Collapsed;
            Save.Visibility = Visibility.Collapsed;
            Move.Visibility = Visibility.Collapsed;
            Edit.Visibility = Visibility.Collapsed;

            Delete.IsEnabled = true;
            Delete.Opacity = Delete.IsEnabled ? 1 : 0.4;
        }

        /// <summary>
        /// Stores the tree node AddCategory_Click needs and shows only AddCategory, in a wider
        /// menu.
        /// </summary>
        internal void SetAddCategoryMenu(TreeviewItemControl treeViewItemControl)
        {
            _categoryTreeViewItemControl = treeViewItemControl;

            Width = 150;
            Copy.Visibility = Visibility.Collapsed;
            Cut.Visibility = Visibility.Collapsed;
            Delete.Visibility = Visibility.Collapsed;
            Paste.Visibility = Visibility.Collapsed;
            Save.Visibility = Visibility.Collapsed;
            Move.Visibility = Visibility.Collapsed;
            Edit.Visibility = Visibility.Collapsed;
            AddCategory.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows only UnlockProcess and also hides the data-field items. UnlockProcess is disabled
        /// and dimmed when the item reports AllowUnlock as false.
        /// </summary>
        internal void SetProcessListMenu(ProcessListItemControl processListItem)
        {
            _processListItem = processListItem;

            Width = 130;
            Copy.Visibility = Visibility.Collapsed;
            Cut.Visibility = Visibility.Collapsed;
            Delete.Visibility = Visibility.Collapsed;
            Paste.Visibility = Visibility.Collapsed;
            Save.Visibility = Visibility.Collapsed;
            Move.Visibility = Visibility.Collapsed;
            Edit.Visibility = Visibility.Collapsed;
            AddDataField.Visibility = Visibility.Collapsed;
            EditDataField.Visibility = Visibility.Collapsed;
            DeleteDataField.Visibility = Visibility.Collapsed;

            UnlockProcess.Visibility = Visibility.Visible;
            if (!_processListItem.AllowUnlock)
            {
                UnlockProcess.IsEnabled = false;
                UnlockProcess.Opacity = 0.4;
            }
        }

        /// <summary>
        /// Closes the menu, unlocks the process by its ID through the main application control,
        /// then reloads the process list so the new lock state is shown.
        /// </summary>
        private void UnlockProcess_Click(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }

            MainApplication.MainApplicationControl.UnlockProcess(_processListItem.ID);
            _processListItem.ReloadProcessesList();
        }
    }
}
