/*
 * Wizard page that picks the SharePoint site, library, folder and content field for a document
 * move, and stores them in the activity's wizard event XML. Initialize reads the host's InputData
 * and the activity's saved XML, sets up the SharePointBrowser control, fills its content field
 * list and picks a default entry. If no usable field remains, Initialize cancels the wizard.
 * TryFinish requires a library, and ApplyToActivity writes the browser's choices back into the
 * XML. The windowClosed flag, set by OnClose or by a cancel in Initialize, hides later error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.WebDesigner.Designer.Events.MoveDocument
{
	/// <summary>
	/// Interaction logic for MoveDocument.xaml
	/// </summary>
	public partial class MoveDocument : UserControl, IWizardControl, IEventWizardControl, IDragDrop
	{

        /// <summary>
        /// Set by SetWizardContainer and used by Initialize to cancel the wizard when the content
        /// field list is unusable.
        /// </summary>
        WizardContainer _wizContainer;
		string webSerUrl = string.Empty;
        string selectedSite = string.Empty;
		string currentSiteListId = string.Empty;
		string selectedLibrary = string.Empty;
		/// <summary>
		/// Captured from the activity in Initialize and returned as PageHeading, so it stays empty
		/// until Initialize has run.
		/// </summary>
		string activityName = string.Empty;
        string selectedFolder = string.Empty;
		/// <summary>
		/// Once true, caught exceptions are no longer shown, and Initialize does not cancel again
		/// or repeat its duplicate and empty-list messages.
		/// </summary>
		bool windowClosed = false;
		bool _isLoadingLeft = false;
		bool _isLoadingRight = false;

		public MoveDocument()
		{
			this.InitializeComponent();
		}

		#region ========== IWizardControl Members ==========

		public bool WaitForAsynchronousIsComplete()
		{
			return false;  //ALWAYS asynchronous
		}

		public void BeginAsynchronousIsComplete(bool showMessages, 
                                                 WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		/// <summary>
		/// Always reports complete; the only blocking check, that a library is chosen, is in
		/// TryFinish.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{        
            return true;
		}

		/// <summary>
		/// Edits a parsed copy of the activity's WizardEventXml and assigns the serialized copy
		/// back only as the last step, so a failure part way leaves the activity unchanged. A
		/// missing node makes a later .Value access throw, and the message is shown unless the
		/// window has closed.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
            XDocument wizXML = null;
            XElement eventxml = null;
            XElement node = null;
            XElement node2 = null;
            XElement node3 = null;
            XElement node4 = null;
            XElement node5 = null;
            XElement node6 = null;

            try
            {
                //create new xml doc and pass in the previous architecture
                wizXML = new XDocument(XDocument.Parse(activity.WizardEventXml));
                // The target properties are found by the Name child of a nested Property element.
                // Initialize reads the same three paths, so the paths in both methods must match.
                node = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value");
                node2 = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value");
                node3 = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibFolder']/Value");

                //Get library and folder information from control.  Note, this has nothing to do with the wizard xml
                node.Value = SharePointBrowser.SharePointUrlXML;
                node2.Value = SharePointBrowser.LibraryXML;
                node3.Value = SharePointBrowser.Folder;


                // This node is optional. When present it stores the selected content field key,
                // which Initialize reads back to restore the selection.
                if (MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    node5 = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                    node5.Value = SharePointBrowser.ContentFields.SelectedItemData.ToString();
                }

                string itemData = string.Empty;
                // The selected item data is the key of a content field, for example
                // "WFIProcessField" for the current-document entry. The same key is written to
                // both ProcessFieldName/Value and ProcessField/FieldName.
                itemData = SharePointBrowser.ContentFields.SelectedItemData.ToString();
                node4 = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                node6 = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");

                node4.Value = itemData;
                node6.Value = itemData;

                // Event and EventPageDetails must exist or this chain throws. SharePointUrl is
                // created when absent so that Initialize can later use it as the browser's default
                // site.
                XElement tmpurl = wizXML.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
                if (tmpurl != null)
                {
                    tmpurl.Value = SharePointBrowser.SavedSharePointSiteURL;
                }
                else
                {
                    wizXML.Element("Event").Element("EventPageDetails").Add(new XElement("SharePointUrl", SharePointBrowser.SavedSharePointSiteURL));
                }


                activity.WizardEventXml = wizXML.ToString();

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }

            }
            finally
            {
                if (wizXML != null)
                {
                    wizXML = null;
                }
                if (eventxml != null)
                {
                    eventxml = null;
                }
                if (node != null)
                {
                    node = null;
                }
                if (node2 != null)
                {
                    node2 = null;
                }
                if (node3 != null)
                {
                    node3 = null;
                }
                if (node5 != null)
                {
                    node5 = null;
                }
                if (node4 != null)
                {
                    node4 = null;
                }
                if (node6 != null)
                {
                    node6 = null;
                }


            }
        }

		/// <summary>
		/// Initialize calls InvokeCancel on this container on its cancel paths, so the container
		/// needs to be set before Initialize runs.
		/// </summary>
		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			this._wizContainer = wizardContainer;
		}

		public void OnActivated()
		{
            // no implementation needed
		}

		public void OnDeactivated()
		{
            // no implementation needed
		}

		public string PageTitle
		{
			get { return Events.Resources.WizardStepHeading; }
		}

		/// <summary>
		/// Shows the activity's display name that Initialize recorded.
		/// </summary>
		public string PageHeading
		{
			get { return activityName; }
		}

		/// <summary>
		/// Fixed page size of 558 wide by 332 high, in WPF device-independent units.
		/// </summary>
		public double RequiredHeight
		{
			get { return 332; }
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
		/// Blocks finishing until a library is chosen in the browser, and shows the select-library
		/// message resource instead.
		/// </summary>
		public bool TryFinish()
		{
			if (string.IsNullOrEmpty(SharePointBrowser.Library))
			{
				Page.MainPage.ShowMessage(Events.Resources.CopyDocumentSelectLibraryMessage.ToString(), false);
                return false;
            }
			else
            {
				return true;
			}
		}

		#endregion

		#region ========== IWindow Members ==========

		public System.Windows.Point Location
		{
			get { return default(System.Windows.Point); }
			set { }
		}

		/// <summary>
		/// Marks the page closed so that later exceptions in Initialize or ApplyToActivity are no
		/// longer reported.
		/// </summary>
		public void OnClose()
		{
			windowClosed = true;
		}

		#endregion

		#region ========== IDragDrop Members ==========

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public string ContextBrowserType
		{
			get { return ""; }
		}

		public string ContextBrowserHeading
		{
			get { return ""; }
		}

		public void SetDragPanel(Panel panel)
		{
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

		#region ========== IMaximizable Members ==========
		public bool IsMinMaxButtonEnabled
		{
            get { return false; }

            set { value = false; }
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

		#endregion

		#region IWindow Members


		/// <summary>
		/// Reports initialization as finished at once, by calling the callback with this page
		/// before returning.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		#endregion

		#region IWindow Members


		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			//no implementation needed
		}

		#endregion

		#region IMultiBrowser Members


		/// <summary>
		/// Uses two XML sources: InputData supplies the context type and list name, and
		/// WizardEventXml supplies the saved target and web service URL. Any exception stops the
		/// setup, and its message is shown unless the window has closed.
		/// </summary>
		public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{

            XDocument wizXML = null;
            XDocument xmlWizContainer = null;
            Dictionary<string, string> distinctTempContentFields = new Dictionary<string, string>();
            Dictionary<string, string> distinctContentFields = null;
            Dictionary<string, string> notAllowedAfters = null;


            try
            {
                //This is what det's all of the context information that gets passed in about the context.
                xmlWizContainer = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                //Pass in previous architecture
                wizXML = XDocument.Parse(activity.WizardEventXml);

				SharePointBrowser.Heading = Events.Resources.MoveDocumentHeading.ToString();
				SharePointBrowser.HelperText = Events.Resources.MoveDocumentLibrariesHeading.ToString();
				SharePointBrowser.SharePointSiteHeading = Events.Resources.SiteUrl;
				SharePointBrowser.ContentFieldsHeading = Events.Resources.MoveDocumentContentField;
				SharePointBrowser.ContainContentFields = true;
                SharePointBrowser.SharePointBrowserType = SharePointBrowser.BrowserType.ContextBrowser;

                // Each saved value is read straight from its node. A missing property throws here,
                // before the browser is initialized.
                SharePointBrowser.SavedLibrary = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibName']/Value").Value.ToString();
				SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetSiteUrl']/Value").Value.ToString();
				SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(wizXML.Root, "/Event/EventItemProperties/Property/Property[Name='TargetDocLibFolder']/Value").Value.ToString();

				SharePointBrowser.ExcludeDocSets = false;
                 
                // Single throws unless exactly one Name child among the Property elements has the
                // value ContextType.
                string contextType = xmlWizContainer.Root.Elements("Property").Elements()
                                         .Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType")
                                         .Parent.Element("Value").Value;
                
                activityName = activity.DisplayName;

                //Initialize the control with the previous SharePointSite that was used
                XElement eventSharepoint = wizXML.Element("Event").Element("EventPageDetails").Element("SharePointUrl");

                // Only a non-empty SharePointUrl, as written by ApplyToActivity, replaces the
                // browser's default site.
                if (eventSharepoint != null && !string.IsNullOrEmpty(eventSharepoint.Value))
                {
                    SharePointBrowser.DefaultSharePointUrl = eventSharepoint.Value;
                }

                // A relative web service URL is prefixed with RootURL, for example "/svc" becomes
                // RootURL + "/svc". A value starting with "http" in any case is used as it is.
                string wfixmlwebserviceurl = MainApplication.SelectSingleNode(wizXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

				if (!wfixmlwebserviceurl.ToLower().StartsWith("http"))
				{
					SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + wfixmlwebserviceurl;
                }
                else
                {
                    SharePointBrowser.WebServiceAddressUrl = wfixmlwebserviceurl;
                }
                
                General gn = new General();
                // In a document context, a current-document entry keyed "WFIProcessField" is added
                // first. Its label is the resource text with {0} replaced by the list name with
                // its braces removed, so "{abc}" becomes "abc".
                if (string.Equals("document", contextType, 
                                  StringComparison.OrdinalIgnoreCase))
                {
                    string listName = xmlWizContainer.Root.Elements("Property").Elements()
                                          .Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName")
                                          .Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    distinctTempContentFields.Add("WFIProcessField", 
                                                  Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", 
                                                  listName));
                }

                // The returned dictionary replaces the one passed in, and only the returned one is
                // used below.
                distinctTempContentFields = gn.GetRelatedContentFields(
                                                     activity.FromLines, 
                                                     XDocument.Parse(activity.WizardEventXml), 
                                                     activity.Level, 
                                                     distinctTempContentFields); 
                
                string selectedFieldRefName = string.Empty;

                // Reads the key saved by an earlier ApplyToActivity, so the selection the user
                // made last time can be restored.
                if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, 
                                                     "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
                {
                    selectedFieldRefName = MainApplication.SelectSingleNode(
                                                           XDocument.Parse(activity.WizardEventXml).Root, 
                                                           "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
                }

                notAllowedAfters = null;
                // Fields whose key appears in this dictionary are not offered in the list built
                // below.
                notAllowedAfters = gn.NotAllowedAfterInternalEventData(activity.FromLines, 
                                                                       XDocument.Parse(activity.WizardEventXml));

                distinctContentFields = new Dictionary<string, string>();
                // Keys are already unique in the dictionary, so the check here is on display
                // values. A value that repeats an earlier entry cancels the whole wizard with the
                // duplicate step names message and ends the loop. If the window is already closed,
                // the duplicate is skipped and the loop goes on.
                foreach (KeyValuePair<string, string> kvpPair in distinctTempContentFields)
                {
                    if (!notAllowedAfters.ContainsKey(kvpPair.Key.ToString()))
                    {
                        if (!distinctContentFields.ContainsValue(kvpPair.Value))
                        {
                            SharePointBrowser.ContentFields.AddItem(kvpPair.Value, kvpPair.Key);
                            distinctContentFields.Add(kvpPair.Key, kvpPair.Value);
                        }
                        else if (!windowClosed)
                        {
                            _wizContainer.InvokeCancel();
                            windowClosed = true;
                            Page.MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed,
                                                                    false);
                            break;
                        }
                    }
                }

                // An empty list cancels the wizard and returns before the browser is initialized.
                // windowClosed keeps this check from firing again after a duplicate cancel.
                if (SharePointBrowser.ContentFields.ItemCount == 0 && !windowClosed)
                {
                    _wizContainer.InvokeCancel();
                    windowClosed = true;
                    Page.MainPage.ShowMessage(Events.Resources.MoveDocumentNoItemsToMove, false);
                    return;
                }

                // Selection order is: first the saved key; otherwise the current-document entry,
                // when the context is a document and that entry is not excluded; otherwise the
                // first item.
                if (!string.IsNullOrEmpty(selectedFieldRefName))
                {
                    SharePointBrowser.ContentFields.SelectedItemData = selectedFieldRefName;
                    SharePointBrowser.ContentFields.Select();
                }
                else if (SharePointBrowser.ContentFields.ItemCount > 0)
                {
                    if (!notAllowedAfters.ContainsKey("WFIProcessField") & 
                        string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
                    {
                        SharePointBrowser.ContentFields.SelectedItemData = "WFIProcessField";
                        SharePointBrowser.ContentFields.Select();
                    }
                    else
                    {
                        SharePointBrowser.ContentFields.SelectFirst();
                        SharePointBrowser.ContentFields.Select();
                    }
                }

                // Runs last, after headings, saved values, the web service URL and the content
                // fields are all set on the browser.
                SharePointBrowser.Initialize();

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);

                }
            }
            finally
            {
                if (xmlWizContainer != null)
                {
                    xmlWizContainer = null;
                }
                if (wizXML != null)
                {
                    wizXML = null;
                }
                if (wizXML != null)
                {
                    wizXML = null;
                }
                if (distinctTempContentFields != null)
                {
                    distinctTempContentFields = null;
                }
                if (xmlWizContainer != null)
                {
					xmlWizContainer = null;
                }

                if (distinctContentFields != null)
                {
                    distinctContentFields = null;
                }

                if (notAllowedAfters != null)
                {
                    notAllowedAfters = null;
                }
            }
		}

		#endregion

		#region IDisposable Members
        
        /// <summary>
        /// Disposes the browser and clears the field, so a second call does nothing more than set
        /// the flag again.
        /// </summary>
        public void Dispose()
		{
			_isDisposed = true;
			if (SharePointBrowser != null)
			{
				SharePointBrowser.Dispose();
				SharePointBrowser = null;
			}
		}
        
        bool _isDisposed = false;
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion

		#region IDragDrop Members

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
            // no implementation needed
            
        }

		/// <summary>
		/// Hands drag handling to the browser and returns whatever drop target it reports.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
            return this.SharePointBrowser.OnDragOver(dragData, e);
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            // no implementation needed
        }

        #endregion
    }



}
