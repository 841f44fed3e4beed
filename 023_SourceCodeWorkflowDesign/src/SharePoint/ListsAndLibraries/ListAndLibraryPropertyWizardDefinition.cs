namespace SourceCode.Workflow.Design.SharePoint.ListsAndLibraries
{
	using System.Collections.Generic;

	using SourceCode.Configuration;
	using SourceCode.Framework;
	using SourceCode.Framework.Design;

	/// <summary>
	/// Property Wizard Definition that holds the state information of the List and Library property wizard
	/// </summary>
	[K2Image(typeof(ListAndLibraryEventIcon))]
	public class ListAndLibraryPropertyWizardDefinition : PropertyWizardDefinition
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ListAndLibraryPropertyWizardDefinition"/> class.
		/// </summary>
		public ListAndLibraryPropertyWizardDefinition()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListAndLibraryPropertyWizardDefinition"/> class.
		/// </summary>
		/// <param name="registeredPropertyWizard">The registered property wizard.</param>
		public ListAndLibraryPropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
			: base(registeredPropertyWizard)
		{
		}

		#endregion Constructors
	}
}
