/*
 * A persistable list of ShapeFieldMapping entries owned by a K2Object, looked up by name.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EventPlatform;

namespace SourceCode.Workflow.Design
{
    public class ShapeMappingCollection : PersistableObjectCollectionBase<K2Object, ShapeFieldMapping>
    {
        public ShapeMappingCollection(K2Object parent)
			: base(parent)
		{ }

		public override int Add(ShapeFieldMapping item)
		{
            return base.Add(item);
		}

		/// <summary>
		/// Linear, case-insensitive scan that returns the first match, so "Map1" finds "MAP1";
		/// returns -1 when there is no match.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++) 
            {
                if (string.Compare(((ShapeFieldMapping)InnerList[i]).Name, name, true) == 0) return i;
			}
			return -1;
		}
    }
}
