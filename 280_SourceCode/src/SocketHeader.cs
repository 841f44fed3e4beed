/// <summary>
/// What a client frame asks of the workflow server, carried in its target byte: the numbers of
/// the client's MessageType (Authenticate, FunctionServer, FunctionManager, FunctionBoth,
/// Information, Cluster, Reset).
/// </summary>
internal enum SocketHeader : byte
{
	Connect = 1,
	Command = 2,
	CommandReturn32 = 3,
	CommandSync = 4,
	Setup = 5,
	CommandCluster = 6,
	Clear = 7
}
