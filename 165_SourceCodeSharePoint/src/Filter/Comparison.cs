using System;

namespace SourceCode.SharePoint.Filter
{
    /// <summary>
    /// How a where clause of the grid's filter compares its column with its value: the choices of
    /// the grid's filter boxes and its quick search.
    /// </summary>
    [Serializable]
    public enum Comparison
    {
        Equals,
        Like,
        LessThan,
        GreaterThan,
        LessOrEquals,
        GreaterOrEquals
    }
}
