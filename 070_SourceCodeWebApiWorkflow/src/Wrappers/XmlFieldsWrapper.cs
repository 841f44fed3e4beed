/*
 * Adapts a workflow client XmlFields collection to IXmlFields. The constructor wraps each field
 * once into an array that enumeration walks. The integer and string indexers look up the live
 * collection and wrap the result on every call. Code that iterates sees fields as they were at
 * construction, while code that indexes sees the current collection.
 */
using System.Collections;
using SourceCode.Workflow.Client;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class XmlFieldsWrapper : IXmlFields
    {
        /// <summary>
        /// Snapshot of the wrapped fields, filled once by the constructor and used only by
        /// GetEnumerator.
        /// </summary>
        private IXmlField[] _xmlField;

        public XmlFieldsWrapper() { }

        /// <summary>
        /// For a collection of 4 fields, the array gets 4 slots and the loop fills indexes 0 to 3
        /// through the integer indexer.
        /// </summary>
        public XmlFieldsWrapper(XmlFields xmlFields)
        {
            XmlFields = xmlFields;
            _xmlField = new XmlFieldWrapper[XmlFields.Count];

            for (int i = 0; i < XmlFields.Count; i++)
            {
                _xmlField[i] = this[i];
            }
        }

        internal XmlFields XmlFields { get; set; }

        /// <summary>
        /// Returns a new wrapper on each call, so two lookups of the same field are never
        /// reference-equal.
        /// </summary>
        public IXmlField this[int Index] => new XmlFieldWrapper(XmlFields[Index]);
        /// <summary>
        /// The string is passed as given to the XmlFields string indexer.
        /// </summary>
        public IXmlField this[string Index] => new XmlFieldWrapper(XmlFields[Index]);
        public int Count => XmlFields.Count;

        /// <summary>
        /// Each call returns a new enumerator over the same array, so separate loops do not share a
        /// position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new XmlFieldEnumerator(_xmlField);
        }
    }

    /// <summary>
    /// Walks a fixed array of XmlField wrappers for IXmlFields' enumeration.
    /// </summary>
    public class XmlFieldEnumerator : IEnumerator
    {
        public IXmlField[] _xmlField;

        // Enumerators are positioned before the first element
        // until the first MoveNext() call.
        int position = -1;

        public XmlFieldEnumerator(IXmlField[] list)
        {
            _xmlField = list;
        }

        /// <summary>
        /// Advances before comparing, so the first call moves to index 0 and an empty array returns
        /// false at once.
        /// </summary>
        public bool MoveNext()
        {
            position++;
            return (position < _xmlField.Length);
        }

        public void Reset() => position = -1;
        object IEnumerator.Current => Current;

        /// <summary>
        /// Read only after MoveNext returns true; there is no bounds check of its own, so the array
        /// throws for position -1 or Length.
        /// </summary>
        public IXmlField Current
        {
            get
            {
                return _xmlField[position];
            }
        }
    }
}
