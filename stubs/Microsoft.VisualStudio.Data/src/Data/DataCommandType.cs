// Stand-in for the data tools' command types; the values are the ones a provider's data source
// information lists ("1,4": text and stored procedures).
namespace Microsoft.VisualStudio.Data
{
    public enum DataCommandType
    {
        Text = 1,
        Table = 2,
        StoredProcedure = 4
    }
}
