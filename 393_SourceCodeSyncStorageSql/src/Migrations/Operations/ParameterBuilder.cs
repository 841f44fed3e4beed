namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// One parameter of a stored procedure: its name without the @, its SQL type, and whether it
    /// is an output or read-only table parameter.
    /// </summary>
    public class ParameterBuilder
    {
        public string Name { get; set; }

        public string DataType { get; set; }

        public bool IsOutput { get; set; }

        public bool IsReadonly { get; set; }
    }
}
