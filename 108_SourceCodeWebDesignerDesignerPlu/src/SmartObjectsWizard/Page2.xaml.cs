/*
 * Wizard page that lets the user bind a SmartObject's exposed return properties to values, stored
 * in the activity's wizard event XML. Initialize reads the Returns elements and adds one list item
 * per exposed return, numbering the items 0, 1, 2 in document order. ApplyToActivity walks the
 * same elements in the same order and writes each item's value back. TryFinish blocks finishing
 * while the list reports a validation message, and Dispose releases the list and drops the stored
 * references.
 */
using System;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.ExpressionControls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using System.Windows;
using System.Windows.Input;
using Sourcecode.WebDesigner.Designer.SmartObjectService;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using C1.Silverlight.RichTextBox;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard
{
    public partial class Page2 : UserControl, IDisposable, IWizardControl, IEventWizardControl, IDragDrop
    {
        /// <summary>
        /// Set once by Dispose so that repeated calls return early; also reported through
        /// IsDisposed.
        /// </summary>
        bool _isDisposed = false;
        Panel _dragDropPanel = null;
        /// <summary>
        /// Set by SetWizardContainer and used by the Enter key handler to move to the next page;
        /// cleared by Dispose.
        /// </summary>
        WizardContainer _wizardContainer = null;
        Process _process;
        /// <summary>
        /// Stored by Initialize; PageHeading reads _activity, so Initialize must run before the
        /// heading is requested.
        /// </summary>
        Activity _activity;

        public Page2()
        {
            InitializeComponent();

            EnhancedList.lblFilterHeader.Text = SourceCode.WebDesigner.DesignerPlugin.General.Resources.SOWizardPage2Heading;
            // Fixed sizes for the list and its scroller; the list accepts only data fields as
            // drops and hides item checkboxes.
            EnhancedList.Height = 305;
            EnhancedList.Scroller.Height = 213;
            EnhancedList.AllowOnlyDataFieldsToBeDropped();
            EnhancedList.HideCheckbox = true;
            EnhancedList.TransverseDropValidation = true;
        }

        #region IWizardControl members

        /// <summary>
        /// Enables Sparkle! to dispose a control properly
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            EnhancedList.Dispose();
            EnhancedList.ClearItems();

            _dragDropPanel = null;
            _wizardContainer = null;
            _process = null;
            _activity = null;
        }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // Expects EventItemProperties/SmartObject to exist. Only a missing Returns element is
            // tolerated, and then the XML is written back unchanged apart from being reserialized.
            XDocument wizardXml = XDocument.Parse(activity.WizardEventXml);
            XElement el = wizardXml.Root.Element("EventItemProperties").Element("SmartObject").Element("Returns");
            if (el != null)
            {
                int iId = 0;
                // iId advances only for exposed items, so it matches the ids Initialize gave the
                // list items: with returns [exposed, hidden, exposed], the third element receives
                // the value stored under id 1.
                foreach (XElement item in el.Elements())
                {
                    // bool.Parse throws unless Exposed holds true or false in any case, so every
                    // return element must carry that child.
                    if (!bool.Parse(item.Element("Exposed").Value))
                    {
                        continue;
                    }

                    string xmlOfItem = EnhancedList.FindValueByName(iId.ToString()).Value;

                    // A non-empty value is stored, creating the Value child if needed; an empty
                    // value blanks an existing Value child but never adds one.
                    if (!String.IsNullOrEmpty(xmlOfItem))
                    {
                        if (item.Element("Value") == null)
                        {
                            item.Add(new XElement(XName.Get("Value")));
                        }
                        item.Element("Value").Value = xmlOfItem;
                    }
                    else
                    {
                        if (item.Element("Value") != null)
                        {
                            item.Element("Value").Value = String.Empty;
                        }
                    }

                    iId++;
                }
            }
            // Only the root element is serialized, so any XML declaration in the original text is
            // dropped.
            activity.WizardEventXml = wizardXml.Root.ToString();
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
            get { return String.Empty; }
        }

        public string ContextBrowserType
        {
            get { return String.Empty; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Reports the page as complete unconditionally; field validation is done in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }

        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }

        /// <summary>
        /// The page signals readiness synchronously, before this method returns.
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
            get { return _activity.DisplayName; }
        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.DesignerPlugin.General.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// Example: a page 400 high and 600 wide asks the host for 398 by 610.
        /// </summary>
        public double RequiredHeight
        {
           get {return this.Height-2;}
        }

        public double RequiredWidth
        {
            get { return this.Width + 10; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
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
            _dragDropPanel = panel;
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool TryFinish()
        {
            // ValidateFields(false) returns an empty string when all fields are valid; any other
            // text is shown to the user and stops the wizard from finishing.
            string validationMessage = EnhancedList.ValidateFields(false);
            if (!String.IsNullOrEmpty(validationMessage))
            {
                Page.MainPage.ShowMessage(validationMessage, false);
                return false;
            }
            else
            {
                return true;
            }

        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        #endregion

        #region IEventWizardControl Members

        /// <summary>
        /// Loads the exposed return properties into the list and refreshes the textbox layout once
        /// after the loop. Nothing is added when there is no Returns element.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            _process = process;
            _activity = activity;

            XDocument wizardXml = XDocument.Parse(activity.WizardEventXml);
            XElement el = wizardXml.Root.Element("EventItemProperties").Element("SmartObject").Element("Returns");
            if (el != null)
            {
                int iId = 0;
                foreach (XElement item in el.Elements())
                {
                    if (bool.Parse(item.Element("Exposed").Value))
                    {
                        // Value holds the previously stored binding XML; a missing Value child
                        // counts as no value.
                        String xmlOfItem = item.Element("Value") != null ? item.Element("Value").Value : String.Empty;

                        // The item is created with an empty Value, so a stored value is applied
                        // afterwards by id.
                        EnhancedList.AddItem(CreateXElementForObjectList(iId, item), false, true);
                        if (!String.IsNullOrEmpty(xmlOfItem))
                        {
                            EnhancedList.SetValueById(iId.ToString(), xmlOfItem);
                        }
                        iId++;
                    }
                }
                EnhancedList.UpdateTextboxesLayout();
            }
        }



        /// <summary>
        /// Builds the list item for one return. An element with SOType Text, Required true and
        /// DisplayName Name at id 2 gives an Item with datatype=Text, required=true, id=2, an empty
        /// Value, Title Name and Type Text. SOType, Required and DisplayName must all be present.
        /// </summary>
        private XElement CreateXElementForObjectList(int id, XElement el)
        {
            XElement ret = new XElement(XName.Get("Item"));
            ret.Add(new XAttribute(XName.Get("datatype"), el.Element("SOType").Value));
            ret.Add(new XAttribute(XName.Get("required"), el.Element("Required").Value));
            ret.Add(new XAttribute(XName.Get("id"), id.ToString()));
            ret.Add(new XElement(XName.Get("Value"), String.Empty));
            ret.Add(new XElement(XName.Get("Title"), el.Element("DisplayName").Value));            
            ret.Add(new XElement(XName.Get("Type"), el.Element("SOType").Value));
            return ret;
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        #endregion

        #region IDragDrop Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return EnhancedList.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        

        #endregion

        /// <summary>
        /// Enter moves the wizard to the next page, except while a multiline box in the list has
        /// focus.
        /// </summary>
        private void EnhancedList_KeyDown(object sender, KeyEventArgs e)
        {
            if (!EnhancedList.MultilineFocussed)
            {
                if (e.Key == Key.Enter)
                {
                    _wizardContainer.InvokeNext();
                }
            }
        }
    }
}
