using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections
{
    /// <summary>
    /// The keyed values of a model property. The controller adds each value untyped, as it built
    /// it from the JSON; a JSON null comes as its text, which is kept only where the values are
    /// strings or objects and is stored as the default value otherwise.
    /// </summary>
    public class VariantDictionaryCollection<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public void Add(TKey key, object value)
        {
            base.Add(key, value is TValue typed ? typed : default(TValue));
        }
    }
}
