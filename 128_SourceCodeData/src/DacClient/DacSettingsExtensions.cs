namespace SourceCode.Data.DacClient
{
    using System.Data;

    /// <summary>
    /// Creates the commands run against the database of a <see cref="DacSettings"/>.
    /// </summary>
    public static class DacSettingsExtensions
    {
        public static DacCommand CreateCommand(this DacSettings settings, string query = null, CommandType commandType = CommandType.Text)
        {
            return new DacCommand(settings, query, commandType);
        }
    }
}
