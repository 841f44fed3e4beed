using System.ComponentModel;
using System.Diagnostics;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents an escalation within the <see cref="Process"/> level, <see cref="Activity"/> level
	/// or <see cref="Event"/> level.
	/// </summary>
	public abstract class EscalationRule : ExecutableItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EscalationRule"/> class.
		/// </summary>
		public EscalationRule()
			: base()
		{
			// Setting PropertyName marks the object as changed, so the flag is reset so that a
			// freshly made rule does not count as an unsaved edit.
			this.PropertyName = "EscalationRule";
			this.SetModified( false );
		}

		/// <summary>
		/// Creates the code generator based on the owner (Process, Activity, or Event) object.
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// The generator is picked from the kind of owner holding the rule's parent; when the
			// parent is missing or of an unknown owner type, the result is null.
			if( this.Parent != null )
			{
				if( this.Parent.Container is SourceCode.Workflow.Authoring.Process )
				{
					return new ProcessEscalationRuleCodeGenerator( this );
				}
				if( this.Parent.Container is Activity )
				{
					return new ActivityEscalationRuleCodeGenerator( this );
				}
				if( this.Parent.Container is Event )
				{
					return new EventEscalationRuleCodeGenerator( this );
				}

			}

			return null;
		}
	}
}
