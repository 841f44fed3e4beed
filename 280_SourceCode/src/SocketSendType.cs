/// <summary>
/// The target byte of a server reply: the client reads Error (its MessageType.Error) as a UTF-16
/// error text and any other as the answer.
/// </summary>
internal enum SocketSendType : sbyte
{
	Error = 0,
	Message = 2
}
