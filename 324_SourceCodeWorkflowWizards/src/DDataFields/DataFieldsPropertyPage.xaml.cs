/*
 * A wizard page that only loads its XAML-defined content through InitializeComponent and adds no
 * behaviour of its own.
 */
using SourceCode.Workflow.WizardFramework;


namespace SourceCode.Workflow.Wizards.DDataFields
{
	/// <summary>
    /// Interaction logic for DataFieldsPropertyPage.xaml.
	/// </summary>
	public partial class DataFieldsPropertyPage : WizardPage
	{
		#region Constructors

		public DataFieldsPropertyPage()
		{
			InitializeComponent();
		}

		#endregion
    }
}
