/*
 * Property wizard for exception rules. Its constructor installs an exception wizard definition,
 * and Initialize, after the base setup, adds one ExceptionsActivity page bound to the item the
 * wizard was opened on. Disposal is left to the base class.
 */
#region Imports

using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;

#endregion Imports

namespace SourceCode.Workflow.Wizards.Exceptions
{
    [SourceCode.Configuration.ConfigurationName("Exception Rule", SourceCode.Configuration.LicensedComponentType.Basic)]
    [DisplayName("SourceCode.Workflow.Wizards.Exceptions.Resources.Resource", "ExceptionEventItemPropertyWizardDisplayName", typeof(SourceCode.Workflow.Wizards.Exceptions.ExceptionPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.Exceptions.Resources.Resource", "ExceptionEventItemPropertyWizardDescription", typeof(SourceCode.Workflow.Wizards.Exceptions.ExceptionPropertyWizard))]
    public class ExceptionPropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
    {
        #region Constructor

        public ExceptionPropertyWizard() : base()
        {
            // The definition is set in the constructor, so it is in place before the host calls
            // Initialize.
            base.Definition = new SourceCode.Workflow.Design.Exceptions.ExceptionPropertyWizardDefinition();
        }

        #endregion

        #region PropertyWizard Implementation

        public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.Initialize(e);
            // The parent is cast with as, so a parent that is not a PersistableContainerObject
            // reaches the page as null.
            this.Pages.Add(new ExceptionsActivity(e.Parent as PersistableContainerObject));
        }

        #endregion PropertyWizard Implementation

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
