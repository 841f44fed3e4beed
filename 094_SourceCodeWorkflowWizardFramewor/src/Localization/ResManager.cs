/*
 * Looks up localized strings by element name and writes them into the WPF controls of wizard
 * pages, canvases and panels. The ResourceManager base reads resources from the assembly that
 * called the constructor, and every lookup uses CultInfo, which is resolved once and then cached.
 * InitializeResources picks the top-level elements whose type is declared in the
 * System.Windows.Controls namespace and hands each to SetControlResources. SetControlResources
 * sets the element's own text, then recurses through group boxes, grids, stack panels, radio
 * buttons and check boxes via the Set helpers. Exceptions are caught and silently end that pass.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;

namespace SourceCode.Workflow.WizardFramework.Localization
{
    /// <summary>
    /// Resource manager that applies localized strings to wizard pages and their controls.
    /// </summary>
    public class ResManager : ResourceManager, IDisposable
    {
        /// <summary>
        /// The culture is resolved lazily. A _cultInfoId of -1 means none was given, and on first
        /// use the current thread UI culture is taken.
        /// </summary>
        private Assembly _execAssembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Cached after the first read of CultInfo; Dispose(bool) clears it, and the next read then
        /// resolves it again.
        /// </summary>
        private CultureInfo _cultInfo;
        private int _cultInfoId = -1;
        private bool _isDisposed = false;

        /// <summary>
        /// Exposes the instance itself, typed as a plain ResourceManager.
        /// </summary>
        public ResourceManager ResMngr
        {
            get
            {
                return this;
            }
        }

        public CultureInfo CultInfo
        {
            get
            {
                // The culture is fixed on first access, so a later change to the thread's UI
                // culture does not affect an instance that has already resolved it.
                if(_cultInfo == null)
                {
                    if(this._cultInfoId == -1)
                    {
                        _cultInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
                    }
                    else
                    {
                        _cultInfo = new CultureInfo(this._cultInfoId);
                    }
                }
                return _cultInfo;
            }
        }

        #region constructors
        #region ResManager(string ResourcePath)
        /// <summary>
        /// The base reads from the assembly that invokes this constructor, so resources must be
        /// embedded there under ResourcePath; this check rejects only the empty string.
        /// </summary>
        public ResManager(string ResourcePath) : base(ResourcePath, System.Reflection.Assembly.GetCallingAssembly())
        {
            if(ResourcePath == "")
            {
                throw new Exception("The resource path cannot be left emtpy!");
            }
        }
        #endregion
        #region ResManager(string ResourcePath, int CultureId)
        public ResManager(string ResourcePath, int CultureId) : base(ResourcePath, System.Reflection.Assembly.GetCallingAssembly())
        {
            if(ResourcePath == "")
            {
                throw new Exception("The resource path cannot be left emtpy!");
            }

            // Negative ids are refused, which keeps -1 meaning that no culture was given; zero
            // passes.
            if(CultureId < 0)
            {
                throw new Exception("CultureId cannot be smaller than zero.");
            }
            this._cultInfoId = CultureId;
        }
        #endregion
        #endregion
        #region public methods
        #region void InitializeResources(WizardPage page)
        /// <summary>
        /// Called by every wizardPage.
        /// Initializes the resources of the contents of the wizards wizardPage.
        /// </summary>
        /// <param name="page">The wizardPage containing the resources</param>
        public void InitializeResources(WizardPage page)
        {
            // The whole page pass shares one try block, so an exception in the title bar step also
            // skips the content and info bar steps.
            try
            {
                //add the title bar resources.
                if(page.IsTitleBarVisible && page.TitleBarContent is string)
                {
                    // Keys join the page name and a suffix: a page named Intro looks up
                    // Intro_TitleBarContent. A missing key yields null and leaves the content as
                    // it is.
                    string resString = GetString(string.Format("{0}_TitleBarContent", page.Name), this.CultInfo);
                    if(resString != null)
                    {
                        page.TitleBarContent = resString;
                    }
                }
           
                // A title bar whose content is a string, localized or not, matches neither branch
                // below.
                if(page.TitleBarContent is Control)
                {
                    this.SetControlResources(page.TitleBarContent);
                }
                else if(page.TitleBarContent is Panel)
                {
                        foreach(object o in (page.TitleBarContent as Panel).Children)
                    {
                        // Only children whose runtime type is declared in System.Windows.Controls,
                        // such as Button, Grid or TextBlock, are processed; types from other
                        // namespaces, including controls derived elsewhere, are skipped together
                        // with their subtrees.
                        if(o.GetType().Namespace == typeof(Control).Namespace)
                        {
                            SetControlResources(o);
                        }
                    }
                }
				
                // Only a Panel page body is localized; content of any other type is left
                // untouched.
                if(page.Content is Panel)
                {
                    foreach(object o in (page.Content as Panel).Children)
                    {
                        if(o.GetType().Namespace == typeof(Control).Namespace)
                        {
                            SetControlResources(o);
                        }
                    }
                }
                #region info bar resources
                // Uses the same key scheme as the title bar, e.g. Intro_InfoBarContent.
                if(page.IsInfoBarVisible && page.InfoBarContent is string)
                {
                    string resString = GetString(string.Format("{0}_InfoBarContent", page.Name), this.CultInfo);
                    if(resString != null)
                    {
                        page.InfoBarContent = resString;
                    }
                }
                if(page.InfoBarContent is Control)
                {
                    this.SetControlResources(page.InfoBarContent);
                }
                else if(page.InfoBarContent is Panel)
                {
                    foreach(object o in (page.InfoBarContent as Panel).Children)
                    {
                        if(o.GetType().Namespace == typeof(Control).Namespace)
                        {
                            SetControlResources(o);
                        }
                    }
                }
                #endregion
            }
            catch(Exception) {}
        }
        #endregion
        #region void InitializeResources(Canvas canvas)
        /// <summary>
        /// Applies the namespace filter to the canvas's direct children only; nested elements are
        /// reached through the recursion in SetControlResources.
        /// </summary>
        public void InitializeResources(Canvas canvas)
        {
			try
			{
                foreach (object obj in canvas.Children)
                {
                    if (obj.GetType().Namespace == typeof(Control).Namespace)
                    {
                        SetControlResources(obj);
                    }
                }
			}
			catch(Exception) {}
        }
        /// <summary>
        /// Runs the same pass for any other Panel; a Canvas argument binds to the more specific
        /// overload above.
        /// </summary>
        public void InitializeResources(Panel canvas)
        {
            try
            {
                foreach (object obj in canvas.Children)
                {
                    if (obj.GetType().Namespace == typeof(Control).Namespace)
                    {
                        SetControlResources(obj);
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion
        #endregion
        #region private methods
        #region void SetControlResources(Control ctrl)
        /// <summary>
        /// Sets the resources of all controls in a recursive way.
        /// </summary>
        /// <param name="obj">The control to set the resources for</param>
        private void SetControlResources(object obj)
        {
            // Recursive entry point; null arrives whenever a content or child slot is empty.
            if (obj == null)
                return;
            try
            {
                // IsSubclassOf excludes ContentControl itself, so a plain ContentControl is not
                // localized while derived types such as Label, Button and CheckBox are; the lookup
                // key is the control's Name.
                if (obj.GetType().IsSubclassOf(typeof(ContentControl)))
                {
                    ContentControl ctrl = (ContentControl)obj;
                    string resString = GetString(ctrl.Name, this.CultInfo);
                    if (resString != null)
                    {
                        // A found string replaces whatever content was there, nested elements
                        // included, so the helpers below then see the string instead.
                        ctrl.Content = resString;
                    }
                }

				// Each helper checks the type itself and returns if it does not match, so all of
				// them are tried in turn; one that throws skips the remaining calls for this
				// element.
				SetGroupBoxControls(obj);
                SetTextBlockText(obj);
                SetGridControls(obj);
                SetStackPanelControls(obj);
                SetRadioButtonControls(obj);
                SetCheckBoxControls(obj);
                SetHyperLinkText(obj);
            }
            catch (Exception) { }
        }
        #endregion
        private void SetRadioButtonControls(object obj)
        {
            if (obj is RadioButton)
            {
                RadioButton rBtn = (RadioButton)obj;
                // Only the content is walked here, because the RadioButton's own Name lookup has
                // already happened in SetControlResources.
                SetControlResources(rBtn.Content);
            }
        }

        private void SetGroupBoxControls(object obj)
        {
            if (obj is GroupBox)
            {
                GroupBox groupBox = (GroupBox)obj;
                // The header must be a Label and the content a GroupItem wrapping a Grid or
                // Canvas; any other shape throws, and the catch in SetControlResources ends the
                // pass for this group box.
                SetGroupBoxHeader(groupBox);
                SetGroupBoxContents(groupBox);
                SetControlResources(groupBox.Content);
            }
        }

        /// <summary>
        /// Children are recursed without the namespace filter used at the top level.
        /// </summary>
        private void SetStackPanelControls(object obj)
        {
            if (obj is StackPanel)
            {
                StackPanel stackPanel = (StackPanel)obj;
                foreach (object obj2 in stackPanel.Children)
                {
                    SetControlResources(obj2);
                }
            }
        }

        /// <summary>
        /// As with stack panels, every child is recursed, whatever its namespace.
        /// </summary>
        private void SetGridControls(object obj)
        {
            if (obj is Grid)
            {
                Grid grid = (Grid)obj;
                foreach (object obj2 in grid.Children)
                {
                    SetControlResources(obj2);
                }
            }
        }

        private void SetTextBlockText(object obj)
        {
            if(obj is TextBlock)
            {
                TextBlock block = obj as TextBlock;
                // Unlike content controls, an empty string counts as missing here and keeps the
                // current text.
                string resourceString = GetString(block.Name, CultInfo);
                if (resourceString != null && resourceString != "")
                {
                    // Setting Text replaces the block's inlines with a single run holding the
                    // string.
                    block.Text = resourceString;
                    foreach(object o in block.Inlines)
                    {
                        if (o is InlineUIContainer)
                        {
                            Inline inline = o as Inline;

                            if (inline is Hyperlink)
                            {
                                Hyperlink link = inline as Hyperlink;
                                link.Inlines.Add(GetString(link.Name, CultInfo));
                            }
                        }
                    }
                }
            }
        }

        #region private void SetGroupBoxContents(GroupBox groupBox)
        private void SetGroupBoxContents(GroupBox groupBox)
        {
            GroupItem gi = (GroupItem)groupBox.Content;
            UIElementCollection collection = null;
            if (gi.Content is Grid)
            {
                collection = ((Grid)gi.Content).Children;
            }
            else if (gi.Content is Canvas)
            {
                collection = ((Canvas)gi.Content).Children;
            }
            foreach (object o in collection)
            {
                SetControlResources(o);
            }
        }
        #endregion
        #region private void SetGroupBoxHeader(GroupBox groupBox)
        private void SetGroupBoxHeader(GroupBox groupBox)
        {
            // The header lookup uses the Label's Name, not the group box's.
            Label label = (Label)groupBox.Header;
            string resourceString = GetString(label.Name, CultInfo);
            if(resourceString != null && resourceString != "")
            {
                label.Content = resourceString;
            }
        }
        #endregion
        #region private void SetContentPresenter(object obj)
        private void SetContentPresenter(object obj)
        {
            ContentPresenter contentPresenter = (ContentPresenter)obj;
            SetControlResources(contentPresenter.Content);
        }
        #endregion
        #region private void SetBulletDecorator(object obj)
        private void SetBulletDecorator(object obj)
        {
        }
        #endregion
        #region private void SetCheckBoxControls(object obj)
        private void SetCheckBoxControls(object obj)
        {
            if(obj is CheckBox)
            {
                CheckBox checkBox = (CheckBox)obj;
                // The null-coalescing operator keeps the existing content when no resource is
                // found.
                checkBox.Content = GetString(checkBox.Name, CultInfo) ?? checkBox.Content;
                if(checkBox.Content != null)
                {
                    // Content, whether the resource string or an existing element, is localized
                    // recursively.
                    this.SetControlResources(checkBox.Content);
                    SetTextBlockText(obj);
                }
            }
        }
        #endregion
        #region private void SetComboBoxControls(object obj) {
        private void SetComboBoxControls(object obj)
        {
            if(obj is ComboBox)
            {
                foreach(ComboBoxItem cbit in ((ComboBox)obj).Items)
                {
                    cbit.Content =  GetString(cbit.Name, CultInfo);
                    if(cbit.Content != null)
                    {
                        this.SetControlResources(cbit.Content);
                    }
                }
            }
        }
        #endregion
        #region private void SetHyperLinkText(object obj)
        private void SetHyperLinkText(object obj)
        {
            if(obj is Hyperlink)
            {
                Hyperlink link = obj as Hyperlink;
                // An empty or missing string adds nothing; a found string is appended after any
                // existing inlines rather than replacing them.
                string resourceString = GetString(link.Name, CultInfo);
                if(resourceString != null && resourceString != "")
                {
                    link.Inlines.Add(resourceString);
                }
            }
        }
        #endregion
        #endregion
        #region #region Destructor

        /// <summary>
        /// Destructor
        /// </summary>
        ~ResManager()
        {
            Dispose(false);
            this._isDisposed = true;
        }
        #endregion
        #region #region IDisposable Members

        /// <summary>
        /// Dispose all used resources
        /// </summary>
        public void Dispose()
        {
            //Remove the object from finalization queue
            if (this._isDisposed)
                return;
            // The _isDisposed guard makes repeated calls run the cleanup only once, and
            // SuppressFinalize stops the finalizer from running it again.
            Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Dispose the resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            //Free all resource
            this._cultInfo = null;
            // Both references are dropped on either path, disposing or finalizing.
            this._execAssembly = null;

        }
        /// <summary>
        /// Is the object disposed?
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }
        #endregion
    }
}
