namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Represents a load-time context.
	/// </summary>
	public sealed class PoAlterContext : PoContextBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PoAlterContext"/> class.
		/// </summary>
		/// <param name="controller">An instance of <see cref="PoExtenderControllerBase"/> associated with
		/// this contextual bag.</param>
		internal PoAlterContext(PoExtenderControllerBase controller)
			: base(controller)
		{
		}
	}
}
