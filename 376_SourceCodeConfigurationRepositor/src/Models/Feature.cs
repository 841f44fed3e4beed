/*
 * Holds one feature switch row: Id identifies it, EnvironmentId scopes it to an environment, and
 * IsActive is its on or off state.
 */
namespace SourceCode.Configuration.Repository.Models
{
    /// <summary>
    /// A feature switch of one environment.
    /// </summary>
    public class Feature
    {
        public int Id { get; set; }

        public Guid EnvironmentId { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }
    }
}
