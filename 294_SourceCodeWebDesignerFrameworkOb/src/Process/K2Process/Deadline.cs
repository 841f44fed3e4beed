/*
 * Defines a workflow deadline component whose parent reference is left out of JSON, with
 * construction handed to InitializeComponent.
 */
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
	[Component(30025)]
	public partial class Deadline : ValidatedComponent
	{
		#region Public Properties
		/// <summary>
		/// Json.NET skips this property, so parent is neither written nor read when the component
		/// is serialized.
		/// </summary>
		[JsonIgnore]
		public object parent { get; set; }
		#endregion

		#region Constructors
		public Deadline()
		{
			InitializeComponent();
		}
		#endregion
	}
}
