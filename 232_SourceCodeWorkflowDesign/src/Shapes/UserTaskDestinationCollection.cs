/*
 * Holds the destinations of one UserTaskDestinationSet, which is passed in as its parent, and
 * finds a destination's index by its name.
 */
using System;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Data;

using SourceCode.Workflow.Authoring;

using ComponentModel = System.ComponentModel;

namespace SourceCode.Workflow.Design.Shapes
{
    public class UserTaskDestinationCollection : PersistableObjectCollectionBase<UserTaskDestinationSet, UserTaskDestination>
    {
        internal UserTaskDestinationCollection(UserTaskDestinationSet parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Returns the index of the first destination whose name matches without regard to case
        /// under the invariant culture, or -1 when none matches. For example, with "Mgr" at index 0
        /// and "mgr" at index 1, a search for "MGR" returns 0.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            int itemIndex = -1;
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(this[i].Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    itemIndex = i;
                    break;
                }
            }
            return (itemIndex);
        }

    }
}
