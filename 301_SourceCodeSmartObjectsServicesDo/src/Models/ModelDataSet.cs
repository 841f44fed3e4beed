/*
 * A named table of columns and rows, with group-by rules and a hierarchy field name. Each
 * ModelDataRow can hold child ModelDataSets, so the data can nest to any depth.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class ModelDataSet
    {
        public string name { get; set; }

        public string copyType { get; set; }

        public IEnumerable<ModelDataColumn> columns { get; set; }

        public IEnumerable<ModelDataRow> rows { get; set; }

        public IEnumerable<GroupByRule> groupByRules { get; set; }

        public string hierarchyField { get; set; }
    }
}
