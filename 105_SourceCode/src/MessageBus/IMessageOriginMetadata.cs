namespace SourceCode.MessageBus
{
    public interface IMessageOriginMetadata
    {
        /// <summary>The type part of the "type:name" connection strings this origin reads.</summary>
        string ConnectionType { get; }
    }
}
