using System;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// One operator a column offers: its label (Name) and the kind of input the filter bar shows for
    /// it (UIType).
    /// </summary>
    [Serializable]
    public class Operator
    {
        public string Name { get; set; }

        public string UIType { get; set; }
    }
}
