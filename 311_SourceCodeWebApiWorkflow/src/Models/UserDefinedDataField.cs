namespace SourceCode.Web.Api.Workflow.Models
{
    /// <summary>
    /// <c>Data fields</c> are user-defined fields. These fields are meant to contain data that pertain the workflow.
    /// </summary>
    public class UserDefinedDataField
    {
        /// <summary>
        /// Name of the <c>Data field</c>.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value of the field.
        /// </summary>
        public object Value { get; set; }
    }
}
