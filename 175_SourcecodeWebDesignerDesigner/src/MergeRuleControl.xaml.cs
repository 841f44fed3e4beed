/*
 * Provides a wizard page where the user decides whether an activity proceeds when any incoming
 * line completes or only when chosen ones do. MergeRuleControl builds one MergeRuleLineControl
 * checkbox row per eligible incoming line and pre-ticks rows that match saved line names. Toggling
 * a row calls back into the parent's SelectSpecifics, which moves the radio selection to match,
 * while the StartAny handlers untick every row. ApplyToActivity writes the final choice back to an
 * Activity. Most wizard interface members return fixed values.
 */
#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer {
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Shapes;
	using SourceCode.WebDesigner.Designer.ObjectModel;
	
	
	public class MergeRuleControl : UserControl, System.IDisposable, MVC.IWizardControl {
		
		private WizardContainer _wizardContainer;
		
		private bool _isMinMaxButtonEnabled;
		
		internal System.Windows.Controls.Grid LayoutRoot;
		
		internal FrameControl MainFrame;
		
		internal System.Windows.Shapes.Path Path_98;
		
		internal System.Windows.Shapes.Path Line;
		
		internal System.Windows.Controls.TextBlock PreviousSteps1;
		
		internal System.Windows.Controls.RadioButton StartAny;
		
		internal System.Windows.Controls.RadioButton StartSpecific;
		
		internal System.Windows.Controls.TextBlock PreviousSteps;
		
		internal System.Windows.Controls.ScrollViewer DragDropArea;
		
		internal System.Windows.Controls.StackPanel OutcomesStack;
		
		internal System.Windows.Controls.StackPanel ItemsStack;
		
		private bool _contentLoaded;
		
		/// <summary>
		/// A row is pre-ticked when some saved name matches a process line whose Guid equals this
		/// row's line Guid. A name alone does not select a row, and the break only leaves the
		/// innermost loop.
		/// </summary>
		public MergeRuleControl(EventedList<SourceCode.WebDesigner.Designer.ObjectModel.Line> previousStepLines, List<string> selectedLineNames) {
			this.InitializeComponent();
			this.MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.MergeRuleHeading;
			this.StartAny.Content = Sourcecode.WebDesigner.Designer.Resources.MergeRuleStartAny;
			this.StartSpecific.Content = Sourcecode.WebDesigner.Designer.Resources.MergeRuleStartSpecific;
			this.PreviousSteps.Text = Sourcecode.WebDesigner.Designer.Resources.MergeRulePreviousSteps;
			// With zero or one incoming line there is nothing to pick between, so StartSpecific is
			// disabled and no rows are built.
			if ((previousStepLines.Count > 1)) {
				foreach (SourceCode.WebDesigner.Designer.ObjectModel.Line l in previousStepLines) {
					// ignore the start step and blank steps
					if (l.From != MainApplication.MainApplicationControl.Process.StartActivity && !string.IsNullOrEmpty(l.From.DisplayName)) {
						MergeRuleLineControl lcc = new MergeRuleLineControl(this, l);
						this.ItemsStack.Children.Add(lcc);
						foreach (string lineName in selectedLineNames) {
							foreach (SourceCode.WebDesigner.Designer.ObjectModel.Line l2 in MainApplication.MainApplicationControl.Process.Lines) {
								if (l2.Name == lineName) {
									if (l2.Guid.ToString("B") == l.Guid.ToString("B")) {
										lcc.IsSelected = true;
										break;
									}
								}
							}
						}
					}
				}
				// Filtering can leave one row or none. For example, two incoming lines, one of
				// them from the start activity, leave a single row. That row is then greyed out
				// and StartSpecific is disabled.
				if ((this.ItemsStack.Children.Count <= 1)) {
                    foreach (MergeRuleLineControl mergeRuleLineControl in this.ItemsStack.Children)
                    {
						mergeRuleLineControl.Disable();
					}
					this.StartSpecific.IsEnabled = false;
				}
		 	}
		 	else {
		 		this.StartSpecific.IsEnabled = false;
		 	}
		}
		
		/// <summary>
		/// Each row drops its parent and line references before the panel is emptied. After this,
		/// PageHeading cannot be used because the wizard container reference is gone.
		/// </summary>
		public void Dispose() {
            foreach (MergeRuleLineControl mergeRuleLineControl in this.ItemsStack.Children)
            {
				mergeRuleLineControl.Dispose();
            }
			this.ItemsStack.Children.Clear();
			this._wizardContainer = null;
		}
		
		/// <summary>
		/// Keeps the radio buttons in step with the rows. If at least one row is ticked,
		/// StartSpecific is checked; if none are, StartAny is checked.
		/// </summary>
		internal void SelectSpecifics() {
			bool any = true;
            foreach (MergeRuleLineControl mergeRuleLineControl in this.ItemsStack.Children)
            {
                if (mergeRuleLineControl.IsSelected)
				{
					this.StartSpecific.IsChecked = true;
					any = false;
				}
            }
			if (any) {
				this.StartAny.IsChecked = true;
			}
		}

	    /// <summary>
	    /// ItemsStack is only assigned after LoadComponent returns, so a Checked event raised while
	    /// the XAML loads would find it null.
	    /// </summary>
	    private void StartAny_Checked(object sender, RoutedEventArgs e)
	    {
	        if (this.ItemsStack != null)
	        {
	            foreach (MergeRuleLineControl mergeRuleLineControl in this.ItemsStack.Children)
	            {
	                mergeRuleLineControl.IsSelected = false;
	            }
	        }
	    }

	    /// <summary>
	    /// Same body as StartAny_Checked: choosing "any" unticks every row.
	    /// </summary>
	    private void StartAny_Checked_1(object sender, RoutedEventArgs e)
	    {
	        if (this.ItemsStack != null)
	        {
	            foreach (MergeRuleLineControl mergeRuleLineControl in this.ItemsStack.Children)
	            {
	                mergeRuleLineControl.IsSelected = false;
	            }
	        }
	    }

	    public bool ShowDataFieldsInContextBrowser {
			get {
				return true;
			}
		}
		
		public bool ShowReferenceFieldsInContextBrowser {
			get {
				return true;
			}
		}
		
		/// <summary>
		/// No validation happens here, so the wizard never holds the user on this page.
		/// </summary>
		public bool IsComplete(bool showMessages) {
			return true;
		}
		
		/// <summary>
		/// The name list is cleared first so earlier selections never linger. With StartAny,
		/// MergeAll is true and the list stays empty. Otherwise the list gets the Name of each
		/// ticked row's line, in panel order.
		/// </summary>
		public void ApplyToActivity(Activity activity) {
			activity.MergeLineNames.Clear();
			if (this.StartAny.IsChecked.Value) {
				activity.MergeAll = true;
				return;
			} else {
				activity.MergeAll = false;
                foreach (MergeRuleLineControl mergeRuleLineControl in this.ItemsStack.Children)
				{
				  	if (mergeRuleLineControl.IsSelected) 
				  	{
				  		activity.MergeLineNames.Add(mergeRuleLineControl.Line.Name);
				  	}
				}
			}
		}
		
		public void SetWizardContainer(WizardContainer wizardContainer) {
			this._wizardContainer = wizardContainer;
		}
		
		public void OnActivated() {
			// Focus is set through CallMethodWithDelay with a delay of 200 rather than directly.
			MainApplication.MainApplicationControl.CallMethodWithDelay(200, new MainApplication.CallMethodWithDelayCallback(this.DoInitialFocus));
		}
		
		private void DoInitialFocus(params object[] parameters) {
			this.StartAny.Focus();
		}
		
		public string PageTitle {
			get {
				return Sourcecode.WebDesigner.Designer.Resources.MergeRule_Title;
			}
		}
		
		/// <summary>
		/// Depends on SetWizardContainer having been called beforehand.
		/// </summary>
		public string PageHeading {
			get {
				return this._wizardContainer.GetStepName();
			}
		}
		
		public bool RequiresContextBrowser {
			get {
				return false;
			}
		}
		
		public bool RequiresUsersSearch {
			get {
				return false;
			}
		}
		
		public double RequiredHeight {
			get {
				return 220;
			}
		}
		
		public string ContextBrowserHeading {
			get {
				return string.Empty;
			}
		}
		
		public double RequiredWidth {
			get {
				return 430;
			}
		}
		
		public void OnDeactivated() {
		}
		
		public bool TryFinish() {
			return true;
		}
		
		public bool BeforeNext() {
			return true;
		}
		
		public bool BeforeBack() {
			return true;
		}
		
		public bool ForceAllowNextButton() {
			return false;
		}
		
		public bool RequiresIcon {
			get {
				return true;
			}
		}
		
		public System.Windows.Point Location {
			get {
				return new Point(0, 0);
			}
			set {
			}
		}
		
		public void OnClose() {
		}
		
		public bool ForceAllowBackButton() {
			return false;
		}
		
		public bool ContextBrowserUsesSilverlightDragDrop {
			get {
				return true;
			}
		}
		
		public string ContextBrowserType {
			get {
				return "";
			}
		}
		
		public void SetDragPanel(Panel panel) {
		}
		
		public bool IsMinMaxButtonEnabled {
			get {
				return this._isMinMaxButtonEnabled;
			}
			set {
				this._isMinMaxButtonEnabled = value;
			}
		}
		
		public void OnPageSizeMaximized(System.Windows.Size newSize) {
		}
		
		public void OnPageSizeRestored() {
		}
		
		public int HelpId {
			get {
				return -1;
			}
		}
		
		public bool WaitForAsynchronousIsComplete() {
			return false;
		}
		
		public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {
		}
		
		/// <summary>
		/// The page finishes its setup in the constructor, so it reports itself ready to the host
		/// at once.
		/// </summary>
		public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted) {
			onInitializationCompleted(this);
		}
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public void InitializeComponent() {
			if (this._contentLoaded) {
				return;
			}
			this._contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MergeRuleControl.xaml", System.UriKind.Relative));
			this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
			this.MainFrame = ((Sourcecode.WebDesigner.Designer.FrameControl)(this.FindName("MainFrame")));
			this.Path_98 = ((System.Windows.Shapes.Path)(this.FindName("Path_98")));
			this.Line = ((System.Windows.Shapes.Path)(this.FindName("Line")));
			this.PreviousSteps1 = ((System.Windows.Controls.TextBlock)(this.FindName("PreviousSteps1")));
			this.StartAny = ((System.Windows.Controls.RadioButton)(this.FindName("StartAny")));
			this.StartSpecific = ((System.Windows.Controls.RadioButton)(this.FindName("StartSpecific")));
			this.PreviousSteps = ((System.Windows.Controls.TextBlock)(this.FindName("PreviousSteps")));
			this.DragDropArea = ((System.Windows.Controls.ScrollViewer)(this.FindName("DragDropArea")));
			this.OutcomesStack = ((System.Windows.Controls.StackPanel)(this.FindName("OutcomesStack")));
			this.ItemsStack = ((System.Windows.Controls.StackPanel)(this.FindName("ItemsStack")));
		}
	}

	/// <summary>
	/// One checkbox row per incoming line, labelled with the display name of the line's source
	/// activity. It holds its parent so that tick changes can be reported back.
	/// </summary>
	public class MergeRuleLineControl : UserControl, System.IDisposable {
		
		private MergeRuleControl _parent;

		private SourceCode.WebDesigner.Designer.ObjectModel.Line _line;
		
		internal System.Windows.Controls.Grid LayoutRoot;
		
		internal System.Windows.Controls.CheckBox Selection;
		
		private bool _contentLoaded;
		
		/// <summary>
		/// Selection only exists once InitializeComponent has assigned it, so the label must be set
		/// after that call.
		/// </summary>
		public MergeRuleLineControl(MergeRuleControl parent, SourceCode.WebDesigner.Designer.ObjectModel.Line line) {
			this._line = line;
		    this._parent = parent;
			this.InitializeComponent();
            this.Selection.Content = this._line.From.DisplayName;
		}
		
		public void Dispose() {
			this._parent = null;
			this._line = null;
		}
		
		internal SourceCode.WebDesigner.Designer.ObjectModel.Line Line {
			get {
				return this._line;
			}
		}
		
		/// <summary>
		/// Reads and writes the checkbox state directly. Setting it from the parent can raise the
		/// checkbox events below.
		/// </summary>
		internal bool IsSelected {
			get {
				return this.Selection.IsChecked.Value;
			}
			set {
				this.Selection.IsChecked = value;
			}
		}

	    /// <summary>
	    /// Any tick or untick makes the parent re-evaluate which radio button should be checked.
	    /// </summary>
	    private void Selection_Checked(object sender, RoutedEventArgs e)
	    {
            this._parent.SelectSpecifics();
	    }

	    private void Selection_Unchecked(object sender, RoutedEventArgs e)
	    {
            this._parent.SelectSpecifics();
	    }
		
		/// <summary>
		/// Used by the parent when only one row exists, so that the single row cannot be toggled.
		/// </summary>
		internal void Disable() {
			this.Selection.IsEnabled = false;
		}
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public void InitializeComponent() {
			if (this._contentLoaded) {
				return;
			}
			this._contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MergeRuleLineControl.xaml", System.UriKind.Relative));
			this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
			this.Selection = ((System.Windows.Controls.CheckBox)(this.FindName("Selection")));
		}
	}
}

#pragma warning restore 1591
