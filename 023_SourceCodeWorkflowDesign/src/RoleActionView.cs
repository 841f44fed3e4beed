/*
 * Declares a process view type and its layout-data types, none of which add members over their
 * ProcessView bases. They differ from their bases only in type and in the attributes on
 * RoleActionView.
 */
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	#region RoleActionView

	/// <summary>
	/// The display name and description are looked up by key in the Resources class named in each
	/// attribute, with RoleActionView as the type argument.
	/// </summary>
	[ConfigurationName("RoleActionView")]
	[SourceCode.Framework.DisplayName("SourceCode.Workflow.Design.Properties.Resources", "RoleActionViewDisplayName", typeof(RoleActionView))]
	[SourceCode.Framework.Description("SourceCode.Workflow.Design.Properties.Resources", "RoleActionViewDescription", typeof(RoleActionView))]

	public class RoleActionView : ProcessView
	{
		public RoleActionView()
			: base()
		{
		}

		#region RoleActionView Collections

		/// <summary>
		/// Both nested collections only pass the owning view to the base collection constructor.
		/// </summary>
		protected class RoleActionViewActivityLayoutDataCollection : ProcessView.ProcessViewActivityLayoutDataCollection
		{
			public RoleActionViewActivityLayoutDataCollection(RoleActionView parentView)
				: base(parentView)
			{
			}
		}

		protected class RoleActionViewLineLayoutDataCollection : ProcessView.ProcessViewLineLayoutDataCollection
		{
			public RoleActionViewLineLayoutDataCollection(RoleActionView parentView)
				: base(parentView)
			{
			}
		}
		#endregion
	}
	#endregion

	#region RoleActionViewActivityLayoutData

	public class RoleActionViewActivityLayoutData : ProcessViewActivityLayoutData
	{
		public RoleActionViewActivityLayoutData()
			: base()
		{
		}
	}
	#endregion

	#region RoleActionViewLineLayoutData
	public class RoleActionViewLineLayoutData : ProcessViewLineLayoutData
	{
		public RoleActionViewLineLayoutData()
			: base()
		{
		}
	}
	#endregion
}
