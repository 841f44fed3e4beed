namespace SourceCode.Management.SnapIns.K2Management
{
	/// <summary>
	/// Implemented by objects that are handed a ServerManager to work with.
	/// </summary>
	internal interface IServerManager
	{
		/// <summary>
		/// Gets or sets the server manager.
		/// </summary>
		/// <value>The server manager.</value>
		ServerManager ServerManager { get; set; }
	}
}
