/*
 * A settings page for a project. When activated with a data object, it fills its two text boxes
 * from two application settings keys and then returns true. Its deactivate and validate hooks also
 * return true, so navigation is never blocked.
 */
using System.Configuration;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using System.Windows;

namespace SourceCode.Workflow.Wizards.DefaultProject
{
	/// <summary>
	/// Interaction logic for ProjectGeneralPropertyPage.xaml
	/// </summary>

	public partial class ProjectGeneralPropertyPage : WizardPage
	{
		public ProjectGeneralPropertyPage(PersistableContainerObject defaultProj)
			: base(defaultProj)
		{
			InitializeComponent();
		}

		protected override bool  OnActivate()
		{
 			 if (this.DataObject != null)
			 {
				 this.txtActivityName.Text = ConfigurationSettings.AppSettings["K2ServerName"];
				 this.txtActivityDescription.Text = ConfigurationSettings.AppSettings["K2ServerConnectionString"];
			 }

			return true;
		}

		protected override bool  OnDeactivate()
		{
			return true;
		}
		
		protected override bool  OnValidate()
		{
			return true;
		}
		/// <summary>
		/// Returns false whenever int.Parse throws, such as on null, empty text, letters or a value
		/// outside the Int32 range.
		/// </summary>
		private bool IsNumeric(string s)
		{
			try
			{
				int.Parse(s);
			}
			catch 
			{
				return false;
			}
			return true;
		}
	}
}
