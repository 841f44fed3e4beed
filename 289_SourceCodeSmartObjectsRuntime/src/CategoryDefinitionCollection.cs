using System.Collections;
using SourceCode.Data;


namespace SourceCode.SmartObjects.Runtime
{
    /// <remarks> 
    /// Collection of category definitions 
    /// </remarks>
    public class CategoryDefinitionCollection : System.Collections.ReadOnlyCollectionBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryDefinitionCollection"/> class.
        /// </summary>
        public CategoryDefinitionCollection()
            : base()
        {
        }

        #endregion

    }
}
