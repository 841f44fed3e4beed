/*
 * Provides a wizard page that loads an HTML email template, either from a local file or from a
 * document-library page shown in a popup. The result appears in txtHtml, and the watermark is
 * visible whenever the editor text is empty. File_Click reads the file into both the editor and
 * Html. DocumentLibrary_Click hosts a DocumentLibraryTemplateControl, which receives this page, in
 * a popup WizardContainer. When that container closes, popContainer_Closed copies Html into the
 * editor only if the popup finished, and then OnLoadDocLibClosed tears the popup down. Most wizard
 * members return fixed values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.Services;
using Sourcecode.WebDesigner.Designer.Threading;
namespace SourceCode.WebDesigner.DesignerPlugin.General.Client
{
	public partial class LoadTemplateControl : UserControl, IWizardControl, IDisposable
	{
		/// <summary>
		/// Parent email control taken in the constructor and set to null in Dispose.
		/// </summary>
		private EmailControl _parent;

		public LoadTemplateControl(EmailControl parent)
		{
			this._parent = parent;
			InitializeComponent();
			ToolTipService.SetToolTip(this.btnDocumentLibrary, General.Resources.LoadTemplateTooltip_DocumentLibrary);
			ToolTipService.SetToolTip(this.btnFile, General.Resources.LoadTemplateTooltip_File);
			this.watermark.Text = General.Resources.LoadTemplateWatermark;
		}
		#region IWizardControl Members
		/// <summary>
		/// The page is always complete, so it never blocks navigation with validation.
		/// </summary>
		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		public void ApplyToActivity(Activity activity)
		{
		}

		private WizardContainer _wizardContainer;
		private Panel _dragPanel;
		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			this._wizardContainer = wizardContainer;
		}

		/// <summary>
		/// The button contents are rebuilt on every activation.
		/// </summary>
		public void OnActivated()
		{
			this.txtPreview.Text = General.Resources.LoadTemplatePreview;
			this.btnDocumentLibrary.Content = new IconTextContentControl(new SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons.DocumentLibraryIcon(), General.Resources.LoadTemplateFromDocLibrary);
			// InputData must be well-formed XML, otherwise Parse throws. The XPath finds a
			// Property under the InputData root whose Name child equals
			// DefaultSiteUrlEnvironmentFieldValue. If there is none, the document-library button
			// and its two rectangles are hidden.
			XDocument actionOutputDocument = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
			XElement site = actionOutputDocument.XPathSelectElement("InputData/Property[Name='DefaultSiteUrlEnvironmentFieldValue']");
			if (site == null)
			{
				btnDocumentLibrary.IsEnabled = false;
				btnDocumentLibrary.Visibility = System.Windows.Visibility.Collapsed;
				Rectangle_7.Visibility = System.Windows.Visibility.Collapsed;
				Rectangle_8.Visibility = System.Windows.Visibility.Collapsed;
			}
			this.btnFile.Content = new IconTextContentControl(new SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons.FileIcon(), General.Resources.LoadTemplateFromFile);
			this.txtPreview.Text = General.Resources.LoadTemplatePreview;
			// The watermark appears only while the editor is empty.
			if (string.IsNullOrEmpty(this.txtHtml.Text))
			{
				this.watermark.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.watermark.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		public void OnDeactivated()
		{
		}

		public string PageTitle
		{
			get
			{
				return General.Resources.LoadTemplateHeader;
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
				// This page uses a fixed size of 530 by 341.
				return 341;
			}
		}

		public double RequiredWidth
		{
			get
			{
				return 530;
			}
		}

		public bool RequiresContextBrowser
		{
			get
			{
				return false;
			}
		}

		public bool RequiresIcon
		{
			get
			{
				return false;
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
				return new Point();
			}
			set
			{
			}
		}

		public void OnClose()
		{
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
				return string.Empty;
			}
		}

		public string ContextBrowserHeading
		{
			get
			{
				return string.Empty;
			}
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get
			{
				return false;
			}
		}

		public bool ShowReferenceFieldsInContextBrowser
		{
			get
			{
				return true;
			}
		}

		public void SetDragPanel(Panel panel)
		{
			this._dragPanel = panel;
		}
		#endregion

		/// <summary>
		/// The setter ignores the value, so the getter always returns false.
		/// </summary>
		public bool IsMinMaxButtonEnabled { get { return false; } set { return; } }

		public void OnPageSizeMaximized(Size newSize)
		{
		}

		public void OnPageSizeRestored()
		{
		}

		/// <summary>
		/// Dispose only drops references. Any popup that is still open is torn down by
		/// OnLoadDocLibClosed, not here.
		/// </summary>
		public void Dispose()
		{
			this._wizardContainer = null;
			this._parent = null;
			this._dragPanel = null;
		}

		private WizardContainer _loadDocLibWizardContainer;
		private DocumentLibraryTemplateControl _loadDocLibControl;
		private Popup _loadDocLibPopup;
		/// <summary>
		/// Each click creates a new page and a new container. The drag panel is taken from the
		/// popup so the container can be moved. Closed is subscribed last and is handled by
		/// popContainer_Closed.
		/// </summary>
		private void DocumentLibrary_Click(object sender, RoutedEventArgs e)
		{
			this._loadDocLibControl = new DocumentLibraryTemplateControl(this);
			this._loadDocLibWizardContainer = new WizardContainer();
			this._loadDocLibWizardContainer.AddPage(this._loadDocLibControl);
			this._loadDocLibPopup = Sourcecode.WebDesigner.Designer.Page.MainPage.ShowPopup(this._loadDocLibWizardContainer, null, true);
			Panel dragPanel = Sourcecode.WebDesigner.Designer.Page.MainPage.GetPopupDragPanel(this._loadDocLibPopup);
			this._loadDocLibWizardContainer.SetDragPanel(dragPanel);
			this._loadDocLibWizardContainer.Closed += popContainer_Closed;
		}
		/// <summary>
		/// Teardown order: dispose the container, close the popup, detach its child, clear the
		/// fields and then dispose the page control.
		/// </summary>
		private void OnLoadDocLibClosed(bool finished)
		{
			this._loadDocLibWizardContainer.Dispose();
			this._loadDocLibPopup.IsOpen = false;
			this._loadDocLibPopup.Child = null;
			this._loadDocLibWizardContainer = null;
			this._loadDocLibPopup = null;
			this._loadDocLibControl.Dispose();
			this._loadDocLibControl = null;
		}

		/// <summary>
		/// Whatever Html holds when a finished popup closes is copied into the editor.
		/// </summary>
		private string _html = string.Empty;

		public string Html
		{
			get
			{
				return _html;
			}
			set
			{
				this._html = value;
			}
		}

		private void popContainer_Closed(object sender, EventArgs e)
		{
			(sender as WizardContainer).Closed -= popContainer_Closed;
			// Only a finished popup replaces the editor contents. A cancelled popup leaves the
			// editor unchanged, but the watermark is still checked again.
			if ((sender as WizardContainer).Finished)
			{
				this.txtHtml.Html = Html;
			}
			if (string.IsNullOrEmpty(this.txtHtml.Text))
			{
				this.watermark.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.watermark.Visibility = System.Windows.Visibility.Collapsed;
			}
			// Teardown runs after the editor update and clears every popup field, so the next
			// click starts fresh.
			this.OnLoadDocLibClosed((sender as WizardContainer).Finished);
		}

		private void File_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			// The filter uses the form "description|patterns", with the patterns separated by
			// semicolons, so only .html and .htm files are offered.
			dlg.Filter = General.Resources.LoadTemplateHTMLFilesOnly + "|*.html;*.htm";
			dlg.Multiselect = false;

			// ShowDialog returns a nullable bool. Cancelling gives false and leaves everything
			// unchanged.
			if ((bool)dlg.ShowDialog())
			{
				byte[] buffer = new byte[dlg.File.Length];
				StringBuilder builder = new StringBuilder();
				using (StreamReader sr = dlg.File.OpenText())
				{
					string s = String.Empty;
					// Each line gets Environment.NewLine appended, which normalises line endings
					// and adds a trailing one. For example, "a\nb" becomes "a", NewLine, "b",
					// NewLine.
					while ((s = sr.ReadLine()) != null)
					{
						builder.Append(s + Environment.NewLine);
					}
				}
				// The editor and Html receive the same text, so the two agree after a file load.
				this.txtHtml.Html = builder.ToString();
				this.Html = builder.ToString();
				if (string.IsNullOrEmpty(this.txtHtml.Text))
				{
					this.watermark.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					this.watermark.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
		}

		#region IWizardControl Members

		public int HelpId
		{
			get { return 10211; }
		}

		#endregion

		#region IWizardControl Members


		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		#endregion

		#region IWizardControl Members

		/// <summary>
		/// Initialization is reported to the host immediately and synchronously.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			onInitializationCompleted(this);
		}

		#endregion

		/// <summary>
		/// Enter moves the wizard forward through the container, so SetWizardContainer must have
		/// been called first.
		/// </summary>
		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				_wizardContainer.InvokeNext();
			}
		}
	}
}
