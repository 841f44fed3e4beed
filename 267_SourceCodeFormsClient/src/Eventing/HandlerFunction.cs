using System;
using SourceCode.Forms.Client.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Eventing
{
	/// <summary>
	/// The function a handler runs. The server saves it as a function expression, type tag first.
	/// </summary>
	public sealed class HandlerFunction : FunctionExpression
	{
		internal HandlerFunction()
		{
		}

		/// <summary>
		/// The function definition, its instance and the sub form it runs in, as the forms site's runtime
		/// definitions write them; empty unless set.
		/// </summary>
		public Guid Guid { get; set; }

		public Guid InstanceGuid { get; set; }

		public Guid SubFormGuid { get; set; }

		internal override void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The FUNCTION_EXPRESSION tag comes before the function's own fields.
			ax.GetInt32();
			base.Load(ax);
		}
	}
}
