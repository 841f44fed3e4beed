namespace SourceCode.Configuration.Repository.Models
{
    /// <summary>
    /// A value of one environment: for every node when NodeName is null, else for that node alone.
    /// </summary>
    public class Variable
    {
        public int Id { get; set; }

        public Guid EnvironmentId { get; set; }

        public string NodeName { get; set; }

        public string Token { get; set; }

        public string Value { get; set; }

        public bool IsEncrypted { get; set; }
    }
}
