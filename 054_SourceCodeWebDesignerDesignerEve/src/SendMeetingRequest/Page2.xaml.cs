/*
 * Wizard page for editing the body of a meeting request, stored as two entries named "Body" and
 * "BodyAsHtml" in the property list that Page1 holds. SetPages must hand over Page1 before
 * Initialize or ApplyToActivity run. Initialize copies the stored values into the HTML/plain radio
 * buttons and the rich text box, and ApplyToActivity writes the edited body back in the format the
 * radio buttons select. Failures in either step are caught and shown as a message, unless OnClose
 * has already run. Drag-over is handed to the rich text box only while the pointer is inside it.
 */
using System.Collections.Generic;
using System;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Windows.Browser;
using System.Windows.Input;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;

namespace SourceCode.WebDesigner.Designer.Events.Exchange.SendMeetingRequest
{
	public partial class Page2 : IWizardControl, IEventWizardControl, IDisposable, IDragDrop
	{
		/// <summary>
		/// Kept from SetWizardContainer; the Enter key handler calls InvokeNext on it, so it must
		/// be set before the page takes key input.
		/// </summary>
		WizardContainer _wizContainer;

		/// <summary>
		/// Copied from the activity's DisplayName in Initialize and returned as PageHeading.
		/// </summary>
		private string activityName = string.Empty;
		
		
		/// <summary>
		/// Ensures the MaximizeClicked handler is attached only on the first activation, so
		/// repeated activations do not toggle the margin more than once per click.
		/// </summary>
		bool firstLoad = true;
		
		public Page2()
		{
			InitializeComponent();
		}
		
		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

        public bool IsBack = false;

		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			try
			{
				// Single throws when zero or more than one entry named "Body" exists; the catch
				// below turns that into a message. HTML mode stores markup, plain mode stores text
				// that includes any dropped objects.
				_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Body").Element("Value").Value = (rdbHtml.IsChecked.Value) ? richTextBox.GetHtml() : richTextBox.GetTextWithDroppedObjects();
				// Stored lower-case, "true" or "false", which bool.Parse in Initialize reads back.
				_page1._propertyList.Single(tmp => tmp.Element("Name").Value == "BodyAsHtml").Element("Value").Value = rdbHtml.IsChecked.Value.ToString().ToLower();
			}
			catch (Exception ex)
			{
				// After OnClose, errors are swallowed without a message.
				if (!windowClosed)
				{
					Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				}
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizContainer = wizardContainer;
		}

		public void OnActivated()
		{
			// Skips all UI work if the control tree has not been built.
			if(richTextBox != null)
			{
				if (firstLoad)
				{
					richTextBox.MaximizeClicked += new EventHandler(richTextBox_MaximizeClicked);
					firstLoad = false;
				}
				// Resets the editor with false, then applies true only when HTML is selected, so
				// the call always ends on the current radio choice; IsChecked.Value throws if the
				// radio holds null.
				richTextBox.CheckUIStatus(false);
				richTextBox.IsEnabled = true;
				if (rdbHtml.IsChecked.Value)
					richTextBox.CheckUIStatus(true);
				richTextBox.Focus();
			}
		}
		public void OnDeactivated()
		{
		}
		public string PageTitle
		{
			get { return Resource.SendMeetingReqPage2Header; }
		}
		public string PageHeading
		{
			get { return activityName; }
		}
		public double RequiredHeight
		{
			get { return 275; }
		}
		public double RequiredWidth
		{
			get { return 637; }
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
			return true;
		}

		public System.Windows.Point Location
		{
			get
			{
				return new System.Windows.Point();
			}
			set
			{
			}
		}

