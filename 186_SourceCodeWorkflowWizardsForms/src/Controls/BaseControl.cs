/*
 * Base for the wizard's page controls: it localizes the strings of the element named MainGrid once
 * initialized and exposes the wizard taken from DataContext. It defines the LoadData, Validate and
 * SaveData sequence whose base versions set the IsActive and IsConfigured flags that subclasses
 * read.
 */
namespace SourceCode.Workflow.Wizards.Forms.Controls
{
    using System.Windows.Controls;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.Wizards.Forms.Interfaces;

    public class BaseControl : UserControl
    {
        public BaseControl()
            : base()
        {
            this.Initialized += new System.EventHandler(BaseControl_Initialized);
        }

        void BaseControl_Initialized(object sender, System.EventArgs e)
        {
            InitializeResources();
        }

        protected Image GetImage(System.Drawing.Bitmap image)
        {
            Image retVal = new Image();
            retVal.Source = WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
            return retVal;
        }

        protected virtual void InitializeResources()
        {
            Grid mainGrid = this.FindName("MainGrid") as Grid;
            // The using block disposes the resource manager after the grid is localized.
            using (ResManager manager = new ResManager("SourceCode.Workflow.Wizards.Forms.Resources.Strings"))
            {
                manager.InitializeResources(mainGrid);
            }
        }

        internal IFormsWizard FormsWizard
        {
            get
            {
                // A null DataContext gives null; any other non-wizard object makes the cast throw.
                return (IFormsWizard)this.DataContext;
            }
        }

        /// <summary>
        /// Overrides should call this so IsActive marks the page as loaded.
        /// </summary>
        internal virtual void LoadData()
        {
            this.IsActive = true;
        }

        internal virtual bool Validate()
        {
            return true;
        }

        internal virtual void SaveData()
        {
            // Overrides call this last so IsConfigured stops later loads from overwriting the
            // user's edits.
            this.IsConfigured = true;
        }

        protected bool IsConfigured { get; set; }
        protected bool IsActive { get; set; }
    }
}
