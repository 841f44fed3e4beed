/*
 * Lets the user fill in the input values of one SmartObject method and writes them back into an
 * activity's wizard XML. Initialize reads the SmartObject and method identity from the activity
 * XML and starts an asynchronous SOAP call for the method's details. populateSmoDetails then fills
 * the list with the exposed inputs and restores earlier saved values. ApplyToActivity copies the
 * list's values into the details document and swaps its Inputs block into the activity XML. Page2
 * reads docSmoDetails and elActivityXml from this page, so both stay public.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SmartObjectsWizard
{
	public partial class Page1 : UserControl, IDisposable, IWizardControl, IEventWizardControl, IDragDrop
	{
		#region members
		private string heading = string.Empty;
		/// <summary>
		/// These six values come from EventFormDetails/Parameters in Initialize and are written
		/// back unchanged into SmartObject/Locals by ApplyToActivity; _smoGuid and _methodName also
		/// choose which details are requested.
		/// </summary>
		private string _smoGuid = string.Empty;
		private string _smoName = string.Empty;
		private string _smoDisplayName = string.Empty;
		private string _methodName = string.Empty;
		private string _methodDisplayName = string.Empty;
		private string _methodType = string.Empty;
		private bool _isDisposed;
		private Panel _dragDropPanel;
		private WizardContainer _wizardContainer;
		/// <summary>
		/// Set only in populateSmoDetails after a successful reply, so an error reply leaves it
		/// false and UserControl_Loaded will not hide the loader.
		/// </summary>
		private bool _loaded = false;

		/// <summary>
		/// Parsed as an XElement, so its XPaths start below the root element (no leading "Event/");
		/// Page2 reads saved Returns from it.
		/// </summary>
		public XElement elActivityXml;
		/// <summary>
		/// Holds the details reply; ApplyToActivity here and in Page2 edit its Inputs and Returns
		/// elements in place before copying them into the activity XML.
		/// </summary>
		public XDocument docSmoDetails;

		#endregion

		public Page1()
		{
			InitializeComponent();

			EnhancedList.ActionHeader = Forms.Resources.SOWizardPage1Heading;
			EnhancedList.Height = 305;
			EnhancedList.Scroller.Height = 213;
		}

		public void Dispose()
		{
			// Repeated calls return here, so the list is disposed and the references are dropped
			// only once.
			if (_isDisposed)
				return;

			_isDisposed = true;

			EnhancedList.Dispose();
			EnhancedList.ClearItems();

			_dragDropPanel = null;
			_wizardContainer = null;
		}

		public void ApplyToActivity(Activity activity)
		{
			// The XPaths here begin with "Event/" because an XDocument's context node is the
			// document, not its root element as in Initialize. Reading
			// docSmoDetails.Element("Properties") needs the details root to be named Properties.
			XDocument doc = XDocument.Parse(activity.WizardEventXml);

			doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Locals/Local[Name='Guid']/Value").Value = _smoGuid;
			doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Locals/Local[Name='Name']/Value").Value = _smoName;
			doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Locals/Local[Name='DisplayName']/Value").Value = _smoDisplayName;
			doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Locals/Local[Name='MethodName']/Value").Value = _methodName;
			doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Locals/Local[Name='MethodDisplayName']/Value").Value = _methodDisplayName;
			doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Locals/Local[Name='MethodType']/Value").Value = _methodType;

			// docSmoDetails is set only in populateSmoDetails; if saving runs before the details
			// load, the saved Inputs block is left as it is.
			if (docSmoDetails != null && ((XContainer)docSmoDetails.Element("Properties")).Element("Inputs") != null)
			{
				// Counts only exposed inputs, matching the ids given out in populateSmoDetails:
				// with inputs A (exposed), B (hidden), C (exposed), A is "0" and C is "1".
				int i = 0;
				foreach (XElement el in ((XContainer)((XContainer)docSmoDetails.Element("Properties")).Element("Inputs")).Elements())
				{
					if (!bool.Parse(el.Element("Exposed").Value))
					{
						continue;
					}

					ValueAndChecked answer = EnhancedList.FindValueByName(i.ToString());
					string val = answer.Value;
					// A checked row stores its value with Checked="true"; an unchecked row has its
					// value emptied and Checked removed. populateSmoDetails restores only values
					// that carry Checked and are not empty.
					if (answer.Checked)
					{
						if (el.Element("Value") == null)
						{
							el.Add(new XElement(XName.Get("Value")));
						}

						el.Element("Value").Value = val;
						if (el.Element("Value").Attribute("Checked") == null)
						{
							el.Element("Value").Add(new XAttribute("Checked", "true"));
						}
						else
						{
							el.Element("Value").Attribute("Checked").Value = "true";
						}
					}
					else
					{
						if (el.Element("Value") != null)
						{
							el.Element("Value").Value = string.Empty;
							if (el.Element("Value").Attribute("Checked") != null)
							{
								el.Element("Value").Attribute("Checked").Remove();
							}
						}
					}
					i++;
				}
				// The whole edited Inputs block replaces the activity's Inputs, so hidden inputs
				// are kept as the details service returned them.
				doc.XPathSelectElement("Event/EventItemProperties/SmartObject/Inputs").ReplaceWith(docSmoDetails.XPathSelectElement("Properties/Inputs"));
			}
			activity.WizardEventXml = doc.Root.ToString();
		}

		public bool BeforeBack()
		{
			return true;
		}

		public bool BeforeNext()
		{
			return true;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

		public string ContextBrowserHeading
		{
			get { return string.Empty; }
		}

		public string ContextBrowserType
		{
			get { return "Wizards"; }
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

		public bool IsComplete(bool showMessages)
		{
			// A non-empty message means validation failed; showMessages decides only whether the
			// user sees it.
			string message = EnhancedList.ValidateFields();
			if (!string.IsNullOrEmpty(message))
			{
				if (showMessages) Page.MainPage.ShowMessage(message);
				return false;
			}
			return true;
		}

		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set { }
		}

		public System.Windows.Point Location
		{
			get { return new Point(); }
			set { }
		}

		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// Called at once, before the asynchronous details load has finished.
			onInitializationCompleted.Invoke(this);
		}

		public void OnActivated() { }

		public void OnClose() { }

		public void OnDeactivated() { }

		public void OnPageSizeMaximized(System.Windows.Size newSize) { }

		public void OnPageSizeRestored() { }

		public string PageHeading
		{
			get { return heading; }
		}

		public string PageTitle
		{
			get { return Forms.Resources.WizardStepHeading; }
		}

		public double RequiredHeight
		{
			get { return this.Height - 2; }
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

		public void SetDragPanel(System.Windows.Controls.Panel panel)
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
			return true;
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		/// <summary>
		/// The host must call this before the page is shown; the list shows a loader until
		/// populateSmoDetails runs.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{
			this.heading = activity.DisplayName;
			elActivityXml = XElement.Parse(activity.WizardEventXml);
			_smoGuid = elActivityXml.XPathSelectElement("EventFormDetails/Parameters/Guid").Value;
			_smoName = elActivityXml.XPathSelectElement("EventFormDetails/Parameters/Name").Value;
			_smoDisplayName = elActivityXml.XPathSelectElement("EventFormDetails/Parameters/DisplayName").Value;
			_methodName = elActivityXml.XPathSelectElement("EventFormDetails/Parameters/MethodName").Value;
			_methodDisplayName = elActivityXml.XPathSelectElement("EventFormDetails/Parameters/MethodDisplayName").Value;
			_methodType = elActivityXml.XPathSelectElement("EventFormDetails/Parameters/MethodType").Value;
			EnhancedList.ShowLoader = true;
			loadSmoDetails(_smoGuid, _methodName);
		}

		private void loadSmoDetails(string SmoGuid, string MethodName)
		{
			XDocument inputDoc = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
			// The server name sent with the request comes from the application's InputData
			// property list.
			string smoServer = inputDoc.XPathSelectElement("InputData/Property[Name='SmartObjectServer']").Element("Value").Value;

			EndpointAddress address = new EndpointAddress(MainApplication.MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
			// Transport security is used only when the service URL starts with "https", compared
			// in lower case; otherwise no security.
			FormsWebServiceSoapClient client = new FormsWebServiceSoapClient(Helpers.General.GetWebServiceBinding(address.Uri.AbsoluteUri.ToLower().StartsWith("https")
				? BasicHttpSecurityMode.Transport
				: BasicHttpSecurityMode.None), address);

			// The handler is attached before the call starts so the completion event cannot be
			// missed.
			client.GetSmartObjectDetailsCompleted += new EventHandler<GetSmartObjectDetailsCompletedEventArgs>(populateSmoDetails);
			client.GetSmartObjectDetailsAsync(SmoGuid, MethodName, smoServer);
		}

		private void populateSmoDetails(object sender, GetSmartObjectDetailsCompletedEventArgs e)
		{
			// A failure is either a transport error or a reply whose text starts with "<Error>";
			// in the second case the element's text is the message shown.
			if (e.Error != null || e.Result.StartsWith("<Error>"))
			{
				string error = string.Empty;
				if (e.Error != null)
				{
					error = e.Error.Message;
				}
				else
				{
					error = XElement.Parse(e.Result).Value;
				}
				EnhancedList.ShowLoader = false;
				Page.MainPage.ShowMessage(error);
				// Returning here leaves docSmoDetails null, so ApplyToActivity keeps the saved
				// Inputs and Page2 shows no Returns.
				return;
			}
			
			try
			{
				docSmoDetails = XDocument.Parse(e.Result);
				if (docSmoDetails.Root.Element("Inputs") != null)
				{
					// Ids are handed out only to exposed inputs, giving the dense numbering
					// ApplyToActivity relies on.
					int i = 0;
					foreach (XElement el in docSmoDetails.Root.Element("Inputs").Elements())
					{
						if (bool.Parse(el.Element("Exposed").Value))
						{
							EnhancedList.AddItem(CreateXElementForObjectList(i, el), false, true);

							// A saved value is looked up by input name in the activity XML and put
							// back into the row with the same id.
							var xEl = elActivityXml.XPathSelectElement("EventItemProperties/SmartObject/Inputs/Input[Name='" + el.Element("Name").Value + "']");
							if (xEl != null && xEl.Element("Value") != null && xEl.Element("Value").Attribute("Checked") != null && !string.IsNullOrEmpty(xEl.Element("Value").Value))
							{
								string val = (xEl.Element("Value") != null) ? xEl.Element("Value").Value : string.Empty;
								EnhancedList.SetValueById(i.ToString(), val);
							}
							i++;
						}
					}
				}
			}
			finally
			{
				// The finally block runs even if parsing throws, so the loader is hidden and
				// _loaded is set.
				EnhancedList.UpdateTextboxesLayout();
				EnhancedList.ShowLoader = false;
				_loaded = true;
			}
		}

		/// <summary>
		/// Builds the list row for one input. SOType fills both the datatype attribute and the Type
		/// element, and Value starts empty until SetValueById fills it.
		/// </summary>
		private XElement CreateXElementForObjectList(int id, XElement el)
		{
			XElement newEl = new XElement(XName.Get("Item"));
			newEl.Add(new XAttribute(XName.Get("datatype"), el.Element("SOType").Value));
			newEl.Add(new XAttribute(XName.Get("required"), el.Element("Required").Value));
			newEl.Add(new XAttribute(XName.Get("id"), id.ToString()));
			newEl.Add(new XElement(XName.Get("Value"), string.Empty));
			newEl.Add(new XElement(XName.Get("Title"), el.Element("DisplayName").Value));
			newEl.Add(new XElement(XName.Get("Type"), el.Element("SOType").Value));
			return newEl;
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{ }

		#region IDragDrop Members

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void OnDragLeave(object dragdata, MouseEventArgs e) { }

		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			return EnhancedList.OnDragOver(dragData, e);
		}

		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e) { }

		#endregion

		private void EnhancedList_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves the wizard on, unless a multiline box has focus.
			if (!EnhancedList.MultilineFocussed && e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (_loaded) //This will sometimes get fired when navigating between pages, so we want to make sure the loader is hidden.
			{
				EnhancedList.ShowLoader = false;
			}
		}
	}
}
