namespace SourceCode.Data.Sql
{
	/// <summary>Indicates the type of resource throttling.</summary>
	/// <remarks>sys.dm_resource_governor_resource_pools</remarks>
	public enum ThrottlingType
	{
		/// <summary>No throttling.</summary>
		None = 0,
		/// <summary>Soft throttling.</summary>
		Soft = 1,
		/// <summary>Hard throttling.</summary>
		Hard = 2,
		/// <summary>All other values.</summary>
		Unknown = 3
	}
}
