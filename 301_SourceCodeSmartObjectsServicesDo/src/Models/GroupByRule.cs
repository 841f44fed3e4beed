/*
 * One grouping rule for a ModelDataSet, made of column name, direction and type strings.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class GroupByRule
    {
        public string columnName { get; set; }

        public string direction { get; set; }

        public string type { get; set; }
    }
}
