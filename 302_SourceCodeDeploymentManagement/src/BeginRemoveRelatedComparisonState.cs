/*
 * Carries only an item id to the server session, which drops the comparison results related to
 * that item. The id is written and read back under "ItemId" as a uint.
 */
namespace SourceCode.Deployment.Management
{
	using System;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Removes, on the server session, the comparison results related to an item.
	/// </summary>
	[Serializable]
	public class BeginRemoveRelatedComparisonState : SyncState
	{
		public BeginRemoveRelatedComparisonState(uint itemId)
		{
			ItemId = itemId;
		}

		private BeginRemoveRelatedComparisonState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ItemId = (uint)info.GetValue("ItemId", typeof(uint));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			// Returns null after the removal, so the client receives no list of what was removed.
			session.RemoveRelatedConflicts(ItemId);
			return null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ItemId", ItemId, typeof(uint));
		}

		public uint ItemId { get; private set; }
	}
}
