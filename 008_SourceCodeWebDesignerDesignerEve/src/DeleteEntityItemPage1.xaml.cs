/*
 * First and only visible step of a CRM "delete entity item" wizard: the user picks which item to
 * delete from references created by earlier user events, or the context entity.
 * InitializeBaseCrmItem restores saved values, fills the combo box and selects an entry. It
 * finishes the wizard at once when there is exactly one choice and cancels it when there is none.
 * Each selection sets server, organization and entity type either from the activity's inputs or
 * from the chosen reference field's Settings. ApplyToActivity writes the chosen reference back and
 * serializes the event data into the activity.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Collections.Generic;
using static Sourcecode.WebDesigner.Designer.Page;

using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.Designer.Events.CRM
{
    public partial class DeleteEntityItemPage1 : BaseCrmItemPage
    {
        #region Private Variables
        private Panel _dragPanel;
        #endregion

        #region Constructors

        public DeleteEntityItemPage1()
        {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The context browser shows neither data fields nor reference fields for this page.
        /// </summary>
        public override bool ShowDataFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        public override bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the selected reference in the ItemReference input and writes the event XML to the
        /// activity; a missing or duplicated ItemReference input makes Single throw, which is shown
        /// as a message.
        /// </summary>
        public override void ApplyToActivity(Activity activity)
        {
            try
            {
                InputList.Single(tmp => tmp.Element("Name").Value == "ItemReference").Element("Value").Value = this.ItemReference;
                XDocEventData.ToString();
                activity.WizardEventXml = XDocEventData.ToString();
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
        }
        public override string PageTitle
        {
            get { return Resource.DeleteWizardStepHeadingPage1; }
        }

        /// <summary>
        /// Finishing is always allowed; the combo box always has a selection once references exist,
        /// and with none the wizard is cancelled during initialization.
        /// </summary>
        public override bool TryFinish()
        {
            return true;
        }

        public override string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public override void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        /// <summary>
        /// Restores the saved server, organization, entity type and reference, then lists the
        /// references available to this activity. The context-entity marker is shown with a
        /// localized label but keeps the marker as its data, so the handler can recognize it.
        /// </summary>
        public override void InitializeBaseCrmItem(Process process, Activity activity)
        {
            lblReferenceItem.Text = Resource.ReferenceItem;
            txtHeader.Text = Resource.DeletePageOneSectionHeader;

            this.Organization = LoadPropertyValue("OrganizationName");
            this.EntityType = LoadPropertyValue("EntityType");
            this.CRMServer = LoadPropertyValue("CrmServerUrl");
            this.ItemReference = LoadPropertyValue("ItemReference");

            List<string> references = new List<string>();
            References references_manager = new References(this.XDocEventData);
            references = references_manager.GetCreatedUserEventReferrences(activity, process, this.IsInCrm);

            if (references.Count > 0)
            {
                foreach (string reference in references)
                {
                    if (reference == References.ISCONTEXTENTITY)
                    {
                        cboReferencedItem.AddItem(Resource.CurrentEntityItem, References.ISCONTEXTENTITY);
                    }
                    else
                    {
                        cboReferencedItem.AddItem(reference, reference);
                    }

                }
                // The handler is attached for later user choices and also called directly after
                // the initial selection, so the page's properties match the first selected entry.
                cboReferencedItem.Selected += new EventHandler(cboReferencedItem_Selected);
                // A previously saved reference is reselected; otherwise the first entry is used.
                if (!string.IsNullOrEmpty(this.ItemReference))
                {
                    cboReferencedItem.SelectedItemData = this.ItemReference;
                    cboReferencedItem.Select();
                    cboReferencedItem_Selected(null, null);
                }
                else
                {
                    cboReferencedItem.SelectFirst();
                    cboReferencedItem_Selected(null, null);
                }

                // With only one possible reference there is nothing to choose, so the wizard
                // finishes immediately.
                if (references.Count == 1)
                {
                    CurrentWizardContainer.InvokeFinish();
                }
            }
            else
            {
                if (!WindowClosed)
                {
                    MainPage.ShowMessage(Resource.NoReferencesFound, false);
                }

                // With no references the user is told (if the window is still open) and the wizard
                // is cancelled.
                CurrentWizardContainer.InvokeCancel();
            }
        }

        public override void Dispose()
        {
        }
        #endregion

        #region Control Events

        /// <summary>
        /// Context entity: values come from the activity's own inputs. Any other reference: the
        /// process reference field with that name is looked up and its Settings parsed. Without a
        /// break in the loop, the last field with a matching name wins.
        /// </summary>
        void cboReferencedItem_Selected(object sender, EventArgs args)
        {
            this.ItemReference = this.cboReferencedItem.SelectedItemData.ToString();
            if (this.ItemReference == References.ISCONTEXTENTITY)
            {
                this.Organization = LoadInputPropertyValue("OrganizationName");
                this.EntityType = LoadInputPropertyValue("EntityType");
                this.CRMServer = LoadInputPropertyValue("CrmServerUrl");
                this.ItemReference = References.ISCONTEXTENTITY;

                return;
            }

            ReferenceField referenceFieldType = null;

            for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
            {
                if (this.ItemReference == MainApplicationControl.Process.ReferenceFields[i].Name)
                {
                    referenceFieldType = MainApplicationControl.Process.ReferenceFields[i];
                }
            }

            // Settings are stored as sibling elements without a single root, so they are wrapped
            // in a root element before parsing; e.g.
            // "<webServiceUrl>u</webServiceUrl><organizationName>o</organizationName><entityName>e</entityName>"
            // gives CRMServer u, Organization o and EntityType e.
            var settings = XElement.Parse(string.Format("<root>{0}</root>", referenceFieldType.Settings));

            this.CRMServer = settings.Element("webServiceUrl").Value;
            this.Organization = settings.Element("organizationName").Value;
            this.EntityType = settings.Element("entityName").Value;
        }
        #endregion
    }
}
