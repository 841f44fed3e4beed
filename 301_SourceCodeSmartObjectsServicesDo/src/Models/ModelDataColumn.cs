/*
 * Names a data-set column and its type; scale is nullable and may stay unset.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class ModelDataColumn
    {
        public string name { get; set; }

        public string dataType { get; set; }

        public int? scale { get; set; }
    }
}
