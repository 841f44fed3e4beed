/*
 * Runs the second step of a wizard that creates a SharePoint list item. It loads the content types
 * of the list picked on the first page, then the fields of the chosen content type, and shows them
 * as editable controls. It then writes the choices into the activity's wizard event XML.
 * Initialize reads the saved content type and field name from the activity XML. OnActivated starts
 * getSharepointContentTypeAsync, whose callback populateContentType fills the combo and calls
 * getFields; that callback, generateControls, builds the controls and refills them.
 * ApplyToActivity saves everything and renames the field in downstream list-item events. _page1
 * must be set through SetPages before OnActivated or ApplyToActivity run.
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
using SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service;
using Sourcecode.WebDesigner.Designer.Loaders;
using System.Text;
using System.Xml;
using SourceCode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.General.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.MVC;
using DropDownCombo = Sourcecode.WebDesigner.Designer.DropDownCombo;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.ServiceModel;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.Events;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.Designer.Events.CreateListItem
{
	public partial class CreateListItemPage2 : UserControl, IWizardControl, IEventWizardControl, IDragDrop
	{
		#region local variable
		/// <summary>
		/// Read lazily from the SmartObjectServer property of the process input XML and sent
		/// through CustomHeaderBehavior on every service client; an empty value means it has not
		/// been read yet.
		/// </summary>
		private string smoConnectionString=string.Empty;
		private WizardContainer _wizardContainer;
		/// <summary>
		/// Rebuilt from scratch by each getFoldersFromTree call.
		/// </summary>
		private string currentItemfolders = "";
		/// <summary>
		/// The first wizard page, set by SetPages; its SharePointBrowser supplies the URL, list,
		/// folder and service address, and its ListSelectionChanged flag decides whether content
		/// types are reloaded.
		/// </summary>
		public CreateListItemPage1 _page1;
		/// <summary>
		/// The saved process field name without its first three characters, e.g. "WD_Orders"
		/// becomes "Orders", so the text box shows the name without the prefix ApplyToActivity adds
		/// back.
		/// </summary>
		private string friendlyContetnFieldName = string.Empty;
		/// <summary>
		/// Text of the content field captured by BeforeBack; OnActivated restores it when the list
		/// selection did not change.
		/// </summary>
		private string valueBeforBack = string.Empty;
		/// <summary>
		/// Content type saved in the activity XML, read by Initialize and used by
		/// populateContentType to preselect the matching combo item.
		/// </summary>
		private string contentType = string.Empty;
		/// <summary>
		/// Saved ProcessFieldName value, which carries the "WD_" prefix.
		/// </summary>
		private string contentFieldName =  string.Empty;
		/// <summary>
		/// Line lists already visited by renameContentFieldInProcess; ApplyToActivity creates a
		/// fresh list before each walk and the walk sets it back to null when it ends.
		/// </summary>
		List<EventedList<Line>> _dropCheckedLines;
		/// <summary>
		/// The activity's Name, passed to the name-exists and name-increment helpers.
		/// </summary>
		string activityId = string.Empty;
		private Activity _activity;
		string wizardEventName=string.Empty;
		public bool IsBack;
		/// <summary>
		/// Snapshot of the activity XML taken in Initialize; getFields reads the saved
		/// MetaDataDetail Fields from it, so values written later by ApplyToActivity are not seen
		/// here.
		/// </summary>
		XDocument docWizardEventXML =null;
		string oldListValue = String.Empty;
		/// <summary>
		/// True while a content-type or field request is outstanding, so UserControl_Loaded leaves
		/// the loading animation running.
		/// </summary>
		private bool _isLoading;
        /// <summary>
        /// Set by OnClose; every error handler checks it so no message boxes appear after the
        /// wizard is closed.
        /// </summary>
        private bool windowClosed;
        /// <summary>
        /// Set to true when the user picks a content type in the combo.
        /// </summary>
        public bool ContentTypeSelectionChanged;
        /// <summary>
        /// Copy of the Fields node saved in the activity; generateControls uses it to fill the
        /// controls when no Back snapshot exists.
        /// </summary>
        XDocument docEventMetaDataFields;
        private Panel _dragPanel;
        /// <summary>
        /// Field values captured by BeforeBack; generateControls prefers them over the saved
        /// metadata.
        /// </summary>
        private XElement savedXMLTempFieldValues;
		/// <summary>
		/// Field definitions from the last successful fields response; SaveTempFieldValues walks it
		/// and returns null while it is still null.
		/// </summary>
		private XDocument docSPFieldsXML;
		/// <summary>
		/// Set when SaveTempFieldValues throws; ApplyToActivity then keeps the old saved Fields
		/// node instead of removing it.
		/// </summary>
		private bool _saveFieldsFailed = false;
        #endregion
		public CreateListItemPage2()
		{
			// Required to initialize variables
			InitializeComponent();
			
		}
		#region required functions
		/// <summary>
		/// Returning false reports that this page has no asynchronous completion check, which
		/// matches the empty BeginAsynchronousIsComplete.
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

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		/// <summary>
		/// The getter always returns false, and the setter only assigns its own parameter, so
		/// setting the property has no effect.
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
		public void OnPageSizeMaximized(Size newSize)
		{
			
		}

		public void OnPageSizeRestored()
		{
			
		}
		#endregion

		/// <summary>
		/// Set to true by OnActivated and to false by BeforeBack; IsComplete just reports it.
		/// </summary>
		public bool Completed { get; set; }
		public bool IsComplete(bool showMessages)
		{
			return Completed;
		}

		/// <summary>
		/// Copies _activity's XML onto the target activity, then overwrites the content type, URL,
		/// list, folder and process field name in a parsed copy. It also replaces the saved
		/// metadata Fields and writes the copy back at the end. Any exception before that final
		/// write leaves the target with the unmodified copy and shows the message.
		/// </summary>
		public void ApplyToActivity(Activity activity)
		{
			
			//build xml for next steps
			activity.WizardEventXml = _activity.WizardEventXml;
            XElement propertyValueSPSUrl = null, propertyValueListName = null, propertyValueListFolder = null, contentTypeValue = null, propertyValueWizardEventVariableName = null, fieldNameValue = null, fieldNameValue2 = null, contentTypeFieldsNode = null, ContentTypeFields = null, contentTypeNode = null;
            XDocument docWizardEventXMLContentCallLocal = null;
            try
			{
				// Every SelectSingleNode below must find its node; a missing one yields null, and
				// the assignment that follows throws NullReferenceException into the catch.
				docWizardEventXMLContentCallLocal = XDocument.Parse(activity.WizardEventXml);
				propertyValueSPSUrl = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='SPSUrl']/Value");
				propertyValueListName = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value");
				propertyValueListFolder = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ListFolder']/Value");
				contentTypeValue = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value");
				propertyValueWizardEventVariableName = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
				fieldNameValue = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
				fieldNameValue2 = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventFields/Field/Name");

				// Throws when no content type is selected, which TryFinish normally prevents.
				contentTypeValue.Value = cboContentType.SelectedItemData.ToString();
				propertyValueSPSUrl.Value = _page1.SharePointBrowser.SharePointUrlXML;
				propertyValueListName.Value = _page1.SharePointBrowser.ListXML;
                // The process field name is "WD_" plus the text of the content field expression;
                // for the text "Order" it is "WD_Order". Because of the prefix it is never empty,
                // so only the comparison with the old name decides the rename.
                string item = "WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value;
                string oldItem = propertyValueWizardEventVariableName.Value;
                propertyValueWizardEventVariableName.Value =item;
                propertyValueListFolder.Value = _page1.SharePointBrowser.Folder;

                // The rename below runs only when the new name differs from the one saved before.
                if ((item != string.Empty) && (item != oldItem))
                {	// rename in process all those wizard's of this type 
                    // A new visited list is required for each walk because
                    // renameContentFieldInProcess sets _dropCheckedLines to null when it finishes;
                    // the walk starts at this activity's lines and matches events that refer to
                    // its Name.
                    _dropCheckedLines = new List<EventedList<Line>>();
                    renameContentFieldInProcess(_activity.Lines, item, _activity.Name);
                }
				// The same name goes into ProcessField/FieldName and into the first
				// EventFields/Field/Name, so all three places stay in step.
				fieldNameValue.Value = item;
				fieldNameValue2.Value = item;


				//create content types fields node and save to event xml
				ContentTypeFields = SaveTempFieldValues(true);
                // Old metadata Fields are removed before new ones are added, so saved values never
                // accumulate across repeated applies; they are kept when saving the fields failed.
                contentTypeFieldsNode = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields");
				// When the save succeeded but returned null, for example after every field value
				// was cleared, the old node is removed and nothing is added, which leaves no saved
				// values.
				if ((contentTypeFieldsNode != null) && !_saveFieldsFailed) { contentTypeFieldsNode.Remove(); };//remove any old data fields
				if ((ContentTypeFields != null))
				{
					// The MetaDataDetail Value node must exist, or Add throws into the catch.
					contentTypeNode = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value");
					contentTypeNode.Add(ContentTypeFields);

				}
				activity.WizardEventXml = docWizardEventXMLContentCallLocal.ToString();
                

			}
			catch (Exception ex)
			{
                // Errors are reported only while the wizard window is still open.
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
			}
			finally
			{
				if (fieldNameValue2 != null) fieldNameValue2 = null;
				if (fieldNameValue2 != null) fieldNameValue2 = null;

				if (fieldNameValue != null) fieldNameValue = null;
				if (propertyValueSPSUrl != null) propertyValueSPSUrl = null;
				if (propertyValueListName != null) propertyValueListName = null;
				if (propertyValueListFolder != null) propertyValueListFolder = null;
				if (contentTypeValue != null) contentTypeValue = null;
				if (propertyValueWizardEventVariableName != null) propertyValueWizardEventVariableName = null;
				if (contentTypeFieldsNode != null) contentTypeFieldsNode = null;
				if (ContentTypeFields != null) ContentTypeFields = null;
				if (contentTypeNode != null) contentTypeNode = null;
				if (docWizardEventXMLContentCallLocal != null) docWizardEventXMLContentCallLocal = null;
			}
		}

		/// <summary>
		/// Walks up the tree from the given item while its Data parses to an element named Folder,
		/// and prepends each Name with "/". For a Folder "B" under a Folder "A" under a list node,
		/// the result is "A/B". A starting item that is not a Folder gives an empty string, and the
		/// loop relies on a non-Folder ancestor to stop.
		/// </summary>
		private string getFoldersFromTree(TreeViewItemControl currentTreeItem)
		{
			currentItemfolders = string.Empty;
			while (XElement.Parse(currentTreeItem.Data.ToString()).Name.LocalName == "Folder")
			{
				if (!string.IsNullOrEmpty(currentItemfolders))
				{
					currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value + "/" + currentItemfolders;
				}
				else
				{
					currentItemfolders = XElement.Parse(currentTreeItem.Data.ToString()).Element("Name").Value;
				}
				currentTreeItem = currentTreeItem.ParentItem;
			}
			return currentItemfolders;
		}

		/// <summary>
		/// The container is kept for CheckButtons and for InvokeNext on the Enter key.
		/// </summary>
		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		/// <summary>
		/// Marks the page complete and refreshes the wizard buttons. When the list changed on the
		/// first page, it requests that list's content types asynchronously; otherwise it just
		/// hides the disable panel. It then chooses what the content field shows, and any exception
		/// is shown as a message unless the window is closed.
		/// </summary>
		public void OnActivated()
		{
            EndpointAddress endpointaddress_obj = null;
            try
			{
				Completed = true;
				_wizardContainer.CheckButtons();
                if (_page1.ListSelectionChanged)
                {
                    // Setting this keeps UserControl_Loaded from stopping the animation before the
                    // content types arrive.
                    _isLoading = true;
                    Loader.StartAnimation();
                    if ((_page1.SharePointBrowser.List != string.Empty) && (_page1.SharePointBrowser.SharePointUrl != string.Empty))
                    {
                        endpointaddress_obj = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                        // An https address, compared in lower case, selects Transport security;
                        // any other scheme uses no security.
                        SilverlightServiceSoapClient Service = new SilverlightServiceSoapClient(GetWebServiceBinding(endpointaddress_obj.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), endpointaddress_obj);
                        if (string.IsNullOrEmpty(smoConnectionString))
                        {
                            //get SMO from design Xml
                            XDocument XElementprocessXML = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                            // Single finds the Name element whose value is SmartObjectServer among
                            // the children of the root's Property elements and takes its sibling
                            // Value. It throws if there is no such element or more than one, and
                            // the catch shows that.
                            smoConnectionString =XElementprocessXML.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                        }
                        Service.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                        // The handler is attached before the async call, so populateContentType
                        // receives the reply.
                        Service.getSharepointContentTypeCompleted += new EventHandler<getSharepointContentTypeCompletedEventArgs>(populateContentType);
                        Service.getSharepointContentTypeAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.List);
                    }
                }
                else 
                {
                    disablePanel.Visibility = Visibility.Collapsed;
                }
                // True only when no list was saved before and a list is now chosen, as for a new
                // event; the field then needs a default name.
                if ((_page1.SharePointBrowser.List != _page1.SharePointBrowser.SavedList) && string.IsNullOrEmpty(_page1.SharePointBrowser.SavedList))
                {//need to get content Field as well

                    // If the default "WD_" name for this list already exists, or the list equals
                    // the first page's currentListName, a name from IncrementName is used instead.
                    if (DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists("WD_" + Events.Resources.ListItem.Replace("{0}", _page1.SharePointBrowser.List), activityId) || (_page1.currentListName == _page1.SharePointBrowser.List))
                    {//if the field exist already increment name
                        string newName = DesignerPlugin.General.Helpers.Functions.IncrementName("WD_" + Events.Resources.ListItem.Replace("{0}", _page1.SharePointBrowser.List), "WD_" + Events.Resources.ListItem.Replace("{0}", _page1.currentListName), activityId);
                        txtContentField.SetValue(newName);
                    }
                    else if ((!_page1.ListSelectionChanged) && (valueBeforBack != ""))
                    {
                        txtContentField.SetValue(valueBeforBack);
                    }
                    else
                    {
                        // The default is shown without the "WD_" prefix, which ApplyToActivity
                        // adds back.
                        txtContentField.SetValue(Events.Resources.ListItem.Replace("{0}", _page1.SharePointBrowser.List));
                    }
                }
                else if ((!_page1.ListSelectionChanged) && (valueBeforBack != ""))
                {
                    txtContentField.SetValue(valueBeforBack);
                }
                else if (contentFieldName.Length > 3)
                {
                    friendlyContetnFieldName = contentFieldName.Substring(3);
                    txtContentField.SetValue(friendlyContetnFieldName);
                }
			}
			catch (Exception ex)
			{
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
			}
            finally
            {
                if (endpointaddress_obj != null) endpointaddress_obj = null;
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
			get { return ""; }
		}

		/// <summary>
		/// Two less than the control's own height.
		/// </summary>
		public double RequiredHeight
		{
			get { return this.Height - 2; }
		}

		public double RequiredWidth
		{
			get { return 566; }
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
		/// <summary>
		/// Walks line lists depth first and checks each line's target. A target that is an
		/// EditListItem, DeleteListItem or CopyListItem event (any case) and whose
		/// RequiredInternalEventDataValue equals startActivity without braces is updated. Its
		/// ProcessFieldName value and ProcessField name are set to the new name, so "{X}" matches
		/// "X".
		/// </summary>
		void renameContentFieldInProcess(EventedList<Line> lines, string ContentField, string startActivity)
		{
            // The list is recorded before it is iterated, so a path that loops back to it stops
            // instead of recursing forever.
            if (!_dropCheckedLines.Contains(lines))
            {
                _dropCheckedLines.Add(lines);
                XElement tmpNode = null, propertyValueWizardEventVariableName_local = null, fieldNameValueLocal = null;
                XDocument docWizardEventXMLContentCallLocal = null;
                try
                {
                    foreach (Line line in lines)
                    {
                        if (string.Compare(line.To.WizardEventName, "EditListItem", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(line.To.WizardEventName, "DeleteListItem", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(line.To.WizardEventName, "CopyListItem", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            docWizardEventXMLContentCallLocal = XDocument.Parse(line.To.WizardEventXml);
                            tmpNode = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventPageDetails/RequiredInternalEventDataValue");
                            // A matched event without RequiredInternalEventDataValue throws here;
                            // the exception is not caught in this method and reaches
                            // ApplyToActivity's catch after this finally runs.
                            if (tmpNode.Value == startActivity.Replace("{", "").Replace("}", ""))
                            {
                                propertyValueWizardEventVariableName_local = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                                fieldNameValueLocal = MainApplication.SelectSingleNode(docWizardEventXMLContentCallLocal.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessField']/FieldName");
                                propertyValueWizardEventVariableName_local.Value = ContentField;
                                fieldNameValueLocal.Value = ContentField;
                                // The updated XML is stored back on the target activity, because
                                // changes to the parsed document alone would be lost.
                                line.To.WizardEventXml = docWizardEventXMLContentCallLocal.ToString();
                            }
                        }
                        // Recursion happens for every line, matched or not, so events further down
                        // the process are also reached.
                        renameContentFieldInProcess(line.To.Lines, ContentField, startActivity);
                    }
                }
                finally
                {
                    if (tmpNode != null) tmpNode = null;
                    if (propertyValueWizardEventVariableName_local != null) propertyValueWizardEventVariableName_local = null;
                    if (fieldNameValueLocal != null) fieldNameValueLocal = null;
                    if (docWizardEventXMLContentCallLocal != null) docWizardEventXMLContentCallLocal = null;
                    // The finally clears _dropCheckedLines after the outermost list is handled;
                    // callers must set a new list before each walk.
                    if (_dropCheckedLines != null && _dropCheckedLines[0] == lines) _dropCheckedLines = null;
                }
            }
		}

		/// <summary>
		/// Records the content field text and a snapshot of the field values. It clears the first
		/// page's list-change flag and marks it as returning, then shows the disable panel.
		/// Returning true always allows the move back.
		/// </summary>
		public bool BeforeBack()
		{
			Completed = false;
			if (!txtContentField.IsEmpty())
			{
				valueBeforBack =MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value;
			}
            // Passing false keeps the Format nodes in docSPFieldsXML, so dateonly values are still
            // reformatted on a later apply.
            savedXMLTempFieldValues = SaveTempFieldValues(false);
            _page1.ListSelectionChanged = false;
            _page1.isBack = true;
            // The panel stays visible until OnActivated hides it or, after a list change, until
            // generateControls' finally does.
            disablePanel.Visibility = Visibility.Visible;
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
		/// Collects every validation message before showing them together, so the user sees all
		/// problems at once; any message means false.
		/// </summary>
		public bool TryFinish()
		{
            System.Text.StringBuilder strMessage =new System.Text.StringBuilder();
			try
			{
				if (txtContentField.IsEmpty())
				{
					strMessage.Append(Events.Resources.MessageRequiredField.Replace("{0}", Events.Resources.CreateListItemContentField) + Environment.NewLine);
				}
				if (!txtContentField.IsEmpty())
				{
					
					// The name clashes if "WD_" plus the text already exists as a process field,
					// or if the text equals the default name for the first page's currentListName.
					if (DesignerPlugin.General.Helpers.Functions.checkProcessFieldNameExists("WD_" + MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value, activityId) || MainApplication.SelectSingleNode(XElement.Parse(txtContentField.GetXml()), "Expression/Text").Value == Events.Resources.ListItem.Replace("{0}", _page1.currentListName))
					{
						strMessage.Append( Events.Resources.CreateListItemContentFieldExists+ Environment.NewLine);
					}
				}
                // A non-empty result from the field list's own validation is appended as it is.
                string TmpRequiredFields = ObjectListBoxMetaData.ValidateFields(false);
                if (TmpRequiredFields.Length > 0)
                    strMessage.Append( TmpRequiredFields + Environment.NewLine);
				if ((cboContentType.SelectedItemData == null))
				{
					strMessage.Append(Events.Resources.CreateListItemSelectContentTypeMessage + Environment.NewLine);
				}
				// Any invalid characters found in the field text are listed in the message.
				string invalidChars = MVCBaseObject.GetInvalidChars(ValidationTypes.WizardStep, txtContentField.GetText());
				if ((!string.IsNullOrEmpty(invalidChars)))
				{
					strMessage.Append(Events.Resources.CreateListItemPage2ContentTypeInvalidChar.Replace("{0}",invalidChars ));
				}

				if (strMessage.Length > 0)
				{
					MainPage.ShowMessage(strMessage.ToString(), false);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				MainPage.ShowMessage(ex.Message, false);
				if (strMessage != null) strMessage = null;
				return false;
			}
		}
       
		/// <summary>
		/// Always reports the point (0,0) and ignores assignments.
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
        /// Occurs when the Host is manually Closed the Wizard.
        /// This allows any timer thread to stop firing messages
        /// </summary>
        public void OnClose()
        {
            windowClosed = true;
        }

        /// <summary>
        /// If true then this page's context browser uses the new Silvelight drag and drop (clicking will not return fields
        /// to the client)
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        /// <summary>
        /// The type of context browser required
        /// </summary>
        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        /// <summary>
        /// Content for the context browser heading panel.
        /// </summary>
        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// Allows the page to place a drag/drop target on the wizard container during a drag/drop action
        /// </summary>
        /// <param name="panel">The panel which is to be used to host the drag/drop attractor</param>
        public void SetDragPanel(Panel panel)
        {
            // Stored so generateControls can hand it to the rebuilt field list after each content
            // type change.
            _dragPanel = panel;

            ObjectListBoxMetaData.SetDragPanel(_dragPanel);
           
        }

        /// <summary>
        /// Notifies the wizard that initialization has been completed.
        /// </summary>
        /// <param name="onInitializationCompleted"></param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Initialization finishes synchronously, so the host is notified at once.
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Called by the host so this page can obtain access to the other pages
        /// </summary>
        /// <param name="eventWizardPages">The collection of Event wizard pages</param>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Expects the first page to be CreateListItemPage1; any other type makes the cast
            // throw InvalidCastException.
            _page1 = (CreateListItemPage1)eventWizardPages[0];
        }
		#region Service call
        /// <summary>
        /// Builds the binding for every service client on this page with the largest message and
        /// buffer sizes and long timeouts. The security mode is passed to the constructor and set
        /// again explicitly. Nulling the local in the finally does not affect the binding already
        /// returned.
        /// </summary>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            BasicHttpBinding httpBinding = new BasicHttpBinding(securityMode);
            try
            {
                httpBinding.MaxBufferSize = int.MaxValue;
                // This equals int.MaxValue, matching the buffer size above.
                httpBinding.MaxReceivedMessageSize = 2147483647;
                httpBinding.CloseTimeout = new TimeSpan(0, 59, 0);
                httpBinding.OpenTimeout = new TimeSpan(0, 53, 0);
                httpBinding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                httpBinding.SendTimeout = new TimeSpan(0, 21, 0);
                httpBinding.Security.Mode = securityMode;
                return httpBinding;
            }
            finally
            {
                if (httpBinding != null) httpBinding = null;
            }
        }
		#endregion


		#region 24 hours

		/// <summary>
		/// Stores the activity, sets the label texts and sizes the content field control. It then
		/// reads the saved content type, process field name and list name from the activity XML. A
		/// missing node throws and the message is shown; fields not yet read stay empty strings.
		/// </summary>
		public void Initialize(Process process, Activity activity)
		{
			try
			{
				_activity = activity;
				wizardEventName = activity.WizardEventName;
				activityId = activity.Name;
				txtContentType.Text = Events.Resources.CreateListItemContentType;
				txtPage2Header.Text = Events.Resources.CreateListItemPage2Heading;
				lblContentField.Text = Events.Resources.CreateListItemContentField;
                txtContentField.EnableSimpleExpressions();
                txtContentField.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                txtContentField.Width = 325;
                txtContentField.Height = 24;
                
				// This parsed copy is kept for getFields, which reads the saved metadata from it.
				docWizardEventXML = XDocument.Parse(activity.WizardEventXml);
				contentType = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ContentType']/Value").Value.ToString();
				contentFieldName = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value.ToString();
				oldListValue = MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='ListName']/Value").Value.ToString();

			}
            catch (Exception ex)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message , false);
            }
		}
        /// <summary>
        /// Handles the content-type reply in two ways: a transport error or a result starting with
        /// "&lt;Error&gt;" is shown as a message. Otherwise each child of the result root becomes a
        /// combo item whose text and data are both its value, and the saved type is preselected or
        /// the first item chosen. The fields of the selected type are then requested, and the
        /// layout adapts to the number of types.
        /// </summary>
        private void populateContentType(object sender, getSharepointContentTypeCompletedEventArgs e)
        {
            XDocument XDocumentDoc = null;
            XElement xmlErrorCheck = null;

            try
            {
                // The short-circuit matters: e.Result is read only when e.Error is null.
                if (((e.Error != null)) || ((e.Result.StartsWith("<Error>"))))
                {
                    string actualError = string.Empty;
                    if (((e.Error != null)))
                    {
                        actualError = e.Error.Message;

                    }
                    else
                    {
                        // The error payload is XML, and its text content becomes the message.
                        xmlErrorCheck = XElement.Parse(e.Result);
                        actualError = xmlErrorCheck.Value;
                    }
                    Loader.StopAnimation();
                    MainPage.ShowMessage(actualError, false);
                }
                else
                {
                    if (cboContentType != null)
                    {
                        cboContentType.ClearItems();
                        // A selection that survives ClearItems is reset to the please-select text
                        // with null data.
                        if ((cboContentType.SelectedItemData != null))
                        {
                            if ((cboContentType.SelectedItemData != null))
                            {
                                cboContentType.SelectedItemText = Events.Resources.PleaseSelect;
                                cboContentType.SelectedItemData = null;
                            }
                        }
                        _isLoading = false;
                        string xmlstring = e.Result;
                        XDocumentDoc = XDocument.Parse(e.Result);
                        bool contentTypeFound = false;
                        foreach (XElement contentTypenode in XDocumentDoc.Root.Elements())
                        {
                            cboContentType.AddItem(contentTypenode.Value, contentTypenode.Value);
                            // For saved "Document" and returned "Item" and "Document", the
                            // "Document" item ends up selected.
                            if (contentType != string.Empty)
                            {
                                if ((contentTypenode.Value == contentType))
                                {
                                    cboContentType.SelectedItemData = contentType;
                                    cboContentType.SelectedItemText = contentType;
                                    contentTypeFound = true;
                                }
                            }
                        }
                        if (cboContentType.ItemCount > 0)
                        {
                            // Without a saved match, the first item is chosen, so getFields still
                            // runs whenever at least one type exists.
                            if ((contentTypeFound == false))
                            {
                                cboContentType.SelectFirst();
                                contentTypeFound = true;
                            }
                        }
                        if ((contentTypeFound == true))
                        {
                            getFields();
                        }
                        if ((cboContentType.ItemCount == 1))
                        {
                            // With only one content type the choice is hidden, and the list and
                            // its scroller each grow by 27 (251 to 278, 159 to 186) to use the
                            // freed row.
                            requiredField.Visibility = Visibility.Collapsed;
                            cboContentType.Visibility = Visibility.Collapsed;
                            txtContentType.Visibility = Visibility.Collapsed;
                            ObjectListBoxMetaData.Height = 278;
                            ObjectListBoxMetaData.Scroller.Height = 186;
                        }
                        else if ((cboContentType.ItemCount > 1))
                        {
                            requiredField.Visibility = Visibility.Visible;
                            cboContentType.Visibility = Visibility.Visible;
                            txtContentType.Visibility = Visibility.Visible;
                            ObjectListBoxMetaData.Height = 251;
                            ObjectListBoxMetaData.Scroller.Height = 159;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(Ex.Message, false);
                }
            }
            finally
            {
                if (XDocumentDoc != null) XDocumentDoc = null;
                if (xmlErrorCheck != null) xmlErrorCheck = null;

            }
        }
        /// <summary>
        /// The animation is stopped on load unless a request is still outstanding.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoading)
            {
                Loader.StopAnimation();
            }
        }
        #endregion

        #region Content Type Change
        private void cboContentType_Selected(object sender, EventArgs e)
        {
            ContentTypeSelectionChanged = true;
            // Picking another content type rebuilds the field controls for that type.
            getFields();

        }
        /// <summary>
        /// Shows the disable panel and loader and reloads the saved metadata from the Initialize
        /// snapshot. It empties the field list and requests the fields of the selected content
        /// type, whose reply goes to generateControls.
        /// </summary>
        private void getFields()
        {
            EndpointAddress endpointaddress_obj = null;
            BasicHttpBinding httpBindingLocal = null;
            XDocument docWizardEventXMLContentCallLocal = null;
            try
            {
              
                disablePanel.Visibility = Visibility.Visible;
                Loader.StartAnimation();
                // When no saved Fields node exists, docEventMetaDataFields keeps its earlier
                // value, which is null on first use.
                if (MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields") != null)
                {
                    docEventMetaDataFields = XDocument.Parse(MainApplication.SelectSingleNode(docWizardEventXML.Root, "/Event/EventItemProperties/Property/Property[Name='MetaDataDetail']/Value/Fields").ToString());
                }

                // The list is disposed and cleared but reused afterwards; generateControls adds
                // the new items to it.
                ObjectListBoxMetaData.Dispose();
                ObjectListBoxMetaData.ClearItems();
                endpointaddress_obj = new EndpointAddress(_page1.SharePointBrowser.WebServiceAddressUrl);
                httpBindingLocal = GetWebServiceBinding(endpointaddress_obj.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                
                SilverlightServiceSoapClient Service = new SilverlightServiceSoapClient(httpBindingLocal, endpointaddress_obj);
                if (string.IsNullOrEmpty(smoConnectionString))
                {
                    //get SMO from design Xml
                    XDocument XElementprocessXML = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                    smoConnectionString = XElementprocessXML.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                }
                Service.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
                Service.getSharepointContentTypeFieldsCompleted += new EventHandler<getSharepointContentTypeFieldsCompletedEventArgs>(generateControls);
                // A null selection throws here; the message is shown with true, unlike the other
                // handlers, and generateControls never runs to hide the panel.
                Service.getSharepointContentTypeFieldsAsync(_page1.SharePointBrowser.SharePointUrl, _page1.SharePointBrowser.List, cboContentType.SelectedItemData.ToString());

            }
            catch (Exception ex)
            {
                {
                    if (!windowClosed)
                    {
                        Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, true);
                   }
                }
            }
            finally
            {
                if ((endpointaddress_obj != null)) endpointaddress_obj = null;
                if ((httpBindingLocal != null)) httpBindingLocal = null;
                if ((docWizardEventXMLContentCallLocal != null)) docWizardEventXMLContentCallLocal = null;
            }
        }
        /// <summary>
        /// Clears the loading flag. On an error it shows the message; otherwise it stores the field
        /// definitions, adds one control per field, updates the layout and reattaches the drag
        /// panel. It then fills values, preferring the Back snapshot over the saved metadata. The
        /// finally always hides the panel and stops the loader.
        /// </summary>
        private void generateControls(object sender, getSharepointContentTypeFieldsCompletedEventArgs e)
        {
            _isLoading = false;
            XElement XMLresult = null;
            try
            {
                if (((e.Error != null)) || ((e.Result.StartsWith("<Error>"))))
                {//if there is an error returned
                    string actualError = string.Empty;
                    if (((e.Error != null)))
                    {
                        actualError = e.Error.Message;
                    }
                    else
                    {
                        XMLresult = XElement.Parse(e.Result);
                        actualError = XMLresult.Value;
                    }
                    Loader.StopAnimation();
                    MainPage.ShowMessage(actualError, false);
                }
                else
                {
                    string Tresult = e.Result;
                    // Replaced on every successful reply; SaveTempFieldValues reads the
                    // definitions from here.
                    docSPFieldsXML = XDocument.Parse(Tresult);

                    //generate controls from sharepoint fields
                    foreach (XElement field in docSPFieldsXML.Root.Elements())
                    {
                        ObjectListBoxMetaData.AddItem(field, true, true);
                    }

                    ObjectListBoxMetaData.UpdateTextboxesLayout();
                    ObjectListBoxMetaData.SetDragPanel(_dragPanel);
                    // savedXMLTempFieldValues is assigned only by BeforeBack, so the Back snapshot
                    // keeps priority on later content type changes too.
                    if ((savedXMLTempFieldValues != null))
                    {
                        ObjectListBoxMetaData.PopulateControls(savedXMLTempFieldValues);
                    }
                    else if ((docEventMetaDataFields != null))
                    {
                        ObjectListBoxMetaData.PopulateControls(docEventMetaDataFields.Root);
                    }

                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
            finally
            {
                disablePanel.Visibility = Visibility.Collapsed;
                Loader.StopAnimation();
                if ((XMLresult != null)) XMLresult = null;
            }
        }
        /// <summary>
        /// Builds a Fields element from the loaded field definitions and keeps only the fields
        /// whose control holds a non-empty value. The value is written into each definition's Value
        /// child. The result is null when nothing has a value or definitions were never loaded. On
        /// any exception it sets _saveFieldsFailed, shows the message and returns null.
        /// </summary>
        private XElement SaveTempFieldValues(bool RemoveFormatNode)
        {
            XElement XMLDataFields = null;
            _saveFieldsFailed = false;
            try
            {
                //this code is going to save the values into a temp xml from the controls before every ok and apply is press
                if ((docSPFieldsXML == null)) return null;   
                //create the Fields node
                XMLDataFields = new XElement("Fields");
                bool blnTemp = false;
                foreach (XElement childnode in docSPFieldsXML.Root.Elements())
                {
                    
                    // The datatype and id attributes are matched by local name, so a namespace
                    // prefix does not matter; a missing attribute throws and counts as a failed
                    // save.
                    string datatype = childnode.Attributes().FirstOrDefault(a=>a.Name.LocalName == "datatype").Value.ToString().ToLower();
                    string fieldName = childnode.Attributes().FirstOrDefault(a => a.Name.LocalName == "id").Value.ToString();

                    // Each control is found by the field's id attribute.
                    string strValue = ObjectListBoxMetaData.FindValueByName(fieldName).Value;
                    if (!(string.IsNullOrEmpty(strValue))) // we only store values that have data
                    {
                        string strCustom = string.Empty;
                        //if we have a datetime only, remove the time from the format to execute
                        if ((datatype== "datetime"))
                        {
                            XElement xmlDateFormat = childnode.Element("Format");
                            if ((xmlDateFormat != null))
                            {
                                if (xmlDateFormat.Value.ToLower()== "dateonly")
                                {
                                    // A value holding a simple expression is stored as it is,
                                    // since it is not a date literal to parse.
                                    if (!strValue.Contains("<Expression Simple=\"True\""))
                                    {
                                        // A dateonly field stores only the long date text of the
                                        // current culture, dropping the time.
                                        strCustom = DateTime.Parse(strValue).ToLongDateString();
                                    }
                                }
                                // With true, the Format node is removed from docSPFieldsXML
                                // itself, so later calls no longer see it.
                                if ((RemoveFormatNode))
                                {
                                    xmlDateFormat.Remove();
                                }
                            }
                        }
                        if (strCustom != string.Empty)
                        {
                            // Every stored field must have a Value child, or this throws into the
                            // catch.
                            childnode.Element("Value").Value = strCustom;
                        }
                        else
                        {
                            childnode.Element("Value").Value = strValue;
                        }

                        //set the identifier (no change)
                        XMLDataFields.Add(childnode);
                        blnTemp = true;
                    }

                }
                if (((blnTemp == true)))
                {
                    return XMLDataFields;
                }
                return null;
            }
            catch (Exception ex)
            {
                _saveFieldsFailed = true;
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
                return null;
            }
            finally
            {
                // The return value was evaluated before this runs, so nulling the local does not
                // change what is returned.
                if ((XMLDataFields != null)) XMLDataFields = null;
            }
        }
		#endregion

		#region Dispose
        private bool _isDisposed;
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
		/// <summary>
		/// Marks the page disposed, disposes the combo and empties the field list, and drops the
		/// held documents and references. It also disposes the first page, so this page ends that
		/// page's lifetime.
		/// </summary>
		public void Dispose()
		{
            _isDisposed = true;
            if ((cboContentType != null))
            {
                cboContentType.Dispose();
                cboContentType = null;
            }
			if (ObjectListBoxMetaData != null)
			{
				ObjectListBoxMetaData.Dispose();
				ObjectListBoxMetaData.ClearItems();
			}
			if ((docEventMetaDataFields != null)) docEventMetaDataFields = null;
			if ((docWizardEventXML != null)) docWizardEventXML = null;
			if ((Loader != null)) Loader = null;
			if ((_activity != null)) _activity = null;
			if ((_dropCheckedLines != null)) _dropCheckedLines = null;
			if (_page1 != null)
			{
				_page1.Dispose();
				_page1 = null;
			}
		}
		#endregion
        #region Drag

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            ObjectListBoxMetaData.OnDragLeave(dragdata, e);
        }

        /// <summary>
        /// Drag hover is delegated to the metadata list, which reports the target under the
        /// pointer.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return ObjectListBoxMetaData.OnDragOver(dragData, e);
        }

        /// <summary>
        /// Drops are handled by the metadata list, not at page level.
        /// </summary>
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

      

        #endregion

        /// <summary>
        /// Enter in the content field advances the wizard like Next.
        /// </summary>
        private void txtContentField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizardContainer.InvokeNext();
            }
        }

        /// <summary>
        /// Enter is ignored while the metadata list reports a multiline field focused, leaving the
        /// key to that field.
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
        /// The same Enter rule applies to keys that reach the page itself.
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

	}
}
