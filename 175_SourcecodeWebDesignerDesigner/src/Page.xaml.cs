/*
 * Hosts the designer inside the browser and routes browser context menus, keystrokes,
 * drag-and-drop and message boxes either to the topmost popup or to the one hosted content control
 * kept in _content. Popups are shown through ShowPopup and tracked in _popups as a stack whose
 * last entry is the top; "Modal" and "NonModal" tags on each popup decide which one receives
 * input, which closes when another opens, and where cascaded dialogs are placed. A drag is armed
 * by PrepareForDragDrop, begins in UserControl_MouseMove once the mouse moves more than 5 pixels,
 * and ends in FinishDragDrop. Static helpers read and write isolated storage files, parse error
 * XML and build the SOAP client for the designer service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using System.Text;
using System.ServiceModel;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class Page : UserControl
    {
        #region Popups

        /// <summary>
        /// Set by the constructor to the one instance, so other code and the static helpers can
        /// reach popups, messages and drag-and-drop without holding a reference.
        /// </summary>
        public static Page MainPage;

        /// <summary>
        /// Stack of open popups in the order they were shown; the last entry is the top one, which
        /// gets keyboard, context menu and drag-over calls. ShowPopup adds an entry and the popup's
        /// Closed handler removes it.
        /// </summary>
        public List<Popup> _popups = new List<Popup>();
        /// <summary>
        /// Read from the host page's hidden "IsUserSearch" field; when true the page hosts the user
        /// search control instead of the main application and does not forward context menus to the
        /// content.
        /// </summary>
        private bool _isUserSearch = false;
        /// <summary>
        /// The hosted control that receives keys, context menus and drag-over calls when no popup
        /// claims them; it stays null in guide mode, so those calls go nowhere.
        /// </summary>
        object _content;


        public delegate void OnDragDropCompleted(MouseEventArgs e);
        public delegate void OnDragDropStarted(MouseEventArgs e);
                
        /// <summary>
        /// Maps each popup to the panel that can be used to drag it; filled by EnableWindowDrag and
        /// cleared by DisableWindowDrag.
        /// </summary>
        private Dictionary<Popup, FrameworkElement> _dragablePopups = new Dictionary<Popup, FrameworkElement>();
        /// <summary>
        /// Maps a drag handle panel to the element whose margin is moved while it is dragged;
        /// PopupWindowDrag_MouseMove looks the sender up here.
        /// </summary>
        private Dictionary<FrameworkElement, FrameworkElement> _dragableWindow = new Dictionary<FrameworkElement, FrameworkElement>();


        /// <summary>
        /// Chooses one of three modes from hidden fields on the host page: guide video, user
        /// search, or the full main application. It also hooks the browser context menu so it can
        /// be routed to popups or content.
        /// </summary>
        public Page()
        {
            InitializeComponent();

            // Initialize clipboard resources to prepare for proper
            // Ctrl+C and Ctrl+V operations
            _clipboard = new Clipboard();

            // MainPage must be assigned before the mode branches below, because the user search
            // branch reads MainPage.IsUserSearch.
            _content = null;
            MainPage = this;
            // The browser's own context menu is cancelled in OnContextMenu and replaced by the
            // designer's menu logic.
            HtmlPage.Document.AttachEvent("oncontextmenu", new EventHandler<HtmlEventArgs>(OnContextMenu));
            // For browsers other than Internet Explorer, right clicks on LayoutRoot are also
            // marked handled.
            if (HtmlPage.BrowserInformation.ProductName != "MSIE")
            {
                LayoutRoot.MouseRightButtonDown += (s, e) =>
                {
                    // This is to suppress the context menu when the right mouse
                    // button is clicked anywhere on the Silverlight control
                    e.Handled = true;
                };
            }

            bool isGuideApplication = false;
            
            // The hidden fields are optional; a missing field leaves the default false. bool.Parse
            // accepts only "true" or "false" in any case and throws on any other value.
            if (HtmlPage.Document.GetElementById("IsGuideApplication") != null)
            {
                isGuideApplication = bool.Parse(HtmlPage.Document.GetElementById("IsGuideApplication").GetAttribute("value"));
            }
            if (HtmlPage.Document.GetElementById("IsUserSearch") != null)
            {
                _isUserSearch = bool.Parse(HtmlPage.Document.GetElementById("IsUserSearch").GetAttribute("value"));
            
            }

            // Guide mode shows only the video player; no key handlers are attached and _content
            // stays null.
            if (isGuideApplication)
            {    
                GuideVideoContainer control = new GuideVideoContainer(MainApplication.MainApplicationControl.VideoURL);
                LayoutRoot.Children.Add(control);
            }
            else
            {

                // Minimum sizes apply only to the main application; the user search control may be
                // smaller.
                if (!_isUserSearch)
                {
                    Page.MainPage.MinHeight = 350;
                    Page.MainPage.MinWidth = 780;
                }


                if (!_isUserSearch)
                {
                    MainApplication mainapp = new MainApplication();
                    LayoutRoot.Children.Add(mainapp);
                    _content = mainapp;
                }
                else
                {

                    ActivityWhoControl control = new ActivityWhoControl(MainPage.IsUserSearch);
                    _content = control;
                    this.LayoutRoot.Children.Add(control);
                    control.Show();
                }
                // Keyboard handlers are attached for both non-guide modes; they forward to popups
                // or to _content.
                this.KeyDown += new KeyEventHandler(Page_KeyDown);
                this.KeyUp += new KeyEventHandler(Page_KeyUp);
            }
        }


        private void OnResize(object sender, HtmlEventArgs e)
        {
        }

        /// <summary>
        /// Cancels the browser menu, then offers a context menu request at the click point first to
        /// the top popup and then to the hosted content.
        /// </summary>
        private void OnContextMenu(object sender, HtmlEventArgs e)
        {
            e.PreventDefault();

            Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs args = new Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs(new Point(e.ClientX, e.ClientY));
            if (!args.Handled)
            {
                // Only the top popup is asked. Its panel children that implement IContextMenu are
                // tried in order, and the first one that sets Handled stops the search.
                if (_popups.Count > 0)
                {
                    if (_popups[_popups.Count - 1].Child is Panel)
                    {
                        foreach (object obj in (_popups[_popups.Count - 1].Child as Panel).Children)
                        {
                            if (obj is Sourcecode.WebDesigner.Designer.MVC.IContextMenu)
                            {
                                (obj as Sourcecode.WebDesigner.Designer.MVC.IContextMenu).OnContextMenu(args);
                                if (args.Handled)
                                {
                                    return;
                                }
                            }
                        }

                        // A panel-based popup on top swallows the request even if none of its
                        // children took it, so the content beneath never opens a menu over a
                        // dialog.
                        args.Handled = true;
                    }
                }
            }

            // The content gets the request only when no popup took it and the page is not in user
            // search mode.
            if (!args.Handled && !_isUserSearch && _content is Sourcecode.WebDesigner.Designer.MVC.IContent)
            {
                (_content as Sourcecode.WebDesigner.Designer.MVC.IContent).OnContextMenu(args);
            }
        }
        #endregion

        #region context menues


        public bool IsUserSearch
        {
            get { return _isUserSearch; }
        }

        
        #endregion

        /// <summary>
        /// Key-up events are dropped entirely while any popup is open, so the content never sees
        /// releases that belong to a dialog.
        /// </summary>
        private void Page_KeyUp(object sender, KeyEventArgs e)
        {
            // Any keystroke if a Popup is displayed goes to the Popup instead of
            // the underlying Workspace
            if (this._popups.Count > 0)
            {
                return;
            }
            if (_content is Sourcecode.WebDesigner.Designer.MVC.IContent)
            {
                (_content as Sourcecode.WebDesigner.Designer.MVC.IContent).OnKeyUp(e);
            }
        }

        /// <summary>
        /// Key-down events go to every IKeyboardReceiver child of the top popup and then also to
        /// the content; unlike key-up, an open popup does not block the content here.
        /// </summary>
        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            if (_popups.Count > 0)
            {
                Popup p = _popups[_popups.Count - 1];
                if (p.Child is Panel)
                {
                    foreach (object obj in (p.Child as Panel).Children)
                    {
                        if (obj is Sourcecode.WebDesigner.Designer.MVC.IKeyboardReceiver)
                        {
                            (obj as Sourcecode.WebDesigner.Designer.MVC.IKeyboardReceiver).OnKeyDown(e.Key);
                        }
                    }
                }
            }
            if (_content is Sourcecode.WebDesigner.Designer.MVC.IContent)
            {
                (_content as Sourcecode.WebDesigner.Designer.MVC.IContent).OnKeyDown(e);
            }
        }

        /// <summary>
        /// Gets the error message out of the specified document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static string GetErrorMessage(XDocument doc)
        {
            // For an "error" root the message is taken from its single "mes" attribute; Single
            // throws if that attribute is missing. Any other root, including "Error", returns the
            // root's combined text, e.g. <Error>Timeout</Error> gives "Timeout".
            if (doc.Root.Name == "error")
            {
                return doc.Root.Attributes().Single(tmp => tmp.Name == "mes").Value;
            }
            return doc.Root.Value;
        }

        /// <summary>
        /// Parses a designer error document, one whose root is "error" or "Error". Text that is
        /// not XML, or has another root, gives null.
        /// </summary>
        internal static XDocument ParseErrorXml(string text)
        {
            // Malformed XML is caught and treated as "not an error document", so callers can pass
            // any server reply and test the result for null.
            XDocument doc = null;
            try { doc = XDocument.Parse(text); }
            catch (System.Xml.XmlException) { }
            return doc != null && (doc.Root.Name == "error" || doc.Root.Name == "Error") ? doc : null;
        }

        /// <summary>
        /// Backslashes become underscores to keep the name flat, then the file with that exact name
        /// is deleted along with every file whose name starts with it. For example, "a\b" removes
        /// "a_b" and also "a_b.cache". Isolated storage failures are ignored.
        /// </summary>
        internal static void DeleteIsolatedStorageFile(string file)
        {
            try
            {
                file = file.Replace('\\', '_');
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                if (isf.FileExists(file))
                    isf.DeleteFile(file);
                foreach (string f in isf.GetFileNames(file + "*"))
                    isf.DeleteFile(f);
            }
            catch (IsolatedStorageException)
            {
            }
        }

        internal static string LoadIsolatedStorageFile(string file)
        {
            try
            {
                // Backslash, colon and pipe all map to underscore, matching
                // SaveIsolatedStorageFile so the same key finds the same file. For example,
                // "C:\x|y" becomes "C__x_y".
                file = file.Replace("\\", "_").Replace(":", "_").Replace("|", "_");

                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                if (isf.FileExists(file))
                {
                    IsolatedStorageFileStream isfsRead = isf.OpenFile(file, System.IO.FileMode.Open);
                    // The whole file is read into one buffer sized to the stream length and
                    // decoded as UTF-8.
                    byte[] buffer = new byte[isfsRead.Length];
                    isfsRead.Read(buffer, 0, (int)isfsRead.Length);
                    isfsRead.Close();
                    string read = UTF8Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                    return read;
                }
                else
                    return "";
            }
            catch (IsolatedStorageException)
            {
                return string.Empty;
            }                
        }

        internal static void SaveIsolatedStorageFile(string file, string data)
        {
            try
            {
                // Uses the same name mapping as LoadIsolatedStorageFile so the two calls
                // round-trip.
                file = file.Replace("\\", "_").Replace(":", "_").Replace("|", "_");

                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // Any existing file is deleted first so the new content fully replaces the old.
                // The text is then written as UTF-8, and storage failures are ignored.
                if (isf.FileExists(file))
                    isf.DeleteFile(file);

                IsolatedStorageFileStream isfsWrite = isf.CreateFile(file);
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(data);
                isfsWrite.Write(bytes, 0, bytes.Length);
                isfsWrite.Close();
            }
            catch (IsolatedStorageException)
            {
            }   
        }

        #region Drag N Drop

        /// <summary>
        /// Set between PrepareForDragDrop and the first mouse move past the 5 pixel threshold;
        /// while set, a mouse-up counts as a click rather than a drop.
        /// </summary>
        private bool _mightDragDrop; // mouse down captured
        /// <summary>
        /// Mouse position in page coordinates when the drag was armed; compared against later moves
        /// for the threshold.
        /// </summary>
        private Point _dragStart;
        /// <summary>
        /// Invoked after a real drop onto a destination, or after a press that never became a drag.
        /// </summary>
        private OnDragDropCompleted _onDragDropCompletedDelegate;
        private OnDragDropStarted _onDragDropStartedDelegate;
        public event EventHandler<MouseEventArgs> DragDropStarted;
        public event EventHandler<MouseEventArgs> DragDropFinished;
        public event EventHandler<MouseEventArgs> DragDropCancelled;
        
        // Gets or sets the object being dragged during a Drag-N-Drop operation
        private UserControl _dragIcon;
        private object _dragData;
        private Panel _dragDropBackground;
        /// <summary>
        /// When true the icon's top-left corner follows the mouse; when false the icon is centered
        /// on the mouse.
        /// </summary>
        private bool _dragAbsoluteOffset;

        // true when a Drag-N-Drop operation is in progress
        private bool _isDragDropping;

        // Gets or sets the element that the element being dragged
        // will be dropped onto at the end of the current Drag-N-Drop
        // operation.
        private Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop _dropDestination;

        // used to show a plus or minus sign underneath the mouse cursor
        // during a drag operation.
        private UserControl _dragDropPlus;
        /// <summary>
        /// Keeps the plus icon visible even when Ctrl is not held.
        /// </summary>
        private bool _forceDragDropPlus;

        /// <summary>
        /// The overloads fill in defaults: no started delegate, LayoutRoot as background, and
        /// centered icon placement.
        /// </summary>
        public void PrepareForDragDrop(FrameworkElement initiator, UserControl dragIcon, object dragData, MouseEventArgs e, OnDragDropCompleted onDragDropCompletedDelegate)
        {
            PrepareForDragDrop(initiator, dragIcon, dragData, e, onDragDropCompletedDelegate, null, LayoutRoot, false);
        }
        public void PrepareForDragDrop(FrameworkElement initiator, UserControl dragIcon, object dragData, MouseEventArgs e, OnDragDropCompleted onDragDropCompletedDelegate, bool absoluteOffset)
        {
            PrepareForDragDrop(initiator, dragIcon, dragData, e, onDragDropCompletedDelegate, null, LayoutRoot, absoluteOffset);
        }
        public void PrepareForDragDrop(FrameworkElement initiator, UserControl dragIcon, object dragData, MouseEventArgs e, OnDragDropCompleted onDragDropCompletedDelegate, Panel background)
        {
            PrepareForDragDrop(initiator, dragIcon, dragData, e, onDragDropCompletedDelegate, null, background, false);
        }

        public void PrepareForDragDrop(FrameworkElement initiator, UserControl dragIcon, object dragData, MouseEventArgs e, OnDragDropCompleted onDragDropCompletedDelegate, OnDragDropStarted onDragDropStartedDelegate, Panel background)
        {
            PrepareForDragDrop(initiator, dragIcon, dragData, e, onDragDropCompletedDelegate, onDragDropStartedDelegate, background, false);
        }
        /// <summary>
        /// Arms a possible drag without starting it: clears any leftover plus icon, stops window
        /// dragging, stores the data, icon and callbacks, and captures the mouse. Capture keeps the
        /// page's MouseMove and MouseLeftButtonUp handlers firing even outside the initiator.
        /// </summary>
        public void PrepareForDragDrop(FrameworkElement initiator, UserControl dragIcon, object dragData, MouseEventArgs e, OnDragDropCompleted onDragDropCompletedDelegate, OnDragDropStarted onDragDropStartedDelegate, Panel background, bool absoluteOffset)
        {
            _onDragDropStartedDelegate = onDragDropStartedDelegate;
            DragDropCanvas.Children.Remove(_dragDropPlus);
            _dragDropPlus = null;
            _isDraggingWindow = false;
            _isDragDropping = false;
            _dragAbsoluteOffset = absoluteOffset;
            
            // A null background falls back to LayoutRoot; the drag canvas is later moved into this
            // panel.
            if (background == null)
                _dragDropBackground = LayoutRoot;
            else
                _dragDropBackground = background;

            _dragData = dragData;
            _dragIcon = dragIcon;
            _onDragDropCompletedDelegate = onDragDropCompletedDelegate;
            _mightDragDrop = true;
            _dragStart = e.GetPosition(this);
            
            CaptureMouse();
        }

        public UserControl CurrentDragIcon
        {
            get { return _dragIcon; }
        }
        public void ReplaceDragDropIcon(UserControl newIcon)
        {
            ReplaceDragDropIcon(newIcon, false);
        }
        /// <summary>
        /// Swaps the drag icon during a drag while keeping its canvas position. It expects a
        /// current icon, so it belongs after PrepareForDragDrop.
        /// </summary>
        public void ReplaceDragDropIcon(UserControl newIcon, bool resetDragPlus)
        {
            Point location = new Point(Canvas.GetLeft(_dragIcon), Canvas.GetTop(_dragIcon));
            DragDropCanvas.Children.Remove(_dragIcon);
            _dragIcon = newIcon;
            _dragIcon.VerticalAlignment = VerticalAlignment.Top;
            _dragIcon.HorizontalAlignment = HorizontalAlignment.Left;
            _dragIcon.SetValue(Canvas.LeftProperty, location.X);
            _dragIcon.SetValue(Canvas.TopProperty, location.Y);
            // The new icon is inserted at index 0 so a plus icon already on the canvas stays drawn
            // above it.
            DragDropCanvas.Children.Insert(0, _dragIcon);

            if (resetDragPlus)
            {
                DragDropCanvas.Children.Remove(_dragDropPlus);
                _dragDropPlus = null;
            }
        }

        /// <summary>
        /// Handles the page-level mouse moves that drive drag-and-drop. In the armed state it waits
        /// for the threshold and then starts the drag; while dragging it moves the icon and asks
        /// for a drop destination under the mouse.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Check for the Drag-N-Drop operations first so we can overlay a Plus icon
            // if there is no Popup shown or there is a Popup shown and we have capture
            if (_mightDragDrop)
            {
                //1st time move after mouse down
                Point location = e.GetPosition(this);
                // The drag starts only after more than 5 pixels of movement on either axis. For
                // example, a press at (100,100) followed by a move to (104,106) starts it, because
                // Y changed by 6.
                if (Math.Abs(location.X - _dragStart.X) > 5 || Math.Abs(location.Y - _dragStart.Y) > 5)
                {
                    if (DragDropStarted != null)
                    {
                        DragDropStarted(this, e);
                    }

                    if (_onDragDropStartedDelegate != null)
                        _onDragDropStartedDelegate(e);

                    _isDragDropping = true;
                    _mightDragDrop = false;

                    _dragIcon.Opacity = .3;
                    // Centered placement subtracts half the icon size. For example, a 40x20 icon
                    // at mouse (200,150) is placed at left 180, top 140.
                    if (!_dragAbsoluteOffset)
                    {
                        _dragIcon.SetValue(Canvas.LeftProperty, location.X - _dragIcon.ActualWidth / 2);
                        _dragIcon.SetValue(Canvas.TopProperty, location.Y - _dragIcon.ActualHeight / 2);
                    }
                    else
                    {
                        _dragIcon.SetValue(Canvas.LeftProperty, location.X);
                        _dragIcon.SetValue(Canvas.TopProperty, location.Y);
                    }
                    _dragIcon.VerticalAlignment = VerticalAlignment.Top;
                    _dragIcon.HorizontalAlignment = HorizontalAlignment.Left;
                    
                    // The shared drag canvas is detached from any earlier parent before being
                    // added to this drag's background panel, because an element can have only one
                    // parent.
                    if (DragDropCanvas.Parent != null)
                    {
                        (DragDropCanvas.Parent as Panel).Children.Remove(DragDropCanvas);
                    }
                    _dragDropBackground.Children.Add(DragDropCanvas);
                    // The high Z index keeps the drag canvas above the background panel's other
                    // children.
                    DragDropCanvas.SetValue(Canvas.ZIndexProperty, 100000);
                    DragDropCanvas.Visibility = Visibility.Visible;

                    DragDropCanvas.Children.Add(_dragIcon);
                    _dropDestination = null;
                }
            }
            else if (_isDragDropping)
            {
                //Check to see if we're still holding the [Ctrl] key
                if (!_forceDragDropPlus && _dragDropPlus != null && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                {
                    DragDropCanvas.Children.Remove(_dragDropPlus);
                    _dragDropPlus = null;
                }

                // Set the _dropDestination object in response to the drag-over event
                Point location = e.GetPosition(this);
                if (!_dragAbsoluteOffset)
                {
                    _dragIcon.SetValue(Canvas.LeftProperty, location.X - _dragIcon.ActualWidth / 2);
                    _dragIcon.SetValue(Canvas.TopProperty, location.Y - _dragIcon.ActualHeight / 2);
                    if (_dragDropPlus != null)
                    {
                        _dragDropPlus.SetValue(Canvas.LeftProperty, location.X);
                        _dragDropPlus.SetValue(Canvas.TopProperty, location.Y);
                    }
                }
                else
                {
                    _dragIcon.SetValue(Canvas.LeftProperty, location.X);
                    _dragIcon.SetValue(Canvas.TopProperty, location.Y);
                    if (_dragDropPlus != null)
                    {
                        _dragDropPlus.SetValue(Canvas.LeftProperty, location.X);
                        _dragDropPlus.SetValue(Canvas.TopProperty, location.Y);
                    }
                }

                // The destination is searched again on every move; the previous one is kept so it
                // can be told the mouse left.
                Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop oldDropDestination = _dropDestination;
                _dropDestination = null;

                bool overModalPopup = false;
                // Only the top popup's IDragDrop children are asked. If any such child exists the
                // mouse counts as over the popup, so the content is not asked even when every
                // child returns null.
                if (_popups.Count > 0 && _popups[_popups.Count - 1].Child is Panel)
                {
                    foreach (object o in (_popups[_popups.Count - 1].Child as Panel).Children)
                    {
                        if (o is Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop)
                        {
                            _dropDestination = (o as Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop).OnDragOver(_dragData, e);
                            overModalPopup = true;
                            if (_dropDestination != null)
                                break;
                        }
                    }
                }
                if (!overModalPopup && _content != null && _content is Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop && _dropDestination == null)
                {
                    _dropDestination = (_content as Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop).OnDragOver(_dragData, e);                    
                }

                // Full opacity signals a valid drop target; 0.3 signals none.
                if (_dropDestination != null)
                {
                    _dragIcon.Opacity = 1;
                }
                else
                {
                    _dragIcon.Opacity = .3;
                }

                // When the destination changed, the old one is told the mouse left, and so is
                // every IDragDrop child of the top popup.
                if (oldDropDestination != null && oldDropDestination != _dropDestination)
                {
                    // The IDragDrop object that the mouse was previously over during the
                    // Drag-N-Drop operation is not equal to the _dropDestination we just found
                    // so we need to tell the previous object that it has to back off, too.

                    oldDropDestination.OnDragLeave(_dragData, e);


                    if (_popups.Count > 0)
                    {
                        foreach (object o in (_popups[_popups.Count - 1].Child as Panel).Children)
                        {
                            if (o is Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop)
                            {
                                (o as Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop).OnDragLeave(_dragData, e);
                            }
                        }
                    }

                }
            }
        }

        internal void DoDragDropPlus()
        {
            DoDragDropPlus(false);
        }
        /// <summary>
        /// Adds the plus icon once; repeated calls only update whether it is forced to stay when
        /// Ctrl is released.
        /// </summary>
        internal void DoDragDropPlus(bool forceDragDropPlus)
        {
            _forceDragDropPlus = forceDragDropPlus;

            if (_dragDropPlus == null)
            {
                _dragDropPlus = new Sourcecode.WebDesigner.Designer.DragDrop.PlusIcon();
                DragDropCanvas.Children.Add(_dragDropPlus);
            }
        }

        /// <summary>
        /// Ends an armed or running drag. A null argument cancels it; otherwise the data is dropped
        /// on the current destination, or DragDropCancelled fires when there is none. Both state
        /// flags are always cleared at the end.
        /// </summary>
        public void FinishDragDrop(MouseButtonEventArgs e)
        {
            _isDraggingWindow = false;
            if (_isDragDropping)
            {
                if (e != null)
                {
                    // We've done the Drag-N-Drop and are dropping the data
                    if (DragDropFinished != null)
                    {
                        DragDropFinished(this, e);
                    }

                    if (_dropDestination != null)
                    {
                        // A destination that has been disposed since it was found gets no OnDrop
                        // call, but the completion delegate below still runs for it.
                        if (!_dropDestination.IsDisposed)
                        {
                            _dropDestination.OnDrop(_dragData, e);
                        }
                    }
                    else if (DragDropCancelled != null)
                    {
                        DragDropCancelled(this, e);
                    }
                }
                else if (DragDropCancelled != null)
                {
                    // Cancel the Drag-N-Drop operation and clean up
                    DragDropCancelled(this, e);
                }

                ReleaseMouseCapture();
                DragDropCanvas.Children.Remove(_dragIcon);
                DragDropCanvas.Visibility = Visibility.Collapsed;

                // After a real drag the completion delegate runs only if a destination was found,
                // and it receives the same args, which are null on cancel.
                if (_dropDestination != null)
                {
                    _onDragDropCompletedDelegate(e);
                }
            }
            else if (_mightDragDrop)
            {
                _onDragDropCompletedDelegate(e);
            }

            _isDragDropping = false;
            _mightDragDrop = false;
        }


        
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FinishDragDrop(e);
        }

        #endregion

        /// <summary>
        /// True while a plain (non yes/no) message box is open; further plain messages are appended
        /// to it instead of stacking.
        /// </summary>
        private bool _hasMessageOpen;
        
        public MessageBoxControl ShowMessage(string message)
        {
            return ShowMessage(message, false);
        }

        public MessageBoxControl ShowMessage(string message, bool yesNo)
        {
            return ShowMessage(message, yesNo, false);
        }

        /// <summary>
        /// Shows a message either as a browser alert or confirm, or as a MessageBoxControl popup.
        /// The returned control carries the result for either path.
        /// </summary>
        public MessageBoxControl ShowMessage(string message, bool yesNo, bool hardMessage)
        {
            // Turns a literal backslash-r sequence in the text into a carriage return.
            message = message.Replace("\\r", "\r");
            // Browser dialogs are used when the content is an IContent with smart messages turned
            // off, or when hardMessage is set. The control is then never shown; it only carries
            // the result, which is true or false from confirm and null from alert.
            if ((_content is Sourcecode.WebDesigner.Designer.MVC.IContent && !(_content as Sourcecode.WebDesigner.Designer.MVC.IContent).ShowSmartMessages) || hardMessage)
            {
                MessageBoxControl control0 = new MessageBoxControl(message, yesNo);
                if (yesNo)
                {
                    object result = HtmlPage.Window.Invoke("confirm", message);
                    control0.SetResult((bool)result);
                }
                else
                {
                    HtmlPage.Window.Invoke("alert", message);
                    control0.SetResult(null);
                }
                return control0;
            }


            bool showNew = true;

            // Popups are scanned in stack order. A popup holding a message box makes that box the
            // candidate, and a later modal popup without one clears it, so text is appended only
            // to a box that no later modal dialog covers.
            if (!yesNo && _hasMessageOpen)
            {
                MessageBoxControl messageControl = null;
                foreach (Popup p in _popups)
                {
                    bool hasMbCont = false;
                    if (p.Child is Panel)
                    {
                        foreach (FrameworkElement fe in (p.Child as Panel).Children)
                        {
                            if (fe is MessageBoxControl)
                            {
                                messageControl = fe as MessageBoxControl;
                                hasMbCont = true;
                            }
                        }
                    }
                    if (!hasMbCont && (string)p.Tag == "Modal")
                    {
                        messageControl = null;
                    }
                }
                if (messageControl == null)
                    showNew = true;
                else
                {
                    messageControl.AppendMessage(message);
                    return messageControl;
                }
            }
            if (showNew)
            {
                // Yes/no prompts leave the flag false, so later messages never get appended to a
                // question.
                _hasMessageOpen = !yesNo;
                MessageBoxControl mc = new MessageBoxControl(message, yesNo);

                Popup popup = ShowPopup(mc, null, true, false);

                //local function
                EventHandler del = null;
                // On close, the handler detaches itself, closes and disposes the popup content,
                // and focuses the user controls of the popup second from the top of the stack.
                del = (a, b) =>
                    {
                        _hasMessageOpen = false;
                        popup.IsOpen = false;
                        mc.Closed -= del;
                        mc.Dispose();
                        mc = null;
                        if (_popups.Count > 1)
                        {
                            Popup prosPopup = _popups[_popups.Count - 2];
                            if (prosPopup.Child is Panel)
                            {
                                foreach (object obj in (prosPopup.Child as Panel).Children)
                                {
                                    if (obj is UserControl)
                                    {
                                        (obj as UserControl).Focus();
                                    }
                                }
                            }
                        }
                        mc = null;
                        popup.Child = null;
                        popup = null;
                        del = null;
                    };

                mc.Closed += del;
                return mc;
            }
            return null;
        }

                /// <summary>
                /// This overload is the only short one that passes rightOriented false; the others
                /// that reach the full overload pass true.
                /// </summary>
                public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, bool indentTopLeft)
        {
            return ShowPopup(content, relativeTo, modal, PopupAnimations.Normal, new Point(0, 0), new Point(0, 0), true, false, indentTopLeft);
        }

        /// <summary>
        /// Short overloads default to the Normal animation, no location or offset, and a background
        /// layer. The seven-argument overload also turns on cascading via indentTopLeft.
        /// </summary>
        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal)
        {
            return ShowPopup(content, relativeTo, modal, PopupAnimations.Normal, new Point(0, 0), new Point(0, 0));
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, PopupAnimations animation)
        {
            return ShowPopup(content, relativeTo, modal, animation, new Point(0, 0), new Point(0, 0));
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, Point offset, PopupAnimations animation)
        {
            return ShowPopup(content, relativeTo, modal, animation, new Point(0, 0), offset);
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, Point location)
        {
            return ShowPopup(content, relativeTo, modal, PopupAnimations.Normal, location, new Point(0, 0));
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, PopupAnimations animation, Point location)
        {
            return ShowPopup(content, relativeTo, modal, animation, location, new Point(0, 0));
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, PopupAnimations animation, Point location, bool rightOriented)
        {
            return ShowPopup(content, relativeTo, modal, animation, location, new Point(0, 0), true, rightOriented, true);
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, PopupAnimations animation, Point location, Point locationAdditionalOffset)
        {
            return ShowPopup(content, relativeTo, modal, animation, location, locationAdditionalOffset, true);
        }

        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, PopupAnimations animation, Point location, Point locationAdditionalOffset, bool createBackground)
        {
            return ShowPopup(content, relativeTo, modal, animation, location, locationAdditionalOffset, createBackground, true, true);
        }

        /// <summary>
        /// Raised only before modal popups are shown.
        /// </summary>
        public event EventHandler BeforePopupShowed;

        /// <summary>
        /// Raised with the popup content as sender once the opening animation completes.
        /// </summary>
        private event EventHandler PopupDisplayed;

        /// <summary>
        /// Builds and opens a popup. A Grid holds an optional full-page background layer and the
        /// content. Modal popups are tagged "Modal", placed cascaded over earlier modal dialogs and
        /// veiled; non-modal ones are tagged "NonModal" and placed under relativeTo. Close handling
        /// unregisters the popup from _popups and restores wizards.
        /// </summary>
        public Popup ShowPopup(FrameworkElement content, UIElement relativeTo, bool modal, PopupAnimations animation, Point location, Point locationAdditionalOffset, bool createBackground, bool rightOriented, bool indentTopLeft)
        {
            Popup p;
            Canvas layer;
            FrameworkElement myContent = content; 
            bool isModel = modal;
            _isDraggingWindow = false;
            // Content that already sits in a visual tree cannot be placed in the new Grid, so this
            // is rejected up front.
            if (myContent.Parent != null)
            {
                throw new Exception("Error in ShowPopup: content already has a parent.");
            }

            // At most one non-modal popup stays open on top: opening anything else closes a
            // non-modal popup currently on top of the stack.
            if(_popups.Count > 0 && (string)_popups[_popups.Count-1].Tag == "NonModal")
            {
                _popups[_popups.Count-1].IsOpen = false;
            }

            if (isModel && BeforePopupShowed != null)
                BeforePopupShowed(this, EventArgs.Empty);

            bool movePopups = false;
            double moveX = 0;
            double moveY = 0;
            double oldX = 0;
            double oldY = 0;

            // Every earlier modal popup is visited and the last qualifying one wins. Its screen
            // position and margin are recorded so the new dialog can open 27 pixels right and down
            // from it; for example, a margin left of 40 gives moveX 67.
            if (indentTopLeft)
            {
                foreach (Popup sp in _popups)
                {
                    // The content is at index 1 after the background layer, or at index 0 without
                    // one. ModalLoaderControl popups are skipped so a loader does not drive the
                    // cascade.
                    if (sp.Child == null || (string)sp.Tag != "Modal")
                        continue;
                    UIElementCollection modalChildren = (sp.Child as Grid).Children;
                    FrameworkElement earlierContent = modalChildren[Math.Min(1, modalChildren.Count - 1)] as FrameworkElement;
                    if (!(earlierContent is ModalLoaderControl))
                    {
                        try
                        {
                            MatrixTransform trans = earlierContent.TransformToVisual(this) as System.Windows.Media.MatrixTransform;
                            oldY = trans.Matrix.OffsetY;
                            oldX = trans.Matrix.OffsetX;
                        }
                        catch
                        {

                        }
                        movePopups = true;
                        moveX = earlierContent.Margin.Left + 27;
                        moveY = earlierContent.Margin.Top + 27;
                    }
                }
            }
            // Wizards in existing popups are told to wipe out before a modal popup covers them;
            // Unwipeout reverses this when a popup closes.
            if (isModel)
                WipeoutWizards();

            p = new Popup();


            // The popup joins the stack before it opens, so the input routing and the message
            // merging already see it as the top.
            _popups.Add(p);

            Grid main = new Grid();

            layer = null;
            // The background layer is sized to the page and receives clicks outside the content.
            // Releasing the left button on the layer of a non-modal popup closes it. Both layer
            // handlers detach after that first release.
            if (createBackground)
            {
                layer = new Canvas();
                layer.HorizontalAlignment = HorizontalAlignment.Stretch;
                layer.VerticalAlignment = VerticalAlignment.Stretch;
                
                layer.Width = ActualWidth;
                layer.Height = ActualHeight;
                layer.Background = new SolidColorBrush(Colors.Transparent);

                MouseButtonEventHandler del = null;
                MouseButtonEventHandler del223 = null;

                //local function
                del = new MouseButtonEventHandler(delegate(object sender, MouseButtonEventArgs e)
                {
                    return;
                });

                //local function
                del223 = new MouseButtonEventHandler(delegate(object sender, MouseButtonEventArgs e)
                {
                    if ((string) p.Tag == "NonModal")
                    {
                        p.IsOpen = false;
                    }

                    e.Handled = true;
                    layer.MouseLeftButtonDown -= del;
                    del = null;
                    layer.MouseLeftButtonUp -= del223;
                    del223 = null;
                });

                layer.MouseLeftButtonDown += del;
                layer.MouseLeftButtonUp += del223;
                main.Children.Add(layer);
            }

            // A wizard that needs no context browser is shifted right by half of its slider's
            // width beyond 63. For example, a slider width of 263 adds 100 to moveX.
            if (myContent is WizardContainer)
            {
                WizardContainer wc = myContent as WizardContainer;
                if (!wc.AnyPageRequiresContextBrowser)
                {
                    moveX += (wc.ContextSlider.Width - 63) / 2;
                }
            }

            // An explicit location pins the content's top-left corner at location plus the extra
            // offset. For example, (10,20) with offset (5,5) gives margin (15,25).
            if (location.X != 0 || location.Y != 0)
            {
                myContent.Margin = new Thickness(location.X + locationAdditionalOffset.X, location.Y + locationAdditionalOffset.Y, 0, 0);
                myContent.HorizontalAlignment = HorizontalAlignment.Left;
                myContent.VerticalAlignment = VerticalAlignment.Top;
            }

            double left = 0;
            double top = 0;

            if (isModel)
            {
                // Modal dialogs get a white veil at 0.7 opacity. When cascading over another modal
                // dialog the new veil is fully transparent, so it does not add a second tint.
                if (createBackground)
                {
                    layer.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                    layer.Opacity = (movePopups) ? 0 : .7;
                }
                p.Tag = "Modal";
            }
            else
            {
                // Non-modal popups open below relativeTo with right edges aligned: left = x + relW
                // - contentW, top = y + relH. For example, an anchor at (300,50) of 100x20 with
                // 200-wide content gives (200,70); when not right-oriented, left becomes 300 so
                // the left edges align.
                if (relativeTo != null)
                {
                    try
                    {
                        MatrixTransform trans = relativeTo.TransformToVisual(this) as System.Windows.Media.MatrixTransform;
                        left = trans.Matrix.OffsetX + (relativeTo as FrameworkElement).ActualWidth - myContent.Width;
                        top = trans.Matrix.OffsetY + (relativeTo as FrameworkElement).ActualHeight;
                        if (!rightOriented)
                        {
                            left += (myContent.Width - (relativeTo as FrameworkElement).ActualWidth);
                        }
                    }
                    catch
                    {
                        // If the transform cannot be computed, the popup falls back to the page
                        // origin.
                        left = 0;
                        top = 0;
                    }
                }
                else
                {
                    left = 0;
                    top = 0;
                }

                left += locationAdditionalOffset.X;
                top += locationAdditionalOffset.Y;

                // The popup itself is shifted to (left, top), so the layer's negative margin moves
                // it back to cover the page from its origin.
                if (createBackground)
                {
                    layer.Margin = new Thickness(-left, -top, 0, 0);
                    layer.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                }

                p.Tag = "NonModal";
            }
            

            Storyboard sb = new Storyboard();

            // A 150 ms storyboard fades the content in from 0.4 (0.1 for SlideFade) and scales it
            // to full size. The transform origin depends on the animation: a corner, the top
            // center, or the middle.
            if (animation != PopupAnimations.None)
            {
                ScaleTransform transform = null;

                // An existing TransformGroup is kept and its ScaleTransform is animated; any other
                // render transform is replaced by a new ScaleTransform.
                if (!(myContent.RenderTransform is TransformGroup))
                {

                    transform = new ScaleTransform();
                    myContent.RenderTransform = transform;
                }
                else
                {
                    foreach (System.Windows.Media.Transform t in (myContent.RenderTransform as TransformGroup).Children)
                    {
                        if (t is ScaleTransform)
                        {
                            transform = t as ScaleTransform;
                            break;
                        }
                    }
                }

                if (animation == PopupAnimations.TopLeftToBottomRight)
                {
                    myContent.RenderTransformOrigin = new Point(0.0, 0.0);
                }
                else if (animation == PopupAnimations.TopRightToBottomLeft)
                {
                    myContent.RenderTransformOrigin = new Point(1.0, 0.0);
                }
                else if (animation == PopupAnimations.Slide)
                {
                    myContent.RenderTransformOrigin = new Point(.5, 0.0);
                }
                else if (animation == PopupAnimations.SlideFade)
                {
                    myContent.RenderTransformOrigin = new Point(.5, 0.0);
                }
                else
                {
                    myContent.RenderTransformOrigin = new Point(0.5, 0.5);
                }

                Duration animationDuration = new Duration(TimeSpan.FromMilliseconds(150));
                DoubleAnimation animatorX = new DoubleAnimation();
                animatorX.Duration = animationDuration;
                sb.Duration = animationDuration;
                sb.Children.Add(animatorX);
                Storyboard.SetTarget(animatorX, myContent);
                Storyboard.SetTargetProperty(animatorX, new PropertyPath("(Canvas.Opacity)"));
                animatorX.From = animation == PopupAnimations.SlideFade ? .1 : .4;
                animatorX.To = 1;
                
                animatorX = new DoubleAnimation();
                animatorX.Duration = animationDuration;
                sb.Children.Add(animatorX);
                Storyboard.SetTarget(animatorX, transform);
                Storyboard.SetTargetProperty(animatorX, new PropertyPath("(ScaleTransform.ScaleX)"));
                // ScaleX starts at 0.7 for Normal, at 1 for the slide animations so they grow only
                // vertically, and at 0.5 otherwise.
                if (animation == PopupAnimations.Normal)
                {
                    animatorX.From = .7;
                }
                else if (animation == PopupAnimations.Slide || animation == PopupAnimations.SlideFade)
                {
                    animatorX.From = 1;
                }
                else
                {
                    animatorX.From = .5;
                }
                animatorX.To = 1;

                animatorX = new DoubleAnimation();
                animatorX.Duration = animationDuration;
                sb.Children.Add(animatorX);
                Storyboard.SetTarget(animatorX, transform);
                Storyboard.SetTargetProperty(animatorX, new PropertyPath("(ScaleTransform.ScaleY)"));
                if (animation == PopupAnimations.Normal)
                {
                    animatorX.From = .7;
                }
                else
                {
                    animatorX.From = .3;
                }
                animatorX.To = 1;

                // The storyboard is kept in LayoutRoot's resources under a unique key while it
                // runs and removed when it completes.
                string guidKey = System.Guid.NewGuid().ToString("B");
                this.LayoutRoot.Resources.Add(guidKey, sb);

                EventHandler del = null;
                //local function
                del = delegate(object a, EventArgs b)
                {
                    // After layout, a non-modal popup that would end within 20 pixels of the page
                    // bottom is moved up. For example, top 500, height 200 and page height 600
                    // give 720 > 600, so top becomes 500 - 100 - 20 = 380.
                    this.UpdateLayout();
                    if (content != null && !modal && top + content.ActualHeight + 20 > this.ActualHeight)
                    {
                        top = top - (((top + content.ActualHeight) - this.ActualHeight)) - 20;
                        p.VerticalOffset = top;
                    }

                    LayoutRoot.Resources.Remove(guidKey);
                    if (PopupDisplayed != null)
                    {
                        PopupDisplayed(content, EventArgs.Empty);
                    }
                    sb.Completed -= del;
                    sb = null;
                    del = null;
                };
                sb.Completed += del;
            }

            // The content stays collapsed until the popup's Opened event, so it first appears when
            // the animation starts.
            myContent.Visibility = Visibility.Collapsed;

            // A cascaded modal dialog whose earlier position is known is pinned at that position
            // plus 27 pixels, and a wizard is told not to reposition itself. Otherwise equal and
            // opposite margins move it by (moveX, moveY) without changing its size; with no
            // cascade both are zero.
            if (modal && !(myContent is ModalLoaderControl))
            {
                if (moveY > 0 && oldY > 0)
                {
                    myContent.VerticalAlignment = VerticalAlignment.Top;
                    myContent.HorizontalAlignment = HorizontalAlignment.Left;
                    myContent.Margin = new Thickness(oldX + 27, oldY + 27, 0, 0);
                    if (myContent is WizardContainer)
                    {
                        (myContent as WizardContainer).PreventRepositioning();
                    }
                }
                else
                {
                    myContent.Margin = new Thickness(moveX, moveY, -moveX, -moveY);
                }
            }
            main.Children.Add(myContent);

            p.Child = main;
            // Only non-modal popups use offsets; modal ones rely on margins inside the full-page
            // Grid.
            if (!modal)
            {
                p.HorizontalOffset = left;
                p.VerticalOffset = top;
            }

            LayoutRoot.Children.Add(p);

            System.Windows.SizeChangedEventHandler del4 = null;
            // The background layer is resized with the page so it keeps covering everything while
            // the popup is open.
            if (createBackground)
            {
                //local function
                del4 = new System.Windows.SizeChangedEventHandler(delegate(object a, System.Windows.SizeChangedEventArgs b)
                {
                    layer.Width = this.ActualWidth;
                    layer.Height = this.ActualHeight;
                });

                this.SizeChanged += del4;
            }

            EventHandler del2 = null;

            //local function
            del2 = new EventHandler(delegate(object a, EventArgs b)
            {
                if (createBackground)
                {
                    layer.MouseLeftButtonDown -= null;
                    layer.MouseLeftButtonUp -= null;
                    this.SizeChanged -= del4;
                    del4 = null;
                    del2 = null;
                }
                if (myContent is WizardContainer)
                {
                    (myContent as WizardContainer).Dispose();
                }
                if (_popups.Count > 0)
                    _popups.Remove(p);
                else if (p.Child is IDisposable)
                    (p.Child as IDisposable).Dispose();
                else if (p.Child is Panel)
                {
                    ((p.Child as Panel).Children as IDisposable).Dispose();
                }
                LayoutRoot.Children.Remove(p);
                p.Child = null;
                p = null;
                Unwipeout();
            });


            p.Closed += del2;

            EventHandler del3 = null;

            //local function
            del3 = new EventHandler(delegate(object a, EventArgs b)
            {
                myContent.Visibility = Visibility.Visible;
                if (animation != PopupAnimations.None)
                {
                    sb.Begin();
                }
                p.Opened -= del3;
                del3 = null;
                if (!(myContent is ModalLoaderControl))
                    MainApplication.MainApplicationControl.HideLoaderAnimation();
            });


            p.Opened += del3;

            // Content taller than the remaining space is moved up so its bottom meets the page
            // bottom. For example, page 600, margin top 450 and height 200 give top 400; the left
            // margin is kept.
            if (myContent.Margin.Top + myContent.Height > ActualHeight)
            {
                myContent.Margin = new Thickness(myContent.Margin.Left, ActualHeight - myContent.Height, 0, 0);
            }

            p.IsOpen = true;

            return p;
        }

        /// <summary>
        /// Only the last WizardContainer found in stack order is restored, which is the wizard
        /// nearest the top after a popup closes.
        /// </summary>
        private void Unwipeout()
        {
            WizardContainer wz = null;
            if (_popups != null)
            {
                foreach (Popup p in _popups)
                {
                    if (p.Child is Panel)
                    {
                        foreach (object o in (p.Child as Panel).Children)
                        {
                            if (o is WizardContainer)
                            {
                                wz = o as WizardContainer;
                            }
                        }
                    }
                }
                if (wz != null)
                {
                    wz.Unwipeout();
                }
            }
        }

        /// <summary>
        /// Every wizard in every open popup is wiped out, not only the top one.
        /// </summary>
        private void WipeoutWizards()
        {
            foreach (Popup p in _popups)
            {
                if (p.Child != null)
                {
                    foreach (object o in (p.Child as Panel).Children)
                    {
                        if (o is WizardContainer)
                        {
                            (o as WizardContainer).Wipeout();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks every wizard in every open popup to refresh its context browser.
        /// </summary>
        internal void RefreshWizardContextBrowsers()
        {
            if (_popups != null)
            {
                foreach (Popup p in _popups)
                {
                    if (p.Child != null && p.Child is Panel)
                    {
                        foreach (object o in (p.Child as Panel).Children)
                        {
                            if (o is WizardContainer)
                            {
                                (o as WizardContainer).RefreshContextBrowser();
                            }
                        }
                    }
                }
            }
        }

        #region Draggable windows

        /// <summary>
        /// Detaching with new delegate instances works because delegates compare equal when target
        /// and method match. Both lookup entries are removed as well.
        /// </summary>
        private void DisableWindowDrag(Popup p, FrameworkElement frameworkElement)
        {
            frameworkElement.MouseLeftButtonDown -= new MouseButtonEventHandler(PopupWindowDrag_MouseLeftButtonDown);
            frameworkElement.MouseLeftButtonUp -= new MouseButtonEventHandler(PopupWindowDrag_MouseLeftButtonUp);
            frameworkElement.MouseMove -= new MouseEventHandler(PopupWindowDrag_MouseMove);
            _dragablePopups.Remove(p);
            _dragableWindow.Remove(frameworkElement);
            frameworkElement = null;
            p = null;
        }

        public Panel GetPopupDragPanel(Popup p)
        {
            return p.Child as Panel;
        }

        /// <summary>
        /// Size limits are raised to Int32.MaxValue so large service replies are not rejected by
        /// the default quotas. The security mode starts as None and is then set to the requested
        /// mode.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            binding.MaxBufferSize = Int32.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.CloseTimeout = new TimeSpan(0, 59, 0);
            binding.OpenTimeout = new TimeSpan(0, 53, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            binding.SendTimeout = new TimeSpan(0, 21, 0);
            binding.Security.Mode = securityMode;
            return binding;
        }

        public static EndpointAddress GetWebServiceEndpoingAddress()
        {
            return new EndpointAddress(MainApplication.MainApplicationControl.ServiceURL);
        }

        /// <summary>
        /// The security mode follows the scheme of the service address: an address starting with
        /// "https" in any case uses transport security, and any other uses none.
        /// </summary>
        public static Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient GetFrameworkInteropSoapClient()
        {
            EndpointAddress address = GetWebServiceEndpoingAddress();
            return new Sourcecode.WebDesigner.Designer.FrameworkInterop.FrameworkInteropSoapClient(GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None),address);
        }

        /// <summary>
        /// Walks up the parent chain from the handle to its Popup. If there is none, nothing is
        /// registered. Dictionary.Add throws if the popup or handle is already registered, so each
        /// pair must be enabled once, or disabled first.
        /// </summary>
        public void EnableWindowDrag(FrameworkElement dragPanel, FrameworkElement windowContent)
        {
            FrameworkElement currentElement = (FrameworkElement)dragPanel.Parent;
            while (currentElement != null && !(currentElement is Popup))
            {
                currentElement = (FrameworkElement)currentElement.Parent;
            }
            if (currentElement is Popup)
            {
                _dragablePopups.Add(currentElement as Popup, dragPanel);
                _dragableWindow.Add(dragPanel, windowContent);
                dragPanel.MouseLeftButtonDown += new MouseButtonEventHandler(PopupWindowDrag_MouseLeftButtonDown);
                dragPanel.MouseLeftButtonUp += new MouseButtonEventHandler(PopupWindowDrag_MouseLeftButtonUp);
                dragPanel.MouseMove += new MouseEventHandler(PopupWindowDrag_MouseMove);
            }
        }

        private bool _isDraggingWindow = false;
        private Point _dragWindowStart;


        /// <summary>
        /// Moves the registered window by the mouse delta since the last event. For example, moving
        /// from (100,100) to (110,95) adds 10 to the left margin and subtracts 10 from the right,
        /// and subtracts 5 from the top and adds 5 to the bottom, so the window moves without
        /// resizing.
        /// </summary>
        private void PopupWindowDrag_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDraggingWindow)
            {
                Point newLocation = e.GetPosition(this);
                FrameworkElement c = _dragableWindow[sender as FrameworkElement];
                double changeX = newLocation.X - _dragWindowStart.X;
                double changeY = newLocation.Y - _dragWindowStart.Y;

                c.Margin = new Thickness(c.Margin.Left + changeX, c.Margin.Top + changeY, c.Margin.Right - changeX, c.Margin.Bottom - changeY);

                _dragWindowStart = newLocation;
            }
        }

        private void PopupWindowDrag_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDraggingWindow = false;
        }

        /// <summary>
        /// Capturing the mouse on the handle keeps move events arriving when the pointer leaves it
        /// during a fast drag.
        /// </summary>
        private void PopupWindowDrag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isDraggingWindow = true;
            _dragWindowStart = e.GetPosition(this);
            (sender as FrameworkElement).CaptureMouse();
        }
        #endregion

        #region Clipboard

        // The current Clipboard content
        private Clipboard _clipboard;

        public Clipboard Clipboard
        {
            get
            {
                return _clipboard;
            }
        }

        #endregion

        internal void OnPopupContextMenu(Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs e)
        {
            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                if ((string)_popups[i].Tag == "Modal")
                {
                    break;
                }
            }
        }

        /// <summary>
        /// True if any popup in the stack, not only the top one, is tagged "Modal".
        /// </summary>
        internal bool HasModalPopup()
        {
            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                if ((string)_popups[i].Tag == "Modal")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
