/*
 * Reads and writes values in the XmlDocument held in ResolverManager.Context, using the data
 * string as an XPath expression. Reads go straight to the document. OnSetValue queues writes, and
 * they are applied in the order made only when OnCommit runs. Each public entry point first checks
 * that the context is an XmlDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    public class XmlDocumentResolver : RuntimeDataResolverBase
    {
        public static string XmlDocumentResolverGuid = "D8F5B5BB-6ED4-48c1-83EB-EEC3185D874D";
        /// <summary>
        /// Holds the pending writes for OnCommit; each entry is a SetValueData.
        /// </summary>
        private Queue _setQueue = new Queue();

        public override string Id
        {
            get { return XmlDocumentResolverGuid; }
        }

        public override object OnGetValue(string data)
        {
            ThrowIfContextNotSupported();

            // A null XPath returns an empty string, not null.
            if (data != null)
            {
                XmlDocument doc = (XmlDocument)ResolverManager.Context;

                object ret = null;

                if (IsList)
                {
                    ArrayList values = new ArrayList();

                    foreach (XmlNode node in doc.SelectNodes(data))
                    {
                        values.Add(node.InnerText);
                    }

                    // Node texts are collected as strings, so ValueType must be a type that
                    // strings can be copied into, such as string or object; any other type makes
                    // ToArray throw.
                    ret = values.ToArray(ValueType);
                }
                else
                {
                    // For an element the value of its first child is returned, so <a><b>x</b></a>
                    // with "/a/b" gives "x". An attribute path such as "/a/@id" gives the
                    // attribute's own value, and no match gives null.
                    XmlNode node = doc.SelectSingleNode(data);

                    if (node == null)
                        ret = null;
                    else if (node is XmlElement)
                        ret = node.FirstChild == null ? null : node.FirstChild.Value;
                    else
                        ret = node.Value;
                }

                return ret;
            }

            return string.Empty;
        }

        public override void OnSetValue(string data, object value)
        {
            ThrowIfContextNotSupported();
            ThrowIfArgumentNull(data, "data");
            ThrowIfArgumentNull(value, "value");

            if (IsList)
                throw new Exception("Cannot set a value when IsList has a value of true.");

            _setQueue.Enqueue(new SetValueData(data, value));
        }

        public override void OnCommit()
        {
            ThrowIfContextNotSupported();

            XmlDocument doc = (XmlDocument)ResolverManager.Context;

            while (_setQueue.Count > 0)
            {
                SetValueData data = _setQueue.Dequeue() as SetValueData;
                // Writes run first in, first out, so two writes to the same node leave the later
                // value, and an XPath that matches nothing is skipped without error.
                XmlNode node = doc.SelectSingleNode(data.Data);

                if (node != null)
                {
                    if (node is XmlElement)
                    {
                        // An element with no child gets a new text node through InnerText;
                        // otherwise its first child's value is replaced.
                        if (node.FirstChild != null)
                            node.FirstChild.Value = data.Value.ToString();
                        else
                            node.InnerText = data.Value.ToString();
                    }
                    else
                        node.Value = data.Value.ToString();
                }
            }
        }

        private void ThrowIfArgumentNull(object value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
        }

        /// <summary>
        /// This runs before every cast of the context, so the cast to XmlDocument cannot fail. A
        /// null context throws NullReferenceException, and any other type throws an Exception
        /// naming that type.
        /// </summary>
        private void ThrowIfContextNotSupported()
        {
            if (ResolverManager.Context == null)
                throw new NullReferenceException(string.Format("A '{0}' context was expected where '{1}' was found.", typeof(XmlDocument).FullName, "null"));

            if (!(ResolverManager.Context is XmlDocument))
                throw new Exception(string.Format("A '{0}' context was expected where a '{1}' was found.", typeof(XmlDocument).FullName, ResolverManager.Context.GetType().ToString()));
        }

        private class SetValueData
        {
            private string _data;
            private object _value;

            public SetValueData(string data, object value)
            {
                _data = data;
                _value = value;
            }

            public object Value
            {
                get { return _value; }
                set { _value = value; }
            }
            public string Data
            {
                get { return _data; }
                set { _data = value; }
            }
        }
    }
}
