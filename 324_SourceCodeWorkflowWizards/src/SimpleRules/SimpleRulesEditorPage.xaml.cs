using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design.Studio;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using DSD = SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
	/// <summary>
	/// Interaction logic for SimpleRulesEditorPage.xaml
	/// </summary>
	public partial class SimpleRulesEditorPage : WizardPage 
	{
		/// <summary>
		/// Persistable objects don't expose a default constructor.  Because of this, there is not a default constructor for the form in which it was designed,
		/// the designer will not load.  New constructors should be created that take the base "persistable object".
		/// </summary>
		/// <param name="dataObject"></param>
		public SimpleRulesEditorPage (PersistableContainerObject dataObject, SimpleRule rule) : base (dataObject)
		{
			InitializeComponent();
			
			this._rule = rule;

			// Create the actual editor
			_editorGrid = new RuleEditorGrid();
			_editorGrid.Focusable = false;
			this.grdRuleEditorGrid.Children.Add(_editorGrid);
		}

		/// <summary>
		/// The editor is filled on the first display only and needs the wizard host's window
		/// handle, which is available once the page is shown. Later displays keep the user's edits
		/// instead of reloading the rule.
		/// </summary>
		protected override void OnAfterPageDisplayed()
		{
			base.OnAfterPageDisplayed();

			if (_editorGrid != null && !_hasInitialized)
			{
				_editorGrid.Initialize(base.Wizard.Host.WindowHandle, this.DataObject, _rule);
				_hasInitialized = true;
			}
		}

		/// <summary>
		/// Before the page has been displayed, the grid has no rule, so this returns an empty rule.
		/// </summary>
		public SimpleRule GetRule ()
		{
			return _editorGrid.GetRule();
		}

		#region Implementation

		private RuleEditorGrid _editorGrid = null;
		private SimpleRule _rule = null;
		private bool _hasInitialized = false;

		#endregion Implementation
	}
}
