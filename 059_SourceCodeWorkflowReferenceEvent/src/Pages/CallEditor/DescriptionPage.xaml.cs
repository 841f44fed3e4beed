/*
 * Lets the user set a step's description inside the call-editor mini wizard. On activation the
 * page takes its ResultStep from GetLastPageResultStep and shows either the step's stored
 * CustomDescription or, when none is stored, its generated Description. The text box handler
 * records each non-empty user edit in _customName, and OnDeactivate writes that value back to
 * ResultStep.CustomDescription, so a custom value reaches the step only when the page is left.
 */
using System;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
    /// <summary>
    /// Interaction logic for DescriptionPage.xaml
    /// </summary>
    public partial class DescriptionPage : WizardPage, IHasResultStep, IPageAwareWizardPage
    {
        private readonly ReferenceEvent _referenceEvent;
        /// <summary>
        /// True only while OnActivate fills in the generated description, so that
        /// descriptionTextBox_TextChanged does not record it as a custom entry if the assignment
        /// raises TextChanged.
        /// </summary>
        private bool _settingDefault;
        string _customName;

        #region IHasResultStep Members

        /// <summary>
        /// Gets or sets the result step.
        /// </summary>
        /// <value>The result step.</value>
        public ReferenceEventStep ResultStep { get; private set; }
        #endregion

        #region IPageAwareWizardPage Members

        /// <summary>
        /// Gets or sets the property containing a collection of all pages in the wizard.
        /// </summary>
        public IWizardPage[] WizardPages { get; set; }

        /// <summary>
        /// Gets or sets the wizard host.
        /// </summary>
        /// <value>The wizard host.</value>
        public IWizardHostService WizardHost { get; set; }
        #endregion
        
        #region IWizardPage Members
        public int Index { get; set; }
        #endregion

        public DescriptionPage(ReferenceEvent referenceEvent)
        {
            InitializeComponent();
            _referenceEvent = referenceEvent;
        }

        protected override bool OnActivate()
        {
            ResultStep = this.GetLastPageResultStep<DescriptionPage>();

            // A null CustomDescription means the user has not overridden the text; the generated
            // default is shown and _customName is left unset here, so leaving the page without
            // typing stores null again.
            if(ResultStep.CustomDescription == null)
            {
                _settingDefault = true;
                descriptionTextBox.K2Field = new K2Field(new ValueTypePart(ResultStep.Description));
                _settingDefault = false;
            }
            else
            {
                descriptionTextBox.K2Field = new K2Field(new ValueTypePart(ResultStep.CustomDescription));
                _customName = ResultStep.CustomDescription;
            }
           
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // An empty string is stored as null, the same marker OnActivate reads as no custom
            // description.
            ResultStep.CustomDescription = (_customName == String.Empty) ? null : _customName;
            return base.OnDeactivate();
        }

        private void descriptionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_settingDefault && !String.IsNullOrEmpty(descriptionTextBox.K2Field.DesignTimeValue))
            {
                _customName = descriptionTextBox.K2Field.DesignTimeValue;
            }
        }

        public void OnWizardClosed()
        {
            
        }
    }
}
