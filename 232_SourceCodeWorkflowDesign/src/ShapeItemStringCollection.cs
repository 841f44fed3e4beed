/*
 * A parent-owned collection of ShapeItemString values that can be looked up by key through
 * TryGetValue, which uses the overridden GetItemIndexByName.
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
    public class ShapeItemStringCollection : PersistableObjectCollectionBase<K2Object, ShapeItemString>
    {
        public ShapeItemStringCollection(K2Object parent)
            : base(parent)
        {

        }

        public override int Add(ShapeItemString item)
        {
            return base.Add(item);
        }

        /// <summary>
        /// On a miss, result is null and the method returns false; on a hit it returns the first
        /// matching item.
        /// </summary>
        public bool TryGetValue(string uniqueIdentifier, out ShapeItemString result)
        {
            result = null;

            int index = GetItemIndexByName(uniqueIdentifier);

            if (index == -1)
            {
                return false;
            }
            else
            {
                result = (ShapeItemString)InnerList[index];
                return true;
            }
        }

        /// <summary>
        /// An item with a non-empty UniqueIdentifier is matched only on that identifier, and only
        /// items without one fall back to Value. An item with identifier "A1" and value "Foo" is
        /// not found by "foo", while an item with no identifier and value "foo" is found by "FOO".
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                ShapeItemString item = (ShapeItemString)InnerList[i];

                if(!String.IsNullOrEmpty(item.UniqueIdentifier))
                {
                    if (String.Compare(item.UniqueIdentifier, name, true) == 0)
                    {
                        return i;
                    }
                }
                else if(String.Compare(item.Value, name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }



    }
}
