/*
 * Holds broker items of any derived type; Clone casts each item's Clone result back to BrokerItem
 * and wraps the new list in a new collection.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Runtime.Execution
{
    internal class BrokerItemCollection : System.Collections.ObjectModel.Collection<BrokerItem>
    {
        internal BrokerItemCollection()
        {
        }

        internal BrokerItemCollection(IList<BrokerItem> list)
            : base(list)
        {
        }

        internal BrokerItemCollection Clone()
        {
            var list = new List<BrokerItem>(Count);
            foreach (var item in this)
            {
                list.Add((BrokerItem)item.Clone());
            }

            return new BrokerItemCollection(list);
        }
    }
}
