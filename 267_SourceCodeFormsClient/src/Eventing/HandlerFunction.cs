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

		internal override void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The FUNCTION_EXPRESSION tag comes before the function's own fields.
			ax.GetInt32();
			base.Load(ax);
		}
	}
}
