/*
 * Keeps the default methods of a smart object default, with entries told apart by their
 * DefaultMethodType. The internal Add writes over any entry of the same type, and both Add and
 * ContainsType depend on the linear type search in GetIndexbyType.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	public class DefaultMethodCollection :
		ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<SmartObjectDefault, DefaultMethod>
	{
        internal DefaultMethodCollection(SmartObjectDefault smartObjectDefault)
			: base(smartObjectDefault)
		{
		}

        #region Public Function
        public bool ContainsType(DefaultMethodType defaultMethodType)
        {
            if (this.GetIndexbyType(defaultMethodType) >= 0)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// When the type is already present, the new method goes into the old method's slot instead
        /// of being appended, so it keeps that position. For example, with types [Load, Save],
        /// adding a new Save removes index 1, inserts at 1 and returns 1. Only types not yet in the
        /// collection reach base.Add.
        /// </summary>
        internal int Add(DefaultMethod defaultMethod)
        {
            int index = GetIndexbyType(defaultMethod.Type);
            if (index != -1)
            {
                this.RemoveAt(index);
                this.Insert(index, defaultMethod);
                return index;
            }
            return base.Add(defaultMethod);
        }

        internal void Remove(DefaultMethod defaultMethod)
        {
            base.Remove(defaultMethod);
        }

        /// <summary>
        /// Returns the position of the first item whose Type matches, or -1 when no item matches.
        /// IndexOf then finds that same item again by equality.
        /// </summary>
        internal int GetIndexbyType(DefaultMethodType type)
        {
            foreach (DefaultMethod item in this)
            {
                if (item.Type == type)
                {
                    return this.IndexOf(item);
                }
            }

            return -1;
        }

        #region IXmlTextSerialization Members

        public override void WriteXml(XmlTextWriter writer)
        {
            throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorMethodNotImplemented);
        }

        public override void ReadXml(XmlTextReader reader)
        {
            throw new Exception(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorMethodNotImplemented);
        }

        #endregion

	}
}
