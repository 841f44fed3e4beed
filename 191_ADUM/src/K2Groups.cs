/*
 * Gathers distinct groups in a list, exposing them by zero-based position and through enumeration
 * in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.K2UMI;

namespace ADUM
{
    public partial class K2UserManager2
    {
        internal class K2Groups : SourceCode.K2UMI.IK2Groups
        {

            List<IK2Group> GroupCollection;

            public K2Groups()
            {
                GroupCollection = new List<IK2Group>();
            }
            internal void Add(IK2Group o)
            {
                // Both branches add a group only when it is new; Contains uses the list's default
                // equality, so a group equal to one already held is dropped.
                if (GroupCollection.Count > 0)
                {
                    if (!GroupCollection.Contains(o))
                    {
                        GroupCollection.Add(o);
                    }
                }
                else
                {
                    GroupCollection.Add(o);
                }
            }
            public IK2Group get_Item(Int32 Index)
            {
                // Index runs from zero; outside 0 to Count minus 1 the list throws
                // ArgumentOutOfRangeException.
                return (IK2Group)GroupCollection[Index];
            }
            public IEnumerator GetEnumerator()
            {
                return GroupCollection.GetEnumerator();
            }
        }
    }
}
