using System.Diagnostics.CodeAnalysis;
using SourceCode.Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.DesignerFramework
{
    /// <summary>
    /// Represents a wizard page shown in the <see cref="WizardPageArea"/>
    /// </summary>
    public class WizardPageAreaItem : Control, IDisposable
    {
        #region Fields

        IWizardPage _page = null;

        #region DP Fields
        internal static readonly DependencyProperty ToolTipVisibilityProperty = DependencyProperty.Register("ToolTipVisibility", typeof(Visibility), typeof(WizardPageAreaItem), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Is Selected
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(WizardPageAreaItem), new UIPropertyMetadata(false));
        #endregion
        #endregion

        #region Construction / Destruction
        static WizardPageAreaItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPageAreaItem), new FrameworkPropertyMetadata(typeof(WizardPageAreaItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPageAreaItem"/> class.
        /// </summary>
        public WizardPageAreaItem() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPageAreaItem"/> class.
        /// </summary>
        /// <param name="page">The page.</param>
        public WizardPageAreaItem(IWizardPage page)
        {
            // Page must be non-null, and the instance is cast to Visual below, so it must be a WPF
            // Visual.
            _page = page;
            _page.EnabledChanged += new EventHandler(_page_EnabledChanged);
            SetEnabled();
            // The thumbnail is a live VisualBrush of the page, so it repaints as the page changes.
            Background = new System.Windows.Media.VisualBrush((System.Windows.Media.Visual)(object)page);
        }

        void _page_EnabledChanged(object sender, EventArgs e)
        {
            SetEnabled();
        }
        
        /// <summary>
        /// Shows the tooltip only on items that are not selected.
        /// </summary>
        void IsSelectedChanged(object sender, EventArgs e)
        {
            if (!IsSelected)
                ToolTipVisibility = Visibility.Visible;
            else
                ToolTipVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disabled pages are drawn at half opacity; a change comes through EnabledChanged.
        /// </summary>
        private void SetEnabled()
        {
            if (_page.Enabled)
                this.Opacity = 1.0;
            else
                this.Opacity = 0.50;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the IWizardPage.
        /// </summary>
        /// <value>The IWizardPage.</value>
        public IWizardPage WizardPage
        {
            get { return _page; }
            // Setting this does not move the EnabledChanged handler to the new page; the old one
            // stays attached until Dispose.
            internal set { _page = value; }
        }

        internal Visibility ToolTipVisibility
        {
            get { return (Visibility)GetValue(ToolTipVisibilityProperty); }
            set { SetValue(ToolTipVisibilityProperty, value); }
        }
        
        /// <summary>
        /// Gets or sets the is selected.
        /// </summary>
        /// <value>The is selected.</value>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Finalizes an instance of the <see cref="WizardPageAreaItem"/> class.
        /// </summary>
        ~WizardPageAreaItem()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // There is no disposed flag, so repeat calls run again; they are harmless because
            // _page is null after the first.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actual work of disposing the underlying components
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
               
                // Unhooking here breaks the page's reference back to this item, so a longer-lived
                // page does not keep it alive.
                if (_page != null)
                {
                    _page.EnabledChanged -= new EventHandler(_page_EnabledChanged);
                }

                // Releases the VisualBrush that refers to the page.
                this.Background = null;
            }

            _page = null;

            //don't dispose unmanaged resources, just set to null
        }
        #endregion
    }
}
