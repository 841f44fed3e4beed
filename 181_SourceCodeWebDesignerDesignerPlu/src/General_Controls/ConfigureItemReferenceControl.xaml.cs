/*
 * Wizard page that offers two drop-downs over one XML list of item references. The reference box
 * shows only the first reference, by its SmartObject display name, while the view box lists every
 * reference by view display name. Init stores the list and preselects the view whose InstanceID
 * equals the view instance read from selectedData. TryFinish requires both selections, and
 * ViewName and ReferenceName return the text of the selected XML elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    public partial class ConfigureItemReferenceControl : UserControl, IWizardControl
    {
        /// <summary>
        /// Reference list from Init; each child needs SmartObjectDisplayName, ViewDisplayName and
        /// InstanceID elements, or populating throws.
        /// </summary>
        private XElement _elReferences;
        
        public ConfigureItemReferenceControl()
        {
            InitializeComponent();

            frameControl.Text = Resources.ConfigureItemRefControl_FrameText;
            lblItemRef.Text = Resources.ConfigureItemRefControl_ItemRefLabelText;
            lblView.Text = Resources.ConfigureItemRefControl_ViewLabelText + ":";

            // Both boxes start empty with nothing selected and show default prompt text, so
            // TryFinish fails until PopulateDropDowns makes a selection.
            cboReference.ClearItems();
            cboReference.SelectedItemData = null;
            cboReference.SetDefaultText(Resources.ConfigureItemRefControl_DefaultSelectReferenceText);

            cboView.ClearItems();
            cboView.SelectedItemData = null;
            cboView.SetDefaultText(Resources.ConfigureItemRefControl_DefaultSelectViewText);
        }


        /// <summary>
        /// Call after construction. With null selectedData the target id stays empty, so a view is
        /// preselected only if its InstanceID is also empty.
        /// </summary>
        public void Init(XElement References, string selectedData)
        {
            _elReferences = References;

            var viewInstanceId = "";
            // selectedData must be well-formed XML, or XElement.Parse throws before any drop-down
            // is filled.
            if (selectedData != null)
                viewInstanceId = General.GetViewInstance(XElement.Parse(selectedData));

            PopulateDropDowns(viewInstanceId);
        }

        private void PopulateDropDowns(string selectedViewID)
        {
            if (_elReferences != null)
            {
                // The break stops after the first element, so the reference box holds and selects
                // that one entry only; an empty or null list leaves it unselected.
                foreach(XElement el in _elReferences.Elements())
                {
                    cboReference.AddItem(el.Element("SmartObjectDisplayName").Value, el);
                    cboReference.SelectedItemData = el;
                    cboReference.Select();
                    break;
                }

                // Every reference becomes a view option; if several share the target InstanceID,
                // the last one stays selected.
                foreach (XElement el in _elReferences.Elements())
                {
                    cboView.AddItem(el.Element("ViewDisplayName").Value, el);
                    if (el.Element("InstanceID").Value == selectedViewID)
                    {
                        cboView.SelectedItemData = el;
                        cboView.Select();
                    }
                }
            }
        }




        /// <summary>
        /// Returns the selected element's ToString, which for an XElement is its whole XML rather
        /// than only the display name.
        /// </summary>
        public string ViewName
        {
            get { return cboView.SelectedItemData != null ? cboView.SelectedItemData.ToString() : string.Empty; }
        }

        public string ReferenceName
        {
            get { return cboReference.SelectedItemData != null ? cboReference.SelectedItemData.ToString() : string.Empty; }
        }

        #region IWizardControl Members

        public void ApplyToActivity(Activity activity)
        {
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool BeforeNext()
        {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public string ContextBrowserType
        {
            get { return ""; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return false; }
        }

        /// <summary>
        /// Back and Next are forced on whatever the page's completeness.
        /// </summary>
        public bool ForceAllowBackButton()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return true;
        }

        public int HelpId
        {
            get { return -1; }
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { value = false; }
        }

        public System.Windows.Point Location
        {
            get { return default(System.Windows.Point); }
            set { }
        }

        /// <summary>
        /// Reports initialization immediately, because this page loads nothing asynchronously.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public void OnActivated()
        {
        }

        public void OnClose()
        {
        }

        public void OnDeactivated()
        {
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public string PageHeading
        {
            get { return ""; }
        }

        public string PageTitle
        {
            get { return ""; }
        }

        public double RequiredHeight
        {
            get { return 90; }
        }

        public double RequiredWidth
        {
            get { return 365; }
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return false;
            }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetDragPanel(Panel panel)
        {
        }

        /// <summary>
        /// The container is not kept, since this page never starts navigation itself.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
        }
        
        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }
        
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        /// <summary>
        /// A missing reference fails without any message, which happens when the list was null or
        /// empty; a missing view shows the required-field prompt instead.
        /// </summary>
        public bool TryFinish()
        {
            if (cboReference.SelectedItemData == null)
            {
                return false;
            }
            if (cboView.SelectedItemData == null)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(String.Format(Resources.RequiredField, Resources.ConfigureItemRefControl_ViewLabelText), false);
                return false;
            }
            return true;
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }


        #endregion

        /// <summary>
        /// Selection handlers do nothing, because choices are read only through ViewName,
        /// ReferenceName and TryFinish.
        /// </summary>
        private void cboReference_Selected(object sender, EventArgs e)
        {
        }

        private void cboView_Selected(object sender, EventArgs e)
        {
        }
    }
}
