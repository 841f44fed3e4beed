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
	/// Represents an action executed by an escalation within the <see cref="Process"/> level, <see cref="Activity"/> level
	/// or <see cref="Event"/> level.
	/// </summary>
	public abstract class EscalationAction : ExecutableItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EscalationAction"/> class.
		/// </summary>
		public EscalationAction()
			: base()
		{
			// The PropertyName is used as the key under which this item is stored.
			this.PropertyName = "EscalationAction";
		}

		/// <summary>
		/// Creates the escalation action code generator.
		/// </summary>
		/// <remarks>The code generator depends on the parent object within which it is contained.</remarks>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// The parent's container decides which generator is used. When there is no parent, or
			// the container is none of Process, Activity or Event, null is returned and callers
			// must handle it.
			if( this.Parent != null )
			{
				if( this.Parent.Container is Workflow.Authoring.Process )
				{
					return new ProcessEscalationActionCodeGenerator( this );
				}

				if( this.Parent.Container is Activity )
				{
					return new ActivityEscalationActionCodeGenerator( this );
				}

				if( this.Parent.Container is Event )
				{
					return new EventEscalationActionCodeGenerator( this );
				}
			}


			return null;
		}
	}
}
