/*
 * A parent-owned collection of ShapePort objects, used for each side of ShapeArtifactUI, with a
 * lookup by Name that ignores case.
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
    public class ShapePortDataCollection : PersistableObjectCollectionBase<K2Object, ShapePort>
    {
        public ShapePortDataCollection(K2Object parent)
            : base(parent)
        {

        }

        public override int Add(ShapePort item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Scans in insertion order and returns the first match or -1; by String.Compare rules, a
        /// null name matches an item whose Name is also null.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (String.Compare(((NamedObject)(ShapePort)this.InnerList[i]).Name, name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
