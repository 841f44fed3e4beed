/*
 * Contract for loading items of type T, keyed by Tid, from id strings through a BrokerBase, and
 * for copying one item's properties onto a CategoryData.
 */
using System.Collections.Generic;
using SourceCode.Categories.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    interface ICategoryDataResolver<T,Tid> where T: class
    {
        CategoryServer.dataType DataType { get; }

        Dictionary<Tid, T> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase);

        void SetProperties(T source, CategoryData destination);
    }
}
