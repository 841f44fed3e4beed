/*
 * Carries a name, connection type and connection string together; the constructor sets all three,
 * and the private setters stop outside code from changing them later.
 */
namespace SourceCode.MessageBus
{
    public class ConnectionInformation
    {
        public ConnectionInformation(string name, string connectionType, string connectionString)
        {
            Name = name;
            ConnectionType = connectionType;
            ConnectionString = connectionString;
        }

        public string Name { get; private set; }
        public string ConnectionType { get; private set; }
        public string ConnectionString { get; private set; }
    }
}
