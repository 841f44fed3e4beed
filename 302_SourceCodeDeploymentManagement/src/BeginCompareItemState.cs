namespace SourceCode.Deployment.Management
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Asks the server session to compare an item of its model, found by id, with the target; the reply
	/// carries the item's result and the results related to it.
	/// </summary>
	[Serializable]
	public class BeginCompareItemState : SyncState
	{
		public BeginCompareItemState(ITypedItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			ItemId = item.Id;
		}

		private BeginCompareItemState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ItemId = (uint)info.GetValue("ItemId", typeof(uint));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			var session = provider.GetRequiredService<Session>();
			var result = session.Compare(session.Model.GetModelItem<ITypedItem>(ItemId));
			var results = new List<ComparisonResult>();
			if (result != null)
			{
				results.Add(result);
				results.AddRange(session.ComparisonResults.GetRelated(result.SourceId));
			}

			return new CompareItemResultReceivedState(results);
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ItemId", ItemId, typeof(uint));
		}

		public uint ItemId { get; private set; }
	}
}
