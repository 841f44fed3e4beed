using System;
using System.Windows;
using SourceCode.Forms.Authoring.Schemas;
using SourceCode.Forms.Client;
using SourceCode.Framework;
using SourceCode.K2.DesignSupport;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Plugins.Forms;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Wizards.Forms.Extensions;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
namespace SourceCode.Workflow.Wizards.Forms.Pages
{
    /// <summary>
    /// Base class for all ClientEvent pages of the Smart Forms wizard
    /// </summary>
    public class ClientEventWizardPageBase : FormsPage
    {
        /// <summary>
        /// Initializes a new ClientEventWizardPageBase instance
        /// </summary>
        public ClientEventWizardPageBase() : base() { }

        /// <summary>
        /// Initializes a new ClientEventWizardPageBase instance
        /// </summary>
        /// <param name="dataObject">The DataObject used by this page</param>
        /// <param name="formsWizard">The wizard this page is operating under</param>
        internal ClientEventWizardPageBase(ClientEventItem dataObject, IFormsWizard formsWizard) : base(dataObject, formsWizard) { }

        /// <summary>
        /// Returns the DataObject used by this page, cast as a ClientEventItem
        /// </summary>
        protected ClientEventItem ClientEventItem
        {
            get
            {
                // A non-null DataObject of another type yields null rather than an invalid cast,
                // so callers must handle null.
                if (DataObject != null && DataObject is ClientEventItem)
                    return (ClientEventItem)DataObject;
                return null;
            }
        }

        /// <summary>
        /// Returns the IFormsClientEventWizard this page is operating under, as declared by the GetFormsWizard EventHandler
        /// </summary>
        internal IFormsClientEventWizard ClientEventWizard
        {
            // Hard cast: this throws InvalidCastException if the page is hosted by a wizard that
            // does not implement IFormsClientEventWizard.
            get { return (IFormsClientEventWizard)FormsWizard; }
        }
    }
}
