/*
 * A persistable list of ShapeSubscription entries owned by a K2Object.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EventPlatform;

namespace SourceCode.Workflow.Design
{
    public class ShapeSubscriptionCollection : PersistableObjectCollectionBase<K2Object, ShapeSubscription>
    {
        public ShapeSubscriptionCollection(K2Object parent)
            : base(parent)
		{ }

		/// <summary>
		/// Only delegates to the base Add and returns its result.
		/// </summary>
		public override int Add(ShapeSubscription item)
		{
            return base.Add(item);
		}

		/// <summary>
		/// Scans in order comparing Name case-insensitively, so "Sub" matches "SUB"; returns the
		/// first index, or -1.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++) 
            {
                if (string.Compare(((ShapeSubscription)InnerList[i]).Name, name, true) == 0) return i;
			}
			return -1;
		}
    }
}
