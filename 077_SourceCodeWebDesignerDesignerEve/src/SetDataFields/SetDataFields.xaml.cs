/*
 * A wizard page that lists the process's data fields as rows the user can tick and fill in, then
 * writes the chosen values into the activity's event XML as mapping items. Initialize runs first:
 * it builds one Field row per data field, parses the activity's WizardEventXml, keeps its
 * EventItemProperties element in elMappingCollection, and refills rows from mapping items saved
 * earlier. Fields added to the process while the page is open arrive through
 * AddDataFieldFromContextBrowser. TryFinish then empties elMappingCollection and adds one item for
 * each ticked row with a value. ApplyToActivity adds the action property and stores the XML string
 * on the activity, using state that Initialize set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.SilverlightServiceReference;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.ServiceModel;
using SourceCode.WebDesigner.Designer;
using System.Text;
using System.Security;

using static Sourcecode.WebDesigner.Designer.Page;


namespace SourceCode.WebDesigner.Designer.Events.SetDataFields
{
    public partial class SetDataFields : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Read in UserControl_Loaded, but nothing in this class sets it, so it stays false and the
        /// loader animation is stopped on load.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Copy of every data-field row as DataFields with Field children; Initialize builds it,
        /// AddDataFieldFromContextBrowser appends to it, and TryFinish walks it to know which ids
        /// to look up.
        /// </summary>
        private System.Xml.Linq.XDocument _dataFieldsXml;
        /// <summary>
        /// Set through SetWizardContainer; the Enter-key handlers call InvokeNext on it, so it has
        /// to be set before a key press reaches them.
        /// </summary>
        private WizardContainer _wizardContainer;

        public SetDataFields()
        {
            InitializeComponent();

        }


        #region IWizardControl Members

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }
        /// <summary>
        /// Holds the EventItemProperties element only while ApplyToActivity runs; its finally block
        /// clears it.
        /// </summary>
        XElement elCollection;
        bool windowClosed = false;
        Panel _dragPanel;
        /// <summary>
        /// The EventItemProperties element of wizardEventXML, found in Initialize; TryFinish
        /// empties and refills it, and ApplyToActivity appends it to the root.
        /// </summary>
        XElement elMappingCollection;
        /// <summary>
        /// Template mapping item parsed from a resource; TryFinish copies it for each ticked row
        /// rather than editing it, so the template stays unchanged between attempts.
        /// </summary>
        XElement elMappingCollectionItem;
        Dictionary<string, string> _savedValues;
        /// <summary>
        /// Parsed form of activity.WizardEventXml, kept from Initialize until ApplyToActivity
        /// writes it back as a string.
        /// </summary>
        XDocument wizardEventXML;
        /// <summary>
        /// Number of rows in the list: set from process.DataFields in Initialize and raised by one
        /// for each field added later; OnActivated shows the empty message when it is zero.
        /// </summary>
        int dataFieldsCount = 0;
        public void ApplyToActivity(Activity activity)
        {
            try
            {
                // Adds the action property from the resource alongside the mapping items TryFinish
                // built.
                XElement elTemp = XElement.Parse(SourceCode.WebDesigner.Designer.Events.Resources.dataFieldActionProperty);
                elMappingCollection.Add(elTemp);
                // Looks up EventItemProperties by the same path Initialize used, detaches it, and
                // appends elMappingCollection to the root, so the document ends with
                // elMappingCollection in place of the element found.
                elCollection = MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties");
                elCollection.Remove();
                wizardEventXML.Root.Add(elMappingCollection);

                activity.WizardEventXml = wizardEventXML.ToString();
            }
            catch (Exception ex)
            {
                // Any failure here is shown as a message, and the activity keeps its previous
                // WizardEventXml because the assignment is the last step of the try block.
                MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                if (elCollection != null)
                    elCollection = null;
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public void OnActivated()
        {
            // This only shows the label; AddDataFieldFromContextBrowser hides it again once a
            // field is added.
            if (dataFieldsCount == 0)
            {
                this.lblNoDataFields.Text = SourceCode.WebDesigner.Designer.Events.Resources.DataFieldNoAvailableDatafields;
                this.lblNoDataFields.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            get { return SourceCode.WebDesigner.Designer.Events.Resources.SetDataFields_Title; }
        }

        public double RequiredHeight
        {
            get { return 299; }
        }

        public double RequiredWidth
        {
            get { return 558; }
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

        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Rebuilds elMappingCollection from the ticked rows. It returns false when a row cannot be
        /// read, when no row has both a tick and a non-empty value, or when ValidateFields reports
        /// an error.
        /// </summary>
        public bool TryFinish()
        {
            // This runs before the try block, so it needs elMappingCollection from Initialize. It
            // removes children and attributes, so repeated Finish attempts don't pile up items.
            elMappingCollection.RemoveAll();

            bool blnMapingCreated = false;
            try
            {
                string strValue = string.Empty;
                // Works on a reparsed copy of _dataFieldsXml, so the walk below never changes the
                // stored document.
                string strDatafieldXML = XDocument.Parse(_dataFieldsXml.ToString()).Root.ToString();
                foreach (XElement field in XDocument.Parse(strDatafieldXML).Root.Elements())
                {
                    // A Field without a datatype, type or id attribute yields null here, and the
                    // .Value call throws into the catch, which returns false.
                    string dataType = (field.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype")).Value.ToString().ToLower();
                    string type = (field.Attributes().FirstOrDefault(a => a.Name.LocalName == "type")).Value.ToString().ToLower();


                    string id = (field.Attributes().FirstOrDefault(a => a.Name.LocalName == "id")).Value.ToString();
                    // The value and the tick come from the list row for this id; rows that are
                    // unticked or empty are left out of the mapping.
                    strValue = ObjectListBoxMetaData.FindValueByName(id).Value;
                    if (!String.IsNullOrEmpty(strValue) && ObjectListBoxMetaData.FindValueByName(id).Checked)
                    {
                        blnMapingCreated = true;
                        string strFormatedValue = string.Empty;

                        if (dataType == "datetime")
                        {
                            // A datetime field whose Format child is dateonly has its typed text
                            // reparsed and rewritten as a long date in the current culture, unless
                            // it holds a simple expression; text that DateTime.Parse rejects
                            // throws into the catch.
                            if (field.Element("Format") != null && field.Element("Format").Value.ToLower() == "dateonly" && !strValue.Contains("<Expression Simple=\"True\""))
                                strFormatedValue = DateTime.Parse(strValue).ToLongDateString();
                        }
                        if (strFormatedValue != string.Empty)
                            strValue = strFormatedValue;

                        // Each item starts as a fresh copy of the template, so no two items share
                        // nodes.
                        XElement elMappingItem = XElement.Parse(this.elMappingCollectionItem.ToString());
                        // The Destination value is type~DataFieldContext~id~id~ with a trailing
                        // tilde; for type Integer and id Total it becomes
                        // integer~DataFieldContext~Total~Total~, because type was lower-cased
                        // above.
                        StringBuilder dataFieldValue = new StringBuilder();
                        dataFieldValue.Append(type);
                        dataFieldValue.Append("~");
                        dataFieldValue.Append("DataFieldContext");
                        dataFieldValue.Append("~");
                        dataFieldValue.Append(id);
                        dataFieldValue.Append("~");
                        dataFieldValue.Append(id);
                        dataFieldValue.Append("~");
                        MainApplication.SelectSingleNode(elMappingItem, "/Property[Name='Destination']").Parent.Element("Value").Value = dataFieldValue.ToString();
                        // LoadName and the Source value are what Initialize reads back to refill
                        // the rows when the page opens again.
                        MainApplication.SelectSingleNode(elMappingItem, "/Property[Name='Destination']").Parent.Element("LoadName").Value = id;
                        MainApplication.SelectSingleNode(elMappingItem, "/Property[Name='Source']").Parent.Element("Value").Value = strValue;

                        elMappingCollection.Add(elMappingItem);
                    }
                }

            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
                return false;
            }

            // Reached only when no exception occurred; it fails when every row was unticked or
            // left empty.
            if (!blnMapingCreated)
            {
                MainPage.ShowMessage(SourceCode.WebDesigner.Designer.Events.Resources.DataFieldDoesAtLeastOne, false);
                return false;
            }

            string sResult = ObjectListBoxMetaData.ValidateFields(true);

            if (sResult.Length == 0)
                return true;
            else
            {
                MainPage.ShowMessage(sResult, false);
                return false;
            }


        }

        public System.Windows.Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion

        #region IWizardPage Members


        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        /// <summary>
        /// Always reports false; assignments have no effect on what the getter returns.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public int HelpId
        {
            get { return -1; }
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports completion at once on the calling thread, since this page waits on nothing
            // asynchronous.
            onInitializationCompleted(this);
        }

        #endregion

        #region IEventWizardControl Members

        public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
        }

        protected void AddDataFieldFromContextBrowser(
            object sender,
            EventedListItemAddedEventArgs<DataField> e)
        {
            // Builds the same Field markup that Initialize builds, so a field added while the page
            // is open looks like one listed at the start.
            StringBuilder builder = new StringBuilder();
            // The name and type are escaped before they are joined into XML, so a name containing
            // a quote, '<' or '&' still parses.
            builder.Append("<Field id=\"" + SecurityElement.Escape(e.Value.Name) + "\" required=\"False\" datatype=\"" + SecurityElement.Escape(e.Value.Type) + "\" type=\"" + SecurityElement.Escape(e.Value.Type) + "\" ><Title>" + SecurityElement.Escape(e.Value.Name) + "</Title><Name>" + SecurityElement.Escape(e.Value.Name) + "</Name><Type>" + SecurityElement.Escape(e.Value.Type) + "</Type><Value></Value>");
            builder.AppendLine("</Field>");
            // Needs _dataFieldsXml from Initialize; adding the field there as well lets TryFinish
            // include it.
            _dataFieldsXml.Element("DataFields").Add(XElement.Parse(builder.ToString()));
            this.ObjectListBoxMetaData.AddItem(XElement.Parse(builder.ToString()), false, false);
            this.ObjectListBoxMetaData.UpdateTextboxesLayout();
            // Keeps the count in step with the list, so OnActivated won't show the empty message.
            dataFieldsCount++;
            lblNoDataFields.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void Initialize(Process process, Activity activity)
        {
            try
            {
                this.txtProvideFieldValues.Text = SourceCode.WebDesigner.Designer.Events.Resources.SetDataFields_Heading;
                // Hooks the process's data field list, so fields created from the context browser
                // appear as new rows.
                process.DataFields.ItemAdded += AddDataFieldFromContextBrowser;
                ObjectListBoxMetaData.ClearItems();

                StringBuilder builder = new StringBuilder();
                builder.AppendLine("<DataFields>");
                // Each data field becomes one Field with its name as id, Title and Name, and its
                // type as datatype, type and Type. Values are escaped so any name parses, and the
                // same markup goes to the list and to the DataFields document.
                for (int i = 0; i < process.DataFields.Count; i++)
                {
                    StringBuilder fieldBuilder = new StringBuilder();
                    fieldBuilder.Append("<Field id=\"" + SecurityElement.Escape(process.DataFields[i].Name) + "\" required=\"False\" datatype=\"" + SecurityElement.Escape(process.DataFields[i].Type) + "\" type=\"" + SecurityElement.Escape(process.DataFields[i].Type) + "\" ><Title>" + SecurityElement.Escape(process.DataFields[i].Name) + "</Title><Name>" + SecurityElement.Escape(process.DataFields[i].Name) + "</Name><Type>" + SecurityElement.Escape(process.DataFields[i].Type) + "</Type><Value></Value>");
                    fieldBuilder.AppendLine("</Field>");
                    this.ObjectListBoxMetaData.AddItem(XElement.Parse(fieldBuilder.ToString()), false, false);
                    builder.AppendLine(fieldBuilder.ToString());
                }
                dataFieldsCount = process.DataFields.Count;
                this.ObjectListBoxMetaData.UpdateTextboxesLayout();
                builder.AppendLine("</DataFields>");
                // The list gets whatever panel SetDragPanel stored before this call.
                ObjectListBoxMetaData.SetDragPanel(_dragPanel);
                _dataFieldsXml = XDocument.Parse(builder.ToString());

                wizardEventXML = XDocument.Parse(activity.WizardEventXml);

                this.elMappingCollectionItem = XElement.Parse(SourceCode.WebDesigner.Designer.Events.Resources.dataFieldCollectionItem);
                elMappingCollection = MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties");

                // Saved mapping items are the children whose Name is MappingCollection; each is
                // read for a Source and a Destination Property.
                IEnumerable<XElement> Properties = (
                                from p in elMappingCollection.Elements()
                                where p.Element("Name").Value == "MappingCollection"
                                select p);

                foreach (XElement item in Properties)
                {
                    // First throws when an item lacks a Source or Destination Property; the catch
                    // then shows the message, and the remaining items are not restored.
                    string datafieldID = ((from r in item.Elements("Property")
                                           where (r.Element("Name").Value == "Source")
                                           select r).First()).Element("Value").Value;

                    XElement loadNameElement = (from r in item.Elements("Property")
                                                where (r.Element("Name").Value == "Destination")
                                                select r).First().Element("LoadName");
                    // Items written by TryFinish carry LoadName, so the row with that id gets its
                    // saved Source value back.
                    if (loadNameElement != null)
                        this.ObjectListBoxMetaData.SetValueById(loadNameElement.Value, datafieldID);
                }
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }

        }
        #endregion

        private void UserControl_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (!_isLoading)
            {
                this.Loader.StopAnimation();
            }
        }

        #region IDisposable Members
        private bool _isDisposed;
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        public void Dispose()
        {


        }

        #endregion

        #region IDragDrop Members

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            // Drag feedback is passed on to the list box; OnDrop below does nothing.
            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragData, MouseEventArgs e)
        {
            ObjectListBoxMetaData.OnDragLeave(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion

        private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves the wizard to its next step through the container given to
            // SetWizardContainer.
            if (e.Key == Key.Enter)
                _wizardContainer.InvokeNext();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The same Enter handling applies when the key reaches the page itself.
            if (e.Key == Key.Enter)
                _wizardContainer.InvokeNext();
        }
    }
}
