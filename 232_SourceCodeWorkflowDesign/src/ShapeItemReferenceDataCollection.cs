/*
 * A parent-owned collection of ShapeItemReference objects. Its name lookup scans the items in
 * order, compares each item's Name without regard to case, and returns the index of the first
 * match or -1.
 */
using System;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;


namespace SourceCode.Workflow.Design
{
    public class ShapeItemReferenceDataCollection : PersistableObjectCollectionBase<K2Object, ShapeItemReference>
    {

        public ShapeItemReferenceDataCollection(K2Object parent)
            : base(parent)
        {

        }

        public override int Add(ShapeItemReference item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// A lookup of "order" matches an item named "Order"; when two items differ only in case,
        /// the earlier one always wins.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(((NamedObject)(ShapeItemReference)this.InnerList[i]).Name, name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

    }

}
