/*
 * Implements a wizard page that collects the domain and organizational-unit location for an Active
 * Directory group through a SOAP web service. SetPages supplies the first wizard page, whose
 * property list and event XML this page reads and writes. Initialize builds the service client,
 * loads any stored values into the two boxes, and asks the service for defaults when a stored
 * value is empty. The browse buttons fetch root items, and the result opens an ADBrowser popup
 * whose selection fills the box chosen by _adType. ApplyToActivity writes the values back,
 * registers an "ADGroup" reference field, and serializes the event XML into the activity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Security;
using System.Text;
using System.ServiceModel.Description;
using Sourcecode.WebDesigner.Designer;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.DragDrop;
using WatermarkExpressionBuilder = SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory.Service;
using SourceCode.WebDesigner.Designer.Events.Controls;
using WizardContainerBase = Sourcecode.WebDesigner.Designer.WizardContainer;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateGroup
{
	public partial class Page3 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		#region CONTANTS

		/// <summary>
		/// Stored in _adType and compared with the browser's sender string in RefreshRootItems to
		/// choose the browse mode.
		/// </summary>
		public const string ORGANIZATIONALUNIT = "OrganizationalUnit";
		/// <summary>
		/// Also used as the Name of the domain entry in the first page's property list.
		/// </summary>
		public const string DOMAIN = "Domain";

		#endregion

		#region ConstructorSection

		public Page3()
		{
			InitializeComponent();
		}

		#endregion

		#region IWizardControl Members

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		/// <summary>
		/// Writes the boxes into the first page's property entries, then records the reference
		/// field and serializes the event XML. Single() throws unless exactly one entry has the
		/// name; any exception is caught below and shown as a message.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			try
			{
				// An empty box falls back to the service default, which stays an empty string if
				// the default call never succeeded.
				if (!txtDomain.IsEmpty())
				{
					(from tmp in _page1._propertyList where tmp.Element("Name").Value == DOMAIN select tmp).Single().Element("Value").Value = txtDomain.GetXml();
				}
				else
				{
					(from tmp in _page1._propertyList where tmp.Element("Name").Value == DOMAIN select tmp).Single().Element("Value").Value = _defaultDomain;
				}

				if (!txtOU.IsEmpty())
				{
					(from tmp in _page1._propertyList where tmp.Element("Name").Value == "Location" select tmp).Single().Element("Value").Value = txtOU.GetXml();
				}
				else
				{
					(from tmp in _page1._propertyList where tmp.Element("Name").Value == "Location" select tmp).Single().Element("Value").Value = _detaultOU;
				}

				// The reference field takes its name from the first page and always has the type
				// "ADGroup".
				ReferenceField oRefField = new ReferenceField();
				oRefField.Name = _page1._itemReferenceFieldName;
				oRefField.Type = "ADGroup";

				bool RefFieldExists = false;

				// Every entry with a matching name is replaced, not only the first; the field is
				// added only when no entry matched.
				for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
				{
					if (MainApplicationControl.Process.ReferenceFields[i].Name == oRefField.Name)
					{
						MainApplicationControl.Process.ReferenceFields[i] = oRefField;
						RefFieldExists = true;
					}
				}
				if (!RefFieldExists)
				{
					MainApplicationControl.Process.ReferenceFields.Add(oRefField);
				}

				// These edits must come before the serialization below, because the activity
				// receives the whole event document as a string.
				_page1._xDocEventData.Root.Element("EventPageDetails").Element("ItemReferenceName").Value = oRefField.Name;
				_page1._xDocEventData.Root.Element("EventPageDetails").Element("ItemReferenceType").Value = oRefField.Type;

				activity.WizardEventXml = _page1._xDocEventData.ToString();
			}
			catch (Exception _oException)
			{
				// Messages are suppressed once OnClose has set windowClosed.
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
		}

		/// <summary>
		/// Clearing IsActive makes TryFinish check the stored property values instead of the text
		/// boxes.
		/// </summary>
		public bool BeforeBack()
		{
			IsActive = false;
			return true;
		}

		public bool BeforeNext()
		{
			return true;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainerBase.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public string ContextBrowserHeading
		{
			get { return ""; }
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
			return true;
		}

		/// <summary>
		/// The setter discards its value, so the property always reads false.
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
		/// Reports completion synchronously, because this page does no asynchronous setup before it
		/// is usable.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainerBase.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
			return;
		}

		/// <summary>
		/// While active, TryFinish checks the text boxes directly.
		/// </summary>
		public void OnActivated()
		{
			IsActive = true;
		}

		public void OnClose()
		{
			windowClosed = true;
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
			get { return activityName; }
		}

		public string PageTitle
		{
			get { return ActiveDirectory.Resources.CreateUserPage4WizardHeader; }
		}

		public double RequiredHeight
		{
			get { return 165.0; }
		}

		public double RequiredWidth
		{
			get { return 566.0; }
		}

		public bool RequiresContextBrowser
		{
			get { return true; }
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
			get { return false; }
		}

		public void SetDragPanel(Panel panel)
		{
		}

		/// <summary>
		/// The container is kept so that ResetButtonStates can run after values change.
		/// </summary>
		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizContainer = wizardContainer;
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		/// <summary>
		/// Validates in one of two modes. When the page is active, an empty box is an error. When
		/// it is not active, an error is raised only if both the stored property value and the
		/// service default are empty. If both fields fail on the active page, the message has two
		/// lines separated by a blank line.
		/// </summary>
		public bool TryFinish()
		{
			StringBuilder oValidationBuilder = new StringBuilder();

			if (IsActive && txtDomain.IsEmpty())
			{
				//Add required field information to the validation builder
				oValidationBuilder.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Domain.Replace(":", "")) + Environment.NewLine);
			}
			else if (!IsActive)
			{
				if (String.IsNullOrEmpty((from tmp in _page1._propertyList where tmp.Element("Name").Value == DOMAIN select tmp).Single().Element("Value").Value) && String.IsNullOrEmpty(_defaultDomain))
					oValidationBuilder.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Domain.Replace(":", "")) + Environment.NewLine);
			}

			if (IsActive && txtOU.IsEmpty())
			{
				// Adds a blank line between this message and the domain message when both are
				// present.
				if (oValidationBuilder.Length > 0)
					oValidationBuilder.Append(Environment.NewLine);

				//Add required field information to the validation builder
				oValidationBuilder.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Location.Replace(":", "")) + Environment.NewLine);
			}
			else if (!IsActive)
			{
				if (String.IsNullOrEmpty((from tmp in _page1._propertyList where tmp.Element("Name").Value == "Location" select tmp).Single().Element("Value").Value) && String.IsNullOrEmpty(_detaultOU))
					oValidationBuilder.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage4Location.Replace(":", "")) + Environment.NewLine);
			}

			// Any collected text blocks finishing. The message is shown only while the window is
			// open.
			if (oValidationBuilder.Length > 0)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(oValidationBuilder.ToString(), false);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returning false tells the host not to wait for BeginAsynchronousIsComplete, which does
		/// nothing.
		/// </summary>
		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		/// <summary>
		/// Expects SetPages to have supplied _page1 first, because the service URL is read from its
		/// event XML before any null check.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{
			try
			{
				txtDomain.ExpressionType = "System.String";
				txtDomain.EnableExtendedStringDragDrop();

				txtOU.ExpressionType = "System.String";
				txtOU.EnableExtendedStringDragDrop();

				// The Value of the input property named "SmartObjectServer" becomes the connection
				// string passed to the default-value calls.
				_docInputXML = XDocument.Parse(MainApplicationControl.InputData);

				//Loading the webService url
				_addressURL = _page1._xDocEventData.Root.SelectSingleNode("Event/EventPageDetails/WebServiceURL").Value.ToString();

				//Get the smoConnectionString
				smoConnectionString = (from tmp in _docInputXML.Root.Elements("Property").Elements() where tmp.Name == "Name" && tmp.Value == "SmartObjectServer" select tmp).Single().Parent.Element("Value").Value;

				// The check is case-insensitive and also matches "https". A relative address such
				// as "/Services/AD.asmx" is appended to RootURL.
				if (!_addressURL.ToLower().StartsWith("http"))
				{
					_webSerUrl = MainApplicationControl.RootURL + _addressURL;
				}
				else
				{
					_webSerUrl = _addressURL;
				}

				_address = new EndpointAddress(_webSerUrl);
				// An https endpoint gets Transport security; any other scheme gets None.
				_binding = GetWebServiceBinding(_address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
				_soapClient = new ActiveDirectoryWebServiceSoapClient(_binding, _address);

				// The root-items handler is attached once here, so both the first browse and each
				// refresh complete in getRootItems.
				_soapClient.getRootADItemsCompleted += new EventHandler<getRootADItemsCompletedEventArgs>(getRootItems);

				lblHeader.Text = ActiveDirectory.Resources.CreateUserPage4Header;
				lblDomain.Text = ActiveDirectory.Resources.CreateUserPage4Domain;
				lblLocation.Text = ActiveDirectory.Resources.CreateUserPage4Location;

				txtDomain.EnableSimpleExpressions();
				txtOU.EnableSimpleExpressions();

				// UserControl_Loaded reads this flag to decide whether to hide the loading
				// overlay.
				loaded = true;

				if (_page1 != null && _page1._propertyList != null)
				{
					string smoDomainValueNode = (from tmp in _page1._propertyList where tmp.Element("Name").Value == DOMAIN select tmp).Single().Element("Value").Value;
					string smoLocationValueNode = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Location" select tmp).Single().Element("Value").Value;

					// A default is requested only when nothing is stored. Its completion handler
					// fills the box and saves the value as the fallback used by ApplyToActivity
					// and TryFinish.
					if (String.IsNullOrEmpty(smoDomainValueNode))
					{
						_soapClient.getDefaultDomainCompleted += new EventHandler<getDefaultDomainCompletedEventArgs>(getDefaultDomainCompleted);
						_soapClient.getDefaultDomainAsync(smoConnectionString);
					}

					if (String.IsNullOrEmpty(smoLocationValueNode))
					{
						_soapClient.getDefaultOUCompleted += new EventHandler<getDefaultOUCompletedEventArgs>(getDefaultOUCompleted);
						_soapClient.getDefaultOUAsync(smoConnectionString);
					}

					// A stored value may be an XML expression or plain text; when parsing fails,
					// the raw string is set instead.
					if (!String.IsNullOrEmpty(smoDomainValueNode))
					{
						try
						{
							txtDomain.SetValue(XElement.Parse(smoDomainValueNode));
						}
						catch
						{
							txtDomain.SetValue(smoDomainValueNode);
						}
						if (_wizContainer != null)
						{
							_wizContainer.ResetButtonStates();
						}
					}

					if (!String.IsNullOrEmpty(smoLocationValueNode))
					{
						try
						{
							txtOU.SetValue(XElement.Parse(smoLocationValueNode));
						}
						catch
						{
							txtOU.SetValue(smoLocationValueNode);
						}
						if (_wizContainer != null)
						{
							_wizContainer.ResetButtonStates();
						}
					}
				}
			}
			catch (Exception _oException)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
		}

		/// <summary>
		/// The first page in the list must be a Page1; otherwise the cast throws.
		/// </summary>
		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			_page1 = (Page1)eventWizardPages[0];
		}

		#endregion

		#region General

		private ActiveDirectoryWebServiceSoapClient _soapClient;
		private XDocument _itemXML;
		/// <summary>
		/// Set to true between a refresh request and its completion, so that getRootItems sends the
		/// result to the open browser instead of opening a new popup.
		/// </summary>
		private bool _refreshed = false;
		private EndpointAddress _address;
		private BasicHttpBinding _binding;
		private XDocument _docInputXML;
		private WizardContainer _wizContainer;
		private Page1 _page1;
		private bool _isDisposed;
		public bool loaded;
		private string _itemName = string.Empty;
		private string _webSerUrl = string.Empty;
		private string _addressURL = string.Empty;
		private string _rootDomainXMLString = string.Empty;
		private string _rootOUXMLString = string.Empty;
		/// <summary>
		/// Holds DOMAIN or ORGANIZATIONALUNIT for the current browse, and selects which box and
		/// cached string receive results.
		/// </summary>
		private string _adType = string.Empty;
		private string _childXML = string.Empty;
		public string _selectedItem = string.Empty;
		private string activityName = string.Empty;
		private string smoConnectionString = string.Empty;
		/// <summary>
		/// Service defaults, used when the matching box is left empty.
		/// </summary>
		private string _defaultDomain = string.Empty;
		private string _detaultOU = string.Empty;

		#region ADPicker Events

		/// <summary>
		/// A result that begins with "&lt;Error&gt;" is parsed as an element and its text is shown.
		/// Because || short-circuits, Result is read only when Error is null. On success, the box
		/// and the fallback are both set.
		/// </summary>
		private void getDefaultDomainCompleted(object sender, getDefaultDomainCompletedEventArgs e)
		{
			XElement errorXml = null;
			try
			{
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						errorXml = XElement.Parse(e.Result);
						errorMessage = errorXml.Value;
					}
					if (!windowClosed)
					{
						Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errorMessage, false);
					}
				}
				else
				{
					txtDomain.SetValue(e.Result);
					_defaultDomain = e.Result;
				}
			}
			catch (Exception _oException)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
			finally
			{
				// Whatever the outcome, focus returns to the first page's group name box and the
				// button states are refreshed.
				if (_page1 != null)
					_page1.txtGroupName.SetFocus();

				if (_wizContainer != null)
				{
					_wizContainer.ResetButtonStates();
				}
				if (errorXml != null)
				{
					errorXml = null;
				}
			}
		}

		/// <summary>
		/// Follows the same flow as getDefaultDomainCompleted, but for the location box and
		/// _detaultOU.
		/// </summary>
		private void getDefaultOUCompleted(object sender, getDefaultOUCompletedEventArgs e)
		{
			XElement errorXml = null;
			try
			{
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						errorXml = XElement.Parse(e.Result);
						errorMessage = errorXml.Value;
					}
					if (!windowClosed)
					{
						Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(errorMessage, false);
					}
				}
				else
				{
					txtOU.SetValue(e.Result);
					_detaultOU = e.Result;
				}
			}
			catch (Exception _oException)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
			finally
			{
				if (_page1 != null)
					_page1.txtGroupName.SetFocus();

				if (_wizContainer != null)
				{
					_wizContainer.ResetButtonStates();
				}
				if (errorXml != null)
				{
					errorXml = null;
				}
			}
		}

		#endregion
		#endregion

		#region RootItems
		/// <summary>
		/// Sets loaded first. On success, a first load caches the XML under the current _adType and
		/// opens a popup; a refresh rebuilds the existing browser's tree instead.
		/// </summary>
		private void getRootItems(object sender, getRootADItemsCompletedEventArgs e)
		{
			XElement errorXml = null;
			try
			{
				loaded = true;
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						errorXml = XElement.Parse(e.Result);
						errorMessage = errorXml.Value;
					}

					MainPage.ShowMessage(errorMessage, false);
				}
				else
				{
					if (!_refreshed)
					{
						if (_adType == DOMAIN)
						{
							_rootDomainXMLString = e.Result;
							ShowData(e.Result);
						}
						else
						{
							_rootOUXMLString = e.Result;
							ShowData(e.Result);
						}
					}
					else
					{
						if (dataFieldPopup != null)
							dataFieldPopup.buildTreeView(e.Result);
					}
				}
			}
			catch (Exception _oException)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
			finally
			{
				//Hide the loading symbol
				loader.Visibility = Visibility.Collapsed;
				//Hide the disable rectangle
				disableRectangle.Visibility = Visibility.Collapsed;
				_refreshed = false;
				if (errorXml != null)
					errorXml = null;
			}
		}

		/// <summary>
		/// Caches root OU XML without opening any UI.
		/// </summary>
		private void getRootOUItems(object sender, getRootADItemsCompletedEventArgs e)
		{
			XElement errorXml = null;
			try
			{
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						errorXml = XElement.Parse(e.Result);
						errorMessage = errorXml.Value;
					}

					MainPage.ShowMessage(errorMessage, false);
				}
				else
				{
					_rootOUXMLString = e.Result;
				}
			}
			catch (Exception _oException)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
			finally
			{
				if (errorXml != null)
					errorXml = null;
			}
		}
		#endregion

		#region children
		
		/// <summary>
		/// Fills the open browser's list view with the child items of the node that was selected.
		/// </summary>
		private void getChildrenItems(object sender, getChildrenCompletedEventArgs e)
		{
			XElement errorXml = null;
			try
			{
				loaded = true;
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string errorMessage = string.Empty;
					if (e.Error != null)
					{
						errorMessage = e.Error.Message;
					}
					else
					{
						errorXml = XElement.Parse(e.Result);
						errorMessage = errorXml.Value;
					}

					MainPage.ShowMessage(errorMessage, false);
				}
				else
				{
					dataFieldPopup.buildListView(e.Result);
				}
			}
			catch (Exception _oException)
			{
				if (!windowClosed)
				{
					MainPage.ShowMessage(_oException.Message, false);
				}
			}
			finally
			{
				//Hide the loading symbol
				loader.Visibility = Visibility.Collapsed;
				//Hide the disable rectangle
				disableRectangle.Visibility = Visibility.Collapsed;
				if (errorXml != null)
					errorXml = null;
			}
		}

		#endregion

		public bool IsDisposed { get { return _isDisposed; } }

		public void Dispose()
		{

		}

		#region Private

		/// <summary>
		/// Builds a new browser on each call and wires its selection, pick and refresh events. The
		/// tree is built from the root XML, scoped by the current domain text, and hosted in a
		/// WizardContainer inside a popup.
		/// </summary>
		private void ShowData(String xmlString)
		{
			dataFieldPopup = new ADBrowser();
			dataFieldPopup.SelectionChanged += new EventHandler(BuildChildItems);
			dataFieldPopup.SelectedItem += new EventHandler(dataFieldPopup_SelectedItem);
			dataFieldPopup.RefreshClicked += new EventHandler(RefreshRootItems);
			dataFieldPopup.BuildTreeView(_adType, xmlString, txtDomain.GetText());
			WizardContainer popContainer = new WizardContainer();
			popContainer.AddPage(dataFieldPopup);
			Popup popup = MainPage.ShowPopup(popContainer, null, true);
			Panel panel = MainPage.GetPopupDragPanel(popup);
			popContainer.SetDragPanel(panel);
			// Declared before it is assigned so that the lambda can unsubscribe itself when the
			// popup is torn down.
			EventHandler closedDel = null;
			closedDel = new EventHandler((a, e) =>
			{
				// When finished but the browser reports incomplete, the popup stays open;
				// completion or cancel disposes the browser and container and closes the popup.
				if (popContainer.Finished)
				{
					if (dataFieldPopup.IsComplete(true))
					{
						string btnValue = dataFieldPopup.Name;
						dataFieldPopup.Dispose();
						dataFieldPopup = null;
						popContainer.Dispose();
						popup.IsOpen = false;
						popup.Child = null;
						popContainer.Closed -= closedDel;
						closedDel = null;
						popContainer = null;
						popup = null;
					}
				}
				else
				{
					dataFieldPopup.Dispose();
					dataFieldPopup = null;
					popContainer.Dispose();
					popup.IsOpen = false;
					popup.Child = null;
					popContainer.Closed -= closedDel;
					closedDel = null;
					popContainer = null;
					popup = null;
				}
			});
			popContainer.Closed += closedDel;
		}
		/// <summary>
		/// The sender's string form is an XML document; its Description element goes into the box
		/// that _adType selects.
		/// </summary>
		void dataFieldPopup_SelectedItem(object sender, EventArgs e)
		{
			_itemXML = XDocument.Parse(sender.ToString());
			if (_adType == DOMAIN)
			{
				txtDomain.SetValue(_itemXML.Root.Element("Description").Value);
			}
			else
			{
				txtOU.SetValue(_itemXML.Root.Element("Description").Value);
			}
		}

		#endregion

		#region refresh

		/// <summary>
		/// Refreshes reuse the root call. _refreshed steers the result to the existing browser, and
		/// the mode comes from the sender's string.
		/// </summary>
		private void RefreshRootItems(object sender, EventArgs e)
		{
			_refreshed = true;

			if (sender.ToString() == ORGANIZATIONALUNIT)
				_soapClient.getRootADItemsAsync(ADBrowserMode.OrganizationalUnit, txtDomain.GetText());
			else
				_soapClient.getRootADItemsAsync(ADBrowserMode.Domain, txtDomain.GetText());
		}

		#endregion

		#region BuildChild
		/// <summary>
		/// The sender's string identifies the node whose children are requested.
		/// </summary>
		private void BuildChildItems(object sender, EventArgs e)
		{
			_soapClient.getChildrenCompleted += new EventHandler<getChildrenCompletedEventArgs>(getChildrenItems);
			_soapClient.getChildrenAsync(sender.ToString());
		}

		#endregion

		#region Drag&Drop

		private ADBrowser dataFieldPopup;
		/// <summary>
		/// IsActive is set by OnActivated and cleared by BeforeBack; windowClosed is set by OnClose
		/// and suppresses messages.
		/// </summary>
		Boolean IsActive = false;
		Boolean windowClosed = false;

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Drops are accepted only while no service call is pending (overlay hidden). The hit test
		/// uses the pointer position relative to each box: X must be strictly inside, and the Y
		/// upper edge counts as inside.
		/// </summary>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop dropTarget = null;

			if (disableRectangle.Visibility == Visibility.Collapsed)
			{
				Point domainPosition = e.GetPosition(txtDomain);
				Point OUPosition = e.GetPosition(txtOU);

				if (domainPosition.X > 0 && domainPosition.X < txtDomain.ActualWidth && domainPosition.Y > 0 && domainPosition.Y <= txtDomain.ActualHeight)
					dropTarget = txtDomain.OnDragOver(dragData, e);
				else if (OUPosition.X > 0 && OUPosition.X < txtOU.ActualWidth && OUPosition.Y > 0 && OUPosition.Y <= txtOU.ActualHeight)
					dropTarget = txtOU.OnDragOver(dragData, e);
			}

			return dropTarget;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Buffer and message limits are set to int.MaxValue, with close, open, receive and send
		/// timeouts of 59, 53, 30 and 21 minutes. Setting the local to null in finally does not
		/// affect the caller, because the return value was already evaluated.
		/// </summary>
		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding binding = null;
			try
			{
				binding = new BasicHttpBinding(securityMode);
				binding.MaxBufferSize = int.MaxValue;
				binding.MaxReceivedMessageSize = 2147483647;
				binding.CloseTimeout = new TimeSpan(0, 59, 00);
				binding.OpenTimeout = new TimeSpan(0, 53, 00);
				binding.ReceiveTimeout = new TimeSpan(0, 30, 00);
				binding.SendTimeout = new TimeSpan(0, 21, 00);
				binding.Security.Mode = securityMode;

				return binding;
			}
			finally
			{
				if (binding != null)
				{
					binding = null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Hides the overlay only when Initialize has already finished; otherwise it stays up until
		/// a completion handler hides it.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (loaded)
			{
				loader.StopAnimation();
				disableRectangle.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Shows the loader and overlay, which stay until getRootItems hides them in finally.
		/// _adType is set before the call so the completion knows which string to cache.
		/// </summary>
		private void OpenDomain_Click(object sender, RoutedEventArgs e)
		{
			loaded = false;
			if (!loaded)
			{
				loader.StartAnimation();
			}
			disableRectangle.Visibility = Visibility.Visible;
			_adType = DOMAIN;
			CallADWebService(DOMAIN);
		}

		private void OpenOU_Click(object sender, RoutedEventArgs e)
		{
			loaded = false;
			if (!loaded)
			{
				loader.StartAnimation();
			}
			disableRectangle.Visibility = Visibility.Visible;
			_adType = ORGANIZATIONALUNIT;
			CallADWebService(ORGANIZATIONALUNIT);
		}

		/// <summary>
		/// The current domain text is passed for both modes and scopes the root query.
		/// </summary>
		private void CallADWebService(string ADType)
		{
			if (ADType == ORGANIZATIONALUNIT)
				_soapClient.getRootADItemsAsync(ADBrowserMode.OrganizationalUnit, txtDomain.GetText());
			else
				_soapClient.getRootADItemsAsync(ADBrowserMode.Domain, txtDomain.GetText());
		}
	}

}
