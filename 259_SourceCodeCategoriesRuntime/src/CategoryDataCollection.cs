using System.Collections.Generic;

namespace SourceCode.Categories.Runtime
{
    /// <summary>
    /// The items that one call files under a category.
    /// </summary>
    public class CategoryDataCollection : List<CategoryData>
    {
    }
}
