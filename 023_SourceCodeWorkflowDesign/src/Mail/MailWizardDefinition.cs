/*
 * Declares the mail event's two wizard definitions, a property wizard and a main wizard, both
 * tagged with MailEventImage through K2Image. Each passes its constructors and Dispose straight to
 * its base class and adds no state of its own.
 */
using System.Resources;

using SourceCode.Workflow.Design.Mail.Resources;

using SourceCode.Workflow.Authoring;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.Mail
{
    #region MailPropertyWizardDefinition

    [K2Image(typeof(MailEventImage))]
    public class MailPropertyWizardDefinition : PropertyWizardDefinition
    {
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #region Constructors
        public MailPropertyWizardDefinition(): base()
        {
        }
        #endregion
    }
    #endregion

        #region MailWizardDefinition

    [K2Image(typeof(MailEventImage))]
    public class MailWizardDefinition : WizardDefinition
    {
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #region Constructors

        public MailWizardDefinition()
            : base()
        {
        }

        /// <summary>
        /// Hands the registered property wizard element to the WizardDefinition base unchanged.
        /// </summary>
        public MailWizardDefinition(WizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
        }

        #endregion
    }
    #endregion
}
