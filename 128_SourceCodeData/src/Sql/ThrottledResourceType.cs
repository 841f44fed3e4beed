namespace SourceCode.Data.Sql
{
	/// <summary>Indicates what type of resource was throttled.</summary>
	/// <remarks>sys.dm_resource_governor_resource_pools</remarks>
	public enum ThrottledResourceType
	{
		/// <summary>Physical database space.</summary>
		PhysicalDatabaseSpace = 0,
		/// <summary>Physical log space.</summary>
		PhysicalLogSpace = 1,
		/// <summary>Log write I/O.</summary>
		LogWriteIoDelay = 2,
		/// <summary>Data read I/O.</summary>
		DataReadIoDelay = 3,
		/// <summary>CPU.</summary>
		Cpu = 4,
		/// <summary>Database size.</summary>
		DatabaseSize = 5,
		/// <summary>Worker threads.</summary>
		WorkerThreads = 7,
		/// <summary>Throttling because of internal down-counting.</summary>
		Internal = 6,
		/// <summary>Not throttled.</summary>
		Unknown = -1
	}
}
