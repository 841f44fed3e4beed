/*
 * Lets the user edit an email body in an editor, with radio buttons choosing HTML or plain text,
 * as the second page of a wizard. The data lives in the first page: Initialize reads the "Body"
 * and "BodyAsHtml" entries from Page1's property list into the controls. ApplyToActivity writes
 * them back and stores Page1's whole event XML document on the activity. Both methods read _page1,
 * which only SetPages assigns, so SetPages must be called first. Errors in either method are shown
 * through MainPage.ShowMessage, unless OnClose has already marked the window closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Input;
using System.Linq;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.Events.Exchange;
using SourceCode.WebDesigner.Designer.Events.Exchange.Properties;
using System.Collections.Generic;
namespace SourceCode.WebDesigner.Designer.Events.Exchange.SendTask
{
	public class Page2 : UserControl, IWizardControl, IEventWizardControl, IDragDrop
	{
		#region Fields

		private WizardContainer _wizContainer;
		private string activityName = string.Empty;
		public bool IsBack;
		/// <summary>
		/// Set by OnClose so that later exceptions in Initialize or ApplyToActivity are swallowed
		/// instead of shown to the user.
		/// </summary>
		private bool windowClosed;
		/// <summary>
		/// First wizard page; it owns the property list and event XML this page edits, and Dispose
		/// disposes it along with this page.
		/// </summary>
		private Page1 _page1;
        /// <summary>
        /// Makes sure the MaximizeClicked handler is attached only once, however often the page is
        /// activated.
        /// </summary>
        private bool firstLoad = true;
        private bool _maximized;
		/// <summary>
		/// Editor margin saved just before maximizing, so the second toggle can put it back.
		/// </summary>
		private Thickness _oldEmailMargin;
		/// <summary>
		/// Initialize starts the loader animation only while this is false, and UserControl_Loaded
		/// stops it only while it is true.
		/// </summary>
		public bool loaded;
		#endregion

		#region Constructors
		public Page2()
		{
			InitializeComponent();
		}
		#endregion

		#region UI Events

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if(loaded)
				loader.StopAnimation();
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Enter)
			{
				// Enter moves the wizard to the next page, so SetWizardContainer must have run
				// before any key press.
				_wizContainer.InvokeNext();
			}
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{

		}

		private void richTextBox_MaximizeClicked(object sender, EventArgs e)
		{
			// Each click flips the state: the first saves the margin and zeroes it so the editor
			// fills its area, the second restores the saved margin.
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

		#region IEventWizardControl Members

		/// <summary>
		/// Determins whether fields from the current process
		/// should be automatically added to the Context Browser 
		/// when this wizard is shown.
		/// </summary>
		public bool ShowReferenceFieldsInContextBrowser
		{
			get { return true; }
		}

		public bool IsComplete(bool showMessages)
		{
			return true;
		}

		public void ApplyToActivity(Activity activity)
		{
			try
			{
                // Single throws if the list has no "Body" entry or more than one; the catch below
                // then shows the error and the activity XML is not updated.
                _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Body").Element("Value").Value = (rdbHtml.IsChecked.Value) ? richTextBox.GetHtml() : richTextBox.GetTextWithDroppedObjects();
                // Stored as lowercase "true" or "false", which bool.Parse in Initialize reads
                // back.
                _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "BodyAsHtml").Element("Value").Value = rdbHtml.IsChecked.Value.ToString().ToLower();
				// Serializes the whole Page1 document, so Page1's edits and this page's body are
				// saved together.
				activity.WizardEventXml = _page1._xDocEventData.ToString();
			}
			catch(Exception ex)
			{
				if(!windowClosed)
					MainPage.ShowMessage(ex.Message, false);
			}
		}

		public void SetWizardContainer(WizardContainer wizardContainer)
		{
			_wizContainer = wizardContainer;
		}


		public void OnActivated()
		{
            if (richTextBox != null)
            {
                // The first activation only wires up the handler; later activations ask the
                // container to resize the page instead.
                if (firstLoad)
                {
                    richTextBox.MaximizeClicked += new EventHandler(richTextBox_MaximizeClicked);
                    firstLoad = false;
                }
                else
                {
                    _wizContainer.RefreshCurrentPageSize();
                }
                // Resets the editor to plain mode, then switches it to HTML only when the HTML
                // option is checked.
                richTextBox.CheckUIStatus(false);

                richTextBox.IsEnabled = true;
                if (rdbHtml.IsChecked.Value)
                {
                    richTextBox.CheckUIStatus(true);
                }
                
                richTextBox.Focus();
            }
			
		}

		public void OnDeactivated()
		{
		}

		public string PageTitle
		{
			get { return Resource.SendTaskPage2Header; }
		}

		public string PageHeading
		{
			get { return this.activityName; }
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

		public Point Location
		{
			get { return new Point(); }
			set {}
		}

		public void OnClose()
		{
			this.windowClosed = true;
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

		public void SetDragPanel(Panel panel)
		{
		}

		public bool ShowDataFieldsInContextBrowser
		{
			get { return true; }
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

		public int HelpId
		{
			get { return -1; }
		}

		public void SetPages(List<IWizardControl> eventWizardPages)
		{
			// Assumes the first page in the list is a Page1; any other type makes the cast throw.
			_page1 = (Page1)eventWizardPages[0];
		}

		public void Initialize(Process process, Activity activity)
		{
			try
			{
				if(!loaded)
					loader.StartAnimation();
					
				this.activityName = activity.DisplayName;
				lblHeader.Text = Resource.SendTaskPage2HelperText;
				lblMessageFormat.Text = Resource.MessageFormat;
				rdbHtml.Content = Resource.HTML;
				rdbPlain.Content = Resource.PlainText;

				string body = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "Body").Element("Value").Value;
				string bodyAsHtml = _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "BodyAsHtml").Element("Value").Value;
				
				// An empty value leaves both radio buttons in their XAML state.
				if (!string.IsNullOrEmpty(bodyAsHtml))
				{
					// Any value other than "true" or "false" (in any letter case) throws here; the
					// catch shows the message, and the body below is then never loaded.
					rdbHtml.IsChecked = bool.Parse(bodyAsHtml);
					rdbPlain.IsChecked = !rdbHtml.IsChecked;
				}
				
				if(!string.IsNullOrEmpty(body))
				{
					richTextBox.SetValue(body, true);
				}
			}
			catch(Exception ex)
			{
				if(!windowClosed) MainPage.ShowMessage(ex.Message, false);
			}
		}

		public bool WaitForAsynchronousIsComplete()
		{
			return false;
		}

		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
		{
		}

		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
		{
			// Initialization is synchronous, so the host is told at once that the page is ready.
			onInitializationCompleted(this);
		}

		#region Implementation of IDisposable

		private bool _isDisposed = false;

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Disposing this page also disposes Page1, so Page1 must not be used afterwards through
		/// this page.
		/// </summary>
		public void Dispose()
		{
			if(_page1 != null)
			{
				_page1.Dispose();
				_page1 = null;
			}

			if(_wizContainer != null)
			{
				_wizContainer = null;
			}	
		}

		#endregion

		#endregion

		#region Implementation of IDragDrop

		public void OnDragLeave(object dragdata, MouseEventArgs e)
		{

		}

		public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
		{
			IDragDrop results = null;
			Point p = e.GetPosition(richTextBox);
			// Passes the drag to the editor only while the pointer is inside it; for a 600x200
			// editor, (10,200) is forwarded but (600,10) is not, and null is returned.
			if (p.X > 0 && p.X < richTextBox.ActualWidth && p.Y > 0 && p.Y <= richTextBox.ActualHeight)
			{
				results = richTextBox.OnDragOver(dragData, e);
			}

			return results;
		}

		public void OnDrop(object dragData, MouseEventArgs e)
		{
			
		}
		#endregion

		#region 其他

		/// <summary>
		/// Initializes the component.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.Designer.Events.Exchange;component/SendTask/Page2.xaml", System.UriKind.Relative));
			this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
			this.Rectangle_0 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_0")));
			this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
			this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_1")));
			this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
			this.rdbPlain = ((System.Windows.Controls.RadioButton)(this.FindName("rdbPlain")));
			this.rdbHtml = ((System.Windows.Controls.RadioButton)(this.FindName("rdbHtml")));
			this.lblHeader = ((System.Windows.Controls.TextBlock)(this.FindName("lblHeader")));
			this.lblMessageFormat = ((System.Windows.Controls.TextBlock)(this.FindName("lblMessageFormat")));
			this.loader = ((Sourcecode.WebDesigner.Designer.Loaders.Loader24)(this.FindName("loader")));
			this.richTextBox = ((SourceCode.WebDesigner.DesignerPlugin.General.Client.EmailControl)(this.FindName("richTextBox")));
		}

		internal System.Windows.Shapes.Rectangle Rectangle;
		
		internal System.Windows.Shapes.Rectangle Rectangle_0;
		
		internal System.Windows.Shapes.Rectangle Rectangle_2;
		
		internal System.Windows.Shapes.Rectangle Rectangle_1;
		
		internal System.Windows.Controls.Grid LayoutRoot;
		
		internal System.Windows.Controls.RadioButton rdbPlain;
		
		internal System.Windows.Controls.RadioButton rdbHtml;
		
		internal System.Windows.Controls.TextBlock lblHeader;
		
		internal System.Windows.Controls.TextBlock lblMessageFormat;
		
		internal Sourcecode.WebDesigner.Designer.Loaders.Loader24 loader;
		
		internal SourceCode.WebDesigner.DesignerPlugin.General.Client.EmailControl richTextBox;
		
		private bool _contentLoaded;

		private void rdbHtml_Checked(object sender, RoutedEventArgs e)
		{
            // Checked can fire while the XAML is loading, before InitializeComponent has assigned
            // richTextBox, hence the null check.
            if (richTextBox != null)
            {
                richTextBox.CheckUIStatus(true);
            }
		}

		private void rdbPlain_Checked(object sender, RoutedEventArgs e)
		{
            // Same guard as the HTML handler; this one switches the editor back to plain mode.
            if (richTextBox != null)
            {
                richTextBox.CheckUIStatus(false);
            }
		}
		#endregion
	}
}
