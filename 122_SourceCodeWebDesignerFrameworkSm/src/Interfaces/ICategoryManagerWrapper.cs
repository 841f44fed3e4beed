/*
 * Defines a category manager for one system id that exposes its categories as a keyed collection
 * and as a list, along with the root category and a way to create a new category.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ICategoryManagerWrapper
    {
        int SystemId { get; }

        ICategoryCollectionWrapper Categories { get; }

        IEnumerable<ICategoryWrapper> CategoryList { get; }

        ICategoryWrapper RootCategory { get; }

        ICategoryWrapper NewCategory();
    }
}
