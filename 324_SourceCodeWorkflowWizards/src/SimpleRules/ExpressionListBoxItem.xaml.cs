/*
 * List box entry for one expression-level pair. It keeps the pair it is given. Refresh replaces
 * the item's content with a new renderer built from that pair, so code that changes the pair must
 * call Refresh to update what is displayed.
 */
using SourceCode.Workflow.Design.SimpleRules;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
	/// <summary>
	/// Interaction logic for ExpressionListBoxItem.xaml
	/// </summary>
	public partial class ExpressionListBoxItem : ListBoxItem
	{
		#region Constructors
		public ExpressionListBoxItem ()
		{
			InitializeComponent();
		}

		public ExpressionListBoxItem (ExpressionLevelPair exprLevelPair) : this()
		{
			_exprLevelPair = exprLevelPair;
			Refresh();
		}
		#endregion

		internal void Refresh ()
		{
			this.Content = new ExpressionLevelPairRenderer (this.ExpressionLevelPair);
		}

		#region Public Properties
		public ExpressionLevelPair ExpressionLevelPair
		{
			get { return _exprLevelPair; }
			set { _exprLevelPair = value; }
		}
		#endregion

		#region Implementation
		private ExpressionLevelPair _exprLevelPair;
		#endregion
	}
}
