/*
 * Combines a watermark text box with an ellipsis button so the user can browse for a path through
 * a breadcrumb popup. The browse button opens the popup only when BrowseClick has a subscriber. It
 * shows a wizard that hosts a BreadCrumbPopupControl, and that control shares this control's
 * breadcrumb instance. When the wizard finishes, the control re-checks validity, copies the
 * breadcrumb selection into private fields and writes the path built from the breadcrumb's
 * link-button XML into the text box. Breadcrumb events are passed on to this control's own events,
 * and the selection copy is refreshed before each one is raised. The public Selected* properties
 * read that copy, not the live breadcrumb.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.SolutionExplorer;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.Common;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Controls.Internal;
using C1.Silverlight.RichTextBox;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ModalDialogControl : UserControl, IDragDrop, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Holds the last path built by pathFromButtonXML, and the url getter rebuilds it on every
        /// read.
        /// </summary>
        private string _url = "";

        private bool _isRequired = false;
        /// <summary>
        /// Starts false, so isValid reads false until the text changes or a finished popup runs
        /// validateWaterMarkContents, even when the field is not required.
        /// </summary>
        private bool _isValid = false;
        /// <summary>
        /// This field and the four that follow hold the copy of the breadcrumb selection. They are
        /// filled by getBreadCrumbProperties or by the link-button handler, and they can become
        /// null once a copy is taken.
        /// </summary>
        private string crumbItemData = string.Empty;
        private string crumbItemText = string.Empty;
        /// <summary>
        /// pathFromButtonXML uses this item to append the selected item's text to the path.
        /// </summary>
        private BreadCrumbItemControl _breadCrumbItem;
        private string itemData = string.Empty;
        private string itemText = "";
        private bool _isDisposed = false;
        #endregion;

        #region Control Constructor

        public ModalDialogControl()
        {
            InitializeComponent();
            
            // The new breadcrumb gets the Tag this control has while it is being constructed.
            _breadCrumbControl = new BreadCrumbControl();
            _breadCrumbControl.Tag=Tag;
            
            // These handlers stay on this instance. Replacing breadCrumbControl through its setter
            // does not move them to the new control, and Dispose unsubscribes them from whatever
            // the property returns at that time.
            breadCrumbControl.Loaded += breadCrumbControl_Loaded;
            breadCrumbControl.DoubleClicked += breadCrumbControl_DoubleClicked;
            breadCrumbControl.LinkButtonClicked += breadCrumbControl_LinkButtonClicked;
            breadCrumbControl.SelectedItemChanged += breadCrumbControl_SelectedItemChanged;
            // Every text edit re-runs the required-field check, which keeps isValid in step with
            // the box's content.
            txtFolderFilePath.TextChanged += new EventHandler<C1TextChangedEventArgs>(txtFolderFilePath_TextChanged);
                
        }

        private void txtFolderFilePath_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            validateWaterMarkContents();
        }
        #endregion

        #region Public Delegates & Events

        public event EventHandler BrowseClick;

        public event EventHandler LinkButtonClicked;

        public event EventHandler SelectedItemChanged;

        public event EventHandler DoubleClicked;

        public event EventHandler BreadCrumbLoaded;

        #endregion


        //Breadcrumb properties. These properties is for providing access to Breadcrumb selected item Properties.
        #region BreadCrumb Properties

        private void getBreadCrumbProperties()
        {
            // A non-null selected item with null data leaves crumbItemData as it was.
            if (breadCrumbControl.SelectedItem != null)
            {
                if (breadCrumbControl.SelectedItem.SelectedItemData != null)
                {
                    crumbItemData = breadCrumbControl.SelectedItem.SelectedItemData;
                }
            }
            else
            {
                crumbItemData = null;
            }

            // Keeps a reference to the selected item object itself, which pathFromButtonXML later
            // reads.
            if (breadCrumbControl.SelectedItem != null)
            {
                _breadCrumbItem = breadCrumbControl.SelectedItem;

            }else
            {
                _breadCrumbItem = null;
            }

            // Each value is copied as it is, so a null on the breadcrumb becomes a null here,
            // replacing the empty-string starting values.
            if (breadCrumbControl.SelectedItemText != null)
            {
                itemText = breadCrumbControl.SelectedItemText;
            }
            else
            {
                itemText = null;
            }
            if (breadCrumbControl.SelectedItemData != null)
            {
                itemData = breadCrumbControl.SelectedItemData;
            }
            else
            {
                itemData = null;
            }
            if (breadCrumbControl.SelectedCrumbText != null)
            {
                crumbItemText = breadCrumbControl.SelectedCrumbText;
            }
            else
            {
                crumbItemText = null;
            }
            // This is the last write to crumbItemData, so the crumb's data always replaces the
            // selected item's data assigned at the top.
            if (breadCrumbControl.SelectedCrumbData != null)
            {
                crumbItemData = breadCrumbControl.SelectedCrumbData;
            }
            else
            {
                crumbItemData = null;
            }
        }

        #endregion

        /// Checks If the water mark contents level is empty
        #region validateWaterMarkContents

        private void validateWaterMarkContents()
        {
            // Only the required-and-empty case is invalid. A field that is not required is always
            // valid, even with no text.
            if (_isRequired && txtFolderFilePath.IsEmpty())
            {
                _isValid = false;
            }
            else
            {
                _isValid = true;
            }
        }

        #endregion


        //Converts Breadcrumb XML into path.
        #region Build Xml Into Path

        private void pathFromButtonXML()
        {
            // Reset first so that an empty link-button XML produces an empty path instead of a
            // stale one.
            _url = "";
            if (!string.IsNullOrEmpty(breadCrumbControl.LinkButtonsXml.Value))
            {
                XDocument xmlDocument = XDocument.Parse(breadCrumbControl.LinkButtonsXml.ToString());
                // The code joins the Content of each Item under a root element named Path with
                // "/", so items "Root" and "Sub" give "Root/Sub". A root with another name gives
                // no items and an empty string.
                string path = string.Join("/", xmlDocument.Elements("Path").Elements("Item").Select(i => i.Element("Content").Value));
                _url = path;
                if (_breadCrumbItem != null)
                {
                    string itemText = _breadCrumbItem.SelectedItemText;
                    // Blank or whitespace-only item text adds nothing, so "Root/Sub" with a
                    // selected item "File" becomes "Root/Sub/File".
                    _url += !string.IsNullOrWhiteSpace(_breadCrumbItem.SelectedItemText) ? "/" + _breadCrumbItem.SelectedItemText  : string.Empty;
                }
            }
        }

        #endregion
        
        #region Showpopup

        public void ShowPopup()
        {
            // Without a breadcrumb control there is nothing to browse, so no popup is shown.
            if (_breadCrumbControl != null)
            {
                WizardContainer popContainer = new WizardContainer();
                _breadcrumbPopUpControl = new BreadCrumbPopupControl();
                _breadcrumbPopUpControl.Tag=Tag;
                // The popup receives the same breadcrumb instance, so selections made in it are
                // read back here through breadCrumbControl.
                _breadcrumbPopUpControl.breadCrumbControl = breadCrumbControl;
                _breadcrumbPopUpControl.LoaderAnimationStart();
                popContainer.AddPage(_breadcrumbPopUpControl);

                Popup popup = MainPage.ShowPopup(popContainer, null,true);
             

                // The wizard is given the popup's drag panel so it can be moved like other popups.
                Panel panel = MainPage.GetPopupDragPanel(popup);
                popContainer.SetDragPanel(panel);

                // The variable is declared as null first so the lambda can refer to itself and
                // unsubscribe inside its own body.
                EventHandler popContainer_Closed = null;
                popContainer_Closed = new EventHandler((a, c) =>
                {
                    // The selection copy is taken and the text box updated only when the wizard
                    // finished. Closing it any other way leaves the previous text and copy
                    // untouched.
                    if (popContainer.Finished)
                    {
                        validateWaterMarkContents();
                        getBreadCrumbProperties();
                        // Reading url rebuilds the path from the breadcrumb's current XML and the
                        // item just copied into _breadCrumbItem.
                        txtFolderFilePath.SetValue(url);

                    }

                    // Teardown runs on every close, whether or not the wizard finished.
                    popContainer.Dispose();
                    popup.IsOpen = false;
                    popup.Child = null;
                    // Unsubscribing and clearing the locals removes this handler's references to
                    // the closed container and popup.
                    popContainer.Closed -= popContainer_Closed;
                    popContainer_Closed = null;
                    popContainer = null;
                    popup = null;
                    // removeBreadCrumb runs while the popup content still exists. The content
                    // panel is emptied afterwards, and the popup control is disposed last.
                    _breadcrumbPopUpControl.removeBreadCrumb();
                    ((Panel)_breadcrumbPopUpControl.Content).Children.Clear();
                    _breadcrumbPopUpControl.Dispose();

                });
                popContainer.Closed += popContainer_Closed;
            }
        }
        #endregion


        #region Public GET Properties!

        public SourceCode.WebDesigner.DesignerPlugin.General.Client.BreadCrumbPopupControl breadcrumbPopUpControl { get { return _breadcrumbPopUpControl; } }

        internal BreadCrumbPopupControl _breadcrumbPopUpControl;

        internal BreadCrumbControl _breadCrumbControl;
        public BreadCrumbControl breadCrumbControl { get { return _breadCrumbControl; } set { _breadCrumbControl = value; } }

        /// <summary>
        /// Exposes the inner watermark text box, so callers can read or set its content directly.
        /// </summary>
        public WatermarkExpressionBuilder waterMarkExpressionBuilder { get { return txtFolderFilePath; } }

        public Button getEllipsesButton { get { return EllipsesButton; } }
        
        public bool isRequired { get { return _isRequired; } set { _isRequired = value; } }

        public bool isValid { get { return _isValid; } set { _isValid = value; } }

        /// <summary>
        /// Reading calls pathFromButtonXML first, so the getter always returns the path built from
        /// the breadcrumb's current XML and selected item.
        /// </summary>
        public string url { get { pathFromButtonXML(); return _url; } set { _url = value; } }
       

        #endregion 
        
        #region EvevntHandlers

        /// <summary>
        /// Subscribers run before the popup is created. If BrowseClick has no subscribers, clicking
        /// the button does nothing at all.
        /// </summary>
        private void EllipsesButton_Click(object sender, RoutedEventArgs e)
        {
            if (BrowseClick != null)
            {
                BrowseClick(this, e);
                ShowPopup();
                
            }
        }

        #endregion

        #region BreadCrumb Events
        /// <summary>
        /// The breadcrumb's own sender and arguments are passed through unchanged.
        /// </summary>
        private void breadCrumbControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (BreadCrumbLoaded != null)
            {
                BreadCrumbLoaded(sender, e);
            }
        }

        /// <summary>
        /// The copy is refreshed only when a DoubleClicked subscriber exists, and before it runs,
        /// so the subscriber can read the Selected* properties.
        /// </summary>
        public void breadCrumbControl_DoubleClicked(object sender, EventArgs e)
        {
            if (DoubleClicked != null)
            {
                getBreadCrumbProperties();
                DoubleClicked(sender, e);
            }
        }

        /// <summary>
        /// Unlike getBreadCrumbProperties, this reads the four values straight from the breadcrumb
        /// and leaves SelectedItem unchanged.
        /// </summary>
        public void breadCrumbControl_LinkButtonClicked(object sender, EventArgs e)
        {
            if (LinkButtonClicked != null)
            {
                itemData = _breadCrumbControl.SelectedItemData;
                itemText = _breadCrumbControl.SelectedItemText;
                crumbItemData = _breadCrumbControl.SelectedCrumbData;
                crumbItemText = _breadCrumbControl.SelectedCrumbText;
                LinkButtonClicked(sender, e);
            }
        }

        /// <summary>
        /// As with a double-click, the copy is refreshed only when there is a subscriber, and
        /// before it runs.
        /// </summary>
        public void breadCrumbControl_SelectedItemChanged(object sender, EventArgs e)
        {
            if (SelectedItemChanged != null)
            {
                getBreadCrumbProperties();
                SelectedItemChanged(sender, e);
            }
        }
        #endregion

        #region BreadCrumb Public Properties

        public string SelectedCrumbData
        {
            get { return crumbItemData; }
        }

        /// <summary>
        /// Shares crumbItemData with SelectedCrumbData, so setting this id also changes
        /// SelectedCrumbData.
        /// </summary>
        public string SelectedCrumbId
        {
            get
            {
                return crumbItemData;
            }

            set
            {
                crumbItemData = value;
            }
        }

        public string SelectedCrumbText
        {
            get { return crumbItemText; }
        }

        public BreadCrumbItemControl SelectedItem
        {
            get { return _breadCrumbItem; }
        }

        public string SelectedItemData
        {
            get { return itemData; }
        }

        public string SelectedItemText
        {
            get { return itemText; }
        }
        #endregion


        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #region IDragDrop public Methods
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }
        /// <summary>
        /// The position is measured relative to the text box, but the bounds come from this
        /// control's size. X must be strictly between 0 and the width, and Y above 0 and at most
        /// the height, so a point at (0, 5) is rejected and null is returned.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop dropTarget = null;

            Point pt = e.GetPosition(txtFolderFilePath);
            if ((pt.X > 0 && pt.X < this.ActualWidth) && (pt.Y > 0 && pt.Y <= this.ActualHeight))
            {
                dropTarget = txtFolderFilePath.OnDragOver(dragData, e);
            }

            return dropTarget;
        }
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }


        #endregion

        /// <summary>
        /// The four handlers added in the constructor are removed. New delegate instances still
        /// match because delegate equality compares the target and the method.
        /// </summary>
        public void Dispose()
        {
            breadCrumbControl.DoubleClicked -= new System.EventHandler(this.breadCrumbControl_DoubleClicked);
            breadCrumbControl.LinkButtonClicked -= new System.EventHandler(this.breadCrumbControl_LinkButtonClicked);
            breadCrumbControl.SelectedItemChanged -= new System.EventHandler(this.breadCrumbControl_SelectedItemChanged);
            breadCrumbControl.Loaded -= new System.Windows.RoutedEventHandler(this.breadCrumbControl_Loaded);
          
        }
    }
}
