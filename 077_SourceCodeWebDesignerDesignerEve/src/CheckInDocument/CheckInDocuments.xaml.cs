/*
 * Wizard page where the user picks which document field a check-in step works on. Initialize reads
 * the activity's wizard XML and the host's input data. It fills cboEvents with related content
 * fields, leaving out those excluded after internal event data, then preselects a saved or default
 * entry. ApplyToActivity later writes the chosen key back into the same XML. The windowClosed flag
 * is shared by these methods: once the page has cancelled the wizard, or OnClose has run, further
 * cancels and error messages are suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using System.Collections.Generic;
using System.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.CheckInDocument
{
	public partial class CheckInDocuments : UserControl, IWizardControl, IEventWizardControl, IDisposable
	{
		/// <summary>
		/// Set through SetWizardContainer. It must be set before Initialize or OnActivated reach a
		/// cancel path, and before Enter is pressed in the combo box; otherwise those calls throw.
		/// </summary>
		private WizardContainer _wizContainer = null;

		public bool contentTypeChanged;
		public bool IsBack;
		/// <summary>
		/// Set when this page cancels the wizard or OnClose runs. Every message and cancel path
		/// checks it, so each happens at most once.
		/// </summary>
		private bool windowClosed = false;
		private ObjectModel.Activity _activity = null;
		/// <summary>
		/// True while Initialize fills the list, so the Loaded handler leaves the loader animation
		/// to Initialize.
		/// </summary>
		bool _isLoading = false;
		string activityName = "";
		string contextType = string.Empty;
		string currentListId = string.Empty;
		bool _isDisposed = false;

		#region IWizardControl Members
		public CheckInDocuments()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		/// <summary>
		/// Always reports complete; the only selection check is in TryFinish.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		/// <summary>
		/// Points ProcessFieldName/Value and ProcessField/FieldName, and
		/// RequiredInternalEventDataValue when that node exists, at the selected item key. Any
		/// exception, such as ToString on an empty selection, is caught and shown unless the window
		/// is closed.
		/// </summary>
		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			XElement eventNameXML = null;
			XElement processFieldNameXML = null;
			XElement processRequiredInternalEventValue = null;
			XDocument returnDoc = null;

			try
			{
				returnDoc = XDocument.Parse(activity.WizardEventXml);

				eventNameXML = MainApplication.SelectSingleNode(returnDoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
				processFieldNameXML = MainApplication.SelectSingleNode(returnDoc.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");

				// Initialize reads this node back as the default selection, so updating it keeps
				// the choice when the page is reopened.
				if (MainApplication.SelectSingleNode(returnDoc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
				{
					processRequiredInternalEventValue = MainApplication.SelectSingleNode(returnDoc.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
					processRequiredInternalEventValue.Value = this.cboEvents.SelectedItemData.ToString();
				}

				string newFieldValue = "";

				newFieldValue = this.cboEvents.SelectedItemData.ToString();

				eventNameXML.Value = newFieldValue;
				processFieldNameXML.Value = newFieldValue;

				// Stored only after every node is updated, so a failure part way through leaves
				// the activity's XML unchanged.
				activity.WizardEventXml = returnDoc.ToString();
			}
			catch (Exception ex)
			{
				if (windowClosed == false)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally
			{
				if (eventNameXML != null)
				{
					eventNameXML = null;
				}
				if (processFieldNameXML != null)
				{
					processFieldNameXML = null;
				}
				if (returnDoc != null)
				{
					returnDoc = null;
				}
				if (processRequiredInternalEventValue != null)
				{
					processRequiredInternalEventValue = null;
				}
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			this._wizContainer = wizardContainer;
		}

		/// <summary>
		/// Repeats the empty-list cancel for the case where Initialize did not cancel. The
		/// windowClosed check prevents a second cancel and message.
		/// </summary>
		public void OnActivated()
		{
			if (cboEvents.ItemCount == 0 && windowClosed == false)
			{
				this._wizContainer.InvokeCancel();
				windowClosed = true;
				MainPage.ShowMessage(Events.Resources.DeleteListItemNoItemsToDelete, false);
			}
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
			get { return 184; }
		}

		public double RequiredWidth
		{
			get { return 558; }
		}

		public bool RequiresContextBrowser
		{
			get { return false; }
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
		/// Blocks finishing until an item is selected. ApplyToActivity depends on this, because it
		/// calls ToString on the selection.
		/// </summary>
		public bool TryFinish()
		{
			if (this.cboEvents.SelectedItemData == null)
			{
				MainPage.ShowMessage(Events.Resources.DeleteListItemRequireItemToDelete.ToString(), false);
				return false;
			}

			return true;
		}

		public System.Windows.Point Location
		{
			get { return new Point(); }
			set { /* Not Required */ }
		}

		public void OnClose()
		{
			windowClosed = true;
		}

		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return false; }
		}

		public string ContextBrowserType
		{
			get { return "Wizards"; }
		}

		public string ContextBrowserHeading
		{
			get { return ""; }
		}

		public void SetDragPanel(Panel panel)
		{
			//Not Required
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

		public void OnPageSizeRestored() { }

		public int HelpId
		{
			get { return -1; }
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{
		}

		/// <summary>
		/// Fills cboEvents with key/display pairs and chooses the first selection. The wizard is
		/// cancelled if two allowed fields share a display text or if no field remains. Any
		/// exception is caught and its message shown unless the window is already closed.
		/// </summary>
		public void Initialize(ObjectModel.Process process, ObjectModel.Activity activity)
		{
			_isLoading = true;
			Loader.StartAnimation();

			XDocument xdMetaData = null;
			Dictionary<string, string> processFields = new Dictionary<string, string>();
			string fieldName = string.Empty;
			XDocument xdInputData = null;
			Dictionary<string, string> filteredData = null;
			string prevList = string.Empty;
			Dictionary<string, string> NotAllowedDataAfterData = null;

			try
			{
				this.frameControl.Text = Events.Resources.CheckInHeading;
				this.txtEvents.Text = Events.Resources.CheckInSelectDocument;
				activityName = activity.DisplayName;
				xdMetaData = XDocument.Parse(activity.WizardEventXml);

				//Retreive the service url fo the webservice use to retreive data
				var serviceURLPath = MainApplication.SelectSingleNode(xdMetaData.Root, "Event/EventPageDetails/WebServiceURL").Value.ToString();
				if (!serviceURLPath.ToLower().StartsWith("http"))
				{
					string path = MainApplication.MainApplicationControl.RootURL + serviceURLPath;
				}

				General me = new General();
				var inputData = MainApplication.MainApplicationControl.InputData;

				xdInputData = XDocument.Parse(inputData);

				// Finds the Property whose Name child is ContextType and takes its Value. Single
				// throws, and the catch reports it, if there is no such property or more than one.
				var cType = xdInputData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ContextType").Parent.Element("Value").Value;

				if (cType.Equals("document", StringComparison.OrdinalIgnoreCase) == true)
				{
					// Curly braces are stripped from the list name before it fills {0} in the
					// label; for example, {Docs} becomes Docs.
					fieldName = xdInputData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "ListName").Parent.Element("Value").Value.Replace("{", "").Replace("}", "");
					processFields.Add("WFIProcessField", Events.Resources.SelectCurrentDocumentContentField.Replace("{0}", fieldName));
				}

				// The dictionary built so far is passed in, and the returned dictionary replaces
				// it.
				processFields = me.GetRelatedContentFields(activity.FromLines, XDocument.Parse(activity.WizardEventXml), activity.Level, processFields);

				string defaultFieldName = string.Empty;

				// A saved RequiredInternalEventDataValue takes priority. Otherwise a document
				// context defaults to the current-document entry, and any other context gets no
				// default.
				if (MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue") != null)
				{
					defaultFieldName = MainApplication.SelectSingleNode(XDocument.Parse(activity.WizardEventXml).Root, "/Event/EventPageDetails/RequiredInternalEventDataValue").Value;
				}
				else if (cType.Equals("document", StringComparison.OrdinalIgnoreCase) == true)
				{
					defaultFieldName = "WFIProcessField";
				}

				NotAllowedDataAfterData = null;
				NotAllowedDataAfterData = me.NotAllowedAfterInternalEventData(activity.FromLines, XDocument.Parse(activity.WizardEventXml));
				filteredData = new Dictionary<string, string>();

				// Fields are added in dictionary order, skipping keys in the excluded set.
				// Matching is on display text, not key. For example, if keys A and B are both
				// labelled Title, A is added and B cancels the wizard and stops the loop.
				foreach (KeyValuePair<string, string> pair in processFields)
				{
					if (NotAllowedDataAfterData.ContainsKey(pair.Key.ToString()) == false)
					{
						if (filteredData.ContainsValue(pair.Value) == false)
						{
							this.cboEvents.AddItem(pair.Value, pair.Key);
							filteredData.Add(pair.Key, pair.Value);
						}
						else if (windowClosed == false)
						{
							this._wizContainer.InvokeCancel();
							windowClosed = true;
							MainPage.ShowMessage(Events.Resources.DuplicateStepNamesNotAllowed, false);
							break;
						}
					}
				}

				// Reached when every field was excluded or none came back. The return skips
				// selection and leaves _isLoading set.
				if (cboEvents.ItemCount == 0 && windowClosed == false)
				{
					this._wizContainer.InvokeCancel();
					windowClosed = true;
					MainPage.ShowMessage(Events.Resources.CheckInNoItems, false);
					return;
				}

				if (string.IsNullOrEmpty(defaultFieldName) == false)
				{
					this.cboEvents.SelectedItemData = defaultFieldName;
					this.cboEvents.Select();
				}
				else
				{
					// With no default, the first item is selected so a choice is present.
					if (this.cboEvents.ItemCount > 0)
					{
						this.cboEvents.SelectFirst();
						this.cboEvents.Select();
					}
				}

				_isLoading = false;
				Loader.StopAnimation();
			}
			catch (Exception ex)
			{
				if (windowClosed == false)
				{
					MainPage.ShowMessage(ex.Message, false);
				}
			}
			finally
			{
				if (xdMetaData != null)
				{
					xdMetaData = null;
				}

				if (processFields != null)
				{
					processFields = null;
				}

				if (xdInputData != null)
				{
					xdInputData = null;
				}

				if (filteredData != null)
				{
					filteredData = null;
				}

				if (NotAllowedDataAfterData != null)
				{
					NotAllowedDataAfterData = null;
				}
			}
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		/// <summary>
		/// Initialize fills the page synchronously, so the host is notified at once.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// do synchronous population
			onInitializationCompleted(this);
		}
		#endregion

		#region UserControl Events
		/// <summary>
		/// Stops the animation only when Initialize is not in progress; during loading, Initialize
		/// stops it itself when it finishes.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (_isLoading == false)
			{
				Loader.StopAnimation();
			}
		}

		private void cboContentType_Selected(object sender, EventArgs e)
		{
		}
		#endregion

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		/// <summary>
		/// Disposes the combo box and drops references. The null check on cboEvents lets a repeated
		/// call pass. Members that use cboEvents or _wizContainer will throw once this has run.
		/// </summary>
		public void Dispose()
		{
			_isDisposed = true;

			if (this.cboEvents != null)
			{
				this.cboEvents.Dispose();
				this.cboEvents = null;
			}

			if (this._wizContainer != null)
			{
				this._wizContainer = null;
			}

			if (_activity != null)
			{
				_activity = null;
			}
		}

		/// <summary>
		/// Enter in the combo box asks the wizard container to move to the next page.
		/// </summary>
		private void cboEvents_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				this._wizContainer.InvokeNext();
			}
		}
	}
}
