/*
 * Wizard page that lets the user choose a content field and fill in document metadata, then writes
 * the chosen values into the activity's event XML. Initialize reads the activity's event XML and
 * the wizard's InputData, works out the web service URL and fills the cboEvents combo, then
 * preselects an item. cboEvents_Selected sends an asynchronous getDocumentMetaData request, and
 * generateControls fills ObjectListBoxMetaData from the reply and restores any saved values.
 * TryFinish turns the checked entries into a Fields element, and ApplyToActivity writes it back.
 * The methods share the docSPFieldsXML, docEventMetaDataFields, newXMLFields, added, windowClosed
 * and _isLoading fields.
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
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.ServiceModel;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;

namespace SourceCode.WebDesigner.Designer.Events.UpdateDocumentMetaData
{
	public partial class UpdateDocumentMetaData : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		#region Local variables
		/// <summary>
		/// OnClose sets this, and so does Initialize when it cancels the wizard; once it is true,
		/// Initialize, generateControls and cboEvents_Selected stop showing error messages.
		/// </summary>
		bool windowClosed = false;
		/// <summary>
		/// Fields element saved by an earlier run of the wizard. generateControls uses it to
		/// prefill the list box and then clears it in its finally block.
		/// </summary>
		XDocument docEventMetaDataFields;
		/// <summary>
		/// Field list from the last service reply. TryFinish walks its root's children and edits
		/// them in place.
		/// </summary>
		XDocument docSPFieldsXML;
		Panel _dragPanel;
		WizardContainer _wizardContainer;

		//Local variable to keep track if any fields are added for U/D Metadata
		bool added = false;

		//Local variable to store Xelement of fields which are added to Context Browser
		XElement newXMLFields;

		/// <summary>
		/// True while a metadata request is pending, so that UserControl_Loaded leaves the loading
		/// animation running.
		/// </summary>
		bool _isLoading = false;

		//Local variable to keep track of any infinite loop when drop the smart object in top-level wizard
		List<EventedList<Line>> _dropCheckedLines = null;
		#endregion

		#region IWizardControl Members
		/// <summary>
		/// Read once from InputData in cboEvents_Selected and kept for later requests.
		/// </summary>
		string smoConnectionString = String.Empty;
		string activityName = String.Empty;
		/// <summary>
		/// Initialize switches this to "NoContextWizards" in one case; ContextBrowserType returns
		/// it.
		/// </summary>
		string contextBrowser = "Wizards";
		/// <summary>
		/// Absolute service URL worked out by Initialize and used by every metadata request.
		/// </summary>
		string webSerUrl = String.Empty;
		/// <summary>
		/// Set only in document context; used for the "WFIProcessField" request.
		/// </summary>
		string siteUrl = String.Empty;
        string currentSiteListName = String.Empty;
		public UpdateDocumentMetaData()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		public bool WaitForAsynchronousIsComplete()
		{
			// No asynchronous completion check is used here; IsComplete always passes, and the
			// real validation happens in TryFinish.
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
		/// Works on a parsed copy of WizardEventXml and assigns it back only at the end, so an
		/// exception shows its message and leaves the activity unchanged.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			XDocument docEventXML = null;
			XElement EventXMLField = null;
			XElement XMLContentField = null;
			try
			{
				docEventXML = XDocument.Parse(activity.WizardEventXml);

				//Deleting existing Fields element in metadta
				EventXMLField = MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields");
				if (EventXMLField != null)
				{
					EventXMLField.Remove();
				}

				if (added)
				{
					MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value").Add(newXMLFields);
				}

				#region Content field Name
				if (MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
				{
					MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value =
						cboEvents.SelectedItemData.ToString();
				}

				EventXMLField = MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
				XMLContentField = MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
				string contentFieldName = string.Empty;
				// Item data is either the literal "WFIProcessField" or an XML fragment; for a
				// fragment with ContentFieldName "Invoice", both properties below get "Invoice".
				if (cboEvents.SelectedItemData.ToString() != "WFIProcessField")
				{
					contentFieldName = XElement.Parse(cboEvents.SelectedItemData.ToString()).Element("ContentFieldName").Value;
				}
				else
					contentFieldName = cboEvents.SelectedItemData.ToString();

				// Both the ProcessFieldName value and the ProcessField FieldName get the same
				// name.
				EventXMLField.Value = contentFieldName;
				XMLContentField.Value = contentFieldName;
				#endregion

				activity.WizardEventXml = docEventXML.ToString();
			}
			catch(Exception ex)
			{
				MainPage.ShowMessage(ex.Message, false);
			}
			finally
			{
				#region Cleanup Code
				if (EventXMLField != null)
				{
					EventXMLField = null;
				}

				if (XMLContentField != null)
				{
					XMLContentField = null;
				}

				if(docEventXML != null)
				{
					docEventXML = null;
				}
				#endregion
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
			get { return activityName; }
		}

		public double RequiredHeight
		{
			// The page asks the host for a fixed 328 by 558 size.
			get { return 328; }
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
		/// ValidateFields runs before the loop, but its messages are reported only after the
		/// at-least-one-field check. newXMLFields is rebuilt on every call.
		/// </summary>
		public bool TryFinish()
		{
			string errorMessages = ObjectListBoxMetaData.ValidateFields(true);

			newXMLFields = new XElement("Fields");

			string dataType = string.Empty;
			string fieldID = string.Empty;
			string strFieldValue = string.Empty;

			#region Main code block
			//Generating xml to add as Fields in Metadta
			foreach (XElement xmlElement in docSPFieldsXML == null ? Enumerable.Empty<XElement>() : docSPFieldsXML.Root.Elements())
			{
				// Attributes are matched by local name, and the datatype is lowercased so
				// "DateTime" and "datetime" compare equal.
				dataType = xmlElement.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
				fieldID = xmlElement.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();

				// List box entries are looked up by the field's id attribute.
				strFieldValue = ObjectListBoxMetaData.FindValueByName(fieldID).Value;
				if (ObjectListBoxMetaData.FindValueByName(fieldID).Checked)
				{
					if (!String.IsNullOrEmpty(strFieldValue))
					{
						// This local is named DateTime, so the type has to be written as
						// System.DateTime inside this block.
						string DateTime = string.Empty;
						if (dataType == "datetime")
						{
							if (xmlElement.Element("Format") != null)
							{
								// Only literal values are parsed; a value holding a simple
								// expression is kept as it is. A parse failure shows the message
								// and cancels finishing.
								if(xmlElement.Element("Format").Value.ToLower() == "dateonly" && !strFieldValue.Contains("<Expression Simple=\"True\""))
								{
									try
									{
										DateTime = System.DateTime.Parse(strFieldValue).ToLongDateString();
									}
									catch (FormatException ex)
									{
										MainPage.ShowMessage(ex.Message, false);
										return false;
									}
								}

								// For datetime fields, Format is removed from the output whenever
								// it is present, whether or not the value was reformatted.
								xmlElement.Element("Format").Remove();
							}
						}

						if(DateTime != string.Empty)
						{
							xmlElement.Element("Value").Value = DateTime;
						}
						else
						{
							xmlElement.Element("Value").Value = strFieldValue;
						}
					}
					// A checked field is included even with an empty value; its Value then keeps
					// whatever the service returned.
					newXMLFields.Add(xmlElement);
					added = true;
				}
			}
			#endregion

			#region Validation Check
			// if not field selected or not field value is provided
			if (!added)
			{
				MainPage.ShowMessage(Events.Resources.UpdateDocumentAtLeastOne, false);
				return false;
			}

			if (errorMessages.Length == 0)
			{
				return true;
			}
			else
			{
				MainPage.ShowMessage(errorMessages, false);
				return false;
			}
			#endregion
		}
		#endregion

		#region Shared ISilverlightControl Members
		/// <summary>
		/// On this wizard, not used
		/// </summary>
		public System.Windows.Point Location
		{
			// Ignored on this page; the getter returns a default point and the setter stores
			// nothing.
			get { return new System.Windows.Point(); }
			set { }
		}

		/// <summary>
		/// Call this when the window is being closed, in case some actions that run within Initalize need to know
		/// about the state of the dialog.
		/// </summary>
		public void OnClose()
		{
			windowClosed = true;
		}
		#endregion //ISilverlightControl Members

		#region IContextBrowserHost Members
		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		public string ContextBrowserType
		{
			get
			{
				return contextBrowser;
			}
		}

		public string ContextBrowserHeading
		{
			get
			{
				return "";
			}
		}

		public void SetDragPanel(Panel panel)
		{
			_dragPanel = panel;
			// The list box needs the panel so it can drag context browser items into its fields.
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
		#endregion //IContextBrowserHost Members

		#region ISilverlightControl Members
		public bool IsMinMaxButtonEnabled
		{
			get { return false;}
			// The property stays false; the setter does not store the value it receives.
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
		#endregion   // ISilverlightControl members

		#region IEventWizard members
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// Reports the page as ready at once, while the field list is still loading
			// asynchronously.
			onInitializationCompleted(this);
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{

		}
		#endregion

		#region UpdetadeDocument Member
		//Get basic http binding object with all required properties
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding webServiceBinding = new BasicHttpBinding(securityMode);
			try
			{
				webServiceBinding.MaxBufferSize = int.MaxValue;
				webServiceBinding.MaxReceivedMessageSize = int.MaxValue;
				webServiceBinding.CloseTimeout = new TimeSpan(0, 59, 0);
				webServiceBinding.OpenTimeout = new TimeSpan(0, 53, 0);
				webServiceBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
				webServiceBinding.SendTimeout = new TimeSpan(0, 21, 0);
				webServiceBinding.Security.Mode = securityMode;
				return webServiceBinding;
			}
			finally
			{
				// Clearing the local here does not affect the binding that was already returned.
				webServiceBinding = null;
			}
		}

		/// <summary>
		/// Fills the combo and preselects an item. Any exception is shown unless the window has
		/// already been closed.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{
			// generateControls stops this animation when the service reply arrives.
			_isLoading = true;
			Loader.StartAnimation();

			XDocument docEventXML = null;
			EndpointAddress webServUri = null;
			BasicHttpBinding basicBinding = null;

			Dictionary<string, string> smartObjects = null; ;
			Dictionary<string, string> keys = null;
			string siteName = string.Empty;
			XDocument xmlWizard = null;
			Dictionary<string, string> caseMethod = null;

			try
			{
				txtProvideFieldValues.Text = Events.Resources.UpdateDocumentHeading;
				lblContentField.Text = Events.Resources.UpdateDocumentContentField;
				activityName = activity.DisplayName;

				docEventXML = XDocument.Parse(activity.WizardEventXml);

                // A WebServiceURL that does not start with "http" (in any case) is treated as
                // relative; for example "Services/x.asmx" becomes RootURL followed by
                // "Services/x.asmx".
                string strWebServUrl = MainApplication.SelectSingleNode(docEventXML.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
				if (MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") != null)
				{
					docEventMetaDataFields = XDocument.Parse(MainApplication.SelectSingleNode(docEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields").ToString());
				}

				if (!strWebServUrl.ToLower().StartsWith("http"))
				{
					webSerUrl = MainApplication.MainApplicationControl.RootURL + strWebServUrl;
				}
				else
				{
					webSerUrl = strWebServUrl;
				}

				General objGeneral = new General();
				//Getting all content field with its type
				smartObjects = objGeneral.GetRelatedContentFieldMetaDataDetails(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level);

				string webInputData = String.Empty;
				// The saved selection becomes the preselected item; without the element, the
				// default is "WFIProcessField".
				if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
				{
					webInputData = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
				}
				else
				{
					webInputData = "WFIProcessField";
				}

				xmlWizard = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                // Properties are found by their Name child. Single throws if ContextType is
                // missing or repeated, and the catch below shows the message.
                string contextType = xmlWizard.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

				#region Check for PeopleField/FieldValue with Document Context
				// In document context the current document is offered as an option, labelled with
				// the list name after its braces are removed.
				if (!smartObjects.Keys.Contains("WFIProcessField") && String.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
				{
                    siteName = xmlWizard.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
					smartObjects.Add("WFIProcessField", Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", siteName));
				}
				#endregion

				#region Fill the contentfield combo
				if (String.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
				{
                    siteUrl = xmlWizard.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SiteUrl").Parent.Element("Value").Value;
                    currentSiteListName = xmlWizard.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value;
				}
				Dictionary<string, string> notAllow = null;

				//All the steps that whose position is after the internal event data that is in Document context
				notAllow = objGeneral.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));

				caseMethod = new Dictionary<string, string>();
				keys = new Dictionary<string, string>();


				// If the current-document field is disallowed in document context, the context
				// browser switches type.
				if (notAllow.ContainsKey("WFIProcessField") && String.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
				{
					contextBrowser = "NoContextWizards";
				}
				string defaultProcessFieldName = String.Empty;
				// The name comes from ContentFieldName, or from the raw key when that key is not
				// XML. The first key with a given name wins, and an entry is also skipped if its
				// name is disallowed or its display text is already used. For example, two keys
				// that both name "Invoice" produce one combo item.
				foreach (KeyValuePair<string, string> smartObject in smartObjects ?? Enumerable.Empty<KeyValuePair<string, string>>())
				{
					string strSmartObject = string.Empty;
					try
					{
						strSmartObject = XDocument.Parse(smartObject.Key).Root.Element("ContentFieldName").Value;
					}
					catch
					{
						strSmartObject = smartObject.Key.ToString();
					}

					bool isSplitObject = true;
					if (!keys.ContainsKey(strSmartObject))
					{
						keys.Add(strSmartObject, strSmartObject);
					}
					else
					{
						isSplitObject = false;
					}

					if (!notAllow.ContainsKey(strSmartObject) && !caseMethod.ContainsValue(smartObject.Value))
					{
						if (isSplitObject)
						{
							caseMethod.Add(smartObject.Key, smartObject.Value);
							if (strSmartObject == "WFIProcessField")
							{
								// siteName is only filled in the branch above; otherwise the label
								// gets an empty name.
								cboEvents.AddItem(Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", siteName), smartObject.Key);
								defaultProcessFieldName = smartObject.Key;
							}
							else
							{
								cboEvents.AddItem(smartObject.Value, smartObject.Key);
							}
						}
					}
				}
				#endregion

				#region To close wizard, when no Updatable content fields are available
				// With no options left, the wizard is cancelled and windowClosed is set before the
				// message is shown, so later errors stay silent.
				if (cboEvents.ItemCount == 0 && !windowClosed)
				{
					_wizardContainer.InvokeCancel();

					//To avoid full stop at end of message
					windowClosed = true;

					// Show message that there is no fields to update.
					MainPage.ShowMessage(Events.Resources.UpdateDocumentnoItemsToUpdate, false);
				}
				#endregion

				#region To select the item
				// webInputData is empty only when the element exists but has no text; in that case
				// the default is the current document when allowed in document context, and the
				// first item otherwise.
				if (!String.IsNullOrEmpty(webInputData))
				{
					cboEvents.SelectedItemData = webInputData;
					cboEvents.Select();
				}
				else if (cboEvents.ItemCount > 0)
				{
					if (!notAllow.ContainsKey("WFIProcessField") && String.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
					{
						cboEvents.SelectedItemData = defaultProcessFieldName;
						cboEvents.Select();
					}
					else
					{
						cboEvents.SelectFirst();
						cboEvents.Select();
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Errors after the window has closed are not shown.
				if (!windowClosed)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally
			{
				#region Cleanup Code
				if (docEventXML != null)
				{
					docEventXML = null;
				}

				if (webServUri != null)
				{
					webServUri = null;
				}

				if (basicBinding != null)
				{
					basicBinding = null;
				}

				if (smartObjects != null)
				{
					smartObjects = null;
				}

				if (xmlWizard != null)
				{
					xmlWizard = null;
				}

				if (caseMethod != null)
				{
					caseMethod = null;
				}
				#endregion
			}
		}
		/// <summary>
		/// Getting fieldname and fieldvalue from selected smartobect, web service URL
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void generateControls(object sender, getDocumentMetaDataCompletedEventArgs e)
		{
			_isLoading = false;

			XElement responseTypeError = null;
			try
			{
				if (e.Error != null || (e.Error == null && e.Result.StartsWith("<Error>")))
				{
					string errMsg = string.Empty;
					if (e.Error != null)
					{
						errMsg = e.Error.Message;
					}
					else
					{
						responseTypeError = XElement.Parse(e.Result);
						errMsg = responseTypeError.Value;
					}

					MainPage.ShowMessage(errMsg, false);
				}
				else
				{
					// Clears the entries left by the previous selection before the new ones are
					// added.
					ObjectListBoxMetaData.ClearItems();
					docSPFieldsXML = XDocument.Parse(e.Result);
					foreach (XElement spField in docSPFieldsXML.Root.Elements())
					{
						ObjectListBoxMetaData.AddItem(spField, false, false);
					}
					ObjectListBoxMetaData.UpdateTextboxesLayout();

					if (docEventMetaDataFields != null)
					{
						// Fills the new entries with the values saved in the event XML.
						ObjectListBoxMetaData.PopulateControls(docEventMetaDataFields.Root);
					}
				}

			}
			catch (Exception exc)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(exc.Message, false);
				}
			}
			finally
			{
				// The animation always stops here, and the saved fields are dropped, so saved
				// values are restored only for the first reply; later selections show fields
				// without them.
				_isLoading = false;
				Loader.StopAnimation();
				#region Cleanup Code
				if (responseTypeError != null)
				{
					responseTypeError = null;
				}

				if (docEventMetaDataFields != null)
				{
					docEventMetaDataFields = null;
				}
				#endregion
			}
		}

		/// <summary>
		/// Creates a new service client for each selection and subscribes generateControls to its
		/// completion event before starting the request.
		/// </summary>
		private void cboEvents_Selected(object sender, EventArgs e)
		{
			EndpointAddress webServUri = null;
			BasicHttpBinding basicBinding = null;

			_isLoading = true;
			Loader.StartAnimation();

			try
			{
				webServUri = new EndpointAddress(webSerUrl);
				basicBinding = GetWebServiceBinding(webServUri.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
				SilverlightServiceSoapClient client = new SilverlightServiceSoapClient(basicBinding, webServUri); // Creating silverlight web service client

				// The connection string is read from the SmartObjectServer property only the first
				// time and reused after that.
				if (String.IsNullOrEmpty(smoConnectionString))
				{
					XDocument xmlWizard = XDocument.Parse(MainApplication.MainApplicationControl.InputData); // Xml file which will hold input, and output values of the wizard
					smoConnectionString = xmlWizard.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value; //Smart Object server or Smart Object connection string that has been selected and can be used further
				}

				client.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
				client.getDocumentMetaDataCompleted += new EventHandler<getDocumentMetaDataCompletedEventArgs>(generateControls);

				// The current document uses the site and list stored by Initialize. Other items
				// read TargetSiteUrl and TargetLibraryName from the item XML, first from
				// Expression/Default and otherwise from the element's own text.
				if (cboEvents.SelectedItemData.ToString() == "WFIProcessField")
				{
					client.getDocumentMetaDataAsync(siteUrl, currentSiteListName);
				}
				else
				{
					// This local siteUrl hides the field of the same name inside this block.
					string siteUrl = string.Empty;
					string listname = string.Empty;
					XDocument xml = XDocument.Parse(cboEvents.SelectedItemData.ToString());
					try
					{
						siteUrl = xml.Root.Element("TargetSiteUrl").Element("Expression").Element("Default").Value;
					}
					catch
					{
						siteUrl = XElement.Parse(cboEvents.SelectedItemData.ToString()).Element("TargetSiteUrl").Value;
					}

					try
					{
						listname = xml.Root.Element("TargetLibraryName").Element("Expression").Element("Default").Value;
					}
					catch
					{
						listname = XElement.Parse(cboEvents.SelectedItemData.ToString()).Element("TargetLibraryName").Value;
					}

					client.getDocumentMetaDataAsync(siteUrl, listname);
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
				#region Cleanup Code
				if (webServUri != null)
				{
					webServUri = null;
				}

				if (basicBinding != null)
				{
					basicBinding = null;
				}
				#endregion
			}
		}

		//Stopping loading animation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// If a request is already pending, the animation keeps running until generateControls
			// stops it.
			if (!_isLoading)
			{
				Loader.StopAnimation();
			}
		}

		#region Methods indentifying process field is used in further wizards of the consumer
		/// <summary>
		/// Reads a pipe-separated list of wizard event names from NoContextWizardsAllowedAfterLists
		/// and walks back through the lines that feed the activity. It returns a map from
		/// subscription id to display name, which is empty when the element is absent.
		/// </summary>
		internal Dictionary<string, string> noContextAllowAfter(EventedList<Line> lines, XDocument doc)
		{
			IEnumerable<XElement> detailsPages = null;
			Dictionary<string, string> outPut = null;
			try
			{
				// Records each visited line list, so a loop in the process graph is walked only
				// once.
				_dropCheckedLines = new List<EventedList<Line>>();

				detailsPages = doc.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
				outPut = new Dictionary<string, string>();

				string requiredEvent = string.Empty;
				string displayText = string.Empty;

				if (detailsPages.Count(tmp => tmp.Name == "NoContextWizardsAllowedAfterLists") > 0)
				{
					requiredEvent = detailsPages.Single(tmp => tmp.Name == "NoContextWizardsAllowedAfterLists").Value;
					noContextAllowAfterChilds(lines, requiredEvent, ref outPut);
					_dropCheckedLines.Clear();
					_dropCheckedLines = null;
				}
				return outPut;
			}
			finally
			{
				#region Cleanup Code
				if (detailsPages != null)
				{
					detailsPages = null;
				}

				if (outPut != null)
				{
					// Clearing the local does not change the dictionary that was already returned.
					outPut = null;
				}

				if (_dropCheckedLines != null)
				{
					_dropCheckedLines = null;
				}
				#endregion
			}
		}

		private void noContextAllowAfterChilds(EventedList<Line> lines, string requiredEvent, ref Dictionary<string, string> list)
		{
			if (_dropCheckedLines.Contains(lines))
			{
				return;
			}
			_dropCheckedLines.Add(lines);

			string OutValue = string.Empty;

			for (int i = 0; i < lines.Count; ++i)
			{
				#region Logic for finding process field in further wizards
				// A list such as "A|B" gives two names, each compared without regard to case
				// against the source activity's WizardEventName.
				string[] requiredEvents = requiredEvent.Split('|');
				string strInternalEvent = string.Empty;
				for (int k = 0; k < requiredEvents.GetUpperBound(0) + 1; k++)
				{
					if (string.Compare(lines[i].From.WizardEventName, requiredEvents[k], StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						strInternalEvent = XDocument.Parse(lines[i].From.WizardEventXml).Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements().Single(tmp => tmp.Name == "RequiredInternalEventDataValue").Value;
						//To remove {} from Subscription ID
						string subscriptionID = strInternalEvent.ToString().Replace("{", "").Replace("}", "");
						// For a repeated subscription id, the first display name found is kept.
						if (!list.ContainsKey(subscriptionID))
						{
							list.Add(subscriptionID, lines[i].From.DisplayName);
						}
					}
				}
				#endregion

				// Recurses into the lines that feed the source activity, walking further back.
				noContextAllowAfterChilds(lines[i].From.FromLines, requiredEvent, ref list);
			}
		}
		#endregion

		#region Resetting all variables while closing the plugin
		private bool _isDisposed = false;
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		/// <summary>
		/// Marks the control as disposed, disposes the list box and clears its items, and drops the
		/// cached XML.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;
			// Remove references to events and other objects
			if (_dragPanel != null)
			{
				_dragPanel= null;
			}
			if (ObjectListBoxMetaData != null)
			{
				ObjectListBoxMetaData.Dispose();
				ObjectListBoxMetaData.ClearItems();
			}
			if (docSPFieldsXML != null)
			{
				docSPFieldsXML = null;
			}
			if (docEventMetaDataFields != null)
			{
				docEventMetaDataFields = null;
			}
			if(newXMLFields != null)
			{
				newXMLFields = null;
			}
		}

		#endregion

		#region Adding Controls to context browser
		/// <summary>
		/// Drag-over and drag-leave go to the list box; drops need no handling on this page.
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

		#region Navigation
		/// <summary>
		/// On pressing Enter in drop down list, finishing the wizard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cboEvents_KeyDown(object sender, KeyEventArgs e)
		{
			// Pressing Enter in the combo moves the wizard forward.
			if (e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}

		/// <summary>
		/// On pressing Enter in object list box, finishing the wizard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter is ignored while a multiline box has focus, so new lines can still be typed
			// there.
			if (!ObjectListBoxMetaData.MultilineFocussed && e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}

		/// <summary>
		/// On pressing Enter in wizard, finishing the wizard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (!ObjectListBoxMetaData.MultilineFocussed && e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}
		#endregion
		#endregion
	}
}
