/*
 * This wizard page collects where converted documents are saved: an output SharePoint site,
 * library and folder picked in SharePointBrowser, a target document type in cboType, and an
 * optional reference name typed in txtDocRefName. Initialize fills the controls from the
 * activity's WizardEventXml and the application's InputData, then builds a SOAP client and asks
 * asynchronously for the conversion types, which populateConversionTypes loads into cboType and
 * _docTypesCollection. BeforeNext and TryFinish check the choices. ApplyToActivity then writes
 * them, along with the source choices held on the Page1 passed to SetPages, back into the event
 * XML.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Text;
using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;


namespace SourceCode.WebDesigner.Designer.Events.WDE.ConvertMultipleDocuments
{
	public partial class Page2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		/// <summary>
		/// Compared with Page1's selectedConvertDocFrom in ApplyToActivity and written as the
		/// SourceLocationType value.
		/// </summary>
		private const string REFERENCEDDOCUMENT = "ItemReference";
		private const string SHAREPOINTDOCUMENTLIBRARY = "SharePointDocumentLibrary";
		/// <summary>
		/// String forms stored in the event XML's AddToReferenceField value; Initialize compares
		/// the stored value against TRUE.
		/// </summary>
		private const string TRUE = "true";
		private const string FALSE = "false";
		private XElement _elRoot;
		private XElement _elScope;
		private XElement _elFieldName;
		private WizardContainer _wizardContainer;
		/// <summary>
		/// Set by OnClose; once true, exceptions caught in ApplyToActivity, Initialize,
		/// populateConversionTypes and OnTwistyStateChanged are dropped without showing a message.
		/// </summary>
		private bool windowClosed = false;
		List<EventedList<Line>> _dropCheckedLines;
		General general;
		string currentSiteListId = string.Empty;
		/// <summary>
		/// Returned as PageHeading; Initialize sets it from activity.DisplayName.
		/// </summary>
		public string activityName = string.Empty;
		/// <summary>
		/// Read in Initialize from the SaveAsDocumentExtension property; when non-empty,
		/// populateConversionTypes uses it to preselect cboType.
		/// </summary>
		public string saveAsDocumentExtesion = string.Empty;
		/// <summary>
		/// Stored ReferenceFieldName with "WD_" removed; while non-empty,
		/// SharePointBrowser_ValueChanged and OnTwistyStateChanged do not propose a name.
		/// </summary>
		public string referenceFieldName = string.Empty;
		public string referenceField = string.Empty;
		/// <summary>
		/// InputData's ListName with braces removed, set only when ContextType is "document";
		/// otherwise it stays empty.
		/// </summary>
		public string currentDocName = string.Empty;
		string friendlyContetnFieldName = string.Empty;
		string Folder = string.Empty;
		String DocumentLibraryName = string.Empty;
		string activityId = string.Empty;
		string tempcurrentDocName = string.Empty;
		string tempRefName = string.Empty;
		/// <summary>
		/// TryFinish rejects a trimmed reference name that contains any of these characters.
		/// </summary>
		readonly Char[] InvalidChars = new char[] { '~', '(', ')', '!', '"', '#', '%', '&', '*', ':', '<', '>', '?', '/', '\\', '{', '|', '}' };
		public string currentListName = string.Empty;
		public string selectedSitePage2 = string.Empty; 
		string currentDocumentName = string.Empty;
		Process processLocal;
		BasicHttpBinding _binding;
		EndpointAddress _address;
		SilverlightServiceSoapClient _soapClient;
		string smoConnectionString = string.Empty;
		/// <summary>
		/// False until OnActivated runs; IsComplete returns it as is.
		/// </summary>
		bool _isComplete;
		/// <summary>
		/// True from OnActivated until BeforeBack; TryFinish uses it to decide whether each message
		/// also gets the OutputLocationError text, which it adds when this page is not the active
		/// one.
		/// </summary>
		bool IsActive = false;
		/// <summary>
		/// Set by SetPages from the first wizard page; ApplyToActivity reads the source site,
		/// library, folder and reference choices from it.
		/// </summary>
		public Page1 _page1;
		/// <summary>
		/// One entry per conversion type from the service, pairing the Extension stored as cboType
		/// item data with the Name written to SaveDocumentType.
		/// </summary>
		private List<NameExtension> _docTypesCollection;
		XDocument docSitesXML;
		
		/// <summary>
		/// Set to true on every SharePointBrowser ValueChanged; nothing in this class resets it.
		/// </summary>
		public bool ListSelectionChanged = false;
		public bool isBack = false;

		public Page2()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Return false if no polling required
		/// </summary>
		public bool WaitForAsynchronousIsComplete()
		{
			// No polling, so BeginAsynchronousIsComplete below is left empty.
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{

		}

		/// <summary>
		/// Return the help id for this wizard page or -1 if any help button is to be disabled.
		/// </summary>
		public int HelpId
		{
			get
			{
				return -1;
			}
		}

		/// <summary>
		/// 
		/// Return true to allow the designer to display the data field context
		/// browser, false otherwise.
		/// 
		/// </summary>
		public bool ShowDataFieldsInContextBrowser
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 
		/// Return true to allow the designer to display the reference field
		/// context browser, false otherwise.
		/// 
		/// </summary>
		public bool ShowReferenceFieldsInContextBrowser
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 
		/// Return true to enable the minimize/maximize button on the designer page
		/// 
		/// </summary>
		public bool IsMinMaxButtonEnabled
		{
			get
			{
				return false;
			}
			set
			{
				// Assigning to value has no effect outside the setter, so the property keeps
				// reading false whatever is set.
				value = false;
				return;
			}
		}

		/// <summary>
		/// 
		/// Called when the page is about to be maximized
		/// 
		/// </summary>
		/// <param name="newSize">New size of current active page</param>
		public void OnPageSizeMaximized(Size newSize)
		{
		}

		/// <summary>
		/// 
		/// Called when the page is about to be restored
		/// 
		/// </summary>
		public void OnPageSizeRestored()
		{
		}

		public bool IsComplete(bool showMessages)
		{
			return _isComplete;
		}

		/// <summary>
		/// Edits a parsed copy of activity.WizardEventXml and assigns it back only as the last
		/// step. If any step throws, for example a Property missing or repeated so Single fails, or
		/// no conversion types loaded yet, the activity keeps its old XML and the message is shown
		/// unless the window is closed.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			activity.WizardEventXml = activity.WizardEventXml;
			XDocument xd = null;
			XElement xel = null;
			XElement xel1 = null;
			XElement xel2 = null;
			XElement xel3 = null;
			XDocument xd1 = null;
			XElement xelSite = null;
			XElement xelLib = null;
			XElement xelDoc = null;
			XElement xelConv = null;
			XElement xelOutputSite = null;
			XElement xelOutputLib = null;
			XElement xelOutputDoc = null;
			XElement xelOutputConv = null;
			XElement xelSourceLocationType = null;
			XElement xelSourceReference = null;
			XElement xelAddToRef = null;
			XElement xelRefName = null;
			XDocument doc = null;
			try
			{
				xd = XDocument.Parse(activity.WizardEventXml);
				// Every Property under EventItemProperties; each lookup below uses Single, so each
				// named Property must appear exactly once.
				IEnumerable<XElement> propElements =
						from _prop in xd.Root.Element("EventItemProperties").Elements()
						select _prop;

				xelSite = propElements.Single(tmp => tmp.Element("Name").Value == "SourceSharePointUrl").Element("Value");
				xelLib = propElements.Single(tmp => tmp.Element("Name").Value == "SourceLibraryName").Element("Value");
				xelDoc = propElements.Single(tmp => tmp.Element("Name").Value == "SourceFolderName").Element("Value");
				xelConv = propElements.Single(tmp => tmp.Element("Name").Value == "SaveDocumentType").Element("Value");

				xelOutputSite = propElements.Single(tmp => tmp.Element("Name").Value == "OutputSharePointUrl").Element("Value");
				xelOutputLib = propElements.Single(tmp => tmp.Element("Name").Value == "OutputLibraryName").Element("Value");
				xelOutputDoc = propElements.Single(tmp => tmp.Element("Name").Value == "OutputFolder").Element("Value");
				xelSourceLocationType = propElements.Single(tmp => tmp.Element("Name").Value == "SourceLocationType").Element("Value");
				// May be null here, because the FieldName child is added or removed below
				// depending on the source type.
				xelSourceReference = propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName");
				xelAddToRef = propElements.Single(tmp => tmp.Element("Name").Value == "AddToReferenceField").Element("Value");
				xelRefName = propElements.Single(tmp => tmp.Element("Name").Value == "ReferenceFieldName").Element("Value");
				xelSite.Value = _page1.SharePointBrowser.SharePointUrlXML;

				// A referenced-document source adds FieldName if absent and fills it from Page1's
				// RefDocCbo. A library source stores library and folder and removes any FieldName.
				// Any other value fills FieldName like the referenced case but leaves
				// SourceLocationType unchanged.
				switch (_page1.selectedConvertDocFrom)
				{
					case REFERENCEDDOCUMENT:
						if (propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName") == null) //switching from sharepoint to Ref
						{
							propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Add(new XElement("FieldName"));
						}
						xelSourceLocationType.Value = REFERENCEDDOCUMENT;
						xelSourceReference = propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName");
						xelSourceReference.Value = _page1.RefDocCbo.SelectedItemData.ToString();
						break;
					case SHAREPOINTDOCUMENTLIBRARY:
						xelSourceLocationType.Value = SHAREPOINTDOCUMENTLIBRARY;
						xelLib.Value = _page1.SharePointBrowser.LibraryXML;
						xelDoc.Value = _page1.SharePointBrowser.Folder;
						if (propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName") == null)
						{
							break;
						}
						else
						{
							propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName").Remove();
						}
						break;
					default:
						if (propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName") == null) //switching from sharepoint to Ref
						{
							propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Add(new XElement("FieldName"));
						}
						xelSourceReference = propElements.Single(tmp => tmp.Element("Name").Value == "SourceItemReferenceField").Element("FieldName");
						xelSourceReference.Value = _page1.RefDocCbo.SelectedItemData.ToString();
						break;
				}

				// The typed text read from the Expression/Text node of txtDocRefName's XML, with
				// "WD_" in front; typing "Invoice" gives "WD_Invoice".
				string oldName = "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtDocRefName.GetXml()), "Expression/Text").Value;
				// When a name was stored before and differs from the new one,
				// renameDocumentContentFieldInProcess is called with the activity's lines, the
				// stored name and the new name.
				if (xelRefName.Value != string.Empty && oldName != xelRefName.Value)
				{
					new Functions().renameDocumentContentFieldInProcess(activity.Lines, xelRefName.Value, "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtDocRefName.GetXml()), "Expression/Text").Value, activity.Name);
				}
				// With a name typed, AddToReferenceField becomes "true" and both
				// ReferenceFieldName and the first Event/EventFields/Field/Name take the prefixed
				// name; with none typed, those values stay as they were.
				if (!txtDocRefName.IsEmpty())
				{
					xelAddToRef.Value = TRUE;
					xelRefName.Value = oldName;
					MainApplication.SelectSingleNode(xd.Root, "/Event/EventFields/Field/Name").Value = oldName;
				}
				Folder = SharePointBrowser.Folder;
				DocumentLibraryName = SharePointBrowser.LibraryXML;
				// Maps the selected extension back to its conversion type Name; Single throws if
				// no entry or several entries share that extension.
				xelConv.Value = _docTypesCollection.Single(x => x.Extension == cboType.SelectedItemData.ToString()).Name;
				propElements.Single(tmp => tmp.Element("Name").Value == "SaveAsDocumentExtension").Element("Value").Value = cboType.SelectedItemData.ToString();
				// The output site uses SharePointBrowser.SharePointUrl, while the source site
				// above comes from Page1's SharePointUrlXML.
				xelOutputSite.Value = SharePointBrowser.SharePointUrl;
				xelOutputLib.Value = DocumentLibraryName;
				xelOutputDoc.Value = Folder;
				// The only place the activity's XML changes; nothing above modifies the activity
				// directly apart from the rename call.
				activity.WizardEventXml = xd.ToString();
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
				// Clears local references only; the activity and its XML are not affected.
				if (xelOutputDoc != null)
				{
					xelOutputDoc = null;
				}
				if (xelOutputLib != null)
				{
					xelOutputLib = null;
				}
				if (xd != null)
				{
					xd = null;
				}
				if (xel != null)
				{
					xel = null;
				}
				if (xelDoc != null)
				{
					xelDoc = null;
				}
				if (xelSite != null)
				{
					xelSite = null;
				}
				if (xel1 != null)
				{
					xel1 = null;
				}
				if (xel2 != null)
				{
					xel2 = null;
				}
				if (xelOutputConv != null)
				{
					xelOutputConv = null;
				}
				if (xelSourceLocationType != null)
				{
					xelSourceLocationType = null;
				}
				if (xelSourceReference != null)
				{
					xelSourceReference = null;
				}
				if (xelAddToRef != null)
				{
					xelAddToRef = null;
				}
				if (xelRefName != null)
				{
					xelRefName = null;
				}
				if (xel3 != null)
				{
					xel3 = null;
				}
				if (xd1 != null)
				{
					xd1 = null;
				}
				if (doc != null)
				{
					doc = null;
				}
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		/// <summary>
		/// 
		/// Called when the page has become the active page in a wizard
		/// 
		/// </summary>
		public void OnActivated()
		{
			// Marks the page complete before asking the container to recheck its buttons, so
			// IsComplete already returns true during that check.
			_isComplete = true;
			IsActive = true;
			try
			{
				_wizardContainer.CheckButtons();
			}
			catch (Exception ex)
			{
				{
					if (!windowClosed)
					{
						MainPage.ShowMessage(ex.Message, false);
					}
				}
			}
		}

		/// <summary>
		/// 
		/// Called when the page is no longer the active page in a wizard
		/// 
		/// </summary>
		public void OnDeactivated()
		{
		}

		/// <summary>
		/// 
		/// Return the title of this page, this will be displayed in the wizard host
		/// 
		/// </summary>
		public string PageTitle
		{
			get
			{
				return WDE.Resources.WizardHeadingOutputLocation;
			}
		}

		/// <summary>
		/// 
		/// Return the heading of this page, this will be displayed in the wizard host
		/// 
		/// </summary>
		public string PageHeading
		{
			get
			{
				return activityName;
			}
		}

		/// <summary>
		/// 
		/// Return the height required for this page, the wizard host may make adjustments
		/// to the size, but will always try and give you the space you request
		/// 
		/// </summary>
		public double RequiredHeight
		{
			get
			{
				return 383d;
			}
		}

		/// <summary>
		/// 
		/// Return the width required for this page, the wizard host may make adjustments
		/// to the size, but will always try and give you the space you request
		/// 
		/// </summary>
		public double RequiredWidth
		{
			get
			{
				return 558d;
			}
		}

		/// <summary>
		/// 
		/// Return true to allow the host wizard container to display the context
		/// browser, false otherwise
		/// 
		/// </summary>
		public bool RequiresContextBrowser
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 
		/// Return true to allow the host wizard container to display the page icon
		/// 
		/// </summary>
		public bool RequiresIcon
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 
		/// Return true to allow the host wizard container to display the user
		/// search controls, false otherwise
		/// 
		/// </summary>
		public bool RequiresUsersSearch
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 
		/// Return true to do not allow host wizard container to navigate on Next button, false otherwise
		/// 
		/// </summary>
		public bool BeforeNext()
		{
			// Collects a message for a missing site and for a missing library, appended with no
			// separator, and shows them together. Returns false when either is missing and true
			// otherwise.
			StringBuilder sbErrorMessage = new StringBuilder();
			if (string.IsNullOrEmpty(SharePointBrowser.SharePointUrl))
				sbErrorMessage.Append(WDE.Resources.SelectSharePointSite);
			if (string.IsNullOrEmpty(SharePointBrowser.Library))
				sbErrorMessage.Append(WDE.Resources.SelectSharePointLibrary);
			if (sbErrorMessage.Length > 0)
			{
				MainPage.ShowMessage(sbErrorMessage.ToString(), false);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 
		/// To Clear IsActive state to false.
		/// 
		/// </summary>
		public bool BeforeBack()
		{
			// Clearing IsActive makes later TryFinish messages carry the OutputLocationError text.
			IsActive = false;
			return true;
		}

		/// <summary>
		/// 
		/// Return true to force host wizard container to enable next button, false otherwise
		/// 
		/// </summary>
		public bool ForceAllowNextButton()
		{
			return false;
		}

		/// <summary>
		/// 
		/// Return true to force host wizard container to enable back button, false otherwise
		/// 
		/// </summary>
		public bool ForceAllowBackButton()
		{
			return false;
		}

		public bool TryFinish()
		{
			// Every failed check appends its own line, so the user sees all problems in one
			// message before false is returned.
			StringBuilder sbErrorMessage = new StringBuilder();
			try
			{
				if (string.IsNullOrEmpty(SharePointBrowser.SharePointUrl))
				{
					if (IsActive)
					{
						sbErrorMessage.AppendLine(WDE.Resources.SelectSharePointSite.ToString());
					}
					else
					{
						sbErrorMessage.AppendLine(WDE.Resources.SelectSharePointSite + WDE.Resources.OutputLocationError);
					}
				}
				// A trimmed name such as "Q1: Report" contains ':' and is rejected, with {0} in
				// the message replaced by the text.
				string tem = txtDocRefName.GetText(true).Trim();
				if (tem.IndexOfAny(InvalidChars) > -1)
				{
					sbErrorMessage.AppendLine(WDE.Resources.DocumentContentTypeInvalidChar.ToString().Replace("{0}", tem));
				}
				if (string.IsNullOrEmpty(SharePointBrowser.Library))
				{
					if (IsActive)
					{
						sbErrorMessage.AppendLine(WDE.Resources.SelectSharePointLibrary.ToString());
					}
					else
					{
						sbErrorMessage.AppendLine(WDE.Resources.SelectSharePointLibrary + WDE.Resources.OutputLocationError);
					}
				}
				if (cboType.SelectedItemData == null)
				{
					if (IsActive)
					{
						sbErrorMessage.AppendLine(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.SaveAs.ToString()));
					}
					else
					{
						sbErrorMessage.AppendLine(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.SaveAs.ToString()) + WDE.Resources.OutputLocationError);
					}
				}
				if (txtDocRefName.IsEmpty())
				{
					if (IsActive)
					{
						sbErrorMessage.AppendLine(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.DocumentReferenceName.ToString()));
					}
					else
					{
						sbErrorMessage.AppendLine(WDE.Resources.MessageRequiredField.Replace("{0}", WDE.Resources.DocumentReferenceName.ToString()) + WDE.Resources.OutputLocationError);
					}
				}
				if (!txtDocRefName.IsEmpty())
				{

					// The prefixed name must not already be a process field for this activity, and
					// the raw text must not equal the ListItem resource formatted with
					// currentListName.
					if (Functions.checkProcessFieldNameExists("WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtDocRefName.GetXml()), "Expression/Text").Value, activityId)
						|| MainApplication.SelectSingleNode(XElement.Parse(txtDocRefName.GetXml()), "Expression/Text").Value == WDE.Resources.ListItem.Replace("{0}", currentListName))
					{
						if (IsActive)
						{
							sbErrorMessage.AppendLine(WDE.Resources.ContentFieldExists.ToString());
						}
						else
						{
							sbErrorMessage.AppendLine(WDE.Resources.ContentFieldExists + WDE.Resources.OutputLocationError);
						}
					}
				}
				if (sbErrorMessage.Length > 0)
				{
					MainPage.ShowMessage(sbErrorMessage.ToString(), false);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				// Unlike the other handlers, this one shows the message even after OnClose, and
				// the wizard gets false.
				MainPage.ShowMessage(ex.Message, false);
				return false;
			}
		}

		/// <summary>
		/// 
		/// Holds the location of this wizard page
		/// 
		/// </summary>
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
		/// 
		/// Called when the wizard container is closing, allowing you to carry out
		/// any clean up etc.
		/// 
		/// </summary>
		public void OnClose()
		{
			windowClosed = true;
		}

		/// <summary>
		/// 
		/// Return true to allow the designer to display the context browser, false otherwise.
		/// 
		/// </summary>
		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 
		/// To switch the type of context browser to the desired type.
		/// 
		/// </summary>
		public string ContextBrowserType
		{
			get
			{
				return "Wizards";
			}
		}

		/// <summary>
		/// 
		/// To set the heading of the context browser.
		/// 
		/// </summary>
		public string ContextBrowserHeading
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// 
		/// Tells the plugin which panel on the Page they may use to position the
		/// cursor adorner.  This is used so that the context browser cursor follows the
		/// Mouse.
		/// 
		/// </summary>
		public void SetDragPanel(Panel panel)
		{
		}

		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// The page needs no asynchronous setup before the host may proceed, so the callback
			// runs at once.
			onInitializationCompleted(this);
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			// The cast throws InvalidCastException if the first page is not a Page1.
			_page1 = (Page1)eventWizardPages[0];
		}

		internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
		{
			BasicHttpBinding binding = new BasicHttpBinding(securityMode);
			try
			{
				// Both message size limits are int.MaxValue; the timeouts are 59, 53, 30 and 21
				// minutes for close, open, receive and send.
				binding.MaxBufferSize = int.MaxValue;
				binding.MaxReceivedMessageSize = 2147483647;
				binding.CloseTimeout = new TimeSpan(0, 59, 0);
				binding.OpenTimeout = new TimeSpan(0, 53, 0);
				binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
				binding.SendTimeout = new TimeSpan(0, 21, 0);
				binding.Security.Mode = securityMode;
				return binding;
			}
			finally
			{
				// Nulling the local does not affect the return value, which was already evaluated,
				// so callers still get the configured binding.
				if (binding != null)
				{
					binding = null;
				}
			}
		}

		/// <summary>
		/// 
		/// Called to initialize the page, will be called BEFORE OnActivated(), use this to populate your controls etc
		/// 
		/// </summary>
		/// <param name="process">The process in which this activity lives</param>
		/// <param name="activity">The activity we are editing</param>
		public void Initialize(Process process, Activity activity)
		{
			XDocument xdTemp = null;
			XDocument xd = null;
			StringBuilder docincekeroo = null;
			try
			{
				processLocal = process;
				txtDocRefName.TypeOnly();
				xdTemp = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
				xd = XDocument.Parse(activity.WizardEventXml);
				SharePointBrowser.Heading = WDE.Resources.ConvertMultipleDocumentsPage1HelperText;
				SharePointBrowser.HelperText = WDE.Resources.DocumentsHeading;
				SharePointBrowser.SharePointSiteHeading = WDE.Resources.SharePointSiteUrl;
				SharePointBrowser.SharePointBrowserType = SourceCode.WebDesigner.DesignerPlugin.General.Controls.SharePointBrowser.BrowserType.OutputLocation;
				// Restores the previously saved output library, site and folder from the event XML
				// so the browser opens on them.
				SharePointBrowser.SavedLibrary = MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputLibraryName']/Value").Value.ToString();
				SharePointBrowser.SavedSharePointSiteURL = MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputSharePointUrl']/Value").Value.ToString();
				SharePointBrowser.SavedFolder = MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='OutputFolder']/Value").Value.ToString();
				SharePointBrowser.ExcludeDocSets = false;
				lblSaveAs.Text = WDE.Resources.SaveAs;
				lblDocRefName.Text = WDE.Resources.DocumentReferenceName;

				// The label, required marker and text box show and hide with the twisty; it starts
				// collapsed and is expanded below only when a stored name exists.
				DocRefTwisty.AssociatedControls.Add(lblDocRefName);
				DocRefTwisty.AssociatedControls.Add(reqFieldDocRef);
				DocRefTwisty.AssociatedControls.Add(txtDocRefName);
				DocRefTwisty.Collapse();

				// Attached after the initial Collapse call.
				DocRefTwisty.OnTwistyStateChanged += OnTwistyStateChanged;
				string baseURL = MainApplication.SelectSingleNode(xd.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();

				saveAsDocumentExtesion = MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='SaveAsDocumentExtension']/Value").Value.ToString();
				referenceFieldName = MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='ReferenceFieldName']/Value").Value.ToString();
				referenceField = MainApplication.SelectSingleNode(xd.Root, "/Event/EventItemProperties/Property[Name='AddToReferenceField']/Value").Value.ToString();

				// Reads the InputData Property whose Name is ContextType; Single throws if it is
				// absent or repeated, which ends Initialize in the catch block before the service
				// call is made.
				string contextType = ((XElement)(xdTemp.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Single()).Parent).Element("Value").Value;
				//checking whether current context is document/list. for any other, no need to set current document content field
				if (string.Equals("document", contextType, StringComparison.OrdinalIgnoreCase))
				{
					// A value such as "{Invoices}" becomes "Invoices".
					currentDocName = ((XElement)(xdTemp.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Single()).Parent).Element("Value").Value.Replace("{", "").Replace("}", "");
				}

				activityId = activity.Name;
				// A stored "WD_Invoice" becomes "Invoice" and the twisty opens with it filled in;
				// Replace removes every "WD_" in the name, not just a leading one.
				if (referenceField == TRUE && !string.IsNullOrEmpty(referenceFieldName))
				{
					referenceFieldName = referenceFieldName.Replace("WD_", "");
					DocRefTwisty.Expand();
					txtDocRefName.SetValue(referenceFieldName);
				}
				docincekeroo = new StringBuilder();
				docincekeroo.Append(currentDocName);
				docincekeroo.Append(" ");
				docincekeroo.Append(WDE.Resources.Document);
				string tempReferenceField = WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName);
				general = new General();
				// AddToReferenceField is "true" but no name was stored, so a default is proposed
				// from SelectCurrentDocumentContentField formatted with currentDocName; if "WD_"
				// plus that text is already a process field, getIncremtalString supplies the value
				// instead.
				if (referenceField == TRUE && string.IsNullOrEmpty(referenceFieldName))
				{
					if (Functions.checkProcessFieldNameExists("WD_" + tempReferenceField, activityId))
					{
						txtDocRefName.SetValue(general.getIncremtalString(activityId, currentDocName));
					}
					else
					{
						if (docincekeroo.ToString() == currentDocName)
						{
							txtDocRefName.SetValue(general.getIncremtalString(activityId, currentDocName));
						}
						else
						{
							txtDocRefName.SetValue(tempReferenceField);
						}
					}
				}
				else if (referenceField == TRUE && !string.IsNullOrEmpty(referenceFieldName))
				{
					txtDocRefName.SetValue(referenceFieldName);
				}

				activityName = activity.DisplayName;
				// EventPageDetails/SharePointUrl, when present and non-empty, becomes the
				// browser's default site.
				XElement el = xd.Element("Event").Element("EventPageDetails").Element("SharePointUrl");
				if (el != null && !string.IsNullOrEmpty(el.Value))
				{
					SharePointBrowser.DefaultSharePointUrl = el.Value;
				}

				// A relative address such as "/Services/x.asmx" is appended to RootURL; the
				// lowercase check also lets "https" addresses through unchanged.
				if (!(baseURL.ToLower().StartsWith("http")))
				{
					SharePointBrowser.WebServiceAddressUrl = MainApplication.MainApplicationControl.RootURL + baseURL;
				}
				else
				{
					SharePointBrowser.WebServiceAddressUrl = baseURL;
				}
				_address = new EndpointAddress(SharePointBrowser.WebServiceAddressUrl);
				// HTTPS addresses get Transport security, all others None.
				_binding = GetWebServiceBinding(_address.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);

				SharePointBrowser.Initialize();
				SilverlightServiceSoapClient client = new SilverlightServiceSoapClient(_binding, _address);
				// Read from the SmartObjectServer property only while still empty;
				// CustomHeaderBehavior then carries it on this client's requests.
				if (string.IsNullOrEmpty(smoConnectionString))
				{
					smoConnectionString = ((XElement)(xdTemp.Root.Elements("Property").Elements().Where(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Single()).Parent).Element("Value").Value;
				}
				client.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
				// The handler is attached before the call, and the reply arrives later in
				// populateConversionTypes.
				client.getDocumentConversionTypesCompleted += new EventHandler<getDocumentConversionTypesCompletedEventArgs>(populateConversionTypes);
				client.getDocumentConversionTypesAsync();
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
				if (xd != null)
				{
					xd = null;
				}
				if (xdTemp != null)
				{
					xdTemp = null;
				}
				if (docincekeroo != null)
				{
					docincekeroo = null;
				}
			}
		}

		/// <summary>
		/// A transport error or a result starting with "&lt;Error&gt;" is shown as a message (the
		/// error element's text in the second case). Otherwise each child of the reply's root
		/// supplies Name, Extension and DisplayName: DisplayName is what cboType shows and
		/// Extension is its item data.
		/// </summary>
		private void populateConversionTypes(object sender, getDocumentConversionTypesCompletedEventArgs e)
		{
			XElement xel4 = null;
			try
			{
				if (e.Error != null || e.Result.StartsWith("<Error>"))
				{
					string strMessage = string.Empty;
					if (e.Error != null)
					{
						strMessage = e.Error.Message;
					}
					else
					{
						xel4 = XElement.Parse(e.Result);
						strMessage = xel4.Value;
					}
					MainPage.ShowMessage(strMessage, false);
				}
				else
				{
					XDocument lstDoc = XDocument.Parse(e.Result);
					// A new list is created on each successful reply, replacing any earlier one.
					_docTypesCollection = new List<NameExtension>();
					foreach (XElement item in lstDoc.Root.Elements())
					{
						NameExtension nMap = new NameExtension();
						nMap.Name = item.Element("Name").Value;
						nMap.Extension = item.Element("Extension").Value;
						_docTypesCollection.Add(nMap);
						cboType.AddItem(item.Element("DisplayName").Value, nMap.Extension);
					}
					// Preselects the extension saved in the event XML, otherwise the first item.
					if (!string.IsNullOrEmpty(saveAsDocumentExtesion))
					{
						cboType.SelectedItemData = saveAsDocumentExtesion;
						cboType.Select();
					}
					else
					{
						cboType.SelectFirst();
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
				if (xel4 != null)
				{
					xel4 = null;
				}
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// While _isLoadingRight is false, loading hides the disabling overlay and stops the
			// loader animation.
			if (!_isLoadingRight)
			{
				disableRectangle.Visibility = Visibility.Collapsed;
				loaderLists.StopAnimation();
			}
		}

		/// <summary>
		/// isExpanded is not used. A name is proposed only when the text box is empty, general
		/// exists (set by Initialize or SharePointBrowser_ValueChanged) and no reference name was
		/// stored; the proposal runs "WD_" plus the formatted SelectCurrentDocumentContentField
		/// through Functions.IncrementName or uses tempRefName.
		/// </summary>
		private void OnTwistyStateChanged(bool isExpanded)
		{
			try
			{
				if (txtDocRefName.IsEmpty() && general != null && string.IsNullOrEmpty(referenceFieldName))
				{
					String Refincrpk;
					if (Functions.checkProcessFieldNameExists("WD_" + tempRefName, activityId))
					{
						Refincrpk = Functions.IncrementName("WD_" + WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), "WD_" + WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), activityId);
						txtDocRefName.SetValue(Refincrpk);
					}
					else
					{
						if (tempcurrentDocName == tempRefName)
						{
							Refincrpk = Functions.IncrementName("WD_" + WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), "WD_" + WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", currentDocName), activityId);
							txtDocRefName.SetValue(Refincrpk);
						}
						else
						{
							txtDocRefName.SetValue(tempRefName);
						}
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
		}

		private bool _isDisposed = false;

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		~Page2()
		{
			// Dispose(bool) ignores its argument, so the finalizer path does the same work as an
			// explicit Dispose.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The _isDisposed flag turns repeated calls into no-ops, so SharePointBrowser is
			// disposed at most once.
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;
			if (loaderLists != null)
			{
				loaderLists = null;
			}
			if (SharePointBrowser != null)
			{
				// SharePointBrowser is disposed and then nulled, so any member using it after
				// disposal throws NullReferenceException.
				SharePointBrowser.Dispose();
				SharePointBrowser = null;
			}
		}

		#region properatives
		bool _isLoadingRight = false;

		#endregion
		/// <summary>
		/// When a library is chosen and no reference name was stored, the proposed name is
		/// SelectCurrentDocumentContentField formatted with the library name. An incremented string
		/// from getIncremtalString is used instead when "WD_" plus that text already exists, or
		/// when the library name equals currentDocName.
		/// </summary>
		private void SharePointBrowser_ValueChanged(object sender, EventArgs e)
		{
			ListSelectionChanged = true;
			DocumentLibraryName = SharePointBrowser.Library;
			if (!string.IsNullOrEmpty(DocumentLibraryName))
			{
				StringBuilder docincekeroo = new StringBuilder();
				docincekeroo.Append(DocumentLibraryName);
				docincekeroo.Append(" ");
				docincekeroo.Append(WDE.Resources.Document);
				string tempReferenceField = WDE.Resources.SelectCurrentDocumentContentField.Replace("{0}", DocumentLibraryName);
				general = new General();
				if (string.IsNullOrEmpty(referenceFieldName))
				{
					if (Functions.checkProcessFieldNameExists("WD_" + tempReferenceField, activityId))
					{
						txtDocRefName.SetValue(general.getIncremtalString(activityId, DocumentLibraryName));
					}
					else
					{
						if (DocumentLibraryName == currentDocName)
						{
							txtDocRefName.SetValue(general.getIncremtalString(activityId, currentDocName));
						}
						else
						{
							txtDocRefName.SetValue(tempReferenceField);
						}
					}
				}
				
			}
			// Runs the twisty logic afterwards so an empty text box still gets a proposed name.
			OnTwistyStateChanged(false);
		}

		public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
		{

		}

		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			// Drag-over handling is passed to the browser control, which decides the drop target.
			return SharePointBrowser.OnDragOver(dragData, e);
		}

		///<summary>
		/// For D&amp;D into the UserControl
		///</summary>
		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
		{

		}
	}
}
