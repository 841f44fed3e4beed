/*
 * Lets the user give values for the fields of the list and content type picked on the two earlier
 * wizard pages, then writes those values and the list settings into the activity's wizard event
 * XML. SetPages and SetWizardContainer must run first, because OnActivated, BeforeBack and
 * ApplyToActivity read the other pages and the container. Initialize keeps any Fields already
 * stored on the activity, and OnActivated starts an asynchronous field request only when page 1's
 * list or page 2's content type has changed. generateControls handles the reply by filling
 * ObjectListBoxMetaData, and then restores values saved by BeforeBack or, failing that, the stored
 * ones. ApplyToActivity writes the list settings, then replaces the stored Fields with the output
 * of SaveTempFieldValues(true); once OnClose sets windowClosed, most error messages are no longer
 * shown.
 */
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Collections.Generic;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;

namespace SourceCode.WebDesigner.Designer.Events.CreateListItem
{
    public partial class CreateListItemPage3 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {

        #region WizardControl methods
        /// <summary>
        /// Returns false, so completion is reported synchronously through IsComplete and
        /// BeginAsynchronousIsComplete does nothing.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            //nothing to do here as this is not an aynchronous page
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Set to true by OnActivated and to false by OnDeactivated; IsComplete returns it
        /// unchanged and ignores showMessages.
        /// </summary>
        public bool Completed { get; set; }
        public bool IsComplete(bool showMessages)
        {
            return Completed;
        }

        /// <summary>
        /// Completion handler for getSharepointContentTypeFieldsAsync, attached in OnActivated. A
        /// failed call or an "&lt;Error&gt;" reply only shows a message. Otherwise each child of
        /// the reply root becomes one item, the reply is kept in docSPFieldsXML for
        /// SaveTempFieldValues, and earlier values are put back into the controls.
        /// </summary>
        private void generateControls(object sender, getSharepointContentTypeFieldsCompletedEventArgs e)
        {
            // Cleared before any parsing, so a later UserControl_Loaded stops the loader even if
            // the reply turns out to be bad.
            _isLoading = false;
            XElement errorNode = null;

            try
            {
                // If there was an error with the call, display the exception message.
                if ((e.Error != null) || (e.Result.StartsWith("<Error>")))
                {
                    string errorString = string.Empty;

                    if (e.Error != null)
                    {
                        errorString = e.Error.Message;
                    }
                    else
                    {
                        // The reply is a single element whose text is the message, so
                        // "<Error>Access denied</Error>" shows "Access denied".
                        errorNode = XElement.Parse(e.Result);
                        errorString = errorNode.Value;
                    }

                    // The items were cleared in OnActivated, so after an error the list stays
                    // empty, and docSPFieldsXML still holds the reply of any earlier successful
                    // fetch.
                    MainPage.ShowMessage(errorString, false);
                }
                else
                {
                    // Build the XDocument for the sharepoint fields
                    docSPFieldsXML = XDocument.Parse(e.Result);

                    // Now loop through the sharepoint fields and generate the objectListBox items for them all, 
                    foreach (XElement spField in docSPFieldsXML.Root.Elements())
                    {
                        // The element itself is passed to the list. SaveTempFieldValues later
                        // reads its datatype and id attributes and its Value and Format children
                        // through docSPFieldsXML.
                        ObjectListBoxMetaData.AddItem(spField, true, true);
                    }

                    // Give our ObjectListBox the drag panel used by the wizard
                    ObjectListBoxMetaData.SetDragPanel(_dragPanel);

                    // Check whether we already have changed some things, if so populate those
                    if (savedXMLTempFieldValues != null)
                    {
                        // Values kept by BeforeBack come before those stored on the activity, so
                        // edits not yet applied survive going back and forward. When BeforeBack
                        // found no values it stored null, and the stored values are used instead.
                        ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues);
                    }
                        // If we don't have unstored changes, check whether we already have some event info to populate from
                    else if (docEventMetaDataFields != null)
                    {
                        // The root here is the Fields element copied from the activity's
                        // MetaDataDetail value in Initialize.
                        ObjectListBoxMetaData.PopulateControls(docEventMetaDataFields.Root);
                    }

                }
            }
            catch (Exception ex)
            {
                // After OnClose sets windowClosed, a reply that arrives late fails silently.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                // Runs on every path, so the animation started in OnActivated stops once any reply
                // arrives.
                Loader.StopAnimation();
                if (errorNode != null)
                {
                    errorNode = null; ;
                }
            }

        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Marks the page disposed, disposes the list control, and drops the references to the
        /// other pages, the container and every XML document it holds.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;

