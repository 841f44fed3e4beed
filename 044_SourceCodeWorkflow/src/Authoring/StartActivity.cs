using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	///		A simple <see cref="Activity">activity instance</see> which represents
	///		a start entry point within a <see cref="Process"/> from where the
	///		process begins running.
	/// </summary>
	[K2Image(typeof(SourceCode.Workflow.Images.StartActivityImage))]
	public sealed class StartActivity : Activity
	{
		/// <summary>
		/// The constructor is internal and the type is marked not publicly creatable, so start
		/// steps are made only by this library, not by designers or users.
		/// </summary>
		internal StartActivity()
			: base()
		{
			IsPublicCreatable = false;
			SetModified( false );
		}

		/// <summary>
		/// Gets the name of the class used to serialize and deserialize objects.
		/// </summary>
		protected override string SerializationName
		{
			get
			{
				// This fixed name identifies the type when saving and loading, so renaming it
				// would break existing saved processes.
				return "StartActivity";
			}
		}
	}
}
