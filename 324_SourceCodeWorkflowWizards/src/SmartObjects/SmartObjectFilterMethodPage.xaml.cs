/*
 * A wizard page that edits a filter for the SmartObject field part through a filter editor
 * control. On activation it gives the editor the host window, the wizard context and the field
 * part. Validation is left to the editor. On leaving the page, the editor's filters and groups are
 * stored on the field part as a new MethodFilter.
 */
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design.Filters;
using SourceCode.Workflow.Wizards.SmartObjects.Filter;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
    /// <summary>
    /// Interaction logic for SmartObjectFilterMethodPage.xaml
    /// </summary>
    public partial class SmartObjectFilterMethodPage
    {
        #region Constructors

        public SmartObjectFilterMethodPage()
        {
            InitializeComponent();
            viewFilter.Page = this;

            this.TitleBarContent = SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.SmartObjectFilterMethodPageHeader;
            this.InfoBarContent = SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource.SmartObjectFilterMethodPageInfo;
        }

        #endregion

        #region Overrides

        protected override bool OnActivate()
        {
            // The explicit cast throws if the wizard is not a PropertyWizard.
            viewFilter.ParentWindow = ((PropertyWizard)SmartObjectWizard).Host.AvalonWindowObject as System.Windows.Window;
            viewFilter.Context = SmartObjectWizard.Context;
            viewFilter.SmartFormat = SmartObjectWizard.SmartObjectFieldPart;
            // Runs after the three assignments so the editor starts with them set.
            viewFilter.Activate();
            return true;
        }

        protected override bool OnValidate()
        {
            return viewFilter.Validate();
        }

        protected override bool OnDeactivate()
        {
            viewFilter.Deactivate();

            // Each time the page is left, a new MethodFilter replaces whatever filter the field
            // part held.
            MethodFilter mf = new MethodFilter();
            mf.Items = viewFilter.Filters;
            mf.Groups = viewFilter.Groups;
            SmartObjectWizard.SmartObjectFieldPart.Filter = mf;

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (viewFilter != null)
                {
                    viewFilter.Dispose();
                }
            }
            // Cleared even when disposing is false.
            viewFilter = null;
        }
        #endregion

        #region Properties

        private SmartObjectEventWizard SmartObjectWizard
        {
            // Null when the wizard is another type, so member access through it would throw.
            get { return Wizard as SmartObjectEventWizard; }
        }
        #endregion

    }
}
