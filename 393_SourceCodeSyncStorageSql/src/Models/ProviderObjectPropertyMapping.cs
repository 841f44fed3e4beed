namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// Maps a property of one provider object onto a property of another.
    /// </summary>
    public class ProviderObjectPropertyMapping
    {
        public int SourceProviderObjectPropertyId { get; set; }

        public int TargetProviderObjectPropertyId { get; set; }

        public ProviderObjectProperty TargetProperty { get; set; }
    }
}
