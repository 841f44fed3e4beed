using System.Linq;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design.Shapes
{
	/// <summary>
	/// EventEscalateAfterRule Item class inherits from EscalateAfterRule
	/// </summary>
	public class EventEscalateAfterRule : EscalateAfterRule
	{
		/// <summary>
		/// Initializes a new instance of the EventEscalateAfterRule class
		/// </summary>
		public EventEscalateAfterRule()
		{
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EventEscalateAfterRule));
		}

		protected override void OnLoad(Framework.ISerializationInfo content)
		{
			base.OnLoad(content);
			// The extender is set again after loading so that loaded content always ends up
			// pointing at this escalation type.
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EventEscalateAfterRule));
		}
	}
}