		bool windowClosed = false;
		public void OnClose()
		{
			// Only suppresses error messages in Initialize and ApplyToActivity.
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

		public void SetDragPanel(System.Windows.Controls.Panel panel)
		{
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
		}


		public bool IsMinMaxButtonEnabled
		{
			get { return false; }
			// Assigning to value has no effect, so the property always reads false.
			set { value = false; }
		}

		public void OnPageSizeMaximized(System.Windows.Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		public int HelpId
		{
			get { return -1; }
		}

		/// <summary>
		/// The first wizard page, assumed to be at index 0; the cast throws if another page type
		/// sits there.
		/// </summary>
		private Page1 _page1;
		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			_page1 = (Page1)eventWizardPages[0];
		}

		public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
		{
			try
			{
				// Starts the loader only when loaded is false; UserControl_Loaded stops it only
				// once loaded is true.
				if (!loaded)
				{
					loader.StartAnimation();
				}

				activityName = activity.DisplayName;

				lblHeader.Text = Resource.SendMeetingReqPage2HelperText;
				lblMessageFormat.Text = Resource.MessageFormat;
				rdbHtml.Content = Resource.HTML;
				rdbPlain.Content = Resource.PlainText;

				// Both entries must exist exactly once in Page1's property list, or Single throws
				// and the rest of the setup is skipped.
				string sNotes = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Body").Element("Value").Value;
				string sHTMLBody = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "BodyAsHtml").Element("Value").Value;

				// An empty value keeps the radio's XAML default; text other than "true" or "false"
				// makes bool.Parse throw, which the catch reports.
				if (!string.IsNullOrEmpty(sHTMLBody))
					rdbHtml.IsChecked = bool.Parse(sHTMLBody);

				// Keeps the two radios opposite; if rdbHtml holds null, the negation is also null.
				rdbPlain.IsChecked = !rdbHtml.IsChecked;

				if (!string.IsNullOrEmpty(sNotes))
					richTextBox.SetValue(sNotes, true);
				
			}
			catch (Exception ex)
			{
				if (!windowClosed)
				{
					Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
				}

			}	

		}

		
		bool _maximized = false;
		/// <summary>
		/// Holds the margin from before maximizing, so the restore puts it back exactly.
		/// </summary>
		System.Windows.Thickness _oldEmailMargin;
		void richTextBox_MaximizeClicked(object sender, EventArgs e)
		{
			// Each click flips the state: the first click saves the margin and sets it to zero,
			// the second restores the saved margin.
			_maximized = !_maximized;
			if (_maximized)
			{
				_oldEmailMargin = richTextBox.Margin;
				richTextBox.Margin = new System.Windows.Thickness(0);
			}
			else
			{
				richTextBox.Margin = _oldEmailMargin;
			}
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// Initialization is synchronous, so the host is told at once that the page is ready.
			onInitializationCompleted(this);
		}

		bool _isDisposed = false;
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void Dispose()
		{
			// Disposes the Page1 instance shared through SetPages and drops the references;
			// IsDisposed is not changed here.
			if (_page1 != null)
			{
				_page1.Dispose();
				_page1 = null;
			}
			if (_wizContainer != null)
			{
				_wizContainer = null;
			}
		}
		
		public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
		{
		}

		public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
		{
			IDragDrop dragObject = null;

			System.Windows.Point pNotes = e.GetPosition(richTextBox);
			// Hit test in the box's own coordinates: X must be strictly between 0 and ActualWidth,
			// Y above 0 and up to ActualHeight. With a 400 by 200 box, (400, 200) is rejected
			// because of X, while (399, 200) is accepted. Outside the box the method returns null.
			if (pNotes.X > 0 && pNotes.X < richTextBox.ActualWidth
				&& pNotes.Y > 0 && pNotes.Y <= richTextBox.ActualHeight)
			{
				dragObject = richTextBox.OnDragOver(dragData, e);
			}
			return dragObject;
		}

		public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
		{
		}

        public bool loaded = false;
		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (loaded)
			{
				loader.StopAnimation();
			}
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves the wizard on; this throws if SetWizardContainer has not run.
			if (e.Key == Key.Enter)
				_wizContainer.InvokeNext();
		}

		private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Switches the editor into HTML mode while the page is open; OnActivated applies the same
		/// choice again on each activation.
		/// </summary>
		private void rdbHtml_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (richTextBox != null)
			{
				richTextBox.CheckUIStatus(true);
			}
		}

		private void rdbPlain_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			if (richTextBox != null)
			{
				richTextBox.CheckUIStatus(false);
			}
		}
	}
}