            if (_dragPanel != null)
            {
                _dragPanel = null;
            }

            ObjectListBoxMetaData.Dispose();
            if (ObjectListBoxMetaData != null)
            {
                ObjectListBoxMetaData = null;
            }

            if (_page1 != null)
            {
                _page1 = null;
            }

            if (_page2 != null)
            {
                _page2 = null;
            }

            if (docWizardEventXML != null)
            {
                docWizardEventXML = null;
            }

            if (docSPFieldsXML != null)
            {
                docSPFieldsXML = null;
            }

            if (savedXMLTempFieldValues != null)
            {
                savedXMLTempFieldValues = null;
            }

            if (docEventMetaDataFields != null)
            {
                docEventMetaDataFields = null;
            }

            if (_wizardContainer != null)
            {
                _wizardContainer = null;
            }

        }


        /// <summary>
        /// Must be called before OnActivated and before any Enter key press, because both use
        /// _wizardContainer without a null check.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }


        /// <summary>
        /// Always marks the page complete and refreshes the buttons. The fields are fetched again
        /// only when page 1's list or page 2's content type selection has changed; otherwise the
        /// existing controls and their values stay as they are. BeforeBack clears both flags.
        /// </summary>
        public void OnActivated()
        {
            EndpointAddress endPoint = null;
            BasicHttpBinding webBinding = null;
            XDocument oXD = null;

            try
            {
                Completed = true;
                // Completed is set before CheckButtons, so any check of IsComplete during that
                // call already returns true.
                _wizardContainer.CheckButtons();

                //if the content type or sharepoint list/library have changed load the fields
                if (((CreateListItemPage2)(_page2)).ContentTypeSelectionChanged || 
                    ((CreateListItemPage1)(_page1)).ListSelectionChanged)
                {

                    // Items from the earlier list or content type are removed before the request,
                    // so they are not shown while the new fields load.
                    ObjectListBoxMetaData.ClearItems();
                    // While this is true, UserControl_Loaded leaves the animation running;
                    // generateControls clears it when the reply arrives.
                    _isLoading = true;
                    Loader.StartAnimation();
                    //create the client
                    endPoint = new EndpointAddress(((CreateListItemPage1)(_page1)).SharePointBrowser.WebServiceAddressUrl);

                    // The address scheme selects the security mode: an address starting with https
                    // gets Transport, and any other gets None.
                    webBinding = GetWebServiceBinding(endPoint.Uri.AbsoluteUri.ToLower().StartsWith("https")
                    ? BasicHttpSecurityMode.Transport
                    : BasicHttpSecurityMode.None);
                  
                    // A new client is built on each fetch, and the completion handler below is
                    // attached only to this instance.
                    SilverlightServiceSoapClient ssClient = new SilverlightServiceSoapClient(webBinding, endPoint);
                    
                    //add our headers carrying the smo connection string
                    if (string.IsNullOrEmpty(this.smoConnectionString))
                    {
                        XDocument oXDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                        this.smoConnectionString = (from tmp in oXDoc.Root.Elements("Property").Elements()
                                                    where tmp.Name == "Name" &&
                                                    tmp.Value == "SmartObjectServer"
                                                    select tmp).Single().Parent.Element("Value").Value;
                    }
                    ssClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(this.smoConnectionString));

                    //start the async call
                    ssClient.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
                    
                    
                    //get the sharepoint list/document library fied, check if it's a library or a list
                    string spListName = String.Empty;
                    // SharePointUrl holds XML, not a plain address. A Folder root gives its
                    // ListName child, and any other root is read as Library with a Name child.
                    // When the expected element is missing, .Value throws and the catch shows the
                    // message.
                    oXD = XDocument.Parse(((CreateListItemPage1)(_page1)).SharePointBrowser.SharePointUrl);
                    if (oXD.Element("Folder") != null)
                    {
                        spListName = oXD.Element("Folder").Element("ListName").Value;
                    }
                    else
                    {
                        spListName = oXD.Element("Library").Element("Name").Value;
                    }


                    // Sends page 1's List, the list name found above, and page 2's selected
                    // content type data as text; the result arrives in generateControls.
                    ssClient.getSharepointContentTypeFieldsAsync(((CreateListItemPage1)(_page1)).SharePointBrowser.List, spListName, ((CreateListItemPage2)(_page2)).cboContentType.SelectedItemData.ToString());
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                //dispose if needed
                if (endPoint != null)
                {
                    endPoint = null;
                }
                if (webBinding != null)
                {
                    webBinding = null;
                }
                if (oXD != null)
                {
                    oXD = null;
                }
            }
        }

