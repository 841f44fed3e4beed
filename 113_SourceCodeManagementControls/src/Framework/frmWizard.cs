/*
 * Hosts a multi-page wizard on top of frmDialog. Pages live in a collection that raises change
 * events, and the handler keeps CurrentPageIndex and the shown Page in step with additions,
 * removals and clears. Next and Back ask the current page to validate, lock navigation, then move
 * the index and call EnsureCurrentPage, which clamps it, shows the page and retitles the form. The
 * form registers itself as IWizardHostService during construction.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace SourceCode.Management.Controls.Framework
{
    public partial class frmWizard : frmDialog, IWizardHostService
    {
        public frmWizard()
            : this(null)
        {
        }

        /// <summary>
        /// Set to null in Dispose, and OnEnsureButtonState checks for that.
        /// </summary>
        private UserControlCollection _pages = new UserControlCollection();

        public frmWizard(IServiceProvider provider)
            : base(provider)
        {
            InitializeComponent();
            
            btnFinish.Text = Resources.FinishButtonText;

            // -1 means no page is selected; the first added page moves it to 0.
            CurrentPageIndex = -1;
            CalculateSize = false;
            PromptOnCancel = true;
            // Registers this form as IWizardHostService in the dialog's service container.
            this.GetRequiredService<System.ComponentModel.Design.IServiceContainer>().AddService(typeof(IWizardHostService), this);
            _pages.CollectionChanged += OnPageCollectionChanged;
        }

        private void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Control control = null;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Pages are cast to Control here, so each added IPage must derive from
                    // Control; it is docked to fill below.
                    control = (Control)e.NewItems[0];
                    if(CurrentPageIndex == -1)
                        CurrentPageIndex = 0;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Only removing the shown page moves the index. With three pages and index 2,
                    // removing the last page leaves index 1, and EnsureCurrentPage then shows
                    // Pages[1].
                    if (e.OldItems[0] == Page)
                    {
                        if (_pages.Count == 0)
                            Page = null;
                        else
                            CurrentPageIndex--;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    control = (Control)e.NewItems[0];
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Every page from the cleared list is deactivated and loses its provider
                    // before the selection is reset to none.
                    foreach(Controls.IPage p in e.OldItems)
                    {
                        p.Deactivate();
                        p.SetProvider(null);
                    }
                    Page = null;
                    CurrentPageIndex = -1;
                    break;
            }
            if(control != null)
            {
                control.Dock = DockStyle.Fill;
            }
            // Until the form is created, frmWizard_Load does this on load; Invoke runs the update
            // on the form's UI thread.
            if (Created)
            {
                Invoke(new Action(EnsureCurrentPage));
            }
        }

        public int CurrentPageIndex { get; private set; }
        
        public void Next()
        {
            try
            {
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                SpinnerActive = true;
                // Wizard pages are checked with ValidateNext and other pages with ValidateAccept;
                // the index only advances if the page's Finish also returns true.
                if ((Page is Controls.IWizardPage && ((Controls.IWizardPage)Page).ValidateNext()) ||
                    (!(Page is Controls.IWizardPage) && Page.ValidateAccept()))
                {
                    LockNavigation();
                    if (Page != null && Page.Finish())
                    {
                        CurrentPageIndex++;
                        EnsureCurrentPage();
                        Application.DoEvents();
                    }
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                SpinnerActive = false;
                SafeEnsureButtonState();
            }
        }

        public void Back()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                SpinnerActive = true;
                // Only pages that are not IWizardPage can go back here, and both ValidateCancel
                // and then Cancel must return true before the index drops by one.
                if (!(Page is Controls.IWizardPage) && Page.ValidateCancel())
                {
                    LockNavigation();
                    if (Page != null && Page.Cancel())
                    {
                        CurrentPageIndex--;
                        EnsureCurrentPage();
                        Application.DoEvents();
                    }
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                SpinnerActive = false;
                SafeEnsureButtonState();
            }
        }

        private void EnsureCurrentPage()
        {
            // Clamps the index into range. With two pages, an index of 3 becomes 1 and Pages[1] is
            // shown; with no pages, an index of 0 becomes -1 and Page is cleared.
            if (CurrentPageIndex >= Pages.Count)
                CurrentPageIndex = Pages.Count - 1;
            if (CurrentPageIndex < 0 && Pages.Count > 0)
                CurrentPageIndex = 0;
            else if (CurrentPageIndex == -1)
                Page = null;
            else 
                Page = Pages[CurrentPageIndex];
            this.Text = GetDialogText();
        }

        protected override void LockNavigation()
        {
            base.LockNavigation();
            // Next is disabled on top of the base lock; OnEnsureButtonState decides when it is
            // enabled again.
            btnNext.Enabled = false;
        }

        /// <summary>
        /// Exposed as a plain Collection, but edits still go through the overrides below and raise
        /// the change events.
        /// </summary>
        public Collection<Controls.IPage> Pages
        {
            get
            {
                return _pages;
            }
        }
        
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        private void frmWizard_Load(object sender, EventArgs e)
        {
            EnsureCurrentPage();
        }

        /// <summary>
        /// With a page, its Text, or a default resource when that is empty, is placed into the
        /// title format; with no page, the current caption is kept.
        /// </summary>
        protected override string GetDialogText()
        {
            if (Page != null)
            {
                var subTitle = Page.Text;
                subTitle = string.IsNullOrEmpty(subTitle) ? Resources.WizardDialogText : subTitle;
                return string.Format(Resources.WizardDialogTextFormat, subTitle);
            }
            return base.Text;
        }

        protected override void OnEnsureButtonState()
        {
            base.OnEnsureButtonState();
            if (_pages == null)
                return;
            // With three pages, indexes 0 and 1 take this branch and make Next the accept button,
            // while index 2 takes the last-page branch. Pages that are not IWizardPage move the
            // base's Finish state onto Next.
            if(CurrentPageIndex < Pages.Count - 1 && CurrentPageIndex >= 0)
            {
                if(Page is Controls.IWizardPage)
                {
                    btnNext.Enabled = ((Controls.IWizardPage)Page).ValidateNext();
                }
                else
                {
                    btnNext.Enabled = btnFinish.Enabled;
                    btnFinish.Enabled = false;
                }
                AcceptButton = btnNext;
            }
            else if(Pages.Count > 0 && CurrentPageIndex == Pages.Count-1)
            {
                btnNext.Enabled = false;
                AcceptButton = btnFinish;
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Back();
        }

        public void btnNext_Click(object sender, EventArgs e)
        {
            TopMost = false;
            Next();
        }

        FormBorderStyle IDialogHostService.BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
            set
            {
                // Fixed styles, including None, remove the maximize box; Sizable and every other
                // style keep it.
                switch (value)
                {
                    case FormBorderStyle.None:
                    case FormBorderStyle.FixedSingle:
                    case FormBorderStyle.Fixed3D:
                    case FormBorderStyle.FixedDialog:
                    case FormBorderStyle.FixedToolWindow:
                        MaximizeBox = false;
                        break;
                    case FormBorderStyle.Sizable:
                    default:
                        MaximizeBox = true;
                        break;
                }
                base.BorderStyle = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && _pages != null)
            {
                // Unsubscribing first keeps the Clear below from running the Reset handling on
                // pages that were just disposed.
                _pages.CollectionChanged -= OnPageCollectionChanged;
                foreach (var page in _pages)
                {
                    page.Dispose();
                }
                _pages.Clear();
            }
            _pages = null;
            base.Dispose(disposing);
            if (disposing && components != null)
            {
                components.Dispose();
            }
        }
    }

    internal class UserControlCollection : Collection<Controls.IPage>, INotifyCollectionChanged
    {
        public UserControlCollection() {}

        #region INotifyCollectionChanged Members
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion
        protected override void ClearItems()
        {
            // Items are copied before base.ClearItems empties them, and the copy goes with the
            // Reset action for the wizard's handler to walk.
            var old = new System.Collections.Generic.List<Controls.IPage>(Items);
            base.ClearItems();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset, old, 0));
            
        }

        protected override void InsertItem(int index, Controls.IPage item)
        {
            base.InsertItem(index, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal so the event can report which page left and from
            // where.
            var o = this[index];
            base.RemoveItem(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, o, index));
            
        }

        protected override void SetItem(int index, Controls.IPage item)
        {
            var o = this[index];
            base.SetItem(index, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, o, index));
            
        }
    }
}
