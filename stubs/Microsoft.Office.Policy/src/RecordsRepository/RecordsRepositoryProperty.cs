// Stand-in for SharePoint Server's records management (see the project file): only the members the
// SharePoint web services call.
namespace Microsoft.Office.RecordsManagement.RecordsRepository
{
    /// <summary>
    /// A field value submitted with a record.
    /// </summary>
    public class RecordsRepositoryProperty
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
