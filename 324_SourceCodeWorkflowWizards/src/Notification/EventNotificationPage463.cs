using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.ComponentModel;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.InfoPath.Designer.Wizards.EventItemWizardPages;
using SourceCode.Workflow.Wizards;
using SourceCode.Hosting.Client.BaseAPI;
using System.Drawing.Imaging;
using SourceCode.Workflow.Wizards.Properties;
using SourceCode.Workflow.Wizards.Worklist.Taskpages;
using SourceCode.Workflow.Wizards.Notification.Resources;
using CommonMethods = SourceCode.Workflow.WizardFramework.Controls.CommonMethods;
using Common = SourceCode.Workflow.Wizards.Mail.Common;
using InfoPathCommon = SourceCode.Workflow.Wizards.Associations.Common;
using Resource = SourceCode.Workflow.Wizards.Mail.Resources.Resource;
using Windows = System.Windows;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.Notification
{
	/// <summary>
	/// Interaction logic for EventNotificationPage463.xaml
	/// </summary>
	public partial class EventNotificationPage463 : WizardPage
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventNotificationPage463"/> class.
		/// </summary>
		/// <param name="dataObject">Data Object</param>
		public EventNotificationPage463(Event dataObject)
			: base(dataObject)
		{
			InitializeComponent();

			PageHelpIndex = "41002";

			//Hook methods onto events as radio change must be done programatically and the EventToCommandTrigger is not available in .net 3.5
			radEventNotificationPage_Html.Click += new RoutedEventHandler(this.radEventNotificationPage_Html_Click);
			radEventNotificationPage_PlainText.Click += new RoutedEventHandler(this.radEventNotificationPage_PlainText_Click);
			k2txtBody.TextChanged += new TextChangedEventHandler(this.k2txtBody_TextChanged);
			// Limits which items the field browser offers for the body, using the name from the
			// resource.
			this.k2txtBody.ItemFilterByName = new List<String>() { SourceCode.Workflow.Wizards.Notification.Resources.Resource.UpdateDataField };
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventNotificationPage463"/> class.
		/// </summary>
		/// <param name="dataObject">Data Object</param>
		/// <param name="wizardHeader"></param>
		public EventNotificationPage463(Event dataObject, string wizardHeader)
			: this(dataObject)
		{
			//Hook methods onto events as radio change must be done programatically and the EventToCommandTrigger is not available in .net 3.5
			radEventNotificationPage_Html.Click += new RoutedEventHandler(this.radEventNotificationPage_Html_Click);
			radEventNotificationPage_PlainText.Click += new RoutedEventHandler(this.radEventNotificationPage_PlainText_Click);
			k2txtBody.TextChanged += new TextChangedEventHandler(this.k2txtBody_TextChanged);
			// Only this constructor subscribes FieldPartAdded. It also subscribes Click and
			// TextChanged a second time on top of the chained constructor, so those handlers run
			// twice per event.
			k2txtBody.FieldPartAdded += new FieldPartAddedHandler(this.k2txtBody_FieldPartAdded);
		}

		#endregion

		#region Vars

		/// <summary>
		/// Defines a private variable for the restricted ToolBox control.
		/// </summary>
		private FormattingToolbar _toolBar;

		private bool _bWindowContinue;
		private bool _bIsDiry;
		private MessageBodyExpanded _messageBodyExpanded;

		private bool _hasTemplateLoaded;
		private bool _isSmartActionsEnabled = false;
		private bool _isSmartActionsEnabledSet = false;

		private string _localizationResourcesBaseName = "SourceCode.Workflow.Wizards.Notification.Resources.Resource";

		#endregion

		#region Properties

		/// <summary>
		/// Gets the data object defined as the typed data object.
		/// </summary>
		private Event Event
		{
			get { return DataObject as Event; }
		}
		/// <summary>
		/// Defines whether Smart Actions are currently enabled, so that the correct template can be loaded
		/// </summary>
		public bool IsSmartActionsEnabled
		{
			// Evaluated lazily and only once. The flag is set before connecting, so a connection
			// failure here is not retried and leaves the value false.
			get
			{
				if (!_isSmartActionsEnabledSet)
				{
					_isSmartActionsEnabledSet = true;
					var client = new SourceCode.EventBus.ClientAPI.Client();
					client.CreateConnection();

					using (var connection = client.Connection)
					{
						connection.Open(SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());
						_isSmartActionsEnabled = client.IsMessageBusListenersEnabled();
					}

				}
				return _isSmartActionsEnabled;
			}
		}

		#endregion 

		#region WizardPage Overrides

		/// <summary>
		/// This method is called just after the creation of the page when is initializing the dialog page (except the 
		/// wizard main page because it is not a dialog page itself).
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			Enabled = true;

			InitializeResources(this);
		}

		/// <summary>
		/// The wizard framework calls this method when activating the current page in wizard mode.
		/// </summary>
		protected override bool OnActivate()
		{
			try
			{
				InitializeK2Resources();
				SetControlsFromDataObject();
				return true;
			}
			catch (Exception ex)
			{
				InfoPathCommon.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Occurs when the user clicks Finish from the wizard.
		/// </summary>
		protected override bool OnFinish()
		{
			try
			{
				bool bValidated = ValidatePage();

				if (bValidated)
				{
					SetDataObjectFromControls();
				}

				// The wizard finishes even when validation fails. Only an exception blocks it.
				return true;
			}
			catch (Exception ex)
			{
				InfoPathCommon.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The wizard framework calls this method when validating the current page.
		/// </summary>
		protected override bool OnValidate()
		{
			try
			{
				bool bValidated = ValidatePage();

				return bValidated;
			}
			catch (Exception ex)
			{
				InfoPathCommon.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// The wizard framework calls this method when deactivating the page.
		/// </summary>
		protected override bool OnDeactivate()
		{
			// if any validation is done, or data saved when moving back and forth this is the place to act on it.
			SetDataObjectFromControls();
			return true;
		}

		/// <summary>
		/// Releases the toolbar, the expanded message window and the text box event handlers.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				//dispose events and variables here...
				if (_toolBar != null)
					_toolBar.Dispose();

				if (_messageBodyExpanded != null)
					_messageBodyExpanded.Dispose();

				if (k2txtBody != null)
				{
					// The PreparingFieldPart handler is attached in XAML and detached here
					// together with FieldPartAdded.
					k2txtBody.PreparingFieldPart -= new EventHandler<K2FieldPartEventArgs>(k2txtBody_PreparingFieldPart);
					k2txtBody.FieldPartAdded -= new FieldPartAddedHandler(k2txtBody_FieldPartAdded);
				}
			}

			if (_toolBar != null)
				_toolBar = null;

			if (_messageBodyExpanded != null)
				_messageBodyExpanded = null;

			//call parent dispose to clean up unmanaged resources
			base.Dispose(disposing);
		}
		#endregion

		#region Wizard Events

		/// <summary>
		/// Handles the Loaded event of the WizardPage control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				InitializeK2Resources();
				SetControlsFromDataObject();
			}
			catch (Exception ex)
			{
				InfoPathCommon.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}

		#endregion

		#region Radio Button Events

		/// <summary>
		/// Plain Text button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void radEventNotificationPage_PlainText_Click(object sender, RoutedEventArgs e)
        {
            if (radEventNotificationPage_PlainText.IsChecked == true)
            {
                // HTML formatting is removed first so plain-text mode does not keep markup from
                // the HTML editor.
                k2txtBody.ClearHTMLFormatting();

                if (_toolBar != null)
                    SetBodyFormatting(false);

                k2txtBody.EnableFormatting = false;

                // The standard text template is loaded only when the body has no parts, so
                // switching formats never overwrites content the user has written.
                if (k2txtBody.K2Field.Parts.Count == 0)
                {
                    k2txtBody.HTML.Parts.Clear();
                    k2txtBody.K2Field = GetMessageTemplate("TEXT");
                }

                labelPreview.Visibility = Visibility.Hidden;
            }
        }

		/// <summary>
		/// Gets the static text template for the specified message type
		/// </summary>
		/// <param name="type">notification message type, e.g. "TEXT" or "HTML"</param>
		/// <returns></returns>
		private K2Field GetMessageTemplate(String type)
		{
			K2Field modifiedTemplate = new K2Field(Event.EventItem);
			string template = string.Empty;
			
			StreamReader reader = null;
			// INSTALLDIR is read from this key to locate the template files under Bin. If the key
			// or the value is absent, the calls below throw.
			Microsoft.Win32.RegistryKey pRegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\SourceCode\\BELBERA\\BELBERA STUDIO");
			try
			{
				// A type other than "TEXT" or "HTML" leaves the template empty. The method then
				// returns an empty field built on the event item.
				switch (type.ToUpper())
				{
					case "TEXT":
						if (IsSmartActionsEnabled)
							reader = File.OpenText(pRegistryKey.GetValue("INSTALLDIR").ToString() + "/Bin/SourceCode.Workflow.Wizards.Notification_TEXT_Template_SmartActions_Enabled");
						else
							reader = File.OpenText(pRegistryKey.GetValue("INSTALLDIR").ToString() + "/Bin/SourceCode.Workflow.Wizards.Notification_TEXT_Template");
						template = reader.ReadToEnd();
						break;
					case "HTML":
						if (IsSmartActionsEnabled)
							reader = File.OpenText(pRegistryKey.GetValue("INSTALLDIR").ToString() + "/Bin/SourceCode.Workflow.Wizards.Notification_HTML_Template_SmartActions_Enabled");
						else
							reader = File.OpenText(pRegistryKey.GetValue("INSTALLDIR").ToString() + "/Bin/SourceCode.Workflow.Wizards.Notification_HTML_Template");
						template = reader.ReadToEnd();
						break;
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
				reader = null;
			}

			// Tags are used instead of inlined parts because context properties can come out of
			// order when decorator parts are involved.
			if (!string.IsNullOrEmpty(template))
			{
				// Context properties can come out of order when decorator parts are needed, so the template
				// holds constant tags which are replaced with the appropriate K2Field parts.
				string recipientTag = "[PARTICIPANTNAME]";
				string taskItemUrlTag = "[TASKITEMURL]";
				string configuredActionsTag = "[CONFIGUREDACTIONS]";
				string standardActionsTag = "[STANDARDACTIONS]";
				string worklistserialnumberTag = "[WORKLISTITEM_SERIALNUMBER]";

				List<string> tagsInSequence = new List<string>();
				tagsInSequence.Add(recipientTag);
				tagsInSequence.Add(taskItemUrlTag);
				tagsInSequence.Add(configuredActionsTag);
				tagsInSequence.Add(standardActionsTag);
				tagsInSequence.Add(worklistserialnumberTag);
				// Tags are ordered by where they sit in the template text, because the substring loop
				// below only walks forward. Example: template "[TASKITEMURL] ... [PARTICIPANTNAME]"
				// gives the order URL, PARTICIPANTNAME. A tag missing from the template gets IndexOf
				// -1 and comes first; the substitution loop skips it when it is not found.
				List<string> ExpectedTagOrder = new List<string>(tagsInSequence);
				ExpectedTagOrder.Sort((a, b) => template.IndexOf(a).CompareTo(template.IndexOf(b)));

				var replacementPairs = new Dictionary<string, K2FieldPart>();
				replacementPairs.Add(recipientTag, new K2Field(new WorkflowContextFieldPart(WorkflowContextProperty.ActivityInstanceDestUserDisplayName))
				{
					FormattingOptions = "<font:Verdana><size:10>",
					VirtualizingFieldPart = new ValueTypePart("{Recipient DisplayName}")
				});
				replacementPairs.Add(taskItemUrlTag, new WorkflowContextFieldPart(WorkflowContextProperty.WorklistItemUrl)
				{
					FormattingOptions = "<font:Verdana><size:10>"
				});

				// Decorator parts render a multi-value list either as HTML or as plain text. This
				// must match the message type requested.
				DecoratorPartFormatOptions decoratorPartFormatOption = (type.ToUpper() == "HTML") ? DecoratorPartFormatOptions.Html : DecoratorPartFormatOptions.PlainText;

				// The context part is disposed when this block ends, even though the decorator
				// that wraps it stays in the dictionary.
				using (WorkflowContextFieldPart contextFieldPart_configured = new WorkflowContextFieldPart(WorkflowContextProperty.WorklistConfiguredActions))
				{
					contextFieldPart_configured.FormattingOptions = "<font:Verdana><size:10>";
					replacementPairs.Add(configuredActionsTag, new DecoratorPart(contextFieldPart_configured) { DecoratorPartOption = DecoratorPartOptions.BulletedList, DecoratorPartFormatOption = decoratorPartFormatOption, DecoratorBullet = "• " });
				}

				using (WorkflowContextFieldPart contextFieldPart_standard = new WorkflowContextFieldPart(WorkflowContextProperty.WorklistStandardActions))
				{
					contextFieldPart_standard.FormattingOptions = "<font:Verdana><size:10>";
					replacementPairs.Add(standardActionsTag, new DecoratorPart(contextFieldPart_standard) { DecoratorPartOption = DecoratorPartOptions.BulletedList, DecoratorPartFormatOption = decoratorPartFormatOption, DecoratorBullet = "• " });
				}

				replacementPairs.Add(worklistserialnumberTag, new WorkflowContextFieldPart(WorkflowContextProperty.WorklistItemSerialNumber)
				{
					FormattingOptions = "<font:Verdana><size:10>"
				});

				int beginIndex = 0;
				int currentIndex = 0;
				int tagCount = 0;
				foreach (string tagName in ExpectedTagOrder)
				{
					// IndexOf finds only the first occurrence of each tag. A second copy of the
					// same tag stays in the text as literal characters.
					currentIndex = template.IndexOf(tagName);
					if (currentIndex > -1)
					{
						// The length is currentIndex - beginIndex. If a tag were found before a
						// tag already consumed, this would go negative and Substring would throw.
						// The ordering above exists to prevent that. Example: "Hi
						// [PARTICIPANTNAME], open [TASKITEMURL]" yields the parts "Hi ",
						// recipient, ", open ", url, "".
						modifiedTemplate.Parts.Add(template.Substring(beginIndex, currentIndex - beginIndex));
						modifiedTemplate.Parts.Add(replacementPairs[tagName]);
						beginIndex = currentIndex + tagName.Length;
					}
					tagCount++;
					// The trailing text after the last substituted tag is added only once, on the
					// final tag in the order, whether or not that tag was found.
					if (tagCount == ExpectedTagOrder.Count && currentIndex < template.Length)
						modifiedTemplate.Parts.Add(template.Substring(beginIndex, template.Length - beginIndex));
				}

				//Need to set type to Verdana 10
				if (type.ToUpper() == "HTML")
				{
					// The HTML template is first set as plain parts on a temporary Verdana 10 text
					// box. Its HTML output is then taken as the result. The parts of the
					// intermediate field are cleared before the field is replaced by the text
					// box's HTML field.
					using (K2TextBox k2txt = new K2TextBox())
					{
						k2txt.FontFamily = new FontFamily("Verdana");
						k2txt.FontSize = Double.Parse("10");
						k2txt.K2Field = modifiedTemplate;
						modifiedTemplate.Parts.Clear();
						modifiedTemplate = k2txt.HTML;
					}
				}
			}
		
			return modifiedTemplate;
		}

		/// <summary>
		/// HTML button checked event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void radEventNotificationPage_Html_Click(object sender, RoutedEventArgs e)
        {
            if (radEventNotificationPage_Html.IsChecked.Value == true)
            {
                if (_toolBar != null)
                    SetBodyFormatting(true);

                k2txtBody.EnableFormatting = true;

                // Same rule as plain text: an empty body is filled with the HTML template, and
                // existing content is kept.
                if (k2txtBody.K2Field.Parts.Count == 0)
                {
                    k2txtBody.HTML.Parts.Clear();
                    k2txtBody.HTML = GetMessageTemplate("HTML");
                }

                // The preview link only makes sense for a loaded HTML template, so it is shown
                // only in HTML mode when one is loaded.
                labelPreview.Visibility = _hasTemplateLoaded ? Visibility.Visible : Visibility.Hidden;
            }
        }

        #endregion

		#region Image Events

		/// <summary>
		/// Full Screen Image MouseEnter event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void imgFullScreen_MouseEnter(object sender, MouseEventArgs e)
		{
			imgFullScreen.Cursor = Cursors.Hand;
		}

		/// <summary>
		/// Full Screen Image MouseDown event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void imgFullScreen_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_messageBodyExpanded = new MessageBodyExpanded(this.DataObject);

			_messageBodyExpanded.Width = 750;
			_messageBodyExpanded.Height = 550;
			_messageBodyExpanded.HasTemplateLoaded = this._hasTemplateLoaded;

			IModalWindow modalWindow = this.Wizard.Host.ShowModalWindow(new IWizardPage[] { _messageBodyExpanded },
				new System.Drawing.Size(Convert.ToInt32(_messageBodyExpanded.Width), Convert.ToInt32(_messageBodyExpanded.Height)),
				false);

			_messageBodyExpanded.K2TxTBody.ParentWindow = (Window)modalWindow.AvalonWindowObject;

			// The expanded window edits a clone. Changes come back only through the OK/Finish
			// handler, so Cancel leaves the page body untouched.
			if (radEventNotificationPage_Html.IsChecked.Value == true)
				_messageBodyExpanded.K2Field = k2txtBody.HTML.Clone<K2Field>();
			else
				_messageBodyExpanded.K2Field = k2txtBody.K2Field.Clone<K2Field>();

			_messageBodyExpanded.IsHTML = radEventNotificationPage_Html.IsChecked.Value;

			modalWindow.SetTitle(Resource.labelWizard_Heading);

			//Hook up modal events
			modalWindow.FinishClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modalWindow_OKClicked);
			modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modalWindow_OKClicked);
			modalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(this.modalWindow_CancelClicked);

			// Reset on every open. Cancel clears this flag, and the OK handler copies the edited
			// field back only while it is still true.
			_bWindowContinue = true;

			modalWindow.Show();
		}

		/// <summary>
		/// Modal cancel click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void modalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			_bWindowContinue = false;
		}

		/// <summary>
		/// Modal confirm click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void modalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
		{
			if (_bWindowContinue == true)
			{
				K2Field expField = new K2Field(Event.EventItem);

				expField = _messageBodyExpanded.K2Field.Clone<K2Field>();

				// The edited field is written back to the representation that matches the current
				// format: HTML in HTML mode, K2Field otherwise.
				if (radEventNotificationPage_Html.IsChecked.Value == true)
					k2txtBody.HTML = expField;
				else
					k2txtBody.K2Field = expField;
			}
		}

		#endregion

		#region Text Box Events

		/// <summary>
		/// K2 Text BOX text changed event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void k2txtBody_TextChanged(object sender, TextChangedEventArgs e)
		{
			_bIsDiry = true;
		}

		#endregion

		#region Toolbar Events

		/// <summary>
		/// Handles the SelectHtmlTemplateClick event of the _toolBar control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectHtmlTemplateClick(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.Filter = "HTML Files" + "|*.htm;*.html";
			openFileDialog.Multiselect = false;

			if (openFileDialog.ShowDialog().GetValueOrDefault())
			{
				using (System.IO.TextReader reader = new System.IO.StreamReader(openFileDialog.OpenFile()))
				{
					// The whole file is stored as one literal value part, not parsed into field
					// parts. It then has to be saved with IsHTMLTemplate set so it is read back as
					// a K2Field.
					k2txtBody.K2Field = new K2Field(new ValueTypePart(reader.ReadToEnd()));
				}
				_hasTemplateLoaded = true;

				ToggleCustomControls(true);
				labelPreview.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Handles the ClearHtmlTemplateClick event of the _toolBar control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ClearHtmlTemplateClick(object sender, RoutedEventArgs e)
		{
			// The body is reset to a single empty value part. In plain-text or HTML mode the body
			// is then non-empty in part count, so switching radios will not reload the standard
			// template.
			k2txtBody.K2Field = new K2Field(new ValueTypePart());
			k2txtBody.IsReadOnly = false;
			_hasTemplateLoaded = false;
			labelPreview.Visibility = Visibility.Hidden;

			//enable design mode controls
			ToggleCustomControls(true);
		}

		/// <summary>
		/// Handles the PreviewHtmlClick event of the _toolBar control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PreviewHtmlClick(object sender, RoutedEventArgs e)
		{
			PreviewMessage previewDialog = new PreviewMessage(k2txtBody.K2Field);
			previewDialog.ShowDialog();
		}

		#endregion

		#region K2TextBox Events

		/// <summary>
		/// Handles the PreparingFieldPart event of the k2txtBody control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void k2txtBody_PreparingFieldPart(object sender, K2FieldPartEventArgs e)
		{
			e.FieldPart = PrepareFieldPart(e.FieldPart);
		}

		/// <summary>
		/// Handles the FieldPartAdded event of the k2txtBody control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void k2txtBody_FieldPartAdded(object sender, Authoring.K2FieldPart part)
		{
			if (Mail.Common.CanWrapWorkflowContextFieldPartAsComment(part))
			{
				WrapWorkflowComments(part, ref this.k2txtBody);
			}
		}

		#endregion

		#region HTML Tag Wrapping

		/// <summary>
		/// Wraps the workflow comments.
		/// </summary>
		/// <param name="part">The part.</param>
		/// <param name="k2txtBody">The k2txt body.</param>
		private void WrapWorkflowComments(Authoring.K2FieldPart part, ref K2TextBox k2txtBody)
		{
			Mail.Common.WrapWorkflowComments(part, ref k2txtBody);
			// Formatting is cleared only in plain-text mode. In HTML mode the wrapped comment
			// keeps the editor's formatting.
			if (!k2txtBody.EnableFormatting)
			{
				//do not clear formattings if HTML editor is being used.
				k2txtBody.ClearHTMLFormatting();
				//setting Formatting toolbar
				if (_toolBar != null)
					this.SetBodyFormatting(false);
			}
		}

		#endregion

		#region ISInitializableWizardPage Implementation

		/// <summary> 
		/// Initializes the resources
		/// </summary>
		/// <param name="page"></param>
		private void InitializeResources(SourceCode.Workflow.WizardFramework.WizardPage page)
		{
			using (SourceCode.Workflow.WizardFramework.Localization.ResManager resManager = new SourceCode.Workflow.WizardFramework.Localization.ResManager(_localizationResourcesBaseName))
			{
				resManager.InitializeResources(page);

				//Set images
				imgFullScreen.Source = CommonMethods.CreateBitmapFromSource(Resource.FullScreenImage, ImageFormat.Png);
			}
		}

		/// <summary>
		/// Initializes K2 resources.
		/// </summary>
		private void InitializeK2Resources()
		{
			this.k2txtBody.ContextBrowserButton = cmdK2txtBody;
			this.k2txtBody.VerticalContentAlignment = VerticalAlignment.Top;
			this.k2txtBody.CollapseRequiredVisualSpace = true;
			this.k2txtBody.AcceptsReturn = true;
			this.k2txtBody.AcceptsTab = true;

			// The toolbar is created and added only on the first call. Both OnActivate and Loaded call
			// this method, so it can run more than once.
			if (_toolBar == null)
			{
				_toolBar = new FormattingToolbar(this.k2txtBody);
				_toolBar.SelectHtmlTemplateClick += new EventHandler<RoutedEventArgs>(SelectHtmlTemplateClick);
				_toolBar.ClearHtmlTemplateClick += new EventHandler<RoutedEventArgs>(ClearHtmlTemplateClick);
				_toolBar.PreviewHtmlClick += new EventHandler<RoutedEventArgs>(PreviewHtmlClick);
				_toolBar.Margin = new Thickness(0, 0, 0, -1);
				_toolBar.SelectionControlsHeight = 20;

				grdToolBar.Children.Add(_toolBar);
			}

			//Fill labelPreview textblock
			txbPreviewMessage.Text = SourceCode.Workflow.Wizards.Notification.Resources.Resource.txbPreviewMessage;

			if (radEventNotificationPage_Html.IsChecked == true)
			{
				_toolBar.IsEnabled = true;
				k2txtBody.EnableFormatting = true;
			}
			else
			{
				_toolBar.IsEnabled = false;
				k2txtBody.EnableFormatting = false;
			}

			// The plugin context is the event's notification message, so field browsing works
			// against that message.
			k2txtBody.PluginContext = this.Event.EventItem.NotificationMessage;
		}
		#endregion

		#region SetControlsFromDataObject and SetDataObjectFromControls Implementation

		/// <summary>
		/// Sets the controls from data object.
		/// </summary>
		private void SetControlsFromDataObject()
		{
			_hasTemplateLoaded = this.Event.EventItem.NotificationMessage.IsHTMLTemplate;

			//Set radios
			if (this.Event.EventItem.NotificationMessage.HTMLEmail)
				radEventNotificationPage_Html.IsChecked = true;
			else
				radEventNotificationPage_PlainText.IsChecked = true;

			//Set body
			if (this.Event.EventItem.NotificationMessage.HTMLEmail && !this.Event.EventItem.NotificationMessage.IsHTMLTemplate)
			{
				k2txtBody.HTML = this.Event.EventItem.NotificationMessage.Body;
				if (_toolBar != null)
					this._toolBar.Refresh();
			}
			else
			{
				k2txtBody.K2Field = this.Event.EventItem.NotificationMessage.Body;
			}

			//Set toolbar
			if (_toolBar != null)
			{
				_toolBar.SetHtmlTemplateControlsState(_hasTemplateLoaded);
			}

			// Collapsed rather than Hidden here, so the row takes no space when the page first
			// loads without a template.
			labelPreview.Visibility = (_hasTemplateLoaded && this.Event.EventItem.NotificationMessage.HTMLEmail) ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Sets the data object from controls.
		/// </summary>
		private void SetDataObjectFromControls()
		{
			//Set radios
			this.Event.EventItem.NotificationMessage.HTMLEmail = radEventNotificationPage_Html.IsChecked.Value;
			// IsHTMLTemplate must be written before the body branch below, because that branch
			// reads it.
			this.Event.EventItem.NotificationMessage.IsHTMLTemplate = this._hasTemplateLoaded;

			// Decorator format options are aligned with the chosen format before the body is
			// copied out, so stored decorators render lists correctly.
			SetDecoratorPartsFormatting();

			//Set body
			if (this.Event.EventItem.NotificationMessage.HTMLEmail && !this.Event.EventItem.NotificationMessage.IsHTMLTemplate)
				this.Event.EventItem.NotificationMessage.Body = k2txtBody.HTML;
			else
				this.Event.EventItem.NotificationMessage.Body = k2txtBody.K2Field;
		}
		#endregion 

		#region Helper

		/// <summary>
		/// Toggles the _custom controls.
		/// </summary>
		/// <param name="state">if set to <c>true</c> [state].</param>
		private void ToggleCustomControls(bool state)
		{
			labelEventNotificationPage_MessageFormat.IsEnabled = state;
			radEventNotificationPage_PlainText.IsEnabled = state;
			radEventNotificationPage_Html.IsEnabled = state;

			imgFullScreen.IsEnabled = state;

			//message text box
			k2txtBody.IsEnabled = state;
			k2txtBody.IsReadOnly = !state;
			cmdK2txtBody.IsEnabled = state;
			// Disabling the custom controls also discards the body contents.
			if (!state)
				k2txtBody.K2Field = new K2Field(Event.EventItem);

			this.grdToolBar.IsEnabled = state;
			_toolBar.IsEnabled = state;
			this.SetBodyFormatting(state);
		}

		/// <summary>
		/// Enables/Disables all the body formatting controls.
		/// </summary>
		/// <param name="state">if set to <c>true</c> [state].</param>
		private void SetBodyFormatting(bool state)
		{

			_toolBar.IsEnabled = state;

			// With a loaded template, the formatting buttons are off and only the template buttons
			// are available. Without one, the reverse applies. Both are off when state is false.
			_toolBar.SetFormattingControlsState(state && !_hasTemplateLoaded);
			_toolBar.SetHtmlTemplateControlsState(state && _hasTemplateLoaded);

			k2txtBody.EnableFormatting = (state && !_hasTemplateLoaded);
		}

		#endregion

		#region OnFinished Helper Methods

		/// <summary>
		/// Validates the page, using the page's validation rules + any build in to the EJS Wizard Framework.
		/// </summary>
		/// <returns> A Boolean value indicates whether the page  validation passed (true) or failed (false).</returns>
		private bool ValidatePage()
		{
			//Just return true at present as there are no validation rules
			return true;
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		/// <returns></returns>
		private bool Save()
		{
			return true;
		}
		#endregion

		/// <summary>
		/// Workflow context properties about the task recipient get wrapped in a K2Field with a
		/// readable placeholder for display. Any other part is returned unchanged.
		/// </summary>
		static internal K2FieldPart PrepareFieldPart(K2FieldPart fieldPart)
		{
			WorkflowContextFieldPart workflowContext = fieldPart as WorkflowContextFieldPart;
			if (workflowContext == null)
			{
				return fieldPart;
			}

			switch (workflowContext.WorkflowContextProperty)
			{
				case WorkflowContextProperty.ActivityInstanceDestUserEmail:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient Email}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserFQN:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient Fqn}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserLabel:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient Label}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserManagedUsers:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient ManagedUsers}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserManager:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient Manager}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserName:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient Name}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserDisplayName:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient DisplayName}")
					};
					break;
				case WorkflowContextProperty.ActivityInstanceDestUserDescription:
					fieldPart = new K2Field(fieldPart)
					{
						VirtualizingFieldPart = new ValueTypePart("{Recipient Description}")
					};
					break;
			}
			return fieldPart;
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			PreviewMessage previewDialog = new PreviewMessage(k2txtBody.K2Field);
			previewDialog.ShowDialog();
		}

		/// <summary>
		/// Sets the formatting options for decorator parts (dependent on whether HTML or plaintext format). This option
		/// changes how the list of values is rendered when there are multiple values.
		/// </summary>
		private void SetDecoratorPartsFormatting()
		{
			// Decorators can sit in either representation of the body, so both the field parts and
			// the HTML parts are updated.
			foreach (var decoratorPart in this.k2txtBody.FieldParts)
			{
				if (decoratorPart is DecoratorPart)
				{
					if (radEventNotificationPage_Html.IsChecked == true)
						((DecoratorPart)decoratorPart).DecoratorPartFormatOption = DecoratorPartFormatOptions.Html;
					else
						((DecoratorPart)decoratorPart).DecoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
				}
			}
			//now repeat for the Html template.
			foreach (var decoratorPart in this.k2txtBody.HTML.Parts)
			{
				if (decoratorPart is DecoratorPart)
				{
					if (radEventNotificationPage_Html.IsChecked == true)
						((DecoratorPart)decoratorPart).DecoratorPartFormatOption = DecoratorPartFormatOptions.Html;
					else
						((DecoratorPart)decoratorPart).DecoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
				}
			}

		}
	}
}
