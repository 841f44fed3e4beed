/*
 * Second step of the document-set event wizard: it loads field definitions for the library and
 * content type chosen on the first page, shows them as editable metadata controls, and writes the
 * entered values back into the first page's event XML. SetPages links the first page, and
 * OnActivated calls getFields when the library or content type changed. getFields starts an
 * asynchronous service call whose completion, generateControls, builds the controls and refills
 * them from a Back snapshot or from values already stored in the event XML. BeforeBack snapshots
 * values through SaveTempFieldValues, and ApplyToActivity uses the same method to replace the
 * stored Fields node. A closed window suppresses error messages from late callbacks and handlers.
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
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using System.ServiceModel;
using System.Text;
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace SourceCode.WebDesigner.Designer.Events.CreateDocSet
{
	public partial class CreateDocSetPage2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		/// <summary>
		/// Set true in OnActivated and false in BeforeBack; IsComplete returns it, so the page
		/// counts as complete only while it is the active step.
		/// </summary>
		private bool IsCurrentPage = false;
		private string contentType = "";
		private string contentFieldName = "";
		private string activityId = "";
		private string wizardEventName = "";
		private bool _isLoading = false;
		private string oldListValue = "";
		/// <summary>
		/// Cached after the first read in getFields, so the application's input data is parsed only
		/// once.
		/// </summary>
		private string smoConnectionString = "";
		private WizardContainer _wizardContainer;
		/// <summary>
		/// Snapshot of entered values taken by BeforeBack; generateControls prefers it over
		/// docEventMetaDataFields when refilling controls.
		/// </summary>
		private XElement savedXMLTempFieldValues = null;
		/// <summary>
		/// Copy of the Fields node already stored in the event XML, taken each time getFields runs.
		/// </summary>
		private XDocument docEventMetaDataFields = null;
		/// <summary>
		/// Field definitions returned by the service; SaveTempFieldValues returns null while this
		/// is still null, before the first successful load.
		/// </summary>
		private XDocument docSPFieldsXML = null;
		/// <summary>
		/// Set when SaveTempFieldValues throws, so ApplyToActivity leaves the stored Fields node as
		/// it is.
		/// </summary>
		private bool _saveFieldsFailed = false;
		/// <summary>
		/// Set by OnClose; every catch block checks it before showing a message.
		/// </summary>
		bool windowClosed = false;
		private Panel _dragPanel;
		public CreateDocSetPage1 _page1;
		private Activity _activity;

		#region IWizardControl Members

		public CreateDocSetPage2()
		{
			InitializeComponent();
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return (false);
		}

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

		public int HelpId
		{
			get
			{
				return -1;
			}
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get
			{
				return (true);
			}
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get
			{
				return true;
			}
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

		public void OnPageSizeMaximized(Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		public bool IsComplete(bool showMessages)
		{
			return (IsCurrentPage);
		}

		private bool _isDisposed = false;
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		/// <summary>
		/// Besides releasing its own references, this disposes and drops the first page, so _page1
		/// must not be used afterwards.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;

			if (ObjectListBoxMetaData != null)
			{
				ObjectListBoxMetaData.Dispose();
				ObjectListBoxMetaData.ClearItems();
				
			}
			if (docEventMetaDataFields != null)
			{
				docEventMetaDataFields = null;
			}
			if (Loader != null)
			{
				Loader = null;
			}
			if (_activity != null)
			{
				_activity = null;
			}
			if (_page1 != null)
			{
				_page1.Dispose();
				_page1 = null;
			}
		}

		/// <summary>
		/// If no field has a value, SaveTempFieldValues returns null and the old Fields node is
		/// removed without a replacement. The whole event XML is serialized into the activity even
		/// when the save failed.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			XElement tmpUI = null;
			XElement tmpSP = null;
			try
			{
				// Passing true strips Format nodes from date fields before the values are stored.
				tmpSP = SaveTempFieldValues(true);
				if (!_saveFieldsFailed)
				{
					tmpUI = MainApplication.SelectSingleNode(_page1.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") as XElement;
					if (tmpUI != null)
					{
						tmpUI.Remove();
					}
					if (tmpSP != null)
					{
						((XElement)MainApplication.SelectSingleNode(_page1.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value")).Add(tmpSP);
					}
				}
				activity.WizardEventXml = _page1.docWizardEventXML.ToString();
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
                    MainPage.ShowMessage(ex.Message, false);
				}
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		public void OnActivated()
		{
			try
			{
				IsCurrentPage = true;
				// A refetch happens only when the saved library differs from the current one or
				// the content type changed; otherwise the controls from the earlier load are still
				// valid and the overlay is just hidden.
				if (_page1.SharePointBrowser.SavedLibrary != _page1.SharePointBrowser.Library || _page1.ContentTypeChanged)
				{
					getFields();
				}
				else
				{
					disablePanel.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
                    MainPage.ShowMessage(ex.Message, false);
				}
			}
		}

		public void OnDeactivated()
		{
		}

        public string PageTitle
        {
            get
            {
                return Events.Resources.WizardStepHeading;
            }
        }

		public string PageHeading
		{
			get
			{
                return "";
			}
		}

		public double RequiredHeight
		{
			get
			{
				return (Height - 3);
			}
		}

		public double RequiredWidth
		{
			get
			{
				return (Width + 7);
			}
		}

		public bool RequiresContextBrowser
		{
			get
			{
				return true;
			}
		}

		public bool RequiresIcon
		{
			get
			{
				return true;
			}
		}

		public bool RequiresUsersSearch
		{
			get
			{
				return false;
			}
		}

		public bool BeforeNext()
		{
			return (true);
		}

		/// <summary>
		/// Clearing ContentTypeChanged stops a return without changes from refetching. The snapshot
		/// keeps Format nodes (false) so it can be reapplied, and the overlay stays visible until
		/// the page is activated again.
		/// </summary>
		public bool BeforeBack()
		{
			IsCurrentPage = false;
			_page1.ContentTypeChanged = false;
			savedXMLTempFieldValues = SaveTempFieldValues(false);
			this.disablePanel.Visibility = Visibility.Visible;
			return (true);
		}

		public bool ForceAllowNextButton()
		{
			return (false);
		}

		public bool ForceAllowBackButton()
		{
			return (false);
		}

		/// <summary>
		/// Only the metadata controls are validated; any validation text or an exception blocks
		/// finishing.
		/// </summary>
		public bool TryFinish()
		{
			StringBuilder errorMessages = new StringBuilder();
			try
			{
				string tmpError = "";
				tmpError = ObjectListBoxMetaData.ValidateFields(false);
				if (tmpError.Length > 0)
				{
					errorMessages.Append(tmpError.ToString() + System.Environment.NewLine );
				}
				if (errorMessages.Length > 0)
				{
                    MainPage.ShowMessage(errorMessages.ToString(), false);
					return (false);
				}

				return (true);
			}
			catch (Exception ex)
			{
                MainPage.ShowMessage(ex.Message, false);
				errorMessages = null;
				return (false);
			}
		}

		#endregion

		public Point Location
		{
			get
			{
				Point tmp = new Point();
				return tmp;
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
            get
            {
                return true;
            }
        }

		public string ContextBrowserType
		{
			get
			{
				return "Wizards";
			}
		}

		public string ContextBrowserHeading
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Kept in a field because generateControls passes the panel to the list box again after
		/// rebuilding it.
		/// </summary>
		public void SetDragPanel(Panel panel)
		{
			_dragPanel = panel;
			ObjectListBoxMetaData.SetDragPanel(_dragPanel);
		}

		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		/// <summary>
		/// Assumes the first entry is a CreateDocSetPage1; any other type makes the cast throw.
		/// </summary>
		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			_page1 = (CreateDocSetPage1)eventWizardPages[0];
		}

        /// <summary>
        /// Size limits are set to Int32.MaxValue so large field responses are not rejected. The
        /// timeouts are 59 minutes to close, 53 to open, 30 to receive and 21 to send. Clearing the
        /// local in finally does not affect the reference already returned.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding tmp = new BasicHttpBinding(securityMode);
            try
            {
                tmp.MaxBufferSize = Int32.MaxValue;
                tmp.MaxReceivedMessageSize = Int32.MaxValue;
                tmp.CloseTimeout = new TimeSpan(0, 59, 0);
                tmp.OpenTimeout = new TimeSpan(0, 53, 0);
                tmp.ReceiveTimeout = new TimeSpan(0, 30, 0);
                tmp.SendTimeout = new TimeSpan(0, 21, 0);
                tmp.Security.Mode = securityMode;
                return tmp;
            }
            finally
            {
                tmp = null;
            }

        }

		public void Initialize(Process process, Activity activity)
		{
			try
			{
				lblNoProperties.Text = Events.Resources.DocSetNoPropertiesAvailable;
				_activity = activity;
                wizardEventName = activity.WizardEventName;
                activityId = activity.Name;
                txtPage2Header.Text = Events.Resources.CreateDocSetDocSetPage2Heading;


			}
			catch (Exception ex)
			{
                MainPage.ShowMessage(ex.Message, false);
			}
		}

		/// <summary>
		/// Stops the loader on load unless a field load is in progress.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (_isLoading == false)
			{
				Loader.StopAnimation();
			}
		}

		private void getFields()
		{
            EndpointAddress endPointAddress = null;
            BasicHttpBinding binding = null;
            XDocument myXml = null;
            try
			{
				this.disablePanel.Visibility = Visibility.Visible;
				Loader.StartAnimation();

				// Parsing the node's text yields a separate document, so later removal of the node
				// from the event XML does not affect this copy.
				if (MainApplication.SelectSingleNode(_page1.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") != null)
				{
					docEventMetaDataFields = XDocument.Parse(((System.Xml.Linq.XElement)(MainApplication.SelectSingleNode(_page1.docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields"))).ToString());
				}
				// The old controls are cleared before the new definitions arrive in
				// generateControls.
				ObjectListBoxMetaData.Dispose();
				ObjectListBoxMetaData.ClearItems();

                string silverlightURL = _page1.SharePointBrowser.WebServiceAddressUrl;
                endPointAddress = new EndpointAddress(silverlightURL);

                binding = GetWebServiceBinding((endPointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https")) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                SilverlightServiceSoapClient proxy = new SilverlightServiceSoapClient(binding, endPointAddress);

				if (string.IsNullOrEmpty(smoConnectionString))
				{
					myXml = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
					// Finds the Property whose Name child is SmartObjectServer and takes its
					// sibling Value; Single throws if there is no such entry or more than one, and
					// the catch below reports it.
					smoConnectionString = myXml.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
				}

				// The behavior attaches the connection string as a header on the service calls.
				proxy.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

				// The handler is attached before the call so the completion is not missed; the
				// overlay stays up until it runs.
				proxy.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
				// When text input is toggled, the typed design-time list value is sent instead of
				// the picked library.
				if (_page1.SharePointBrowser.ToggledTextInput == false)
				{
				    //Make the call to the Silverlight Service	
					proxy.getSharepointContentTypeFieldsAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.Library, _page1.cboContentType.SelectedItemText.ToString());
					
				}
				else
				{
					proxy.getSharepointContentTypeFieldsAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.ListDesignTimeValue, _page1.cboContentType.SelectedItemText.ToString());
				}
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
                    MainPage.ShowMessage(ex.Message, true);
				}
			}
			finally
			{
                if (endPointAddress != null)
                    endPointAddress = null;
                if (binding != null)
                    binding = null;
                if (myXml != null)
                    myXml = null;

			}
		}

		private void generateControls(object sender, getSharepointContentTypeFieldsCompletedEventArgs e)
		{
			_isLoading = false;
			XElement tmp = null;
			try
			{
				// A failure is either a transport error or a result string starting with
				// "<Error>", whose element text becomes the message.
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = "";
					if (e.Error != null)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						tmp = XElement.Parse(e.Result);
						errorMessage = tmp.Value;
					}
                    MainPage.ShowMessage(errorMessage, false);
				}
				else
				{
					docSPFieldsXML = XDocument.Parse(e.Result);
					foreach (XElement ele in docSPFieldsXML.Root.Elements())
					{
						// The documentsetdescription field is skipped, compared without regard to
						// case.
						if ((ele.Element("Name").Value.ToLower().ToString()) != "documentsetdescription")
						{
		                    ObjectListBoxMetaData.AddItem(ele, true, true);
						}					
					}
					ObjectListBoxMetaData.SetDragPanel(_dragPanel);
					// Values from a Back snapshot take precedence over those stored in the event
					// XML.
					if (savedXMLTempFieldValues != null)
					{
						ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues);
					}
					else if (docEventMetaDataFields != null)
					{
						ObjectListBoxMetaData.PopulateControls((XElement)docEventMetaDataFields.Root);
					}
					ObjectListBoxMetaData.UpdateTextboxesLayout();

					// The no-properties label shows only when no control was added.
					if (ObjectListBoxMetaData.Count() == 0)
					{
						lblNoProperties.Visibility = Visibility.Visible;
					}
					else
					{
						lblNoProperties.Visibility = Visibility.Collapsed;
					}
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
				// Runs on success, error or exception, so the page never stays covered after a
				// response.
				this.disablePanel.Visibility = Visibility.Collapsed;
				Loader.StopAnimation();
                if (tmp != null)
                    tmp = null;
			}
		}

		/// <summary>
		/// Each field definition gets its control's current value, and only fields with a non-empty
		/// value are collected. The Value and Format edits change the definitions in docSPFieldsXML
		/// itself; Add copies each element because it already has a parent.
		/// </summary>
		private XElement SaveTempFieldValues(bool RemoveFormatNode)
		{
			XElement tmpEle = null;
			_saveFieldsFailed = false;

			try
			{
				if (docSPFieldsXML == null)
				{
					return (null);
				}
				tmpEle = new XElement("Fields");
				bool itemAdded = false;

				foreach (XElement f in docSPFieldsXML.Root.Elements())
				{
					// A missing datatype or id attribute makes .Value throw, which the catch turns
					// into a failed save.
					string datatype  = f.Attributes().FirstOrDefault(a => a.Name.LocalName == "datatype").Value.ToString().ToLower();
					string fieldName = f.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();
					string tmpString = ObjectListBoxMetaData.FindValueByName(fieldName).Value;
					if (!string.IsNullOrEmpty(tmpString))
					{
						string tmpFormatString = "";
						if (datatype == "datetime" && f.Element("Format") != null)
						{
							/// Checked the string converted to a string and not a datestamp. Bug 35415.
							if ((f.Element("Format").Value.ToLower().ToString() == "dateonly") && (!tmpString.Contains("<Expression Simple=\"True\"")))
							{
								tmpFormatString = DateTime.Parse(tmpString).ToLongDateString();
							}
							// Only ApplyToActivity passes true, so Back snapshots keep the Format
							// node.
							if (RemoveFormatNode == true)
							{
								f.Element("Format").Remove();
							}
						}

						if (tmpFormatString != string.Empty)
						{
							f.Element("Value").Value = tmpFormatString;
						}
						else
						{
							f.Element("Value").Value = tmpString;
						}

						tmpEle.Add(f);
						itemAdded = true;
					}
				}

				// Null means no field had a value, and ApplyToActivity then stores no Fields node.
				if (itemAdded == true)
				{
					return (tmpEle);
				}
				return (null);
			}
			catch (Exception ex)
			{
				_saveFieldsFailed = true;
				if (!windowClosed)
				{
                    MainPage.ShowMessage(ex.Message, false);
				}
				return (null);
			}
			finally
			{
				tmpEle = null;
			}
		}

		#region IDragDrop Members

		/// <summary>
		/// Drag feedback is handled by the metadata list box; drops on the page itself do nothing.
		/// </summary>
		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
			ObjectListBoxMetaData.OnDragLeave(dragdata, e);
		}

		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			return ObjectListBoxMetaData.OnDragOver(dragData, e);
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		#endregion

		/// <summary>
		/// Tab moves the wizard to its next step.
		/// </summary>
		private void txtContentField_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				_wizardContainer.InvokeNext();
			}
		}

		private void ObjectListBoxMetaData_KeyDown(object sender, KeyEventArgs e)
		{
			// Tab is left alone while a multiline box has focus.
			if (ObjectListBoxMetaData.MultilineFocussed == false)
			{
				if (e.Key == Key.Tab)
				{
					_wizardContainer.InvokeNext();
				}
			}
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			// The same rule applies at page level: Tab advances only when no multiline box is
			// focused.
			if (ObjectListBoxMetaData.MultilineFocussed == false)
			{
				if (e.Key == Key.Tab)
				{
					_wizardContainer.InvokeNext();
				}
			}
		}

	}
}
