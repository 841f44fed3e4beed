#region Using Directives

using System;
using System.Text;
using System.Windows.Threading;
using System.Xml.Linq;
using C1.Silverlight;
using C1.Silverlight.RichTextBox;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Escalations;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using C1.Silverlight.Resources;
using System.Text.RegularExpressions;
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using static Sourcecode.WebDesigner.Designer.Page;

#endregion

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
	///<summary>
	///This class defines the methods associated with email iDesigner plugin
	///</summary>
	public partial class EscalationEmail : UserControl, IPlugin, IDisposable, IDragDrop, IWizardControl
	{
		#region Private ReadOnlyData

		private Thickness subjectLbl;
		private Thickness subjectTxt;
		private Thickness formatLbl;
		private Thickness formatBtn1;
		private Thickness formatBtn2;
		private Thickness richText;
		private double topBorder;
		private bool isTwistyClicked;
		private bool isEscalation;
		private bool isFirst;

		#endregion

		#region Private Data

		private bool _isExpanded;
		private bool _maximized;
		private Thickness _oldEmailMargin;
		private bool _isDisposed;
		private bool _isLoaded;
		private Size _originalSize;

		#endregion

		#region Plug-In Events

		/// <summary>
		/// Occurs when a key is pressed.
		/// </summary>
		public event EventHandler<KeyEventArgs> KeyDown;

		#endregion

		#region Constructors

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Constructor
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public EscalationEmail()
		{
			InitializeComponent();
			// Captured straight after InitializeComponent, before any layout change.
			// handleOnChanged restores these on collapse.
			subjectLbl = SubjectLabel.Margin;
			subjectTxt = MessageSubject.Margin;
			formatLbl = MessageFormatHeading.Margin;
			formatBtn1 = Html.Margin;
			formatBtn2 = Text.Margin;
			richText = richTextBox.Margin;
			topBorder = TopBorder.Height;
			// The subject and body stay disabled until CheckUIStatus runs from Initialize or
			// populateControl.
			richTextBox.IsEnabled = false;

			MessageSubject.IsEnabled = false;
			MessageSubject.EnableSimpleExpressions(false);
			MessageFrom.EnableSimpleExpressions(false);
			MessageTo.EnableSimpleExpressions(false);
			txtBcc.EnableSimpleExpressions(false);
			txtCC.EnableSimpleExpressions(false);
			MessageFrom.DisableMultipleDrop();
			MessageAttachment.DisableUserType();
			MessageFrom.TrimSpaces();
			MessageTo.TrimSpaces();
			txtBcc.TrimSpaces();
			txtCC.TrimSpaces();

			// The item data is what GetResultXml saves, not the list order: Low 1, Normal 0, High
			// 2. Normal (0) is preselected.
			ImportanceBox.AddItem("Low", 1);
			ImportanceBox.AddItem("Normal", 0);
			ImportanceBox.AddItem("High", 2);
			ImportanceBox.SelectedItemData = 0;
			ImportanceBox.Select();

			// In the collapsed start, Subject and Format use the From and Cc slots (tops 54 and
			// 84) until the twisty expands.
			SendToGrid.Visibility = Visibility.Collapsed;
			requiredFromField.Visibility = Visibility.Collapsed;
			lblFrom.Visibility = Visibility.Collapsed;
			MessageFrom.Visibility = Visibility.Collapsed;
			AttachmentLabel.Visibility = Visibility.Collapsed;
			MessageAttachment.Visibility = Visibility.Collapsed;
			Importance.Visibility = Visibility.Collapsed;
			ImportanceBox.Visibility = Visibility.Collapsed;
			lblBcc.Visibility = Visibility.Collapsed;
			txtBcc.Visibility = Visibility.Collapsed;
			lblCC.Visibility = Visibility.Collapsed;
			txtCC.Visibility = Visibility.Collapsed;

			richTextBox.MaximizeClicked += richTextBox_MaximizeClicked;
			richTextBox.OnPreviewClicked += richTextBox_PreviewClicked;
			Twisty.OnTwistyStateChanged += Twisty_OnTwistyStateChanged;
			MessageAttachment.txtValue.BeforeDrop += messageAttachment_beforeDrop;
			// Address fields get a ';' before each dropped item; see address_beforeDrop.
			MessageTo.txtValue.BeforeDrop += address_beforeDrop;
			txtCC.txtValue.BeforeDrop += address_beforeDrop;
			txtBcc.txtValue.BeforeDrop += address_beforeDrop;
			richTextBox.richTextBox.BeforeDrop += body_beforeDrop;
		}

		#endregion

		#region OnTwistyStateChanged EventHandler

		/// <summary>
		/// Handles the OnTwistyStateChaned event.
		/// </summary>
		/// <param name="isExpanded">True if expanded</param>
		void Twisty_OnTwistyStateChanged(bool isExpanded)
		{
			// _isExpanded decides whether From is offered as a drop target in OnDragOver.
			_isExpanded = isExpanded;
			handleOnChanged(isExpanded);
		}

		#endregion

		#region OnMaximizeClicked Event Handler

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Event indicates users did click the maximize button.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private void richTextBox_MaximizeClicked(object sender, EventArgs e)
		{
			// Each click toggles. The margin saved when maximizing is put back on the next click.
			_maximized = !_maximized;

			if (_maximized)
			{
				_oldEmailMargin = richTextBox.Margin;
				richTextBox.Margin = new Thickness(0);
			}
			else
			{
				richTextBox.Margin = _oldEmailMargin;
			}
		}

		#endregion

		#region PreviewClicked Event Handler

		void richTextBox_PreviewClicked(bool state)
		{
			Html.IsEnabled = state;
			Text.IsEnabled = state;
		}

		#endregion

		#region Private Methods

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Resize the text box according to source
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void handleOnChanged(bool collapsed)
		{
			// The parameter is true when the twisty reports expanded, despite its name, and true
			// shows the extra address rows. Rows sit 27 pixels apart (To 27, From 54, Cc 81, Bcc
			// 108, Attachment 135, Importance 162). A shift of 135 moves the subject from 54 to
			// 189, just below the importance row.
			double expandSize = 135;

			if (!collapsed)
			{
				requiredFromField.Visibility = Visibility.Collapsed;
				lblFrom.Visibility = Visibility.Collapsed;
				MessageFrom.Visibility = Visibility.Collapsed;
				AttachmentLabel.Visibility = Visibility.Collapsed;
				MessageAttachment.Visibility = Visibility.Collapsed;
				lblBcc.Visibility = Visibility.Collapsed;
				txtBcc.Visibility = Visibility.Collapsed;
				lblCC.Visibility = Visibility.Collapsed;
				txtCC.Visibility = Visibility.Collapsed;

				// Collapsing restores the margins captured in the constructor instead of
				// subtracting, so repeated toggles cannot drift.
				SubjectLabel.Margin = subjectLbl;
				MessageSubject.Margin = subjectTxt;
				MessageFormatHeading.Margin = formatLbl;
				Html.Margin = formatBtn1;
				Text.Margin = formatBtn2;
				richTextBox.Margin = richText;
				TopBorder.Height = topBorder;
				Importance.Visibility = Visibility.Collapsed;
				ImportanceBox.Visibility = Visibility.Collapsed;

				MessageTo.TabIndex = 0;
				MessageSubject.TabIndex = 1;
			}
			else
			{
				if (isEscalation)
				{
					// Escalation mode hides the importance row, so the shift is one row shorter:
					// 135 - 27 = 108.
					expandSize = expandSize - 27;
				}

				// Tells ShowSendToCheckboxes that the address rows were just shown at their XAML
				// positions and must move below the send-to check boxes.
				isTwistyClicked = true;
				requiredFromField.Visibility = Visibility.Visible;
				lblFrom.Visibility = Visibility.Visible;
				MessageFrom.Visibility = Visibility.Visible;
				AttachmentLabel.Visibility = Visibility.Visible;
				MessageAttachment.Visibility = Visibility.Visible;
				Importance.Visibility = Visibility.Visible;
				ImportanceBox.Visibility = Visibility.Visible;
				lblBcc.Visibility = Visibility.Visible;
				txtBcc.Visibility = Visibility.Visible;
				lblCC.Visibility = Visibility.Visible;
				txtCC.Visibility = Visibility.Visible;

				MessageTo.TabIndex = 0;
				MessageFrom.TabIndex = 1;
				txtCC.TabIndex = 2;
				txtBcc.TabIndex = 3;
				MessageAttachment.TabIndex = 4;
				MessageSubject.TabIndex = 5;

				//Get the margin for next controls according to collapsed or expanded state
				SubjectLabel.Margin = new Thickness(SubjectLabel.Margin.Left, SubjectLabel.Margin.Top + expandSize,
													SubjectLabel.Margin.Right, SubjectLabel.Margin.Bottom);
				MessageSubject.Margin = new Thickness(MessageSubject.Margin.Left, MessageSubject.Margin.Top + expandSize,
														 MessageSubject.Margin.Right, MessageSubject.Margin.Bottom);
				MessageFormatHeading.Margin = new Thickness(MessageFormatHeading.Margin.Left, MessageFormatHeading.Margin.Top + expandSize,
														 MessageFormatHeading.Margin.Right, MessageFormatHeading.Margin.Bottom);
				Html.Margin = new Thickness(Html.Margin.Left, Html.Margin.Top + expandSize,
														 Html.Margin.Right, Html.Margin.Bottom);
				Text.Margin = new Thickness(Text.Margin.Left, Text.Margin.Top + expandSize,
														 Text.Margin.Right, Text.Margin.Bottom);
				richTextBox.Margin = new Thickness(richTextBox.Margin.Left, richTextBox.Margin.Top + expandSize,
														 richTextBox.Margin.Right, richTextBox.Margin.Bottom);

				// Replaces the captured 103 so the grey band covers the shown rows. In escalation
				// mode ShowSendToCheckboxes adds 22 more, giving 260.
				TopBorder.Height = 238;

			
			}

			// The collapse branch restores pre-escalation margins, so the send-to layout is
			// reapplied after every toggle. The body also moves 2 more pixels down.
			if (isEscalation)
			{
				ShowSendToCheckboxes();
				richTextBox.Margin = new Thickness(richTextBox.Margin.Left, richTextBox.Margin.Top + 2,
														 richTextBox.Margin.Right, richTextBox.Margin.Bottom);
			}
		}

		/// <summary>
		/// Shows the check boxes in case of the escalation
		/// </summary>
		public void ShowSendToCheckboxes()
		{
			// Set first so that later twisty toggles reapply this layout through handleOnChanged.
			isEscalation = true;
			Importance.Visibility = Visibility.Collapsed;
			ImportanceBox.Visibility = Visibility.Collapsed;
			// The page grows from 450 to 500 to fit the send-to row, so RequiredHeight then
			// reports 495.
			this.Height = 500;

			SendToGrid.Visibility = Visibility.Visible;

			// One row for the send-to check boxes, which sit at top 52 directly under To.
			double additionalHeight = 22;

			// Right after an expand, the address rows move down 22, so From lands at 79, below the
			// check boxes. The flag is then cleared so the next call takes the other branch.
			if (isTwistyClicked)
			{
				requiredFromField.Margin = new Thickness(requiredFromField.Margin.Left, requiredFromField.Margin.Top + additionalHeight,
									requiredFromField.Margin.Right, requiredFromField.Margin.Bottom);
				lblFrom.Margin = new Thickness(lblFrom.Margin.Left, lblFrom.Margin.Top + additionalHeight,
									lblFrom.Margin.Right, lblFrom.Margin.Bottom);
				MessageFrom.Margin = new Thickness(MessageFrom.Margin.Left, MessageFrom.Margin.Top + additionalHeight,
									MessageFrom.Margin.Right, MessageFrom.Margin.Bottom);
				lblCC.Margin = new Thickness(lblCC.Margin.Left, lblCC.Margin.Top + additionalHeight,
									lblCC.Margin.Right, lblCC.Margin.Bottom);
				txtCC.Margin = new Thickness(txtCC.Margin.Left, txtCC.Margin.Top + additionalHeight,
									txtCC.Margin.Right, txtCC.Margin.Bottom);
				lblBcc.Margin = new Thickness(lblBcc.Margin.Left, lblBcc.Margin.Top + additionalHeight,
									lblBcc.Margin.Right, lblBcc.Margin.Bottom);
				txtBcc.Margin = new Thickness(txtBcc.Margin.Left, txtBcc.Margin.Top + additionalHeight,
									txtBcc.Margin.Right, txtBcc.Margin.Bottom);
				AttachmentLabel.Margin = new Thickness(AttachmentLabel.Margin.Left, AttachmentLabel.Margin.Top + additionalHeight,
									 AttachmentLabel.Margin.Right, AttachmentLabel.Margin.Bottom);
				MessageAttachment.Margin = new Thickness(MessageAttachment.Margin.Left, MessageAttachment.Margin.Top + additionalHeight,
									   MessageAttachment.Margin.Right, MessageAttachment.Margin.Bottom);

				if (!isEscalation)
				{
					Importance.Margin = new Thickness(Importance.Margin.Left, Importance.Margin.Top + additionalHeight,
															 Importance.Margin.Right, Importance.Margin.Bottom);
					ImportanceBox.Margin = new Thickness(ImportanceBox.Margin.Left, ImportanceBox.Margin.Top + additionalHeight,
														 ImportanceBox.Margin.Right, ImportanceBox.Margin.Bottom);
				}
				TopBorder.Height = TopBorder.Height + additionalHeight;
				isTwistyClicked = false;
			}
			else
			{
				// After a collapse the address rows still carry the +22 from the expand and are
				// moved back up. On the first call nothing has been moved yet, so this is skipped.
				if (isFirst)
				{
					requiredFromField.Margin = new Thickness(requiredFromField.Margin.Left, requiredFromField.Margin.Top - additionalHeight,
																 requiredFromField.Margin.Right, requiredFromField.Margin.Bottom);
					lblFrom.Margin = new Thickness(lblFrom.Margin.Left, lblFrom.Margin.Top - additionalHeight,
										lblFrom.Margin.Right, lblFrom.Margin.Bottom);
					MessageFrom.Margin = new Thickness(MessageFrom.Margin.Left, MessageFrom.Margin.Top - additionalHeight,
										MessageFrom.Margin.Right, MessageFrom.Margin.Bottom);
					lblCC.Margin = new Thickness(lblCC.Margin.Left, lblCC.Margin.Top - additionalHeight,
										lblCC.Margin.Right, lblCC.Margin.Bottom);
					txtCC.Margin = new Thickness(txtCC.Margin.Left, txtCC.Margin.Top - additionalHeight,
										txtCC.Margin.Right, txtCC.Margin.Bottom);
					lblBcc.Margin = new Thickness(lblBcc.Margin.Left, lblBcc.Margin.Top - additionalHeight,
										lblBcc.Margin.Right, lblBcc.Margin.Bottom);
					txtBcc.Margin = new Thickness(txtBcc.Margin.Left, txtBcc.Margin.Top - additionalHeight,
										txtBcc.Margin.Right, txtBcc.Margin.Bottom);
					AttachmentLabel.Margin = new Thickness(AttachmentLabel.Margin.Left, AttachmentLabel.Margin.Top - additionalHeight,
												 AttachmentLabel.Margin.Right, AttachmentLabel.Margin.Bottom);
					MessageAttachment.Margin = new Thickness(MessageAttachment.Margin.Left, MessageAttachment.Margin.Top - additionalHeight,
													   MessageAttachment.Margin.Right, MessageAttachment.Margin.Bottom);
					Importance.Margin = new Thickness(Importance.Margin.Left, Importance.Margin.Top - additionalHeight,
															 Importance.Margin.Right, Importance.Margin.Bottom);
					ImportanceBox.Margin = new Thickness(ImportanceBox.Margin.Left, ImportanceBox.Margin.Top - additionalHeight,
															ImportanceBox.Margin.Right, ImportanceBox.Margin.Bottom);
				}

				// Runs on the first call and after each collapse. The subject block moves one row
				// down from its captured place, for example the subject label from 57 to 79. A
				// later expand adds 108 to that, giving 187.
				MessageSubject.Margin = new Thickness(MessageSubject.Margin.Left, MessageSubject.Margin.Top + additionalHeight,
														 MessageSubject.Margin.Right, MessageSubject.Margin.Bottom);
				SubjectLabel.Margin = new Thickness(SubjectLabel.Margin.Left, SubjectLabel.Margin.Top + additionalHeight,
													SubjectLabel.Margin.Right, SubjectLabel.Margin.Bottom);
				MessageFormatHeading.Margin = new Thickness(MessageFormatHeading.Margin.Left, MessageFormatHeading.Margin.Top + additionalHeight,
														 MessageFormatHeading.Margin.Right, MessageFormatHeading.Margin.Bottom);
				Html.Margin = new Thickness(Html.Margin.Left, Html.Margin.Top + additionalHeight,
														 Html.Margin.Right, Html.Margin.Bottom);
				Text.Margin = new Thickness(Text.Margin.Left, Text.Margin.Top + additionalHeight,
														 Text.Margin.Right, Text.Margin.Bottom);
				richTextBox.Margin = new Thickness(richTextBox.Margin.Left, richTextBox.Margin.Top + additionalHeight,
														 richTextBox.Margin.Right, richTextBox.Margin.Bottom);
				TopBorder.Height = TopBorder.Height + additionalHeight;
			}
			isFirst = true;
			SubjectMandatoryRect.Margin = new Thickness(SubjectMandatoryRect.Margin.Left, SubjectMandatoryRect.Margin.Top + additionalHeight + 2,
													 SubjectMandatoryRect.Margin.Right, SubjectMandatoryRect.Margin.Bottom);

			// When a send-to box is already checked, for example from saved data, To is not
			// required and its red marker is hidden.
			if (SendToParticipantsCheck.IsChecked.Value || SendToOriginatorCheck.IsChecked.Value)
			{
				requiredToField.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// All four controls always end enabled. The body's CheckUIStatus(false) runs while they
		/// are disabled, and CheckUIStatus(true) follows only for HTML.
		/// </summary>
		public void CheckUIStatus()
		{
			MessageSubject.IsEnabled = false;
			richTextBox.IsEnabled = false;
			Html.IsEnabled = false;
			Text.IsEnabled = false;

			richTextBox.CheckUIStatus(false);
			MessageSubject.IsEnabled = true;
			richTextBox.IsEnabled = true;
			Html.IsEnabled = true;
			Text.IsEnabled = true;

			if (Html.IsChecked.Value)
			{
				richTextBox.CheckUIStatus(true);
			}
		}

		#endregion

		#region IPlugIn Implementation

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes the plug-in
		/// </summary>
		/// <param name="xmlData">XML used to populate the customized tab for a context browser field</param>
		/// <param name="objectData">XML used to populate customized tab in properties window when an email 
		/// object is selected.</param>
		/// ------------------------------------------------------------------------------------
		public void Initialize(string xmlData, string objectData)
		{
			// Null or empty objectData means a new e-mail, so only the default From address is
			// filled in.
			if (!string.IsNullOrEmpty(objectData))
			{
				var document = XDocument.Parse(objectData);

				// sendAsHtml is required, and a missing attribute makes this throw. The format is
				// set before the body is loaded because the body is parsed with the current
				// IsHtml.
				Html.IsChecked = bool.Parse(document.Root.Attribute("sendAsHtml").Value);
				Text.IsChecked = !Html.IsChecked;

				// Each part is the first child of its wrapper element, which is the expression XML
				// written by GetResultXml.
				if (document.Root.Element("Subject") != null)
					MessageSubject.SetValue(document.Root.Element("Subject").Elements().First().ToString(), true);

				// From and To are required. A missing element, or one with no child element, makes
				// this throw.
				MessageFrom.SetValue(document.Root.Element("From").Elements().First().ToString(), true);
				MessageTo.SetValue(document.Root.Element("To").Elements().First().ToString(), true);

				if (document.Root.Element("Cc") != null)
					txtCC.SetValue(document.Root.Element("Cc").Elements().First().ToString(), true);

				if (document.Root.Element("Bcc") != null)
					txtBcc.SetValue(document.Root.Element("Bcc").Elements().First().ToString(), true);

				if (document.Root.Element("Attachment") != null)
					MessageAttachment.SetValue(document.Root.Element("Attachment").Elements().First().ToString(), true);

				// Importance holds the saved item data as text, not the Low/Normal/High label.
				if(document.Root.Element("Importance") != null)
					ImportanceBox.SelectedItemData = document.Root.Element("Importance").Value;

				ImportanceBox.Select();

				// The send-to flags exist only when the page was saved in escalation mode. Without
				// them the boxes keep their XAML value, false.
				if (document.Root.Attribute("SendToParticipants") != null)
					SendToParticipantsCheck.IsChecked = bool.Parse(document.Root.Attribute("SendToParticipants").Value);

				if (document.Root.Attribute("SendToOriginator") != null)
					SendToOriginatorCheck.IsChecked = bool.Parse(document.Root.Attribute("SendToOriginator").Value);

				// Read last so that IsHtml already reflects the saved sendAsHtml value.
				if (document.Root.Element("Message") != null)
					richTextBox.SetValue(document.Root.Element("Message").Elements().First().ToString(), true, IsHtml);
			}


			// Runs for new and loaded data alike, so an empty From is replaced by the default
			// template.
			if (MessageFrom.GetText() == "")
			{
				CreateDefaultFromField();
			}


			// Enables the subject, body and format buttons, which the constructor left disabled.
			CheckUIStatus();
		}

		///<summary>
		///Gets or sets the subject of the e-mail.
		///</summary>
		public string Subject
		{
			get
			{
				return !MessageSubject.IsEmpty() ? MessageSubject.GetXml() : "";
			}
			set
			{
				MessageSubject.SetValue(value, true);
			}
		}

		///<summary>
		///Gets or sets the from e-mail address.
		///</summary>
		public string From
		{
			get
			{
				return MessageFrom.GetXml();
			}
			set
			{
				MessageFrom.SetValue(value, true);
			}
		}

		///<summary>
		///Gets or sets the cc e-mail address.
		///</summary>
		public string Cc
		{
			get
			{
				return !txtCC.IsEmpty() ? txtCC.GetXml() : "";
			}
			set
			{
				txtCC.SetValue(value, true);
			}
		}

		///<summary>
		///Gets or sets the bcc e-mail address.
		///</summary>
		public string Bcc
		{
			get
			{
				return !txtBcc.IsEmpty() ? txtBcc.GetXml() : "";
			}
			set
			{
				txtBcc.SetValue(value, true);
			}
		}

		///<summary>
		///Gets or sets the to e-mail address.
		///</summary>
		public string To
		{
			get
			{
				return MessageTo.GetXml();
			}
			set
			{
				MessageTo.SetValue(value, true);
			}
		}

		///<summary>
		///Gets or sets the body of the e-mail.
		///</summary>
		public string Body
		{
			get
			{
				// The result format follows the HTML radio button at the moment of reading.
				if (!richTextBox.richTextBox.IsEmpty())
				{
					if (!Html.IsChecked.Value)
					{
						return richTextBox.GetTextWithDroppedObjects();
					}
					else
					{
						return richTextBox.GetHtml();
					}
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				// Parsed with the current IsHtml, so set IsHtml before Body.
				richTextBox.SetValue(value, true, IsHtml);
			}
		}

		///<summary>
		///Gets a value indicating whether the e-mail body is in HTML format.
		///</summary>
		public bool IsHtml
		{
			get
			{
				return Html.IsChecked.Value ? true : false;
			}
			set
			{
				// When loaded, checking Text runs Text_Checked, which rewrites the body as text.
				Text.IsChecked = !value;
				Html.IsChecked = value;
			}
		}

		///<summary>
		///Gets or sets the priority of the e-mail.
		///</summary>
		public object Priority
		{
			get
			{
				return ImportanceBox.SelectedItemData;
			}
			set
			{
				ImportanceBox.SelectedItemData =  value;
				ImportanceBox.Select();
			}
		}

		///<summary>
		///Gets or sets the attachment of the e-mail.
		///</summary>
		public string Attachment
		{
			get
			{
				return !MessageAttachment.IsEmpty() ? MessageAttachment.GetXml() : "";
			}
			set
			{
				MessageAttachment.SetValue(value, true);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// This method is used to initialize the control, this method is normally called from 
		/// the plugins.
		/// </summary>
		/// <param name="body">An xml string that represents the body of the e-mail</param>
		/// <param name="subject">An xml string that represents the subject of the e-mail</param>
		/// <param name="from">An xml string that represents the from e-mail address of the e-mail</param>
		/// <param name="to">An xml string that represents the to e-mail address of the e-mail</param>
		/// <param name="html">True if the body is in html format</param>
		/// <param name="bcc">An xml string that represents the bcc e-mail address of the e-mail</param>
		/// <param name="cc">An xml string that represents the cc e-mail address of the e-mail</param>
		/// ------------------------------------------------------------------------------------
		public void populateControl(string body, string subject, string from, string to, bool html, string bcc, string cc)
		{
			// Cc and Bcc are set before the shared overload, which ends with CheckUIStatus.
			txtBcc.SetValue(bcc, true);
			txtCC.SetValue(cc, true);

			populateControl(body, subject, from, to, html);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// This method is used to initialize the control, this method is normally called from 
		/// the plugins.
		/// </summary>
		/// <param name="body">An xml string that represents the body of the e-mail</param>
		/// <param name="subject">An xml string that represents the subject of the e-mail</param>
		/// <param name="from">An xml string that represents the from e-mail address of the e-mail</param>
		/// <param name="to">An xml string that represents the to e-mail address of the e-mail</param>
		/// <param name="html">True if the body is in html format</param>
		/// ------------------------------------------------------------------------------------
		public void populateControl(string body, string subject, string from, string to, bool html)
		{
			MessageSubject.SetValue(subject, true);
			MessageFrom.SetValue(from, true);
			MessageTo.SetValue(to, true);
			Html.IsChecked = html;

			// The HTML body uses the two-argument SetValue and plain text the one-argument form.
			if (html)
				richTextBox.SetValue(body, true);
			else
				richTextBox.SetValue(body);
			
			CheckUIStatus();
		}

		/// <summary>
		/// Validates e-mail addresses.
		/// </summary>
		private string validateEmails(string emailAddress)
		{
			var autoMessageString = new StringBuilder();

			const char deliminator = ';';

			// The top-level part must be 2 to 10 letters.
			var emailPattern = new Regex(@"\b[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,10}\b");

			bool finished = false;

			foreach (var textElement in XDocument.Parse(emailAddress).Element("Expression").Elements("Text"))
			{
				var emailText = textElement.Value;

				var emailArray = emailText.Split(deliminator);

				for (var i = 0; i < emailArray.Count(); i++)
				{
					//Check if email array items are not empty or white spaces and if it matches the email pattern.
					if (!emailPattern.Match(emailArray[i]).Success && emailArray[i].Trim() != string.Empty)
					{
						autoMessageString.Append(General.Resources.Email_ValidAddress.Replace("{0}", emailArray[i]) + Environment.NewLine);
						finished = true;
						break;
					}
				}

				if (finished)
					break;
			}

			return autoMessageString.ToString();

		}

		/// <summary>
		/// Validates count of 'from e-mail' addresses.
		/// </summary>
		private string validateFromEmailCount(string emailAddress)
		{
			var autoMessageString = new StringBuilder();

			const char deliminator = ';';

			foreach (var textElement in XDocument.Parse(emailAddress).Element("Expression").Elements("Text"))
			{
				var emailText = textElement.Value;

				//Split email by deliminator.
				var emailArray = emailText.Split(deliminator);

				//Only 1 'from email' addess is allowed.
				if (emailArray.Count() > 1)
				{
					autoMessageString.Append(General.Resources.Email_ValidFromCount + Environment.NewLine);
				}
			}

			return autoMessageString.ToString();
		}

		/// <summary>
		/// Validates email controls.
		/// Returns false if something needs to be fixed.
		/// </summary>
		/// <param name="showMessage">Display message</param>
		/// <returns>Returns false if something needs to be fixed.</returns>
		public bool CanFinish(bool showMessage)
		{
			// Checks stop at the first failure, in this order: From empty, From addresses, Cc,
			// Bcc, then To. Only that one message is shown. Unlike IsComplete, the number of From
			// addresses is not checked.
			var result = true;

			if (string.IsNullOrEmpty(MessageFrom.GetText().Trim()))
			{
				result = false;
				if (showMessage)
				{
					MainPage.ShowMessage(General.Resources.Email_EnterFromAddress, false);
				}
			}
			else if (!string.IsNullOrEmpty(validateEmails(MessageFrom.GetXml()).ToString()))
			{
				result = false;
				if (showMessage)
				{
					MainPage.ShowMessage(validateEmails(MessageFrom.GetXml()).ToString(), false);
				}
			}
			else if (!txtCC.IsEmpty() && !string.IsNullOrEmpty(validateEmails(txtCC.GetXml()).ToString()))
			{
				result = false;
				if (showMessage)
				{
					MainPage.ShowMessage(validateEmails(txtCC.GetXml()).ToString(), false);
				}
			}
			else if (!txtBcc.IsEmpty() && !string.IsNullOrEmpty(validateEmails(txtBcc.GetXml()).ToString()))
			{
				result = false;
				if (showMessage)
				{
					MainPage.ShowMessage(validateEmails(txtBcc.GetXml()).ToString(), false);
				}
			}

			// To is checked only when everything above passed. An empty To is allowed when either
			// send-to box is checked.
			if (result)
			{
				//Must have a 'send to'.
				if (MessageTo.IsEmpty())
				{
					if (!SendToParticipantsCheck.IsChecked.Value && !SendToOriginatorCheck.IsChecked.Value)
					{
						result = false;
						if (showMessage)
						{
							MainPage.ShowMessage(General.Resources.Email_EnterToAddress, false);
						}
					}
				}
				else if (!string.IsNullOrEmpty(validateEmails(MessageTo.GetXml()).ToString()))
				{
					result = false;
					if (showMessage)
					{
						MainPage.ShowMessage(validateEmails(MessageTo.GetXml()).ToString(), false);
					}
				}
			}

			// With showMessage false the result is always true, so a silent check never blocks.
			return result || !showMessage;
		}

		public string GetResultXml()
		{
			// Element and attribute names must match what Initialize reads. From, To and
			// Importance are always written. Cc, Bcc, Subject, Attachment and Message are written
			// only when filled, matching the null checks in Initialize.
			var resultXml = new XElement("SilverlightEmail");

			resultXml.Add(new XAttribute("sendAsHtml", Html.IsChecked.Value));

			// Send-to flags are written only in escalation mode, and Initialize treats them as
			// optional.
			if (SendToGrid.Visibility == Visibility.Visible)
			{
				resultXml.Add(new XAttribute("SendToParticipants", SendToParticipantsCheck.IsChecked.Value));
				resultXml.Add(new XAttribute("SendToOriginator", SendToOriginatorCheck.IsChecked.Value));
			}

			resultXml.Add(new XElement("From", XElement.Parse(MessageFrom.GetXml())));
			resultXml.Add(new XElement("To", XElement.Parse(MessageTo.GetXml())));

			if (!txtCC.IsEmpty())
			{
				resultXml.Add(new XElement("Cc", XElement.Parse(Cc)));
			}

			if (!txtBcc.IsEmpty())
			{
				resultXml.Add(new XElement("Bcc", XElement.Parse(Bcc)));
			}

			resultXml.Add(new XElement("Importance", ImportanceBox.SelectedItemData));

			if (!MessageSubject.IsEmpty())
			{
				resultXml.Add(new XElement("Subject", XElement.Parse(MessageSubject.GetXml())));
			}

			if (!MessageAttachment.IsEmpty())
			{
				resultXml.Add(new XElement("Attachment", XElement.Parse(Attachment)));
			}

			if (!richTextBox.richTextBox.IsEmpty())
			{
				try
				{
					// The chosen body format must parse as one XML element. If it does not, a
					// message is shown and the plain text is stored as the element's text, so the
					// save still returns.
					resultXml.Add(new XElement("Message",
						Html.IsChecked.Value ? XElement.Parse(richTextBox.GetHtml()) : XElement.Parse(richTextBox.GetTextWithDroppedObjects())));
				}
				catch
				{
					MainPage.ShowMessage("Unable to save HTML.", false);
					resultXml.Add(new XElement("Message", richTextBox.GetText()));
				}
			}

			return resultXml.ToString();
		}

		public string GetResultDisplayText()
		{
			return string.Empty;
		}

		///<summary>
		///Gets the help id.
		///</summary>
		public int HelpId
		{
			get { return -1; }
		}

		///<summary>
		///Gets the context browser type.
		///</summary>
		public string ContextBrowserType
		{
			get { return "Escalation"; }
		}

		///<summary>
		///Gets a value indicating whether the plug-in requires a context browser.
		///</summary>
		public bool RequiresContextBrowser
		{
			get { return true; }
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void Dispose()
		{
			// Order matters: the body leaves the tree and loses its drop handler before it is
			// disposed and nulled. After this, members that use richTextBox throw
			// NullReferenceException.
			_isDisposed = true;
			_mainPage = null;
			richTextBox.OnPreviewClicked -= richTextBox_PreviewClicked;
			LayoutRoot.Children.Remove(richTextBox);
			richTextBox.richTextBox.BeforeDrop -= body_beforeDrop;
			richTextBox.Dispose();
			richTextBox = null;
			_wizardContainer = null;
			_dragDropPanel = null;
			Twisty.OnTwistyStateChanged -= Twisty_OnTwistyStateChanged;
			MessageAttachment.txtValue.BeforeDrop -= messageAttachment_beforeDrop;
			MessageTo.txtValue.BeforeDrop -= address_beforeDrop;
			txtCC.txtValue.BeforeDrop -= address_beforeDrop;
			txtBcc.txtValue.BeforeDrop -= address_beforeDrop;
		}

		void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control re-enters the visual tree. The flag limits
			// the expand and focus to the first time and keeps Text_Checked and Html_Checked inert
			// until then.
			if (!_isLoaded)
			{
				_isLoaded = true;

				// Saved optional fields would be hidden in the collapsed layout, so the twisty
				// opens when any of them has a value.
				if (!MessageAttachment.IsEmpty() || !txtBcc.IsEmpty() || !txtCC.IsEmpty())
					Twisty.Expand();

				MessageTo.Focus();
			}
		}

		private void Text_Checked(object sender, RoutedEventArgs e)
		{
			// Skipped before load so that Initialize setting the format does not rewrite the body.
			if (_isLoaded)
			{
				// The text form with dropped fields must parse as one XML document, and its root
				// is put back into the body.
				var doc = XDocument.Parse(richTextBox.GetTextWithDroppedObjects());

				richTextBox.SetValue(doc.Root);
				CheckUIStatus();
			}
		}

		private void Html_Checked(object sender, RoutedEventArgs e)
		{
			if (_isLoaded)
				CheckUIStatus();
		}

		#endregion

		#region IWizardControl Implementation

		///<summary>
		///Gets or sets a value indicating whether the minimize, maximize or close button of a wizard control is enabled.
		///</summary>
		public bool IsMinMaxButtonEnabled
		{
			get { return false; }
			set { }
		}

		///<summary>
		///This method is invoked when the designer is in full screen and then changes to half sized.
		///</summary>
		public void OnPageSizeMaximized(Size newSize)
		{
			// The size is saved before resizing so that OnPageSizeRestored can return to it.
			_originalSize = new Size(Width, Height);

			Height = newSize.Height;
			Width = newSize.Width;
		}

		///<summary>
		///This method is invoked when the designer is in half sized and then changes to full sized.
		///</summary>
		public void OnPageSizeRestored()
		{
			Height = _originalSize.Height;
			Width = _originalSize.Width;
		}

		///<summary>
		///An indication whether data fields can be shown in the context browser.
		///</summary>
		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}

		///<summary>
		///An indication whether reference fields can be shown in the context browser.
		///</summary>
		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		///<summary>
		///Gets a value indicating whether the plug-in requires a users search.
		///</summary>
		public bool RequiresUsersSearch
		{
			get { return false; }
		}

		/// <summary>
		/// Called when an object is dragged over the user control.
		/// </summary>
		/// <param name="dragData">Data the object is carrying with it.</param>
		/// <param name="e">Provides information about the Silverlight object.</param>
		/// <returns>Returns the drag drop control for the object that is being dragged over.</returns>
		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			// The first control that accepts wins, in this order. From is offered only when
			// expanded. While the body is maximized, only the body can take a drop.
			IDragDrop dropControl = null;

			if (!_maximized)
			{
				if (dropControl == null && MessageTo.IsEnabled)
					dropControl = MessageTo.OnDragOver(dragData, e);

				if (dropControl == null && _isExpanded)
					dropControl = MessageFrom.OnDragOver(dragData, e);

				if (dropControl == null)
					dropControl = MessageSubject.OnDragOver(dragData, e);

				if (dropControl == null)
					dropControl = txtBcc.OnDragOver(dragData, e);

				if (dropControl == null)
					dropControl = txtCC.OnDragOver(dragData, e);

				if (dropControl == null)
					dropControl = MessageAttachment.OnDragOver(dragData, e);
			}

			if (dropControl == null)
				dropControl = richTextBox.OnDragOver(dragData, e);

			return dropControl;
		}

		/// <summary>
		/// This method is invoked when the drag operation is completed and the dragdrop plug-in
		/// is not the one that is accepting the drop.
		/// </summary>
		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{

		}

		/// <summary>
		/// This method is invoked when the object is dropped on the dragdrop plugin.
		/// </summary>
		/// <param name="dragData">Data the object is carrying with it.</param>
		/// <param name="e">Provides information about the Silverlight object.</param>
		public void OnDrop(object dragData, MouseEventArgs e)
		{
		}

		void messageAttachment_beforeDrop(object sender, EventArgs e)
		{
			MessageAttachment.txtValue.DropInlineFunction();
		}

		void address_beforeDrop(object sender, EventArgs e)
		{
			// Adds ';' only when the field already has content, so each dropped item becomes its
			// own entry when validateEmails splits on ';'.
			var exp = sender as ExpressionBuilder;
			if (exp != null && exp.IsEmpty() == false)
				exp.AddText(";");
		}

		void body_beforeDrop(object sender, EventArgs e)
		{
			var exp = sender as ExpressionBuilder;
			if (exp != null && exp.dragData != null)
			{
				// Renames the drag data object itself, so the changed name travels with the
				// dropped item.
				var template = exp.dragData as ContextRuleTemplate;

				if (template != null && template.Name == "ProcessComments")
				{
					template.Name = "ProcessCommentsFormatted";
				}
			}
		}

		private void MessageFrom_TextChanged(object sender, C1TextChangedEventArgs e)
		{
		}

		private void MessageTo_TextChanged(object sender, C1TextChangedEventArgs e)
		{
		}

		///<summary>
		///Called when the deisgn panel shows the editing UI for a control.  Controls can react to being activated
		///by setting button states on the designer.
		///</summary>
		///<param name="wizardContainer">The wizard container that is hosting the plugin.</param>
		///<param name="parent">The parent for the control.  If the parent has not yet been set (e.g. the process is new) then this will be null.</param>
		///<param name="allPages">An array of the other pages which are in this wizard.  Groups sharing one page will have multiple entries.  Plugins may try to delegate event handlers to handle field dropping.</param>
		public void OnActivate(object wizardContainer, object parent, object[] allPages)
		{
			// SetWizardContainer must have been called first, because _wizardContainer is not
			// checked for null here.
			_wizardContainer.OverrideButtonStates(false, false, true, true);

			if (_requiresIcon)
			{
				_wizardContainer.SetIcon(new AddEscalationIcon());
			}

			richTextBox.Focus();
		}

		///<summary>
		///Indicates that a plugin is still performing some asynchronous work and that no IsComplete checks should run until it returns.
		///</summary>
		///<returns>True if an asynchronous is running.</returns>
		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		///<summary>
		///Instructs a plugin to perfrom an "is complete" check and to let the designer know when it is complete.
		///</summary>
		///<param name="showMessages">True if the plugin should display an screen messages to the user.</param>
		///<param name="onFinishedMethod">A mehtod pointer to invoke when the check is complete.</param>
		public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
		{
		}

		///<summary>
		///Gets the return type of the the data used with this wizard control.
		///</summary>
		public string GetResultReturnType()
		{
			return string.Empty;
		}

		///<summary>
		///Sets the parent type of the control.
		///</summary>
		///<param name="parentType">The type of object that contains this control.</param>
		///<param name="parentExtendedStringDragDrop">True if the parent is capable of extended string drag and drop.</param>
		public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
		{
		}

		///<summary>
		///Tells a control to notify the designer when initialization is completed.
		///</summary>
		///<param name="onInitializationCompleted">Callback to the host.</param>
		public void NotifyHostWhenInitialized(object onInitializationCompleted)
		{
			// There is no asynchronous setup, so the host is told at once. Any other argument type
			// is ignored.
			var callback = onInitializationCompleted as OnPluginInitializationCompleted;
			if (callback != null) callback();
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets or sets a value indicating whether multi-line control of page has focus
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public bool MultilineFocussed
		{
			get
			{
				return _multilineFocussed;
			}
			set
			{
				_multilineFocussed = value;
			}
		}

		private void richTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			_multilineFocussed = true;
		}

		private void richTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			_multilineFocussed = false;
		}

		private void SendToOriginatorCheck_Checked(object sender, RoutedEventArgs e)
		{
			// Acts only in escalation mode. To becomes optional while either box is checked.
			if (SendToGrid.Visibility == Visibility.Visible)
			{
				if (SendToParticipantsCheck.IsChecked.Value || SendToOriginatorCheck.IsChecked.Value)
				{
					MessageTo.IsDesignTimeValueOptional = true;
					requiredToField.Visibility = Visibility.Collapsed;
					MessageTo.UpdateLayout();
				}
			}
		}

		private void SendToParticipantsCheck_Checked(object sender, RoutedEventArgs e)
		{
			if (SendToGrid.Visibility == Visibility.Visible)
			{
				if (SendToParticipantsCheck.IsChecked.Value || SendToOriginatorCheck.IsChecked.Value)
				{
					MessageTo.IsDesignTimeValueOptional = true;
					requiredToField.Visibility = Visibility.Collapsed;
					MessageTo.UpdateLayout();
				}
			}
		}

		private void SendToParticipantsCheck_Unchecked(object sender, RoutedEventArgs e)
		{
			if (SendToGrid.Visibility == Visibility.Visible)
			{
				// Unchecking one box keeps To optional only if the other box is still checked.
				if (SendToOriginatorCheck.IsChecked.Value)
				{
					MessageTo.IsDesignTimeValueOptional = true;
					requiredToField.Visibility = Visibility.Collapsed;
				}
				else
				{
					MessageTo.IsDesignTimeValueOptional = false;
					requiredToField.Visibility = Visibility.Visible;
				}
				MessageTo.UpdateLayout();
			}
		}

		private void SendToOriginatorCheck_Unchecked(object sender, RoutedEventArgs e)
		{
			if (SendToGrid.Visibility == Visibility.Visible)
			{
				if (SendToParticipantsCheck.IsChecked.Value)
				{
					MessageTo.IsDesignTimeValueOptional = true;
					requiredToField.Visibility = Visibility.Collapsed;
				}
				else
				{
					requiredToField.Visibility = Visibility.Visible;
					MessageTo.IsDesignTimeValueOptional = false;
				}
				MessageTo.UpdateLayout();
			}
		}

		private void CreateDefaultFromField()
		{
			var templateName = "From Address";

			// Builds the Expression XML for a single template field and sets it through From. It
			// has no direct Text child, so validateEmails and validateFromEmailCount find nothing
			// to check in it.
			var expression = new XElement("Expression");
			expression.Add(new XAttribute("Simple", "true"));
			expression.Add(new XAttribute("Name", ""));
			expression.Add(new XAttribute("ReturnType", ""));
			expression.Add(new XAttribute("RichText", "False"));
			expression.Add(new XAttribute("MailTemplate", "False"));
			expression.Add(new XElement("Default", ""));

			var field = new XElement("ExpressionField");
			field.Add(new XAttribute("Type", "template"));
			field.Add(new XElement("Text", General.Resources.Email_DefaultFromAddress));
			field.Add(new XElement("TemplateName", templateName));
			field.Add(new XElement("Template", "System.String~EnvironmentFields~" + templateName + "~" + templateName +
				"~SourceCode.Workflow.Design.EnvironmentSettings.SMTPField|SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"));
			field.Add(new XElement("ImageName", "EnvironmentField16.png"));
			field.Add(new XElement("DesigntimeValue", ""));
			expression.Add(field);

			From = expression.ToString();
		}

		#region IWizardControl Members
		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) { }

		///<summary>
		///An indication whether or not it is ok to move to the next page. This method can be used to do asynchronous method invocation before the next page is going to open.
		///</summary>
		///<returns><b>true</b> if it is ok to move to the next page, otherwise <b>false</b></returns>
		public bool IsComplete(bool showMessages)
		{
			// Same order and rules as CanFinish, plus the single-From check after the From
			// addresses pass.
			var result = true;

			if (string.IsNullOrEmpty(MessageFrom.GetText().Trim()))
			{
				result = false;
				if (showMessages)
				{
					MainPage.ShowMessage(General.Resources.Email_EnterFromAddress, false);
				}
			}
			else if (!string.IsNullOrEmpty(validateEmails(MessageFrom.GetXml())))
			{
				result = false;
				if (showMessages)
				{
					MainPage.ShowMessage(validateEmails(MessageFrom.GetXml()), false);
				}
			}
				//Validate multiple From addresses.
			else if (!string.IsNullOrEmpty(validateFromEmailCount(MessageFrom.GetXml())))
			{
				result = false;
				if (showMessages)
				{
					MainPage.ShowMessage(validateFromEmailCount(MessageFrom.GetXml()), false);
				}
			}
			else if (!txtCC.IsEmpty() && !string.IsNullOrEmpty(validateEmails(txtCC.GetXml())))
			{
				result = false;
				if (showMessages)
				{
					MainPage.ShowMessage(validateEmails(txtCC.GetXml()), false);
				}
			}
			else if (!txtBcc.IsEmpty() && !string.IsNullOrEmpty(validateEmails(txtBcc.GetXml())))
			{
				result = false;
				if (showMessages)
				{
					MainPage.ShowMessage(validateEmails(txtBcc.GetXml()), false);
				}
			}

			if (result)
			{
				if (MessageTo.IsEmpty())
				{
					if (!SendToParticipantsCheck.IsChecked.Value && !SendToOriginatorCheck.IsChecked.Value)
					{
						result = false;
						if (showMessages)
						{
							MainPage.ShowMessage(General.Resources.Email_EnterToAddress, false);
						}
					}
				}
				else if (!string.IsNullOrEmpty(validateEmails(MessageTo.GetXml())))
				{
					result = false;
					if (showMessages)
					{
						MainPage.ShowMessage(validateEmails(MessageTo.GetXml()), false);
					}
				}
			}

			// With showMessages false the result is always true.
			return result || !showMessages;
		}

		///<summary>
		///An indication to apply the values of the <see cref="T:WizardControl"/> to the given <see cref="T:Activity"/>.
		///</summary>
		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
		}

		/// <summary>
		/// An indication to set the wizard container that is being used
		/// </summary>
		/// <param name="wizardContainer"></param>
		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizardContainer = wizardContainer;
		}

		///<summary>
		///An indication that the user has clicked the Next button. It is possible to handle the behavior for enabling or disabling the Next button based on some custom rules
		///</summary>
		public bool BeforeNext()
		{
			return true;
		}

		///<summary>
		///An indication that the user has clicked the Back button. It is possible to handle the behavior for enabling or disabling the Back button based on some custom rules
		///</summary>
		public bool BeforeBack()
		{
			return true;
		}

		///<summary>
		///An indication if the page needs to do its own enabling and disabling of the Next button. If this is <b>true</b>  the ForceAllowBackButton cannot be <b>true</b>
		///</summary>
		public bool ForceAllowNextButton()
		{
			return false;
		}

		///<summary>
		///An indication if the page needs to do its own enabling and disabling of the Back button. If this is <b>true</b>  the ForceAllowNextButton cannot be <b>true</b>
		///</summary>
		public bool ForceAllowBackButton()
		{
			return false;
		}

		///<summary>
		///A hook to enable the Designer Host to handle the Finish button click event. It will only be called after IsComplete returns <b>true</b>
		///</summary>
		///<returns><b>false</b> if the finishing cannot proceed</returns>
		public bool TryFinish()
		{
			return true;
		}

		///<summary>
		///Gets the location of the page to be rendered
		///</summary>
		public Point Location
		{
			get { return new Point(0, 0); }
			set { }
		}

		///<summary>
		///An indication to the page that it is being closed.
		///</summary>
		public void OnClose()
		{
		}

		public void OnActivated()
		{
			MessageTo.Focus();
		}

		public void OnDeactivated()
		{

		}

		///<summary>
		///Gets the title of the page.
		///</summary>
		public string PageTitle
		{
			// Empty until SetMainPage is called.
			get { return _mainPage == null ? string.Empty : _mainPage.NameText.Text; }
		}

		///<summary>
		///Gets a value indicating the heading of the page.
		///</summary>
		public string PageHeading
		{
			get { return General.Resources.Escalations_EmailScreen; }
		}

		/// <summary>
		/// Gets the required height.
		/// </summary>
		public double RequiredHeight
		{
			// Example: 450 gives 445, and 500 in escalation mode gives 495.
			get { return Height - 5; }
		}

		/// <summary>
		/// Gets the required width.
		/// </summary>
		public double RequiredWidth
		{
			// Example: 580 gives 592.
			get { return Width + 12; }
		}

		/// <summary>
		/// Gets or sets the indication whether or not the plugin requires an icon.
		/// </summary>
		public bool RequiresIcon
		{
			get { return _requiresIcon; }
			set { _requiresIcon = value; }
		}

		///<summary>
		///Gets an indication whether the plugin is using Silverlight native drag and drop support.
		///</summary>
		public bool ContextBrowserUsesSilverlightDragDrop
		{
			get { return true; }
		}

		private bool _requiresIcon;

		///<summary>
		///Gets the heading text for the context browser dialog.
		///</summary>
		public string ContextBrowserHeading
		{
			get { return General.Resources.Escalations_ContextBrowserHeading; }
		}

		bool _multilineFocussed;

		#region Private Data

		private WizardContainer _wizardContainer;
		private Panel _dragDropPanel;
		private EscalateTime _mainPage;

		#endregion
		public void SetDragPanel(Panel panel)
		{
			_dragDropPanel = panel;
		}

		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{

		}

		internal void SetMainPage(EscalateTime escalateTime)
		{
			_mainPage = escalateTime;
		}
		#endregion
	}
	#endregion

}
