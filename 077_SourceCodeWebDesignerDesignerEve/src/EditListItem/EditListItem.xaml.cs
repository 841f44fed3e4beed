/*
 * Runs one wizard page that picks an earlier workflow step whose list item is to be edited, then
 * lets the user choose and fill that item's fields. Initialize reads the activity's WizardEventXml
 * and the host's InputData, then fills cboEvents with the steps that may be chosen, adding a
 * current-list-item entry when the context is a list. Picking a step calls a web service for the
 * list's content types, and that reply goes to populateContentType. A second call returns the
 * content type's fields, and generateControls builds ObjectListBoxMetaData from them and prefills
 * values saved earlier. TryFinish then validates the form and collects the checked fields into
 * newXMLFields, and ApplyToActivity writes the selections and those fields back into
 * WizardEventXml. The create*, current* and contentType fields are set by these steps and read by
 * the later callbacks. The _isLoading flag, Loader and disableRectangle mark a service call that
 * has not yet returned.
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
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.ServiceModel;

namespace SourceCode.WebDesigner.Designer.Events.EditListItem
{
	public partial class EditListItem : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		/// <summary>
		/// Field values to restore after the field list is rebuilt. When set, generateControls uses
		/// it in preference to docEventMetaDataFields.
		/// </summary>
		private XElement savedXMLTempFieldValues;
		/// <summary>
		/// Copy of the Fields element already saved in the event's MetaDataDetail, parsed by
		/// Initialize so generateControls can prefill the controls when an existing event is
		/// edited.
		/// </summary>
		private XDocument docEventMetaDataFields = null;
		/// <summary>
		/// Field definitions from the latest content-type fields reply. Each child has datatype and
		/// id attributes and a Value element, and may have a Format element. TryFinish writes
		/// values into these elements and removes Format in place, so a later call sees no Format
		/// until the fields are reloaded.
		/// </summary>
		private XDocument docSPFieldsXML = null;
		/// <summary>
		/// Panel supplied by the host. It is passed to ObjectListBoxMetaData again after every
		/// rebuild in generateControls.
		/// </summary>
		private Panel _dragPanel = null;
		/// <summary>
		/// InvokeCancel and InvokeNext go through this, so the paths that cancel or advance need
		/// SetWizardContainer to have run first.
		/// </summary>
		private WizardContainer _wizardContainer = null;
		/// <summary>
		/// Read from the SmartObjectServer property of InputData the first time a proxy is built,
		/// then reused. It is attached to every call through CustomHeaderBehavior.
		/// </summary>
		private string smoConnectionString = string.Empty;
		/// <summary>
		/// Built by TryFinish from the checked fields. ApplyToActivity appends it to MetaDataDetail
		/// and then clears it.
		/// </summary>
		private XElement newXMLFields = null;
		/// <summary>
		/// Site URL of the context list, taken from the SiteUrl property, and used for calls made
		/// for the current-list-item entry.
		/// </summary>
		public string currentSPSUrl = string.Empty;
		/// <summary>
		/// Set to true by TryFinish once at least one checked field has been collected.
		/// ApplyToActivity attaches newXMLFields only while this is true.
		/// </summary>
		private bool added;
		/// <summary>
		/// Set by OnClose, or when Initialize cancels the wizard. While it is set, most error paths
		/// stay silent.
		/// </summary>
		private bool windowClosed;
		private string activityName = string.Empty;
		/// <summary>
		/// Absolute service address. A relative WebServiceURL gets RootURL put in front of it in
		/// Initialize.
		/// </summary>
		private string webSerUrl = string.Empty;
		/// <summary>
		/// Plain site URL of the selected earlier step's list, used as an argument to the service
		/// calls.
		/// </summary>
		private string createListSPSUrl = string.Empty;
		/// <summary>
		/// Plain list name of the selected step, used for the service calls.
		/// </summary>
		private string createListName = string.Empty;
		/// <summary>
		/// Content type of the selected step. It is updated to the combo's choice and used to
		/// preselect an entry when no stored contentType exists.
		/// </summary>
		private string createContentType = string.Empty;
		/// <summary>
		/// Written to both ProcessFieldName and ProcessField in ApplyToActivity. It is fixed to
		/// WFIProcessField for the current-list-item entry.
		/// </summary>
		private string createProcessFieldName = string.Empty;
		private string selectedListUrl = string.Empty;
		private string selectedSiteUrl = string.Empty;
		/// <summary>
		/// Content type already stored in the event XML. When it is non-empty, populateContentType
		/// reselects it ahead of createContentType.
		/// </summary>
		private string contentType = string.Empty;
		/// <summary>
		/// ListId of the context list with its braces removed. It is passed to the content-type
		/// call for the current item and compared with the selected key in ApplyToActivity.
		/// </summary>
		public string currentListId = string.Empty;
		private string currentListName = string.Empty;
		/// <summary>
		/// Raw Value text of the step's ListName property, which may be an XML fragment. It is
		/// written back unchanged, while createListName keeps only its Default text.
		/// </summary>
		private string createListNameXML = string.Empty;
		/// <summary>
		/// Raw Value text of the step's SPSUrl property, kept for write-back in the same way as
		/// createListNameXML.
		/// </summary>
		private string createSPSUrlXML = string.Empty;
		/// <summary>
		/// True while a content-type or fields request is outstanding. UserControl_Loaded leaves
		/// the loader running while it is set.
		/// </summary>
		private bool _isLoading = false;
		private XDocument docWizardEventXML = null;
		/// <summary>
		/// Activity being edited. Its FromLines, Level and WizardEventXml are read again each time
		/// the step selection changes.
		/// </summary>
		private Activity _activity;
        private bool _isDisposed = false;

		public EditListItem()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		#region IWizardControl Members

		/// <summary>
		/// Always returns false, and BeginAsynchronousIsComplete below does nothing, so this page
		/// has no asynchronous completion check.
		/// </summary>
		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public int HelpId
		{
			get { return -1; }
		}

		/// <summary>
		/// Always reports complete. Field validation happens in TryFinish instead.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		#endregion

		#region Persistant Temp Values

		/// <summary>
		/// Takes a snapshot of the field controls. For each definition in docSPFieldsXML it looks
		/// up the control value by id and keeps only the fields whose value is non-empty, unlike
		/// TryFinish, which goes by the checked state. A dateonly datetime value is reduced to a
		/// long date string. The result is null when no field has a value, or after any exception.
		/// </summary>
		private XElement SaveTempFieldValues(bool RemoveFormatNode)
		{
			XElement xmlFields = null;
			try
			{
				xmlFields = new XElement("Fields");
				var valueToAdd = false;
				var key = string.Empty;

				foreach (var field in docSPFieldsXML.Root.Elements())
				{
					// A field element without a datatype or id attribute makes this line throw,
					// which ends in the catch below and returns null.
					var strFieldDataType = field.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
					var strFieldID = field.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();

                    key = ObjectListBoxMetaData.FindValueByName(strFieldID).Value;

					//if the control has a value then store it in the new Doc
                    if (!string.IsNullOrEmpty(key))
					{
						var strValue = string.Empty;

						//Fix for Date values that we should not have visible times (they should not exist if they're not visible!!)
						if (strFieldDataType == "datetime")
						{
							if (field.Element("Format") != null)
							{
								
								if (field.Element("Format").Value.ToLower() == "dateonly")
								{
									// A value that holds the Expression Simple markup is not a
									// literal date, so it is kept as is instead of being passed to
									// DateTime.Parse, which would throw on it.
									if(!key.Contains("<Expression Simple=\"True\""))
                                    strValue = DateTime.Parse(key).ToLongDateString();
								}

                                // The Format element is removed from the definition only when the
                                // caller asks. The removal changes docSPFieldsXML itself.
                                if(RemoveFormatNode)
								    field.Element("Format").Remove();
							}
						}

						// An empty strValue means no date conversion took place, so the control
						// text is stored unchanged.
						if (strValue != string.Empty)
						{
							field.Element("Value").Value = strValue;
						}
						else
						{
							field.Element("Value").Value = key;
						}

						// In LINQ to XML, adding an element that already has a parent adds a copy,
						// so docSPFieldsXML keeps its own element with the updated Value.
						xmlFields.Add(field);
						valueToAdd = true;
					}
				}

				if (valueToAdd == true)
					return xmlFields;
				else
					return null;
			}
			catch (Exception ex)
			{
                // An error is shown and reported as null, the same result as having no values to
                // save.
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				return null;
			}
			finally
			{
				if (xmlFields != null)
					xmlFields = null;

			}
		}

		#endregion

		#region IWizardControl Members

		/// <summary>
		/// Writes the page's choices into the activity's WizardEventXml. Every path selected below
		/// must exist: a missing node causes a NullReferenceException in the catch. WizardEventXml
		/// is only reassigned at the end, so on failure the activity XML stays unchanged.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			XElement xmlSPSUrl = null;
			XElement xmlListName = null;
			XElement xmlContentType = null;
			XDocument y = null;
			XElement xmlFields = null;
			XElement xmlMetaDataDetail = null;
			XElement xmlRequiredEventData = null;
			XElement xmlProcessFieldName = null;
			XElement xmlProcessField = null;

			try
			{
				y = XDocument.Parse(activity.WizardEventXml);
                xmlSPSUrl = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
                xmlListName = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value");
                xmlContentType = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value");
                xmlRequiredEventData = MainApplication.SelectSingleNode(y.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                xmlProcessFieldName = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                xmlProcessField  = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
				

				//update the control values
				xmlProcessFieldName.Value = createProcessFieldName;
				// The same createProcessFieldName goes into ProcessFieldName/Value above and into
				// ProcessField/FieldName below. The content type comes from the combo's current
				// selection.
				xmlContentType.Value = cboContentType.SelectedItemData.ToString();
                xmlListName.Value = createListNameXML;
                xmlSPSUrl.Value = createSPSUrlXML;
				// The fixed key CurrentListItem is stored only when the selected data equals the
				// list id. Otherwise the selected key is stored as is, and for the current-list
				// entry that key is already CurrentListItem.
				if (currentListId == cboEvents.SelectedItemData.ToString())
				{
					xmlRequiredEventData.Value = "CurrentListItem";
				}
				else
				{
					xmlRequiredEventData.Value = cboEvents.SelectedItemData.ToString();
				}
				xmlProcessField.Value = createProcessFieldName;

                // Any previously saved Fields element is removed first, so the new set does not
                // sit beside the old one.
                xmlFields = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields");
				if (xmlFields != null)
				{
					xmlFields.Remove();
				}

				// Fields are attached only after a successful TryFinish. Without one,
				// MetaDataDetail/Value is left with no Fields element.
				if (added == true)
				{
                    xmlMetaDataDetail = MainApplication.SelectSingleNode(y.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value");
					xmlMetaDataDetail.Add(newXMLFields);
				}


				//update the xml version of the event
				activity.WizardEventXml = y.ToString();
			}
			catch (Exception x)
			{
				// Errors are not shown once the page has been closed.
				if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x.Message, false);
			}
			finally
			{
				if (xmlSPSUrl != null)
					xmlSPSUrl = null;
				if (xmlListName != null)
					xmlListName = null;
				if (xmlContentType != null)
					xmlContentType = null;
				// Clearing the field means each set collected by TryFinish is written by one apply
				// only.
				if (newXMLFields != null)
					newXMLFields = null;
				if (y != null)
					y = null;
				if (xmlFields != null)
					xmlFields = null;
				if (xmlMetaDataDetail != null)
					xmlMetaDataDetail = null;
				if (xmlRequiredEventData != null)
					xmlRequiredEventData = null;
				if (xmlProcessFieldName != null)
					xmlProcessFieldName = null;
				if (xmlProcessField != null)
					xmlProcessField = null;
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		public void OnActivated()
		{


		}

		public void OnDeactivated()
		{

		}

		public string PageTitle
		{
			get { return Events.Resources.WizardStepHeading; }
		}

		public string PageHeading
		{
			get
			{
				return activityName;
			}
		}

		public double RequiredHeight
		{
			get { return this.Height; }
		}

		public double RequiredWidth
		{
			get { return this.Width + 7; }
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

		public bool TryFinish()
		{
			try
			{
                var validationText = ObjectListBoxMetaData.ValidateFields(true);
				if (validationText.Length > 0)
				{
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(validationText, false);
					return false;

				}

				newXMLFields = new XElement("Fields");
				var key = string.Empty;

				foreach (var field in docSPFieldsXML.Root.Elements())
				{

					var strFieldDataType = field.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
					var strFieldID = field.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();

					key = ObjectListBoxMetaData.FindValueByName(strFieldID).Value;


					//if the control was checked then get its value and store it in the new Doc
					if (ObjectListBoxMetaData.FindValueByName(strFieldID).Checked == true)
					{

						//if we ticked it then we should update the control value
						var strValue = string.Empty;

						//Fix for Date values that we should not have visible times (they should not exist if they're not visible!!)
						if (strFieldDataType == "datetime")
						{
							if (field.Element("Format") != null)
							{

								if (field.Element("Format").Value.ToLower() == "dateonly")
								{
									if (!key.Contains("<Expression Simple=\"True\""))
										strValue = DateTime.Parse(key).ToLongDateString();
								}

                                field.Element("Format").Remove();
							}
						}

						if (strValue != string.Empty)
						{
							field.Element("Value").Value = strValue;
						}
						else
						{
							if (key != null)
								field.Element("Value").Value = key;
						}

						newXMLFields.Add(field);
						added = true;
					}
				}

				if (added == false)
				{
					//If no fields are selected then show the message
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.UpdateDocumentAtLeastOne, false);
					return false;
				}

				return true;
			}
			catch (Exception x)
			{
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x.Message, false);
				return false;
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

		/// <summary>
		/// The panel is stored here and also forwarded immediately. generateControls forwards it
		/// again after each rebuild, because ClearItems and AddItem replace the list contents.
		/// </summary>
		public void SetDragPanel(Panel panel)
		{
			_dragPanel = panel;
			ObjectListBoxMetaData.SetDragPanel(_dragPanel);
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}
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

		/// <summary>
		/// Reports initialization as complete at once, on the caller's thread.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
		{
		}

		#endregion IWizardControl members

		/// <summary>
		/// Builds the binding shared by every proxy on this page. Callers pass Transport when the
		/// endpoint URL starts with https, and None otherwise.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			// Both size limits are raised to int.MaxValue, so large XML replies are not rejected
			// by the binding's default quota.
			var binding = new BasicHttpBinding(securityMode)
			{
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue
			};
			// All four timeouts are given in minutes and are well above the BasicHttpBinding
			// defaults.
			binding.CloseTimeout = new TimeSpan(0, 59, 0);
			binding.OpenTimeout = new TimeSpan(0, 53, 0);
			binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
			binding.SendTimeout = new TimeSpan(0, 21, 0);
			binding.Security.Mode = securityMode;

			return binding;
		}

		/// <summary>
		/// Prepares the page. It resolves the service URL, reads the list context from InputData,
		/// fills cboEvents with the allowed earlier steps, picks a default step and loads any
		/// previously saved field values. If no step is allowed, or two allowed steps share a
		/// display text, the wizard is cancelled.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{
			activityName = activity.DisplayName;
			_activity = activity;
            Dictionary<string, string> dicCurrentListEvents = null;
            XDocument doc = null;
            Dictionary<string, string> dbListEvents = null;
            XElement xmlNoAllow = null; ;
            General generalFunction = null;
            string isLoadedFromlist = string.Empty;
			try
			{
				activityName = activity.DisplayName;
                var webSer = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

                // The check ignores case and also matches https. For example, a value of
                // Service.asmx becomes RootURL followed by Service.asmx.
                if (!webSer.ToLower().StartsWith("http"))
                {
                        webSerUrl = MainApplication.MainApplicationControl.RootURL + webSer;
                }
                else
                {
                        webSerUrl = webSer;
                }

                //Loads Relevant Current List Info & Events
                doc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                // InputData is a root element with Property children, each holding a Name and a
                // Value. Single throws if ContextType is missing or repeated, and that exception
                // is shown by the catch.
                isLoadedFromlist = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

                // List details are read only when a ListId property exists. ListName and SiteUrl
                // must then also be present exactly once.
                if (doc.Root.Elements("Property").Elements().Count(tmp => tmp.Name == "Name" && tmp.Value == "ListId") > 0)
                {
                    currentListId = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListId").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    currentListName = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
                    currentSPSUrl = doc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
                }

                contentType = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();
                _activity = activity;
                txtPage2Header.Text = Events.Resources.EditListItemHeading;
                txtEvents.Text = Events.Resources.EditListContentFieldHeading;
                txtContentType.Text = Events.Resources.EditListItemContentType;

                xmlNoAllow = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/NotAllowedAfterInternalEventData");
				activityName = activity.DisplayName;
				generalFunction = new General();

             
				//show ALL events prior to this event (can be in parents)
                dicCurrentListEvents = generalFunction.GetRelatedEvents(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

                //Loading Required Internal Value
                string strRequiredInternalValue = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;


               
                //If method used for Update (List) then Add in Current List Item as Content Field (Hardcoded Naming)
                if (isLoadedFromlist == "list")
                {
                    // If another step already uses the current-list label, the current entry gets
                    // the GeneralDuplicateCurrent suffix, so the duplicate-text check below does
                    // not cancel the wizard. Add throws if a CurrentListItem key is already
                    // present.
                    if (dicCurrentListEvents.ContainsValue(Events.Resources.SelectCurrentListContentField.Replace("{0}", currentListName)))
                    {
                        dicCurrentListEvents.Add("CurrentListItem", Events.Resources.SelectCurrentListContentField.Replace("{0}", currentListName) + " " + Events.Resources.GeneralDuplicateCurrent);

                    }
                    else
                    {
                        dicCurrentListEvents.Add("CurrentListItem", Events.Resources.SelectCurrentListContentField.Replace("{0}", currentListName));
                    }
                }



               //Load Non Allowed After Required Internal Value
                Dictionary<string, string> dicNoAllow = generalFunction.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
  
				// Records the display texts added so far, used to detect two steps with the same
				// visible name.
				dbListEvents = new Dictionary<string, string>();
			
				foreach (KeyValuePair<string, string> kvp in dicCurrentListEvents)
				{
                    // Steps whose keys appear in dicNoAllow are left out of the combo.
                    if (!dicNoAllow.ContainsKey(kvp.Key.ToString()))
					{

						// The first duplicate display text shows a message (unless the page is
						// closed), cancels the wizard, marks the page closed and stops the loop.
						// The steps added before it stay in the combo.
						if (!dbListEvents.ContainsValue(kvp.Value))
						{
							cboEvents.AddItem(kvp.Value, kvp.Key);
							dbListEvents.Add(kvp.Key, kvp.Value);
						}
						else
						{
							if (!windowClosed)
                                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);

							_wizardContainer.InvokeCancel();
							windowClosed = true;
							break;
						}
					}
				}

				// With no selectable step the wizard is cancelled and the method returns before
				// the saved Fields are loaded.
				if (cboEvents.ItemCount == 0)
				{
					if (!windowClosed)
                        Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Events.Resources.EditListItemNoItemsToEdit, false);

					_wizardContainer.InvokeCancel();
					return;
				}
				else if (!string.IsNullOrEmpty(strRequiredInternalValue))
				{
					// A step stored earlier in RequiredInternalEventDataValue takes priority over
					// any default choice.
					cboEvents.SelectedItemData = strRequiredInternalValue;
					cboEvents.Select();
				}
				else if (cboEvents.ItemCount > 0)
				{
                    // Default choice: the current list item when the context is a list and that
                    // entry is allowed. Otherwise the first entry is chosen.
                    if (isLoadedFromlist == "list" && !dicNoAllow.ContainsKey("CurrentListItem"))
                    {
                        cboEvents.SelectedItemData = "CurrentListItem";
                        cboEvents.Select();
                    }
					else
					{
						cboEvents.SelectFirst();
						cboEvents.Select();
					}
				}

				//check if event has already been set
				docWizardEventXML = XDocument.Parse(_activity.WizardEventXml);
                // The saved Fields element is copied into a document of its own, so
                // generateControls can prefill from it regardless of later changes to the event
                // XML.
                if (MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") != null)
				{
					docEventMetaDataFields = XDocument.Parse(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields").ToString());
				}
			}
			catch (Exception x)
			{
				if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x.Message, false);
			}
			finally
			{
				if (xmlNoAllow != null)
					xmlNoAllow = null;
				if (dbListEvents != null)
					dbListEvents = null;
				if (doc != null)
					doc = null;
				if (dicCurrentListEvents != null)
					dicCurrentListEvents = null;
				if (generalFunction != null)
					generalFunction = null;
			}
		}

		/// <summary>
		/// Handles the content-type reply. On an error it shows the message and stops the loader.
		/// Otherwise it fills cboContentType and preselects the stored or step-defined type. If
		/// neither matches, it selects the first type and requests that type's fields itself.
		/// Finally it shows or hides the content-type row according to the number of choices.
		/// </summary>
		private void populateContentType(object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeInListCompletedEventArgs e)
		{
			XElement xmlError = null;
			XDocument x = null;
			try
			{
				// The check short-circuits, so Result is not read when Error is set. Reading
				// Result on a failed async call raises the error again.
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string strError = string.Empty;

					if (e.Error != null)
					{
						strError = e.Error.Message;
					}
					else
					{
						// The service reports failures as an Error element, and its text content
						// is used as the message.
						xmlError = XElement.Parse(e.Result);
						strError = xmlError.Value;
					}

                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(strError, false);
					Loader.StopAnimation();
					_isLoading = false;
					disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{
					cboContentType.ClearItems();
					string strResults = e.Result;

					// An empty reply only stops the loader. The combo stays empty and no fields
					// are requested.
					if (strResults.Length > 0)
					{
						//XML of returned values
						x = XDocument.Parse(strResults);

						var addContent = false;

                        foreach (var field in x.Root.Elements())
						{
                            cboContentType.AddItem(field.Value, field.Value);
                            //if we have set the content type before then select it again
                            if (contentType != string.Empty)
                            {
                                if (field.Value == contentType)
                                {
                                    cboContentType.SelectedItemData = contentType;
                                    cboContentType.Select();
                                    addContent = true;
                                }
                            }
                            // else select the content type of the list being created
                            else
                            {
                                if ((contentType == "") && (field.Value == createContentType))
                                {
                                    cboContentType.SelectedItemData = createContentType;
                                    cboContentType.Select();
                                    addContent = true;
                                }
                            }
						}
						// When no entry matched, the first type is selected and its fields are
						// requested here. When an entry matched, this method sends no fields
						// request itself.
						if (!addContent)
						{
							cboContentType.SelectFirst();
							EndpointAddress e1 = null;
                            e1 = new EndpointAddress(webSerUrl);

                            SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(GetWebServiceBinding(e1.Uri.AbsoluteUri.ToLower().StartsWith("https") == true ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), e1);

                            //add smo connection string header
                            if (string.IsNullOrEmpty(smoConnectionString))
                            {
                                var xmlDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                                // Loaded once and then reused by every later proxy, through the
                                // IsNullOrEmpty check.
                                smoConnectionString = xmlDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                            }

                            proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

							// The current-list entry is queried with currentSPSUrl and
							// currentListName. Any other step is queried with the create* values
							// taken from that step.
							if (cboEvents.SelectedItemData.ToString() != "CurrentListItem")
							{
								proxy.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
								proxy.getSharepointContentTypeFieldsAsync(createListSPSUrl, createListName, cboContentType.SelectedItemData.ToString());
							}
							else
							{
								proxy.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
								proxy.getSharepointContentTypeFieldsAsync(currentSPSUrl, currentListName, cboContentType.SelectedItemData.ToString());
							}
						}
                        //Hide Content Type & Required Symbol if only 1 Option
                        if (cboContentType.ItemCount < 2)
                        {
                            requiredField.Visibility = System.Windows.Visibility.Collapsed;
                            txtContentType.Visibility = System.Windows.Visibility.Collapsed;
                            cboContentType.Visibility = System.Windows.Visibility.Collapsed;
                            ObjectListBoxMetaData.Height = 278;
                            ObjectListBoxMetaData.Scroller.Height = 186;
                        }
                        else
                        {
                            requiredField.Visibility = System.Windows.Visibility.Visible;
                            txtContentType.Visibility = System.Windows.Visibility.Visible;
                            cboContentType.Visibility = System.Windows.Visibility.Visible;
                            ObjectListBoxMetaData.Height = 251;
                            ObjectListBoxMetaData.Scroller.Height = 159;
                        }

                        //Set to the selected Item (needed for dropdown" selection)
                        createContentType = cboContentType.SelectedItemData.ToString();
					}
					else
					{
						Loader.StopAnimation();
						_isLoading = false;
						disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
					}
				}

			}
			catch (Exception x1)
			{
				if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x1.Message, false);
			}
			finally
			{
				if (xmlError != null)
					xmlError = null;
				if (x != null)
					x = null;
			}
		}

		#region Combo Box logic

		/// <summary>
		/// Reacts to a new step choice by requesting that step's content types, which leads on to
		/// populateContentType. For a normal step it first reads the site URL, list name, content
		/// type and process field name from the data that GetRequiredInternalEventDataFields
		/// returns for that step. For the current list item it uses the context list instead.
		/// </summary>
		private void cboEvents_Selected(object sender, EventArgs e)
		{
			EndpointAddress e1 = null;
			BasicHttpBinding b = null;
			General generalFunction = null;
			XDocument doc = null;

			try
			{
				//Attach to proper web service
                e1 = new EndpointAddress(webSerUrl);

                b = GetWebServiceBinding(e1.Uri.AbsoluteUri.ToLower().StartsWith("https") == true ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);				


                if (cboEvents.SelectedItemData.ToString() != "CurrentListItem")
				{
					generalFunction = new General();

					//For the metadata event dropdown event (for the list)
					doc = generalFunction.GetRequiredInternalEventDataFields(_activity.FromLines, cboEvents.SelectedItemData.ToString(), _activity.WizardEventXml, _activity.Level);

					try
					{
						// A Value that parses as XML supplies its Default text for the calls and
						// its raw text for write-back. If parsing fails or the element is missing,
						// the catch reads a plain Value and uses it for both.
						createListSPSUrl = XElement.Parse(doc.Root.Elements("Property").SingleOrDefault(x => x.Element("Name").Value == "SPSUrl").Element("Value").Value).Element("Default").Value;
						createSPSUrlXML = doc.Root.Elements("Property").SingleOrDefault(x => x.Element("Name").Value == "SPSUrl").Element("Value").Value;
					}
					catch
					{
                        createListSPSUrl = MainApplication.SelectSingleNode(doc.Root, "/Properties/Property[Name='SPSUrl']/Value").Value;
						createSPSUrlXML = createListSPSUrl;
					}

					try
					{
						createListName = XElement.Parse(doc.Root.Elements("Property").SingleOrDefault(x => x.Element("Name").Value == "ListName").Element("Value").Value).Element("Default").Value;
						createListNameXML = doc.Root.Elements("Property").SingleOrDefault(x => x.Element("Name").Value == "ListName").Element("Value").Value;
					}
					catch
					{
                        createListName = MainApplication.SelectSingleNode(doc.Root, "/Properties/Property[Name='ListName']/Value").Value;
						createListNameXML = createListName;
					}

                    // ContentType and ProcessFieldName must be present. If either is missing, the
                    // outer catch shows the error and no request is sent.
                    createContentType = MainApplication.SelectSingleNode(doc.Root, "/Properties/Property[Name='ContentType']/Value").Value;
                    createProcessFieldName = MainApplication.SelectSingleNode(doc.Root, "/Properties/Property[Name='ProcessFieldName']/Value").Value;


					//For the Content Type DropBox
					Loader.StartAnimation();
					disableRectangle.Visibility = System.Windows.Visibility.Visible;
					_isLoading = true;
                 
                    //Hide Content Type initially
                    requiredField.Visibility = System.Windows.Visibility.Collapsed;
                    txtContentType.Visibility = System.Windows.Visibility.Collapsed;
                    cboContentType.Visibility = System.Windows.Visibility.Collapsed;
                    ObjectListBoxMetaData.Height = 278;  

					//attach to the correct proxy
                    SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(b, e1);

                    //add smo connection string header
                    if (string.IsNullOrEmpty(smoConnectionString))
                    {
                        var xmlDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                        smoConnectionString = xmlDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                    }

                    proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

					//load the relevent controls
					proxy.getSharepointContentTypeInListCompleted += new EventHandler<getSharepointContentTypeInListCompletedEventArgs>(populateContentType);
					proxy.getSharepointContentTypeInListAsync(createListSPSUrl, createListName);


				}
				else //current item
				{
					// The current list item always uses this fixed process field name.
					createProcessFieldName = "WFIProcessField";

					//attach to proper web service
					e1 = new EndpointAddress(webSerUrl);
					b = GetWebServiceBinding(e1.Uri.AbsoluteUri.ToLower().StartsWith("https") == true ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
					Loader.StartAnimation();
					_isLoading = true;
					disableRectangle.Visibility = System.Windows.Visibility.Visible;

					//attach to the correct proxy
                    SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(b, e1);

                    //add smo connection string header
                    if (string.IsNullOrEmpty(smoConnectionString))
                    {
                        var xmlDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                        smoConnectionString = xmlDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                    }

                    proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

					//load the relevent controls
					proxy.getSharepointContentTypeInListCompleted += new EventHandler<getSharepointContentTypeInListCompletedEventArgs>(populateContentType);
					// Here the list is given by currentListId, while the fields calls for the
					// current item pass currentListName.
					proxy.getSharepointContentTypeInListAsync(currentSPSUrl, currentListId);

				}
			}
			catch (Exception x)
			{
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x.Message, false);
			}
			finally
			{
                if (e1 != null)
                    e1 = null;
				if (b != null)
					b = null;
				if (generalFunction != null)
					generalFunction = null;
				if (doc != null)
					doc = null;

			}

		}

		/// <summary>
		/// Reloads the fields for a newly chosen content type from the same list that the step
		/// choice selects, and records the choice in createContentType.
		/// </summary>
		private void cboContentType_Selected(object sender, EventArgs e)
		{
			BasicHttpBinding b = null;
			EndpointAddress e1 = null;

			try
			{
				//Attach to proper web service
				Loader.StartAnimation();
				_isLoading = true;
				disableRectangle.Visibility = System.Windows.Visibility.Visible;

				e1 = new EndpointAddress(webSerUrl);
                b = GetWebServiceBinding(e1.Uri.AbsoluteUri.ToLower().StartsWith("https") == true ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(b, e1);

                //add smo connection string header
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    var xmlDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    smoConnectionString = xmlDoc.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                }

                proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

				if (cboEvents.SelectedItemData.ToString() == "CurrentListItem")
				{
					proxy.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
					proxy.getSharepointContentTypeFieldsAsync(currentSPSUrl, currentListName, cboContentType.SelectedItemData.ToString());
				}
				else
				{
					proxy.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
					proxy.getSharepointContentTypeFieldsAsync(createListSPSUrl, createListName, cboContentType.SelectedItemData.ToString());
				}

				createContentType = cboContentType.SelectedItemData.ToString();

			}
			catch (Exception x)
			{
				if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x.Message, false);
			}
			finally
			{
				if (b != null)
					b = null;
				if (e1 != null)
					e1 = null;

			}
		}

		/// <summary>
		/// Handles the fields reply. It replaces docSPFieldsXML, rebuilds ObjectListBoxMetaData
		/// with one item per field element and prefills values. The finally block always stops the
		/// loader and removes the disabling rectangle, whether the call succeeded or failed.
		/// </summary>
		private void generateControls(object sender, SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.getSharepointContentTypeFieldsCompletedEventArgs e)
		{
			XElement xmlError = null;
			try
			{
				// Same short-circuit as in populateContentType: Result is only read when Error is
				// null.
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string strError = string.Empty;

					if (e.Error != null)
					{
						strError = e.Error.Message;
					}
					else
					{
						xmlError = XElement.Parse(e.Result);
						strError = xmlError.Value;
					}
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(strError, false);
				}
				else
				{
					string strResults = e.Result;
					// TryFinish and SaveTempFieldValues iterate this document, so they always work
					// on the most recently loaded definitions.
					docSPFieldsXML = XDocument.Parse(strResults);

					ObjectListBoxMetaData.ClearItems();
					foreach (XElement xmlField in docSPFieldsXML.Root.Elements())
					{
						ObjectListBoxMetaData.AddItem(xmlField, false, false);
					}

                    ObjectListBoxMetaData.UpdateTextboxesLayout();
					// The drag panel is set again after the rebuild, so the new items take part in
					// drag and drop.
					ObjectListBoxMetaData.SetDragPanel(_dragPanel);


					//if we are loading the event for editing then...
					if (savedXMLTempFieldValues != null)
					{
						//Update the fields with the latest selected values (from the user)
						ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues);
					}
					else if (docEventMetaDataFields != null)
					{
                        ObjectListBoxMetaData.PopulateControls(docEventMetaDataFields.Root); 
					}

				}
			}
			catch (Exception x)
			{
				if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(x.Message, false);
			}
			finally
			{
				Loader.StopAnimation();
				_isLoading = false;
				disableRectangle.Visibility = System.Windows.Visibility.Collapsed;

				if (xmlError != null)
					xmlError = null;
			}
		}
		#endregion combo box logic


		/// <summary>
		/// Always hides the disabling rectangle. The loader is stopped only when no service call is
		/// outstanding.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

			disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
			if (!_isLoading)
			{
				Loader.StopAnimation();
				disableRectangle.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		#region IDisposable

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Marks the page disposed, disposes and clears the field list, and drops the references to
		/// the XML documents, the drag panel and the wizard container.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;

			if (_dragPanel != null)
				_dragPanel = null;
			if (ObjectListBoxMetaData != null)
			{
				ObjectListBoxMetaData.Dispose();
				ObjectListBoxMetaData.ClearItems();
			}
			if (docWizardEventXML != null)
				docWizardEventXML = null;
			if (docSPFieldsXML != null)
				docSPFieldsXML = null;
			if (savedXMLTempFieldValues != null)
				savedXMLTempFieldValues = null;
			if (docEventMetaDataFields != null)
				docEventMetaDataFields = null;
			if (_wizardContainer != null)
				_wizardContainer = null;
		}

		#endregion

		#region IDragDrop Members

		/// <summary>
		/// Drag-over and drag-leave are passed to the field list, which decides the drop target.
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

		#region Key events
		/// <summary>
		/// Pressing Enter in the step combo moves the wizard to the next page.
		/// </summary>
		private void cboEvents_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}

		/// <summary>
		/// Enter advances the wizard only when no multiline box in the list has focus, so Enter
		/// there is left to the text box.
		/// </summary>
		private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
		{
			if (!ObjectListBoxMetaData.MultilineFocussed)
			{
				if (e.Key == Key.Enter)
				{
					_wizardContainer.InvokeNext();
				}
			}
		}

		/// <summary>
		/// The same Enter rule applies to key presses that reach the control itself.
		/// </summary>
		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (!ObjectListBoxMetaData.MultilineFocussed)
			{
				if (e.Key == Key.Enter)
				{
					_wizardContainer.InvokeNext();
				}
			}
		}
		#endregion
	}
}
