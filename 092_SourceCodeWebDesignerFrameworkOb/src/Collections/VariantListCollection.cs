using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections
{
    /// <summary>
    /// The list of a model property. The controller builds each item from its JSON as an object of
    /// the type its componentId names, and adds it here untyped; the item must be a T.
    /// </summary>
    public class VariantListCollection<T> : List<T>
    {
        public VariantListCollection()
        {
        }

        public VariantListCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Add(object item)
        {
            base.Add((T)item);
        }
    }
}
