/*
 * One row of string values, with optional child data sets that let the data nest.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class ModelDataRow
    {
        public IEnumerable<string> values { get; set; }

        public IEnumerable<ModelDataSet> children { get; set; }
    }
}
