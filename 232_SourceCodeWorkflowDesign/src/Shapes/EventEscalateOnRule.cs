using System.Linq;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design.Shapes
{
	/// <summary>
	/// EventEscalateOnRule Item class inherits from EscalateOnRule
	/// </summary>
	public class EventEscalateOnRule : EscalateOnRule
	{
		/// <summary>
		/// Initializes a new instance of the EventEscalateOnRule class
		/// </summary>
		public EventEscalateOnRule()
		{
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EventEscalateOnRule));
		}

		protected override void OnLoad(Framework.ISerializationInfo content)
		{
			base.OnLoad(content);
			// The extender is set again after loading so that loaded content always ends up
			// pointing at this escalation type.
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.EventEscalateOnRule));
		}
	}
}
