/*
 * Sends only the item's id across; the server session finds the item in its own model, validates
 * it and answers with a ValidateItemResultsRecievedState holding what Validate returned.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Asks the server session to validate an item of its model, found by id.
	/// </summary>
	[Serializable]
	public class BeginValidateItemState : SyncState
	{
		public BeginValidateItemState(ITypedItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// Only the id is kept, so an item with that id must exist in the server session's
			// model for the lookup in Execute to find it.
			ItemId = item.Id;
		}

		private BeginValidateItemState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ItemId = (uint)info.GetValue("ItemId", typeof(uint));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			return new ValidateItemResultsRecievedState(session.Validate(session.Model.GetModelItem<ITypedItem>(ItemId)));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ItemId", ItemId, typeof(uint));
		}

		public uint ItemId { get; private set; }
	}
}
