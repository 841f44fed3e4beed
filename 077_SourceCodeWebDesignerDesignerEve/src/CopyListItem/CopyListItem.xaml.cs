/*
 * Wizard page that configures an event from three inputs: a target site, list and folder picked in
 * an embedded browser control, the earlier event that supplies the item, and the process field
 * name that receives the result. Initialize reads the host InputData and the activity's
 * WizardEventXml, fills the controls, and keeps activityId, contextType, currentListName and
 * targetContentFieldName in fields. TryFinish, SharePointBrowser_ValueChanged and ApplyToActivity
 * read those fields later, so Initialize has to run before them. SetWizardContainer has to come
 * before Initialize, because Initialize can cancel the wizard through that container.
 * ApplyToActivity writes the choices back into the event XML with a "WD_" prefix. When the target
 * name has changed, it also walks the downstream lines and renames references in dependent events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;
using where = Sourcecode.WebDesigner.Designer;
using plugin = SourceCode.WebDesigner.DesignerPlugin.General;

namespace SourceCode.WebDesigner.Designer.Events.CopyListItem
{
    public partial class CopyListItem : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {

        private string currentSiteListId = string.Empty;
        private string activityName = string.Empty;
        /// <summary>
        /// Holds the folder path built by getFoldersFromTree, with the outermost folder first and
        /// names joined by "/". It is reset to empty at the start of each call.
        /// </summary>
        private string currentItemfolders = "";
        private string currentDocumentName = string.Empty;
        /// <summary>
        /// Holds activity.Name, set in Initialize. It is passed as the activity argument of
        /// checkProcessFieldNameExists in TryFinish and of both helpers in
        /// SharePointBrowser_ValueChanged.
        /// </summary>
        private string activityId = string.Empty;
        /// <summary>
        /// Holds the ContextType property value from the host input data. The text "list" turns on
        /// the current list item entry in Initialize and the extra name clash rule in TryFinish.
        /// </summary>
        private string contextType = string.Empty;
        /// <summary>
        /// Holds the name saved in the activity XML with every "WD_" removed, loaded once in
        /// Initialize. ApplyToActivity compares it with the field's current text to decide whether
        /// downstream events must be renamed. SharePointBrowser_ValueChanged restores it when the
        /// saved list is picked again.
        /// </summary>
        private string targetContentFieldName = string.Empty;
        /// <summary>
        /// Holds the name of the list from the ListName input property. In list context, Initialize
        /// replaces it with a copy stripped of { and } after it has built the current item label.
        /// </summary>
        private string currentListName = string.Empty;
        /// <summary>
        /// Holds the line collections already visited by renameContentFieldInProcess.
        /// ApplyToActivity creates it just before the walk and clears it afterwards, so it is null
        /// at any other time.
        /// </summary>
        List<EventedList<Line>> _dropCheckedLines;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public CopyListItem()
        {
            // Loads the XAML-declared controls, including SharePointBrowser, txtTargetContentField
            // and lblDestinationIdentifier, which nearly every other member uses.
            InitializeComponent();
        } // end: Constructor

        #endregion

        #region Page Information

        /// <summary>
        /// Gets the page title.
        /// </summary>
        /// <value>The page title.</value>
        public string PageTitle
        {
            get { return Events.Resources.WizardStepHeading; }
        } // end: PageTitle

        /// <summary>
        /// Gets the page heading.
        /// </summary>
        /// <value>The page heading.</value>
        public string PageHeading
        {
            // Stays empty until Initialize copies the activity's display name into activityName.
            get { return this.activityName; }
        } // end: PageHeading

        /// <summary>
        /// Gets the height of the required.
        /// </summary>
        /// <value>The height of the required.</value>
        public double RequiredHeight
        {
            get { return 359; }
        } // end: RequiredHeight

        /// <summary>
        /// Gets or sets the width of the required.
        /// </summary>
        /// <value>The width of the required.</value>
        public double RequiredWidth
        {
            get { return 558; }
        } // end: RequiredWidth

        /// <summary>
        /// Gets a value indicating whether [requires context browser].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [requires context browser]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresContextBrowser
        {
            get { return true; }
        } // end: RequiresContextBrowser

        /// <summary>
        /// Gets or sets a value indicating whether [requires icon].
        /// </summary>
        /// <value><c>true</c> if [requires icon]; otherwise, <c>false</c>.</value>
        public bool RequiresIcon
        {
            get { return true; }
        } // end: RequiredIcon

        /// <summary>
        /// Gets a value indicating whether [requires users search].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [requires users search]; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresUsersSearch
        {
            get { return false; }
        } // end: RequiresUsersSearch

        #endregion

        #region Wizard Functions

        /// <summary>
        /// Befores the next.
        /// </summary>
        /// <returns>False if failed. True if successful.</returns>
        public bool BeforeNext()
        {
            // Nothing is checked when moving between pages. Finishing is validated in TryFinish.
            return true;
        } // end: BeforeNext

        /// <summary>
        /// Befores the back.
        /// </summary>
        /// <returns>False if failed. True if successful.</returns>
        public bool BeforeBack()
        {
            return true;
        } // end: BeforeBack

       
        /// <summary>
        /// Forces the allow next button.
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowNextButton()
        {
            return false;
        } // end: ForceAllowNextButton

        /// <summary>
        /// Forces the allow back button.
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowBackButton()
        {
            return false;
        } // end: ForceAllowBackButton

        /// <summary>
        /// Tries the finish.
        /// </summary>
        /// <returns>False if failed. True if successful.</returns>
        public bool TryFinish()
        {
            // Collects every field error so they can be shown together in one message. The list
            // selection check is the exception: it shows its own message and returns at once.
            System.Text.StringBuilder errorString = new System.Text.StringBuilder();

            try
            {
                // Check if the destination identifier is empty
                if (string.IsNullOrEmpty(this.txtTargetContentField.GetText()))
                {
                    // An empty text records the required field error, so the else-if below skips
                    // the name clash check. The invalid character check still runs on the empty
                    // text.
                    errorString.Append(Events.Resources.MessageRequiredField.Replace("{0}", Events.Resources.CopyListItemDestinationIdentifier) + Environment.NewLine);
                }
                else if ((SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists("WD_" + this.txtTargetContentField.GetText(), this.activityId)) || (this.txtTargetContentField.GetText() == Events.Resources.SelectCurrentListContentField.Replace("{0}", this.currentListName) && this.contextType == "list"))
                {
                    // The text counts as clashing in two cases. The first is when a process field
                    // named "WD_" plus the text already exists for this activity (for "Orders",
                    // "WD_Orders" is checked). The second, in list context only, is when the text
                    // equals the label used for the current list item entry.
                    errorString.Append(Events.Resources.CopyListItemDestinationIdentifierExists + Environment.NewLine);
                }

                // GetInvalidChars returns whichever characters of the text fall in the invalid
                // file name set. A non-empty result is put into the message through its {0}
                // placeholder.
                string invalidCharacters = SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.GetInvalidChars(SourceCode.WebDesigner.Designer.ObjectModel.ValidationTypes.InvalidFilenameCharacters, this.txtTargetContentField.GetText());
                if (!string.IsNullOrEmpty(invalidCharacters))
                {
                    errorString.Append(Events.Resources.CreateListItemPage2ContentTypeInvalidChar.Replace("{0}", invalidCharacters) + Environment.NewLine);
                }      
               
                // With no list chosen in the browser, only this message is shown and false is
                // returned. Any errors gathered above stay hidden until a list is picked.
                if (string.IsNullOrEmpty(this.SharePointBrowser.List))
                {
                   
                        Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.CopyListItemSelectListMessage.ToString(), false);
                    return false;
                }             
               
                // True is returned only when no error line was appended above.
                if (errorString.Length > 0)
                {
                    where.Page.MainPage.ShowMessage(errorString.ToString(), false);
                    return false;
                }
                else
                { 
                return true;
                }
            }
            catch (Exception ex)
            {
                where.Page.MainPage.ShowMessage(ex.Message, false);
                // Any exception, from the field control or the name check for example, is shown as
                // its message and blocks finishing.
                return false;
            }
        } // end: TryFinish

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public Point Location
        {
            // The page always reports the default point and ignores any position the host sets.
            get { return default(Point); }
            set { }
        } // end: Location

        /// <summary>
        /// Called when window is closed.
        /// </summary>
        public void OnClose()
        {
            // Once this is set, later errors in Initialize and ApplyToActivity are no longer shown
            // as messages. The cancel calls and the saving of the XML still run.
            this.windowClosed = true;
        } // end: OnClose

        #endregion
        #region Context Browser Customization

        /// <summary>
        /// Gets a value indicating whether this instance [context browser uses silverlight drag drop].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance [context browser uses silverlight drag drop]; otherwise, <c>false</c>.
        /// </value>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        } // end: ContextBrowserUsesSilverlightDragDrop

        /// <summary>
        /// Gets the type of the context browser.
        /// </summary>
        /// <value>The type of the context browser.</value>
        public string ContextBrowserType
        {
            get { return ""; }
        } // end: ContextBrowserType

        /// <summary>
        /// Gets the context browser heading.
        /// </summary>
        /// <value>The context browser heading.</value>
        public string ContextBrowserHeading
        {
            get { return ""; }
        } // end: ContextBrowserHeading

        /// <summary>
        /// Sets the drag panel.
        /// </summary>
        /// <param name="panel">The panel.</param>
        public void SetDragPanel(Panel panel)
        {
        } // end: SetDragPanel

        #endregion

        #region Misc

        /// <summary>
        /// Notifies the host when wizard page is initialized.
        /// </summary>
        /// <param name="onInitializationCompleted">The callback delegate.</param>
        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The callback runs synchronously before this method returns, since no asynchronous
            // setup is waited on.
            onInitializationCompleted(this);
        } // end: NotifyHostWhenInitialized

        /// <summary>
        /// Sets the other wizard pages in the wizard.
        /// </summary>
        /// <param name="eventWizardPages"></param>
        public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
            //This page does not request services from other pages.
        } // end: SetPages

        /// <summary>
        /// Gets the web service binding.
        /// </summary>
        /// <param name="securityMode">The security mode.</param>
        /// <returns></returns>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            // Builds a new binding on each call, with both message size limits raised to
            // Int32.MaxValue and long timeouts: 59 minutes to close, 53 to open, 30 to receive and
            // 21 to send.
            System.ServiceModel.BasicHttpBinding binding = null;
            try
            {
                binding = new System.ServiceModel.BasicHttpBinding(securityMode);
                binding.MaxBufferSize = System.Int32.MaxValue;
                binding.MaxReceivedMessageSize = System.Int32.MaxValue;
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                // The mode is also given to the constructor above. Both places receive the same
                // value, so this assignment changes nothing.
                binding.Security.Mode = securityMode;
                return binding;
            }
            finally
            {
                // The return value is captured before this block runs, so clearing the local does
                // not affect the binding the caller receives.
                if (!(binding == null))
                {
                    binding = null;
                }
            }
        } // end: GetWebServiceBinding

        #endregion

        #region IWizardControl Members
        /// <summary>
        /// Set by SetWizardContainer. Initialize calls InvokeCancel on it, so if it is still null
        /// at that point the call throws and Initialize's catch shows the exception message.
        /// </summary>
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        /// <summary>
        /// Set by OnClose and checked before each error message, so no messages are shown once the
        /// window has closed.
        /// </summary>
        private bool windowClosed = false;
        private bool _isLoadingLeft;
        private bool _isLoadingRight;

        /// <summary>
        /// Initializes the specified process.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="activity">The activity.</param>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, Activity activity)
        {
            // Fills the browser control and the target name field from two XML sources: the host's
            // InputData and the activity's WizardEventXml. Any exception ends the setup at that
            // point, including reading Value from a missing node or a Single lookup that does not
            // find exactly one match. The exception is shown as a message unless the window has
            // closed.
            XDocument wizardEventXML = null;
            XDocument inputDataXml = null;
            Dictionary<string, string> relatedEvents = null;            
            XElement notAllowedNode = null;
            General generalObj = new General();
            Dictionary<string, string> dictNotAllowedAfterEventData = null;
            Dictionary<string, string> uniqueDictNotAllowedAfterEventData = null;

            try
            {
                //Get the wizard initialization Xml
                inputDataXml = XDocument.Parse(where.MainApplication.MainApplicationControl.InputData);
                // The event XML is parsed here and again further down for the not-allowed data and
                // the required event value. Each parse yields a separate document that is only
                // read.
                wizardEventXML = XDocument.Parse(activity.WizardEventXml);

                //Initialize Text
                this.lblDestinationIdentifier.Text = Events.Resources.CopyListItemDestinationIdentifier;

                //Set the Context Browser
                this.SharePointBrowser.Heading = Events.Resources.CreateListItemHeading.ToString();
                this.SharePointBrowser.HelperText = Events.Resources.CreateListItemsListHeading.ToString();
                this.SharePointBrowser.SharePointSiteHeading = Events.Resources.SiteUrl;
                this.SharePointBrowser.ContentFieldsHeading = Events.Resources.CopyListItemFieldDescription;
                this.SharePointBrowser.ContainContentFields = true;
                this.SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.MultipleList;
                // The saved list, site URL and folder come from the TargetListName, TargetSiteURL
                // and TargetListFolder properties. If any of those nodes is missing, reading Value
                // throws and the rest of Initialize is skipped.
                this.SharePointBrowser.SavedList = where.MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetListName']/Value").Value.ToString();
                this.SharePointBrowser.SavedSharePointSiteURL = where.MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteURL']/Value").Value.ToString();
                this.SharePointBrowser.SavedFolder = where.MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetListFolder']/Value").Value.ToString();
                this.SharePointBrowser.ExcludeDocSets = false;
                
                //Simple Expression for Target content Field              
               this.txtTargetContentField.EnableSimpleExpressions();
               this.txtTargetContentField.TypeOnly();
             
                //Activity Name
                activityName = activity.DisplayName;
                // Name feeds the name checks in TryFinish and SharePointBrowser_ValueChanged,
                // while DisplayName becomes PageHeading.
                activityId = activity.Name;

                //Context Type
                contextType = inputDataXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                // The ContextType lookup above uses Single, so the input must hold exactly one
                // property named ContextType. TargetProcessFieldName is present only after
                // ApplyToActivity has saved it. Every "WD_" is removed from it, so "WD_Orders"
                // becomes "Orders" both in the field and in targetContentFieldName.
                if (where.MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                   {

                       targetContentFieldName = where.MainApplication.SelectSingleNode(wizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value.Replace("WD_", "");
                    this.txtTargetContentField.SetValue(targetContentFieldName);
                     
                }
                // The list name is read only when the input data has a ListId property. Exactly
                // one ListName property must then exist, or Single throws.
                if (inputDataXml.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
               {
                   currentListName = inputDataXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value;
               }
                string inputUrl = where.MainApplication.SelectSingleNode(wizardEventXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
                // The lower-case comparison makes prefixes such as "HTTP" and "https" count as
                // absolute. Any other value is appended unchanged to RootURL.
                if (!inputUrl.ToLower().StartsWith("http"))
                {
                    SharePointBrowser.WebServiceAddressUrl = where.MainApplication.MainApplicationControl.RootURL + inputUrl;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = inputUrl;
                }

                notAllowedNode = where.MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/NotAllowedAfterInternalEventData");
                //Get the related event information
                relatedEvents = generalObj.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

                // In list context, an extra entry keyed "CurrentListItem" represents the current
                // list item. Its label gets the GeneralDuplicateCurrent suffix when another
                // related event already shows the same label, so the duplicate check below does
                // not cancel the page. Add throws if relatedEvents already holds that key.
                if (contextType == "list")
                {
                    if (relatedEvents.ContainsValue(Events.Resources.SelectCurrentListContentField.Replace("{0}", currentListName)))
                    {
                        relatedEvents.Add("CurrentListItem", Events.Resources.SelectCurrentListContentField.Replace("{0}", currentListName) + " " + Events.Resources.GeneralDuplicateCurrent);
                    }
                    else
                    {
                        relatedEvents.Add("CurrentListItem", Events.Resources.SelectCurrentListContentField.Replace("{0}", currentListName));
                    }
                    // The braces are stripped only after the label above is built, so the label
                    // keeps any braces while TryFinish and SharePointBrowser_ValueChanged see the
                    // stripped name. This line also throws unless exactly one ListName property
                    // exists.
                    currentListName = inputDataXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{","").Replace("}","");
                }
                

               

                // Reading Value throws if the event XML has no RequiredInternalEventDataValue
                // node. An empty value means no source event was saved before.
                string requiredInternalEventDataValue = where.MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;

                //Filter out name references that are not valid
                dictNotAllowedAfterEventData = generalObj.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
                // Records each accepted entry so that repeated display names can be detected.
                uniqueDictNotAllowedAfterEventData = new Dictionary<string, string>();

               
                // Each related event that is not listed as not allowed is offered as a content
                // field, keyed by the event key and shown by its value. The first time a display
                // name repeats, the page warns, cancels the wizard and stops the loop, keeping
                // only the entries added so far. Example: A shown as "Item" and then B shown as
                // "Item" adds A and cancels at B.
                foreach (KeyValuePair<string, string> relatedEvent in relatedEvents)
                {
                    //Check if the event is in the list of not allowed event
                    if (!dictNotAllowedAfterEventData.ContainsKey(relatedEvent.Key.ToString()))
                    {
                        //Check if we have a unique event display name
                        if (!uniqueDictNotAllowedAfterEventData.ContainsValue(relatedEvent.Value))
                        {
                            //The event is not in the list of not allowed events and has a unique display name. Add it to the list.
                            this.SharePointBrowser.ContentFields.AddItem(relatedEvent.Value, relatedEvent.Key);
                        }
                        else
                        {
                            //Duplicate event name found. Warn the user and cancel the event property pane.
                            if (!this.windowClosed)
                            {
                                where.Page.MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);
                            }
                            this._wizardContainer.InvokeCancel();
                            break;
                        }
                        // Recorded after the check so that later entries are compared against it.
                        // Entries filtered out as not allowed are never recorded and so never
                        // cause a clash.
                        uniqueDictNotAllowedAfterEventData.Add(relatedEvent.Key, relatedEvent.Value);
                    }
                }

                //Check if there are any events left that can be copied
                if (this.SharePointBrowser.ContentFields.ItemCount == 0)
                {
                    //There is nothing to copy. Return to the designer.
                    if (!this.windowClosed)
                    {
                        where.Page.MainPage.ShowMessage(Events.Resources.CopyListItemNoItemsToCopy, false);
                    }
                    // No return follows the cancel, so the default selection and browser
                    // initialization below still run on the empty list.
                    this._wizardContainer.InvokeCancel();
                }

                //Set the default event content
                if (requiredInternalEventDataValue.Length > 0)
                {
                    // A saved selection wins. It is matched against the entry keys by the value
                    // ApplyToActivity stored.
                    SharePointBrowser.ContentFields.SelectedItemData = requiredInternalEventDataValue;
                    SharePointBrowser.ContentFields.Select();
                }
                else if (this.SharePointBrowser.ContentFields.ItemCount > 0)
                {
                     // With no saved value, list context prefers the current list item entry when
                     // that key is allowed. Otherwise the first offered entry is selected.
                     if (contextType == "list" && !dictNotAllowedAfterEventData.ContainsKey("CurrentListItem"))
                     {
                        
                        SharePointBrowser.ContentFields.SelectedItemData = "CurrentListItem";
                        SharePointBrowser.ContentFields.Select();
                    }
                    else
                    {
                        SharePointBrowser.ContentFields.SelectFirst();
                        SharePointBrowser.ContentFields.Select();
                    }
                }

                // Runs last, so the browser starts with the headings, saved values, service URL
                // and selection already set.
                this.SharePointBrowser.Initialize();
               
                
               
            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                {
                    where.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (!(relatedEvents == null))
                {
                    relatedEvents = null;
                }
                if (!(notAllowedNode == null))
                {
                    notAllowedNode = null;
                }
                if (!(generalObj == null))
                {
                    generalObj = null;
                }
                if (!(dictNotAllowedAfterEventData == null))
                {
                    dictNotAllowedAfterEventData = null;
                }
                if (!(uniqueDictNotAllowedAfterEventData == null))
                {
                    uniqueDictNotAllowedAfterEventData = null;
                }
                if (!(inputDataXml == null))
                {
                    inputDataXml = null;
                }
                if (!(wizardEventXML == null))
                {
                    wizardEventXML = null;
                }
            }
           
        } // end: Initialize

        /// <summary>
        /// Walks the process graph downstream from the given lines, depth first. It renames the
        /// content field in every EditListItem, DeleteListItem or CopyListItem event (names
        /// compared ignoring case) whose RequiredInternalEventDataValue equals startActivity with
        /// braces removed. In each match, the ProcessFieldName value and the ProcessField FieldName
        /// are both set to ContentField, and the XML is written back to that event.
        /// </summary>
        private void renameContentFieldInProcess(EventedList<Line> lines, string ContentField, string startActivity)
        {
            // A collection seen before is skipped, which stops cycles in the graph from recursing
            // forever. _dropCheckedLines must be non-null here, which ApplyToActivity arranges.
            if (_dropCheckedLines.Contains(lines))
            {
                return;
            }
            else
            {
                // Recorded before the loop, so a path that leads back to this collection during
                // the recursion stops at the check above.
                _dropCheckedLines.Add(lines);
            }

            XElement contentField = null;
            XElement processFieldName=null;
            XElement processField=null;
            XDocument eventData=null;
            try
            {

                foreach (Line line in lines)
                {
                    // A line with no target end ends that branch of the walk.
                    if (line.To != null)
                    {
                        if (String.Compare(line.To.WizardEventName, "EditListItem", true) == 0 || String.Compare(line.To.WizardEventName, "DeleteListItem", true) == 0 || String.Compare(line.To.WizardEventName, "CopyListItem", true) == 0)
                        {
                            eventData = XDocument.Parse(line.To.WizardEventXml);
                            contentField = where.MainApplication.SelectSingleNode(eventData.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                            // Example: startActivity "{A1}" matches a stored value of "A1". A
                            // missing node throws, and with no catch in this method the exception
                            // reaches ApplyToActivity's handler.
                            if (contentField.Value == startActivity.Replace("{", "").Replace("}", ""))
                            {
                                processFieldName = where.MainApplication.SelectSingleNode(eventData.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                                processField = where.MainApplication.SelectSingleNode(eventData.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                                processFieldName.Value = ContentField;
                                processField.Value = ContentField;
                                // The new XML goes straight into the downstream activity. It stays
                                // there even if ApplyToActivity later throws before saving its own
                                // XML.
                                line.To.WizardEventXml = eventData.ToString();
                            }
                        }
                        // Recursion continues past every target, matched or not, so events further
                        // downstream are renamed too.
                        renameContentFieldInProcess(line.To.Lines, ContentField, startActivity);
                    }
                }
            }
            finally
            {
                if (!(contentField == null))
                {
                    contentField=null;
                }
                if (!(processFieldName == null))
                {
                    processFieldName=null;
                }
                if (!(processField == null))
                {
                    processField=null;
                }
                if (!(eventData == null))
                {
                    eventData=null;
                }
                
            }
           

        }
        /// <summary>
        /// Climbs from the given tree item towards the root while each item's data parses to an
        /// element named Folder, prepending each folder's Name to build a path. Example: folder B
        /// inside folder A inside a list gives "B", then "A/B", then stops at the list item. Any
        /// exception, such as a null parent or data that is not XML, returns the path collected so
        /// far.
        /// </summary>
        private string getFoldersFromTree(plugin.Controls.TreeViewItemControl currentTreeItem)
        {
            try
            {
                this.currentItemfolders = string.Empty;
                do
                {
                    if ((XElement.Parse(currentTreeItem.Data.ToString()).Name.LocalName == "Folder"))
                    {
                        if (!string.IsNullOrEmpty(this.currentItemfolders))
                        {
                            this.currentItemfolders = (XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value + "/" + this.currentItemfolders);
                        }
                        else
                        {
                            this.currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value;
                        }
                        currentTreeItem = currentTreeItem.ParentItem;
                    }
                    else
                    {
                        break;
                    }
                } while (true);

                return this.currentItemfolders;
            }
            catch
            {
                return this.currentItemfolders;
            }
        }

        /// <summary>
        /// Climbs past items whose data root element is Folder and returns the raw data string of
        /// the first item that is not a folder. If parsing throws, the data of the item reached so
        /// far is returned.
        /// </summary>
        private string getDocumentName(plugin.Controls.TreeViewItemControl currentTreeItem)
        {
            this.currentDocumentName = string.Empty;
            try
            {
                do
                {
                    if ((XDocument.Parse(currentTreeItem.Data.ToString()).Element("Folder") == null))
                    {
                        break;
                    }
                    currentTreeItem = currentTreeItem.ParentItem;
                } while (true);
            }
            catch
            {
                return currentTreeItem.Data.ToString();
            }
            return currentTreeItem.Data.ToString();
        }

        /// <summary>
        /// Sets the wizard container.
        /// </summary>
        /// <param name="wizardContainer">The wizard container.</param>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            this._wizardContainer = wizardContainer;
        } // end: SetWizardContainer

        /// <summary>
        /// Called when the activiy is activated.
        /// </summary>
        public void OnActivated() { /*Does not require functionality*/ }

        /// <summary>
        /// Called when the activiy is deactivated
        /// </summary>
        public void OnDeactivated() { /*Does not require functionality*/ }

        #endregion

        /// <summary>
        /// Applies to activity.
        /// </summary>
        /// <param name="activity">The activity.</param>
        public void ApplyToActivity(Activity activity)
        {
            // Rewrites the activity's event XML from the page state in this order: target field
            // name, field definition, process membership, browser selections, and the process
            // field taken from the chosen source event. All edits go to a parsed copy that is
            // assigned back only at the end. An exception anywhere therefore leaves
            // activity.WizardEventXml unchanged and is shown as a message.
            System.Xml.Linq.XElement webAddressURLElement = null;
            System.Xml.Linq.XElement webAddressURLElement1 = null;
            System.Xml.Linq.XElement webAddressURLElement2 = null;
            System.Xml.Linq.XElement webAddressURLElement3 = null;
            System.Xml.Linq.XDocument startingXml = null;
            System.Xml.Linq.XElement processFieldName = null;
            System.Xml.Linq.XElement processField = null;
            System.Xml.Linq.XDocument processFieldXml = null;
            

            try
            {
                //Get the current xml
                startingXml = XDocument.Parse(activity.WizardEventXml);

                //Set the WebAddressURL
                webAddressURLElement = where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteURL']/Value");
                // These nodes are looked up before the XML changes and are written further down.
                // If any of them is missing, that later assignment throws and nothing is saved.
                webAddressURLElement1 = where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetListName']/Value");
                webAddressURLElement2 = where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetListFolder']/Value");
                webAddressURLElement3 = where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                processFieldName = where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                processField = where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                //Check if the Target content Field already exists then simply update the Node otherwise Add the node.
                if (where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']") != null)
                {
                    where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value = "WD_" + this.txtTargetContentField.GetText();
                    where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetProcessFieldName']/Value").Value = "WD_" + where.MainApplication.SelectSingleNode(XElement.Parse(this.txtTargetContentField.GetXml()), "Expression/Text").Value;
                }
                else
                {
                    // When TargetProcessFieldName already exists, the second of the two
                    // assignments above wins: it stores "WD_" plus the Expression/Text of the
                    // field's XML. Otherwise a new Property is appended inside the first
                    // EventItemProperties Property, matching the Property/Property paths read
                    // elsewhere. The text is joined in unescaped, so characters such as < or &
                    // make XElement.Parse throw.
                    System.Text.StringBuilder targetContentFieldXml = new System.Text.StringBuilder();
                    targetContentFieldXml.Append(" <Property>");
                    targetContentFieldXml.Append("     <Name>TargetProcessFieldName</Name> ");
                    targetContentFieldXml.Append("     <Type>System.String</Type> ");
                    targetContentFieldXml.Append("     <Value>WD_" + this.txtTargetContentField.GetText() + "</Value> ");
                    targetContentFieldXml.Append(" </Property> ");
                    where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property").Add(XElement.Parse(targetContentFieldXml.ToString()));
                }
                

                // Set the Fields element
                if (where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventFields") != null)
                {
                    where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventFields/Field/Name").Value = "WD_" + this.txtTargetContentField.GetText();
                }
                else
                {
                    // A new EventFields block declares one process-scope XmlField named "WD_" plus
                    // the text. Its schema describes an Items root of Item entries carrying site,
                    // list, folder and source details, and its value starts as an empty Items
                    // element. When EventFields already exists, only the Name of its first Field
                    // is updated.
                    System.Text.StringBuilder targetContentFieldsXml = new System.Text.StringBuilder();
                    targetContentFieldsXml.Append("<EventFields>");
                    targetContentFieldsXml.Append("   <Field> ");
                    targetContentFieldsXml.Append("       <Type>XmlField</Type> ");
                    targetContentFieldsXml.Append("       <Name>WD_" + this.txtTargetContentField.GetText() + "</Name>");
                    targetContentFieldsXml.Append("       <Scope>Process</Scope> ");
                    targetContentFieldsXml.Append("       <Schema> &lt;xs:schema attributeFormDefault=\"unqualified\" elementFormDefault=\"qualified\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"&gt;   &lt;xs:element name=\"Items\"&gt;     &lt;xs:complexType&gt;       &lt;xs:sequence&gt;         &lt;xs:element name=\"Item\" maxOccurs=\"unbounded\"&gt;           &lt;xs:complexType&gt;             &lt;xs:sequence&gt;               &lt;xs:element name=\"SiteURL\" /&gt;               &lt;xs:element name=\"ListURL\" /&gt;               &lt;xs:element name=\"FolderURL\" /&gt;               &lt;xs:element name=\"Item\" /&gt;               &lt;xs:element name=\"URL\" /&gt;               &lt;xs:element name=\"Source\"&gt;                 &lt;xs:complexType&gt;                   &lt;xs:sequence&gt;                     &lt;xs:element name=\"SiteURL\" /&gt;                     &lt;xs:element name=\"Library\" /&gt;                     &lt;xs:element name=\"Folder\" /&gt;                     &lt;xs:element name=\"Name\" /&gt;                     &lt;xs:element name=\"URL\" /&gt;                   &lt;/xs:sequence&gt;                 &lt;/xs:complexType&gt;               &lt;/xs:element&gt;             &lt;/xs:sequence&gt;             &lt;xs:attribute name=\"ID\" type=\"xs:string\" use=\"required\" /&gt;           &lt;/xs:complexType&gt;         &lt;/xs:element&gt;       &lt;/xs:sequence&gt;       &lt;xs:attribute name=\"Type\" type=\"xs:string\" use=\"required\" /&gt;     &lt;/xs:complexType&gt;   &lt;/xs:element&gt; &lt;/xs:schema&gt;        </Schema> ");
                    targetContentFieldsXml.Append("       <Value>         &lt;Items Type=\"\" /&gt;          </Value> ");
                    targetContentFieldsXml.Append("  </Field> ");
                    targetContentFieldsXml.Append("</EventFields>");
                                                
                    startingXml.Root.Add(XElement.Parse(targetContentFieldsXml.ToString()));
                }
               

                //Set the destination event to be a part of the process
                if (where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetIsPartOfProcess']") != null)
                {
                    where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property/Property[Name='TargetIsPartOfProcess']/Value").Value = "true";
                }
                else
                {
                    
                    // TargetIsPartOfProcess ends up true either way, whether it is updated in
                    // place or created here.
                    System.Text.StringBuilder targetIsPartOfProcessXml = new System.Text.StringBuilder();
                    targetIsPartOfProcessXml.Append(" <Property> ");
                    targetIsPartOfProcessXml.Append("         <Name>TargetIsPartOfProcess</Name> ");
                    targetIsPartOfProcessXml.Append("         <Description /> ");
                    targetIsPartOfProcessXml.Append("         <Type>System.Boolean</Type> ");
                    targetIsPartOfProcessXml.Append("         <Parts /> ");
                    targetIsPartOfProcessXml.Append("         <Value>true</Value> ");
                    targetIsPartOfProcessXml.Append(" </Property> ");

                    where.MainApplication.SelectSingleNode(startingXml.Root, "/Event/EventItemProperties/Property").Add(XElement.Parse(targetIsPartOfProcessXml.ToString()));
                }

                // Renaming runs only when a name was saved before and the text now differs from
                // it. Example: saved "Orders" and now "Orders2", so downstream events that use
                // this activity get "WD_Orders2" as their process field.
                if (targetContentFieldName != string.Empty && ("WD_" + targetContentFieldName != "WD_"+ this.txtTargetContentField.GetText()))
                {
                    // Each walk starts with a new visited set, which is dropped afterwards so no
                    // state carries over between calls.
                    this._dropCheckedLines = new List<EventedList<Line>>();
                    renameContentFieldInProcess(activity.Lines, "WD_" + this.txtTargetContentField.GetText(), activity.Name);
                    if (this._dropCheckedLines != null)
                    {
                        this._dropCheckedLines = null;
                    }
                }

                
                // These values are copied from the browser control as given.
                // SelectedItemData.ToString throws when nothing is selected, and the catch then
                // reports it.
                webAddressURLElement.Value = this.SharePointBrowser.SharePointUrlXML;
                webAddressURLElement1.Value = this.SharePointBrowser.ListXML;
                webAddressURLElement2.Value = this.SharePointBrowser.Folder;
                webAddressURLElement3.Value = this.SharePointBrowser.ContentFields.SelectedItemData.ToString();

                #region Process support
                //Process support
                General generalObj = new General();
                // Fetches the properties of the event chosen as the content source. Its process
                // field name, if it has one, becomes this event's ProcessField and
                // ProcessFieldName.
                XDocument requiredFieldsXml = generalObj.GetRequiredInternalEventDataFields(activity.FromLines, this.SharePointBrowser.ContentFields.SelectedItemData.ToString(), activity.WizardEventXml, activity.Level);
                String txtPFName = String.Empty;
                // An empty document string means there are no source properties, so both values
                // fall back to WFIProcessField. A non-empty result prefers TargetProcessFieldName
                // over ProcessFieldName. If it holds neither, both nodes keep their current
                // values.
                if (requiredFieldsXml.ToString().Length > 0)
                {
                    //Get the process field name, if exists
                    if (where.MainApplication.SelectSingleNode(requiredFieldsXml.Root, "/Properties/Property[Name='TargetProcessFieldName']") != null)
                    {
                        txtPFName = where.MainApplication.SelectSingleNode(requiredFieldsXml.Root, "/Properties/Property[Name='TargetProcessFieldName']/Value").Value;
                    }
                    else if (where.MainApplication.SelectSingleNode(requiredFieldsXml.Root, "/Properties/Property[Name='ProcessFieldName']") != null)
                    {
                        txtPFName = where.MainApplication.SelectSingleNode(requiredFieldsXml.Root, "/Properties/Property[Name='ProcessFieldName']/Value").Value;
                    }
                }
                else
                {
                    processField.Value = "WFIProcessField";
                    processFieldName.Value = "WFIProcessField";
                }

                if (txtPFName.Length > 0)
                {
                    processField.Value = txtPFName;
                    processFieldName.Value = txtPFName;
                }

                //Save back the Xml
                activity.WizardEventXml = startingXml.ToString();
                //End process support
                #endregion
            }
            catch (Exception ex)
            {
                if (!this.windowClosed)
                {
                    where.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                if (!(processFieldName == null))
                {
                    processFieldName = null;
                }
                if (!(processField == null))
                {
                    processField = null;
                }
                if (!(webAddressURLElement == null))
                {
                    webAddressURLElement = null;
                }
                if (!(webAddressURLElement1 == null))
                {
                    webAddressURLElement1 = null;
                }
                if (!(webAddressURLElement2 == null))
                {
                    webAddressURLElement2 = null;
                }
                if (!(webAddressURLElement3 == null))
                {
                    webAddressURLElement3 = null;
                }
                if (!(startingXml == null))
                {
                    startingXml = null;
                }
                if (!(processFieldXml == null))
                {
                    processFieldXml = null;
                }
            }
        } // end: ApplyToActivity

        private void cboContentType_Selected(object sender, EventArgs e)
        {
        }

        #region IDisposable
        private bool _isDisposed;
        public bool IsDisposed { get { return _isDisposed; } }

        public void Dispose()
        {
            // Dispose may run more than once, but the browser is disposed only the first time
            // because the field is then null. After that, OnDragOver throws when it reaches the
            // null browser.
            _isDisposed = true;

            if (this.SharePointBrowser != null)
            {
                this.SharePointBrowser.Dispose();
                this.SharePointBrowser = null;
            }
        }
        #endregion

        #region IWizardControl
       
        /// <summary>
        /// Waits for asynchronous process.
        /// </summary>
        /// <returns></returns>
        public bool WaitForAsynchronousIsComplete()
        {
            // No asynchronous completion check exists. BeginAsynchronousIsComplete below does
            // nothing and never invokes onFinishedMethod.
            return false;
        } // end: WaitForAsynchronousIsComplete

        /// <summary>
        ///  Start isComplete calls and wait for them to complete.
        /// </summary>
        /// <param name="showMessages">True to show messages, False otherwise.</param>
        /// <param name="onFinishedMethod">The method to invoke when all asynchronous methods have finished.</param>
        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        } // end: BeginAsynchronousIsComplete

        /// <summary>
        /// The help id.
        /// </summary>
        public int HelpId
        {
            get { return -1; }
        } // end: HelpId
     
        /// <summary>
        /// Is it complete?
        /// </summary>
        /// <param name="showMessages">True to show messages, False otherwise.</param>
        /// <returns></returns>
        public bool IsComplete(bool showMessages)
        {
            // Always true. The checks that can block finishing are in TryFinish.
            return true;
        } // end: IsComplete

        /// <summary>
        /// Gets or sets a value indicating whether [is min max button enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is min max button enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsMinMaxButtonEnabled
        {
            get{
                return false;
            } // end get
            set {
                value = false;
            } // end set
        } // end: IsMinMaxButtonEnabled

        /// <summary>
        /// Called when page size maximized.
        /// </summary>
        /// <param name="newSize">The new size.</param>
        public void OnPageSizeMaximized(Size newSize)
        {

        } // end: OnPageSizeMaximized

        /// <summary>
        /// Called when page size restored.
        /// </summary>
        public void OnPageSizeRestored()
        {

        } // end: OnPageSizeRestored

        /// <summary>
        /// Gets a value indicating whether [show data fields in context browser].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show data fields in context browser]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowDataFieldsInContextBrowser { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether [show reference fields in context browser].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show reference fields in context browser]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowReferenceFieldsInContextBrowser { get { return true; } }
        #endregion

        /// <summary>
        /// called when the drag leaves this instance.
        /// </summary>
        /// <param name="dragdata">The dragdata.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {

        } // end: OnDragLeave

        /// <summary>
        /// Called when the user drags over this control.
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            // Drag handling is delegated entirely to the browser control, which decides what drop
            // target to return.
            return this.SharePointBrowser.OnDragOver(dragData, e); ;
        } // end: OnDragOver

        /// <summary>
        /// Called when the control drops.
        /// </summary>
        /// <param name="dragData">The drag data.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {

        } // end: OnDrop

        /// <summary>
        /// Suggests a target name when the browser's selection changes, but only for a new event
        /// with no saved list. If the default label for the chosen list already exists as a process
        /// field, or the chosen list is the current list, IncrementName builds a name from the
        /// prefixed label and the prefixed current list label. Otherwise the unprefixed label is
        /// used.
        /// </summary>
        private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
        {
            if (SharePointBrowser.List != SharePointBrowser.SavedList && string.IsNullOrEmpty(SharePointBrowser.SavedList))
            {
                if (SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists("WD_" + Events.Resources.ListItem.Replace("{0}", this.SharePointBrowser.List), this.activityId) || currentListName == SharePointBrowser.List)
                {
                    // This local hides the targetContentFieldName field, so the name loaded in
                    // Initialize stays unchanged here.
                    string targetContentFieldName = SourceCode.WebDesigner.DesignerPlugin.General.Helpers.Functions.IncrementName("WD_" + Events.Resources.ListItem.Replace("{0}", this.SharePointBrowser.List), "WD_" + Events.Resources.ListItem.Replace("{0}", currentListName), activityId);
                    this.txtTargetContentField.SetValue(targetContentFieldName);
                }
                else
                {
                    this.txtTargetContentField.SetValue(Events.Resources.ListItem.Replace("{0}", this.SharePointBrowser.List));                    
                }

            }
            else if (SharePointBrowser.SavedList == SharePointBrowser.List)
            {
                // Picking the saved list again restores the name loaded in Initialize, replacing
                // whatever text the field holds.
                this.txtTargetContentField.SetValue(targetContentFieldName);
            }
        }
    }
}
