namespace SourceCode.Data.Sql
{
	/// <summary>Indicates what requests are affected.</summary>
	/// <remarks>sys.dm_resource_governor_resource_pools</remarks>
	public enum ThrottlingMode
	{
		/// <summary>No throttling.</summary>
		NoThrottling = 0,
		/// <summary>Reject INSERTs and UPDATEs, but still allow DELETEs and DROPs.</summary>
		RejectUpdateInsert = 1,
		/// <summary>Reject all writes (INSERTs, UPDATEs, DELETEs, and DROPs).</summary>
		RejectAllWrites = 2,
		/// <summary>Reject all requests.</summary>
		RejectAll = 3,
		/// <summary>For versions other than those in the first three values, use this column value.</summary>
		Unknown = -1
	}
}
