namespace SourceCode.Deployment.Management
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using SourceCode.ComponentModel;
	using SourceCode.ComponentModel.Design;

	/// <summary>
	/// Ends packaging on the server session. The client sends the id its model gives next; the
	/// reply is this state with the packaging result and the items packaged past that id.
	/// </summary>
	[Serializable]
	public class EndPackageSessionState : SyncState
	{
		public EndPackageSessionState(uint modelNextId)
		{
			ModelNextId = modelNextId;
		}

		private EndPackageSessionState(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ModelNextId = info.GetUInt32("ModelNextId");
			PackageResult = (PackageItemResult)info.GetValue("PackageResult", typeof(PackageItemResult));
			Items = (List<ComplexType>)info.GetValue("Items", typeof(List<ComplexType>));
		}

		public override SyncState Execute(IServiceProvider provider)
		{
			IEnumerable<ComplexType> items;
			PackageResult = provider.GetRequiredService<Session>().EndPackageItems(ModelNextId, out items);
			Items = items.ToList();
			return this;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ModelNextId", ModelNextId);
			info.AddValue("PackageResult", PackageResult, typeof(PackageItemResult));
			info.AddValue("Items", Items, typeof(List<ComplexType>));
		}

		public uint ModelNextId { get; private set; }

		public PackageItemResult PackageResult { get; private set; }

		public List<ComplexType> Items { get; private set; }
	}
}
