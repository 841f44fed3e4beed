/*
 * A wizard page that lists the exposed SmartObject input fields from an activity's event XML, lets
 * the user fill them in, and writes the values back. Initialize reads
 * EventItemProperties/SmartObject/Inputs from WizardEventXml and adds one list item per input
 * whose Exposed flag is true, numbering the items from zero in document order. ApplyToActivity
 * walks the same inputs in the same order and uses the same counter to find each item again. The
 * host passes in the wizard container through SetWizardContainer, and the Enter key handler uses
 * it to move to the next page.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.DesignerPlugin.General.SmartObjectsWizard {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System;
    using System.Collections.Generic;
    using Sourcecode.WebDesigner.Designer;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using Sourcecode.WebDesigner.Designer.MVC;
    using System.Xml.Linq;
    using Sourcecode.WebDesigner.Designer.DragDrop;

    public partial class Page1 : UserControl, IDisposable, IWizardControl, IEventWizardControl, IDragDrop {
        #region Fields (3) 

        private bool _isDisposed = false;

        /// <summary>
        /// Both references are handed over by the host through SetDragPanel and SetWizardContainer;
        /// Dispose drops them together with the process and activity.
        /// </summary>
        private Panel _dragDropPanel;
        private WizardContainer _wizardContainer;

        /// <summary>
        /// These are set by Initialize. PageHeading reads _activity, so it must not be queried
        /// before Initialize runs.
        /// </summary>
        private Process _process;
        private Activity _activity;

        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal General.Controls.ObjectListBox EnhancedList;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Sets the list's heading text and fixed heights for the list and its scroller.
        /// </summary>
        public Page1() {
            this.InitializeComponent();

            this.EnhancedList.lblFilterHeader.Text = General.Resources.SOWizardPage1Heading;
            this.EnhancedList.Height = 305;
            this.EnhancedList.Scroller.Height = 213;
        }

        #endregion Constructors 

        #region IDispose Members

        /// <summary>
        /// A second call returns at once. Otherwise the list is disposed and then cleared, and the
        /// host-supplied references are dropped.
        /// </summary>
        public void Dispose() {
            if (this._isDisposed) {
                return;
            }
            this._isDisposed = true;
            this.EnhancedList.Dispose();
            this.EnhancedList.ClearItems();
            this._dragDropPanel = null;
            this._wizardContainer = null;
            this._process = null;
            this._activity = null;
        }

        #endregion
        #region IWizardControl Members
        /// <summary>
        /// Rebuilds WizardEventXml from the list. For each exposed input, a checked item stores its
        /// value in Value and sets a Checked attribute of true, creating the element or attribute
        /// if missing. An unchecked item has any existing Value emptied and its Checked attribute
        /// removed. Inputs that are not exposed are left as they are.
        /// </summary>
        public void ApplyToActivity(Activity activity) {
            XDocument xdoc = XDocument.Parse(activity.WizardEventXml);

            // EventItemProperties and SmartObject must exist. Only a missing Inputs element is
            // tolerated, in which case the XML is written back with the same content.
            if (xdoc.Root.Element("EventItemProperties").Element("SmartObject").Element("Inputs") != null) {
                int cnt = 0;
                foreach (XElement fieldEl in xdoc.Root.Element("EventItemProperties").Element("SmartObject").Element("Inputs").Elements()) {
                    // Unexposed inputs are skipped before cnt advances, which keeps cnt equal to
                    // the id Initialize gave. For example, with inputs A exposed, B hidden and C
                    // exposed, A maps to item 0 and C to item 1. Exposed must hold text that
                    // bool.Parse accepts.
                    if (!bool.Parse(fieldEl.Element("Exposed").Value)) {
                        continue;
                    }
                    // Relies on FindValueByName returning the item whose id is this counter, so
                    // the input list in the XML must not have changed since Initialize.
                    var tmp = EnhancedList.FindValueByName(cnt.ToString());
                    var val = tmp.Value;

                    if (tmp.Checked) {
                        if (fieldEl.Element("Value") == null) {
                            fieldEl.Add(new XElement(XName.Get("Value")));
                        }
                        fieldEl.Element("Value").Value = val;

                        if (fieldEl.Element("Value").Attribute("Checked") == null) {
                            fieldEl.Element("Value").Add(new XAttribute("Checked", "true"));
                        } else {
                            fieldEl.Element("Value").Attribute("Checked").Value = "true";
                        }

                    } else {
                        if (fieldEl.Element("Value") != null) {
                            fieldEl.Element("Value").Value = string.Empty;
                            if (fieldEl.Element("Value").Attribute("Checked") != null) {
                                fieldEl.Element("Value").Attribute("Checked").Remove();
                            }
                        }
                    }
                    cnt++;
                }
            }

            // Only the root element is serialized, so any XML declaration in the original text is
            // not carried over.
            activity.WizardEventXml = xdoc.Root.ToString();
        }

        public bool BeforeBack() {
            return true;
        }

        public bool BeforeNext() {
            return true;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {

        }

        public string ContextBrowserHeading {
            get { return string.Empty; }
        }

        public string ContextBrowserType {
            get { return string.Empty; }
        }

        public bool ContextBrowserUsesSilverlightDragDrop {
            get { return true; }
        }

        public bool ForceAllowBackButton() {
            return false;
        }

        public bool ForceAllowNextButton() {
            return false;
        }

        public int HelpId {
            get { return -1; }
        }

        /// <summary>
        /// A non-empty string from ValidateFields counts as failure. The message is shown only when
        /// showMessages is true, but the page reports itself incomplete either way.
        /// </summary>
        public bool IsComplete(bool showMessages) {
            var val = this.EnhancedList.ValidateFields(false);
            if (!string.IsNullOrEmpty(val)) {
                if (showMessages) {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(val, false);
                }
                return false;
            }
            return true;
        }

        public bool IsMinMaxButtonEnabled {
            get {
                return false;
            }
            set {

            }
        }

        public Point Location {
            get {
                return new Point(0, 0);
            }
            set {

            }
        }

        /// <summary>
        /// The page has nothing to load asynchronously, so the host is called back at once with
        /// this page.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted) {
            onInitializationCompleted(this);
        }

        public void OnActivated() {
        }

        public void OnClose() {

        }

        public void OnDeactivated() {
        }

        public void OnPageSizeMaximized(Size newSize) {
        }

        public void OnPageSizeRestored() {
        }

        public string PageHeading {
            get { return this._activity.DisplayName; }
        }

        public string PageTitle {
            get { return General.Resources.WizardStepHeading; }
        }

        /// <summary>
        /// Both sizes derive from the control's own Height and Width; for example, a page 320 high
        /// and 500 wide reports 318 and 510.
        /// </summary>
        public double RequiredHeight {
            get { return this.Height - 2d; }
        }

        public double RequiredWidth {
            get { return this.Width + 10d; }
        }

        public bool RequiresContextBrowser {
            get { return true; }
        }

        public bool RequiresIcon {
            get { return true; }
        }

        public bool RequiresUsersSearch {
            get { return false; }
        }

        public void SetDragPanel(Panel panel) {
            this._dragDropPanel = panel;
        }

        public void SetWizardContainer(WizardContainer wizardContainer) {
            this._wizardContainer = wizardContainer;
        }

        public bool ShowDataFieldsInContextBrowser {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser {
            get { return true; }
        }

        public bool TryFinish() {
            return true;
        }

        public bool WaitForAsynchronousIsComplete() {
            return false;
        }


        #endregion
        #region IEventWizardControl Members

        /// <summary>
        /// This must run before the page is shown or PageHeading is read. Nothing is added when the
        /// Inputs element is missing.
        /// </summary>
        public void Initialize(Process process, Activity activity) {
            this._process = process;
            this._activity = activity;

            XDocument xdoc = XDocument.Parse(activity.WizardEventXml);

            if (xdoc.Root.Element("EventItemProperties").Element("SmartObject").Element("Inputs") != null) {
                int id = 0;
                foreach (XElement fieldEl in xdoc.Root.Element("EventItemProperties").Element("SmartObject").Element("Inputs").Elements()) {
                    // A missing Exposed element, or text other than true or false, throws here.
                    var exposed = bool.Parse(fieldEl.Element("Exposed").Value);
                    if (exposed) {
                        // A missing Value element is treated as an empty value.
                        var val = fieldEl.Element("Value") != null ? fieldEl.Element("Value").Value : string.Empty;

                        // Items get ids 0, 1, 2 and so on, in the order exposed inputs appear, and
                        // ApplyToActivity depends on this numbering.
                        this.EnhancedList.AddItem(CreateXElementForObjectList(id, fieldEl), false, true);

                        // Because && binds tighter than ||, a value is passed on when the saved
                        // text is non-empty, or when Value carries a Checked attribute of true
                        // even with empty text. So an input that ApplyToActivity saved as checked
                        // with nothing entered still reaches SetValueById.
                        if (!string.IsNullOrEmpty(val) || fieldEl.Element("Value") != null && fieldEl.Element("Value").Attribute("Checked") != null && bool.Parse(fieldEl.Element("Value").Attribute("Checked").Value)) {
                            this.EnhancedList.SetValueById(id.ToString(), val);
                        }

                        id++;
                    }
                }
                // Called once after all items have been added.
                this.EnhancedList.UpdateTextboxesLayout();
            }
        }

        /// <summary>
        /// Converts one input element into the Item shape the list reads. datatype and Type come
        /// from SOType, required comes from Required, and Title comes from DisplayName; the item
        /// also gets the numeric id and an empty Value. SOType, Required and DisplayName must all
        /// be present.
        /// </summary>
        private XElement CreateXElementForObjectList(int id, XElement el) {
            XElement fieldEl = new XElement(XName.Get("Item"));
            fieldEl.Add(new XAttribute(XName.Get("datatype"), el.Element("SOType").Value));
            fieldEl.Add(new XAttribute(XName.Get("required"), el.Element("Required").Value));
            fieldEl.Add(new XAttribute(XName.Get("id"), id.ToString()));


            // Date and time types, matched case-insensitively, also get a Format child. For
            // example, SOType Date gives Format date, while other types get no Format.
            if (string.Equals(el.Element("SOType").Value, "date", StringComparison.OrdinalIgnoreCase)) {
                fieldEl.Add(new XElement(XName.Get("Format"), "date"));
            } else if (string.Equals(el.Element("SOType").Value, "time", StringComparison.OrdinalIgnoreCase)) {
                fieldEl.Add(new XElement(XName.Get("Format"), "time"));
            }

            // Value starts empty here; Initialize fills in any saved value afterwards through
            // SetValueById.
            fieldEl.Add(new XElement(XName.Get("Value"), string.Empty));
            fieldEl.Add(new XElement(XName.Get("Title"), el.Element("DisplayName").Value));
            fieldEl.Add(new XElement(XName.Get("Type"), el.Element("SOType").Value));

            return fieldEl;
        }

        public void SetPages(List<IWizardControl> eventWizardPages) {

        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed {
            get { return this._isDisposed; }
        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e) {

        }

        /// <summary>
        /// Whether this page accepts a drag is decided entirely by the list.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e) {

            return this.EnhancedList.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e) {

        }

        #endregion

        /// <summary>
        /// Enter moves to the next page only when no multiline field has focus; otherwise Enter is
        /// left to that field. SetWizardContainer must have been called first.
        /// </summary>
        private void EnhancedList_KeyDown(object sender, KeyEventArgs e) {
            if (!this.EnhancedList.MultilineFocussed) {
                if (e.Key == Key.Enter) {
                    this._wizardContainer.InvokeNext();
                }
            }
        }
    }
}

#pragma warning restore 1591