        /// <summary>
        /// Leaving the page marks it incomplete until it is activated again.
        /// </summary>
        public void OnDeactivated()
        {
            Completed = false;
        }

        public string PageTitle
        {
            get { return SourceCode.WebDesigner.Designer.Events.Resources.WizardStepHeading; }
        }

        public string PageHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// The page asks for a fixed area of 558 by 299; the size change handlers below do nothing.
        /// </summary>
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

        /// <summary>
        /// Going forward is never blocked here; field values are only checked in TryFinish.
        /// </summary>
        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// Keeps the current values, with their Format nodes, so generateControls can restore them.
        /// Both change flags are then cleared, so coming back to this page skips the fetch unless a
        /// flag is set again.
        /// </summary>
        public bool BeforeBack()
        {
            //store away the attribute values in temporary variables
            savedXMLTempFieldValues = SaveTempFieldValues(false);
            //reset few variables
            this._page2.ContentTypeSelectionChanged = false;
            this._page1.ListSelectionChanged = false;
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
        /// An empty validation string means every field is valid. Otherwise the messages are shown
        /// and finishing is blocked, and any exception also blocks it. Unlike the other handlers,
        /// this one shows messages even after OnClose.
        /// </summary>
        public bool TryFinish()
        {
            try
            {
                string validationMessages = ObjectListBoxMetaData.ValidateFields(false);
                if (validationMessages.Length == 0)
                {
                    return true;
                }
                else
                {
                    MainPage.ShowMessage(validationMessages, false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Always reports the origin; assignments are ignored.
        /// </summary>
        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        /// <summary>
        /// From now on, errors in Initialize, OnActivated, generateControls, SaveTempFieldValues
        /// and ApplyToActivity are no longer shown.
        /// </summary>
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

        /// <summary>
        /// The panel is also kept in _dragPanel because generateControls passes it to the list
        /// again after adding the fetched items.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
            ObjectListBoxMetaData.SetDragPanel(_dragPanel);
        }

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
        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
            //not implemented
        }

        public void OnPageSizeRestored()
        {
            //not implemented
        }

        /// <summary>
        /// Nothing loads at initialization, so the host is told at once, on the calling thread.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Expects page 1 at index 0 and page 2 at index 1. Any other order, or a list shorter than
        /// two, throws on the cast or the index.
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            this._page2 = (CreateListItemPage2)eventWizardPages[1];
            this._page1 = (CreateListItemPage1)eventWizardPages[0];
        }

        #endregion

        #region Class Variables
        
        // We need to declare these here so we can reference them later for event/wizard info gathering
        XDocument docEventMetaDataFields;
        /// <summary>
        /// Reply of the last successful field fetch, and null until then. SaveTempFieldValues reads
        /// it, and ApplyToActivity writes field values only when it is set.
        /// </summary>
        XDocument docSPFieldsXML;  
        WizardContainer _wizardContainer;
        /// <summary>
        /// Snapshot taken by BeforeBack; null when no field had a value or the snapshot failed.
        /// </summary>
        XElement savedXMLTempFieldValues;

        /// <summary>
        /// Set once by OnClose and never cleared; it suppresses most error messages.
        /// </summary>
        bool windowClosed;
        string smoConnectionString = String.Empty;
        string selectedListUrl = String.Empty;
        string selectedSiteUrl = String.Empty;
        string contentType = String.Empty;
        string webSerUrl = string.Empty;

        Panel _dragPanel;
        /// <summary>
        /// True from the start of a fetch in OnActivated until generateControls runs.
        /// </summary>
        bool _isLoading;
        XDocument docWizardEventXML;
        private CreateListItemPage1 _page1;
        private CreateListItemPage2 _page2;
        bool _isDisposed;
        #endregion

        #region Constructor
        public CreateListItemPage3()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the binding used for the field request. Buffer and message size are raised to
        /// Int32.MaxValue (2147483647 is the same value). The close, open, receive and send
        /// timeouts are 59, 53, 30 and 21 minutes, and the given security mode is set again
        /// explicitly.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding loBinding = new System.ServiceModel.BasicHttpBinding(securityMode);
            try
            {
                // override the default settings so we can accept large messages
                loBinding.MaxBufferSize = Int32.MaxValue;
                loBinding.MaxReceivedMessageSize = 2147483647;

                // open some other setting up as well that are currently sat with defaults
                System.TimeSpan ts = new System.TimeSpan(0, 59, 0);
                loBinding.CloseTimeout = ts;
                ts = new System.TimeSpan(0, 53, 0);
                loBinding.OpenTimeout = ts;
                ts = new System.TimeSpan(0, 30, 0);
                loBinding.ReceiveTimeout = ts;
                ts = new System.TimeSpan(0, 21, 0);
                loBinding.SendTimeout = ts;

                // set the security mode
                loBinding.Security.Mode = securityMode;

                return loBinding;
            }
            finally 
            {
                loBinding = null;
            }

        }
        #endregion

        #region IEventWizardControl

        /// <summary>
        /// Sets the label texts, then parses the activity's event XML. Any error is shown with true
        /// as the second argument, unless the window is closed.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            this.txtName.Text = SourceCode.WebDesigner.Designer.Events.Resources.CreateListItemsFieldName;
            this.txtValue.Text = SourceCode.WebDesigner.Designer.Events.Resources.CreateListItemsFieldValue;
            this.txtProvideFieldValuesPage3.Text = SourceCode.WebDesigner.Designer.Events.Resources.CreateListItemPage3Heading;

            try
            {
                docWizardEventXML = XDocument.Parse(activity.WizardEventXml);

                //preload  previously saved event data if applicable
                if (MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") != null)
                {
                    // The stored Fields node is turned into text and parsed again, so
                    // docEventMetaDataFields is a separate tree, and later changes to it do not
                    // touch docWizardEventXML.
                    docEventMetaDataFields = XDocument.Parse(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields").ToString());
                }

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, true);
            }

        }
        #endregion

        #region IEventWizardControl sub-procedures
        /// <summary>
        /// Builds a Fields element holding only the fields that have a non-empty value. It returns
        /// null when no field has a value, and also on any exception unless RemoveFormatNode is
        /// true, when the exception is passed to the caller. docSPFieldsXML must already
        /// be loaded, so this needs generateControls to have succeeded. Adding eventField, which
        /// already has a parent, puts a copy into Fields. The Value change and any Format removal
        /// are made on the node in docSPFieldsXML before that, so they remain on it for later
        /// calls.
        /// </summary>
        private XElement SaveTempFieldValues(bool RemoveFormatNode)
        {
            XElement tempSPFieldsXML = null;

            try
            {
                // A new Fields element is built on each call. The fields taken from docSPFieldsXML
                // are added to it in their reply order.
                tempSPFieldsXML = new XElement("Fields");
                bool haveTempValues = false;
                //loop through each each files in our eventXML and assign the values to them.
                foreach (XElement eventField in docSPFieldsXML.Root.Elements())
                {
                    // Both datatype and id attributes are required. A missing one makes .Value
                    // throw a NullReferenceException, which is handled by the catch below.
                    string m_dataType = eventField.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
                    string m_id = eventField.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();

                    //find the relevant value corresponding to the key we generated
                    string newValue = ObjectListBoxMetaData.FindValueByName(m_id).Value;
                    // Fields left empty are skipped, so they are neither placed in the result nor
                    // have their Value node changed in docSPFieldsXML.
                    if (newValue.Length > 0)
                    {
                        //if we are dealing with a date expression then we process differently
                        string tempValue = string.Empty;
                        // Only datetime fields that carry a Format child take this branch; the
                        // values of all other fields are stored exactly as typed.
                        if ((m_dataType == "datetime")
                        && (eventField.Element("Format") != null))
                        {
                            // A dateonly field holding a literal (not a simple expression) is
                            // parsed and stored as a long date, so "2010-03-05 14:30" becomes the
                            // long date form of 5 March 2010, with the time dropped. Text that
                            // DateTime.Parse cannot read throws to the catch below.
                            if (eventField.Element("Format").Value.ToLower() == "dateonly" && !newValue.Contains("<Expression Simple=\"True\""))
                            {
                                //then we need to strip the time off the date
                                tempValue = DateTime.Parse(newValue).ToLongDateString();
                            }


                            // strip out previously set Format nodes

                            if (RemoveFormatNode)
                            {
                                // Only ApplyToActivity passes true. With the Format node gone from
                                // docSPFieldsXML, later calls no longer treat this field as a
                                // date.
                                eventField.Element("Format").Remove();
                            }
                        }

                        // tempValue is filled only for a date-only literal, so simple expressions
                        // and all other values keep their original text.
                        if (tempValue != string.Empty)
                        {
                            eventField.Element("Value").Value = tempValue;
                        }
                        else
                        {
                            eventField.Element("Value").Value = newValue;
                        }

                        tempSPFieldsXML.Add(eventField);
                        haveTempValues = true;

                    }
                }


                // True once at least one field had a value, so a page with every field empty
                // returns null rather than an empty Fields element.
                if (haveTempValues)
                {
                    return tempSPFieldsXML;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                // When applying to the activity, the caller reports the error and keeps the stored values.
                if (RemoveFormatNode)
                    throw;
                // For BeforeBack the null result means generateControls falls back to the values
                // stored on the activity.
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
                return null;
            }
            finally
            {
                if (tempSPFieldsXML != null)
                {
                    tempSPFieldsXML = null;
                }
            }

        }
        #endregion

        #region Applying changes to the activity

        /// <summary>
        /// Works in two stages on the activity's event XML. First it finds the SPSUrl, ListName,
        /// ListFolder, ContentType, ProcessFieldName, ProcessField and EventFields nodes and writes
        /// the page 1 and page 2 selections into them. Then it parses the result again, removes the
        /// old MetaDataDetail Fields and adds the current values. If any node is missing, its
        /// assignment throws and the catch shows the message; nothing of the failing stage is
        /// written, but an earlier stage stays saved.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument docWorkingWizardEventXML = null;
            XElement eventSPSUrl = null;
            XElement eventListName = null;
            XElement eventListFolder = null;
            XElement eventContentType = null;
            XElement eventProcessFieldName = null;
            XElement eventProcessField = null;
            XElement eventFields = null;
            XDocument docEventWizardInfo = null;
            XElement eventMetaDataDetailValueFields = null;
            XElement tmpfields = null;
            XElement metaDataDetailValue = null;
            XDocument docTemp = null;

            try
            {
                docWorkingWizardEventXML = XDocument.Parse(activity.WizardEventXml);
                //WD components of Event
                eventSPSUrl = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
                eventListName = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value");
                eventListFolder = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ListFolder']/Value");
                eventContentType = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value");
                eventProcessFieldName = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                eventProcessField = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                eventFields = MainApplication.SelectSingleNode(docWorkingWizardEventXML.Root, "/Event/EventFields/Field/Name");

                //We set our WD Event variables from the relevant Wizard Pages
                eventContentType.Value = _page2.cboContentType.SelectedItemData.ToString();
                eventListName.Value = _page1.SharePointBrowser.List;
                eventListFolder.Value = _page1.SharePointBrowser.Folder;
                eventSPSUrl.Value = _page1.SharePointBrowser.SharePointUrl;

                // The name is "WD_" plus the Expression/Text of page 2's content field, so the
                // text "Status" gives "WD_Status". The same name goes into all three nodes below.
                string eventFieldName = "WD_" + (MainApplication.SelectSingleNode(XElement.Parse(_page2.txtContentField.GetXml()), "Expression/Text")).Value;
                eventProcessFieldName.Value = eventFieldName;
                eventProcessField.Value = eventFieldName;
                eventFields.Value = eventFieldName;



                // Written before the field values, so the list settings are saved even when no
                // fields were fetched and the method returns early.
                activity.WizardEventXml = docWorkingWizardEventXML.ToString();

                // Without fetched fields there are no current values, so the stored ones are kept.
                if (docSPFieldsXML == null)
                    return;

                // Parsed again from the text just written, so this stage starts from the updated
                // settings.
                docEventWizardInfo = XDocument.Parse(activity.WizardEventXml);
                XElement eventMetaDataDetailValueFieldsOld = MainApplication.SelectSingleNode(docEventWizardInfo.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields");
                //remove old field values nodes
                if (eventMetaDataDetailValueFieldsOld != null)
                {
                    // The old Fields node is removed before the new values are collected. If every
                    // field is empty, tmpfields is null and the activity ends up with no stored
                    // Fields.
                    eventMetaDataDetailValueFieldsOld.Remove();
                }
                //We check if we have any temporary values that are not saved so far.
                tmpfields = SaveTempFieldValues(true);
                if (tmpfields != null)
                {
                    // If the MetaDataDetail Value node is missing, Add throws, and the second
                    // stage is not written.
                    metaDataDetailValue = MainApplication.SelectSingleNode(docEventWizardInfo.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value");
                    metaDataDetailValue.Add(tmpfields);
                }
                activity.WizardEventXml = docEventWizardInfo.ToString();
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
            finally
            {
                //null variable if required
                if (eventProcessFieldName != null)
                {
                    eventProcessFieldName = null;
                }

                if (eventProcessField != null)
                {
                    eventProcessField = null;
                }

                if (eventFields != null)
                {
                    eventFields = null;
                }
                if (docWorkingWizardEventXML != null)
                {
                    docWorkingWizardEventXML = null;
                }
                if (eventSPSUrl != null)
                {
                    eventSPSUrl = null;
                }
                if (eventListName != null)
                {
                    eventListName = null;
                }
                if (eventListFolder != null)
                {
                    eventListFolder = null;
                }
                if (eventContentType != null)
                {
                    eventContentType = null;
                }

                if (docEventWizardInfo != null)
                {
                    docEventWizardInfo = null;
                }
                if (eventMetaDataDetailValueFields != null)
                {
                    eventMetaDataDetailValueFields = null;
                }
                if (docTemp != null)
                {
                    docTemp = null;
                }
            }
        }

        #endregion

        #region DragDrop Methods
        /// <summary>
        /// Drag over and drag leave are forwarded to the list control; drops on the page itself do
        /// nothing.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            ObjectListBoxMetaData.OnDragLeave(dragdata, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {

        }
        #endregion

        #region Navigation Window Events
        /// <summary>
        /// Stops the animation only when no fetch is pending; otherwise generateControls stops it
        /// when the reply arrives.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //make sure that it is not already stopped
            if (!_isLoading)
            {
                Loader.StopAnimation();
            }
        }

        /// <summary>
        /// Pressing Enter in the list moves the wizard to the next page through the container.
        /// </summary>
        private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        /// <summary>
        /// Pressing Enter anywhere on the page does the same through the container.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }
        #endregion
    }
}
