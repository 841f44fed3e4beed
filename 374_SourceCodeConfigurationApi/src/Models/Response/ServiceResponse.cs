namespace SourceCode.Configuration.Api.Models.Response
{
    /// <summary>
    /// A service as its clients read it: the name it registered under is its node, and its type is its category.
    /// </summary>
    public class ServiceResponse
    {
        public ServiceResponse(int id, string node, int port, bool isRunning, string lastUpdateDate, ServiceTypeResponse serviceCategory)
        {
            Id = id;
            Node = node;
            Port = port;
            IsRunning = isRunning;
            LastUpdateDate = lastUpdateDate;
            ServiceCategory = serviceCategory;
        }

        public int Id { get; }

        public string Node { get; }

        public int Port { get; }

        public bool IsRunning { get; }

        public string LastUpdateDate { get; }

        public ServiceTypeResponse ServiceCategory { get; }
    }
}
