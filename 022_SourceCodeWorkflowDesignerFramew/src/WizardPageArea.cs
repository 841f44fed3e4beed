using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Represents the scrollable area that lists the wizard pages
    /// </summary>
    public class WizardPageArea : ItemsControl, IDisposable
    {
        #region Fields
        /// <summary>
        /// Template parts filled in OnApplyTemplate; they stay null until the template is applied.
        /// </summary>
        private Button LeftScrollButton;
        private Button RightScrollButton;
        private ScrollViewer Scroller;
        /// <summary>
        /// Compared against 560 in SetScrollButtonState to decide whether the scroll buttons are
        /// enabled.
        /// </summary>
        private double _viewportWidth;
        /// <summary>
        /// Keeps its own copy of the items, because a Reset notification carries no OldItems and
        /// these are needed to unhook and dispose each one.
        /// </summary>
        private List<WizardPageAreaItem> _referenceList = null;
        private bool _isDisposed = false;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a page is clicked
        /// </summary>
        public event EventHandler PageClicked;
        #endregion

        #region Construction / Destruction
        static WizardPageArea()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPageArea), new FrameworkPropertyMetadata(typeof(WizardPageArea)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPageArea"/> class.
        /// </summary>
        public WizardPageArea()
        {
            _referenceList = new List<WizardPageAreaItem>();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding
        /// layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method
        /// is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The hard casts mean the template must supply a LeftScrollButton, a RightScrollButton
            // and a Scroller of these exact types, or the cast or the Click hookup throws.
            LeftScrollButton = (Button)this.GetTemplateChild("LeftScrollButton");
            LeftScrollButton.Click += new RoutedEventHandler(LeftScrollButton_Click);

            RightScrollButton = (Button)this.GetTemplateChild("RightScrollButton");
            RightScrollButton.Click += new RoutedEventHandler(RightScrollButton_Click);

            Scroller = (ScrollViewer)this.GetTemplateChild("Scroller");

            // Runs only when the template is applied, so the scroll button state is not refreshed
            // on later changes.
            SetScrollButtonState();
        }

        /// <summary>
        /// Called when the <see cref="P:System.Windows.Controls.ItemsControl.Items"/> property changes.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Every added item must be a WizardPageAreaItem, or the foreach cast throws.
                foreach (WizardPageAreaItem tempItem in e.NewItems)
                {
                    tempItem.MouseLeftButtonUp += new MouseButtonEventHandler(pageItem_MouseLeftButtonUp);
                    _referenceList.Add(tempItem);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removed items are disposed here, so an item removed from the list cannot be
                // added again.
                foreach (WizardPageAreaItem tempItem in e.OldItems)
                {
                    tempItem.MouseLeftButtonUp -= new MouseButtonEventHandler(pageItem_MouseLeftButtonUp);
                    tempItem.Dispose();
                    _referenceList.Remove(tempItem);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset passes no OldItems, so this walks the reference list kept by the Add
                // branch.
                foreach (WizardPageAreaItem tempItem in _referenceList)
                {
                    tempItem.MouseLeftButtonUp -= new MouseButtonEventHandler(pageItem_MouseLeftButtonUp);
                    tempItem.Dispose();
                }

                _referenceList.Clear();
            }
        }

        /// <summary>
        /// Passes the clicked WizardPageAreaItem as sender, so listeners can read its WizardPage.
        /// </summary>
        void pageItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PageClicked != null)
                PageClicked(sender, e);
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Finalizes an instance of the <see cref="WizardPageArea"/> class.
        /// </summary>
        ~WizardPageArea()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == true)
                return;

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Performs the actual work of disposing the underlying components
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Items and _referenceList usually hold the same objects, so each item may be disposed
            // twice.
            if (disposing)
            {
                //Remove each item from collection
                if (Items != null)
                {
                    foreach (WizardPageAreaItem pageItem in Items)
                    {
                        pageItem.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(pageItem_MouseLeftButtonUp);
                        pageItem.Dispose();
                    }

                    Items.Clear();
                }

                //Remove each item from List
                if (_referenceList != null && _referenceList.Count > 0)
                {
                    foreach (WizardPageAreaItem pageItem in _referenceList)
                    {
                        pageItem.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(pageItem_MouseLeftButtonUp);
                        pageItem.Dispose();
                    }

                    _referenceList.Clear();
                }

                
                if (LeftScrollButton != null)
                    LeftScrollButton.Click -= new RoutedEventHandler(LeftScrollButton_Click);

                if (RightScrollButton != null)
                    RightScrollButton.Click -= new RoutedEventHandler(RightScrollButton_Click);
                
                LeftScrollButton = null;
                RightScrollButton = null;
                Scroller = null;
            }


            // Runs on both paths; it drops the reference list, so after finalization any later
            // OnItemsChanged would find it null.
            _referenceList = null;
            PageClicked = null;

            //don't dispose unmanaged resources, just set to null
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return _isDisposed; } }
        #endregion

        #region internal / private Methods

        private void RightScrollButton_Click(object sender, RoutedEventArgs e)
        {
            // Scroller is null before the template is applied or after Dispose, so these handlers
            // rely on both.
            Scroller.PageRight();
        }

        private void LeftScrollButton_Click(object sender, RoutedEventArgs e)
        {
            Scroller.PageLeft();
        }

        private void SetScrollButtonState()
        {
            // 560 is a fixed width in device-independent units; both buttons are enabled only when
            // the viewport is wider than that.
            if (_viewportWidth > 560)
            {
                LeftScrollButton.IsEnabled = true;
                RightScrollButton.IsEnabled = true;
            }
            else
            {
                LeftScrollButton.IsEnabled = false;
                RightScrollButton.IsEnabled = false;
            }
        }

        internal void RefreshPages()
        {
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Sets the CurrentPage.
        /// </summary>
        /// <value>The CurrentPage.</value>
        public IWizardPage CurrentPage
        {
            // Write-only. Items whose WizardPage equals value are selected and all others cleared;
            // a null value or a page that is not in the list leaves nothing selected.
            set
            {
                foreach (WizardPageAreaItem listItem in Items)
                {
                    listItem.IsSelected = false;

                    // Throws if any item was built without a page, because WizardPage is then
                    // null.
                    if (listItem.WizardPage.Equals(value))
                    {
                        listItem.IsSelected = true;
                    }
                }
            }
        }

        #endregion
    }
}
