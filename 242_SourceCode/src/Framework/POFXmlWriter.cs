/*
 * Writes a tree of persistable objects as XML, one element per object, and holds each object's
 * simple properties back until that object is closed. PushItem opens an element and pushes the
 * item and a new property dictionary onto _scope. SetValue and SetReference fill that dictionary,
 * while OpenList, CloseList and AddReferenceItem write straight to the XmlWriter. FlushScope
 * writes the held properties, closes the element and makes the parent level current again. Each
 * PushItem needs a matching FlushScope, with child items pushed and flushed in between, so child
 * elements come before the parent's property elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Framework
{
    /// <summary>
    /// wraps xml writing behavior to provide a nice context for serializing leaf nodes and column elements
    /// </summary>
    internal class POFXmlWriter : IDisposable
    {
        XmlWriter _writer;
        /// <summary>
        /// Stack of open levels with two entries per level, the item and then its property
        /// dictionary.
        /// </summary>
        List<object> _scope;
        SerializationInfo2 _info;
        Dictionary<string, string> _properties;
        PersistableObject _item;

        public POFXmlWriter(SerializationInfo2 info, XmlWriter writer)
        {
            _writer = writer;
            _info = info;
            _scope = new List<object>();
        }

        public void PushItem(PersistableObject item)
        {
            PushItem(item.SerializationName, item);
        }
       
        public void PushItem(string name, PersistableObject item)
        {
            _item = item;
            _properties = new Dictionary<string, string>();
            _writer.WriteStartElement(name);
            // Only items that report themselves publicly creatable carry their full type name and
            // assembly name as attributes.
            if(_item.IsPublicCreatable)
            {
                _writer.WriteAttributeString("Type", _item.GetType().FullName);
                _writer.WriteAttributeString("Assembly", _item.GetType().Assembly.FullName);
            }
            //is this the root item
            if(_scope.Count == 0 && _info._serializationInfoProvider.IncludeVersion)
            {
                // An empty _scope means this is the outermost element, so only the root can carry
                // Version, and only when the provider asks for it.
                _writer.WriteAttributeString("Version", _info.Version.ToString());
            }
            _scope.Add(_item);
            _scope.Add(_properties);
        }

       
        public void OpenList(string name)
        {
            _writer.WriteStartElement(name);
        }

        public void CloseList()
        {
            _writer.WriteEndElement();
        }

        /// <summary>
        /// sets a value in the current scope
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="preserve"></param>
        public void SetValue(string name, string value, bool preserve)
        {
            // A trailing tab marks the value for CDATA output in WriteScope; a second call with
            // the same name replaces the first value.
            if(preserve)
            {
                _properties[name] = string.Format("{0}\t", value);
            }
            else
            {
                _properties[name] = value;
            }
        }

        /// <summary>
        /// sets a reference in the current scope
        /// </summary>
        /// <param name="name"></param>
        /// <param name="guid"></param>
        public void SetReference(string name, Guid guid)
        {
            // A trailing carriage return marks the entry as a reference for WriteScope.
            _properties[name] = string.Format("{0}\r", guid.ToString());
        }

        public void AddReferenceItem(string name, Guid guid)
        {
            // Unlike SetReference, this writes at once, so the element lands wherever the writer
            // is, such as inside an open list.
            _writer.WriteStartElement(name);
            _writer.WriteAttributeString("ref", guid.ToString());
            _writer.WriteEndElement();
        }


        private void WriteScope(IEnumerable<KeyValuePair<string, string>> parent)
        {
            foreach(KeyValuePair<string, string> pair in parent)
            {
                if(pair.Value != null)
                {
                    // Only the last character is checked, so a plain value that itself ends in a
                    // carriage return or tab is handled the same way.
                    if(pair.Value.EndsWith("\r", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _writer.WriteStartElement(pair.Key);
                        _writer.WriteAttributeString("ref", pair.Value);
                        _writer.WriteEndElement();
                    }
                    else if(pair.Value.EndsWith("\t", StringComparison.CurrentCultureIgnoreCase))
                    {
                        _writer.WriteStartElement(pair.Key);
                        // The tab marker is cut off before the text goes into CDATA.
                        _writer.WriteCData(pair.Value.Substring(0, pair.Value.Length - 1));
                        _writer.WriteEndElement();
                    }
                    else
                    {
                        _writer.WriteElementString(pair.Key, pair.Value);
                    }
                }
                else
                {
                    // A null value still produces an empty element.
                    _writer.WriteElementString(pair.Key, "");
                }
            }
        }

        public void FlushScope()
        {
            //remove references to properties and item
            _scope.RemoveAt(_scope.Count - 1);
            // The second pop removes the item; _properties still points at this level's
            // dictionary, so it can be written after both pops.
            _scope.RemoveAt(_scope.Count - 1);

            //write items at the end of the scope
            WriteScope(_properties);
            _writer.WriteEndElement();

            _item = null;
            _properties.Clear();
            _properties = null;

            //point to next scope
            if(_scope.Count > 1)
            {
                // Example: flushing a child under the root leaves [root, rootProps], and these two
                // become current again; after the root flush the count is 0 and both fields stay
                // null.
                _properties = _scope[_scope.Count - 1] as Dictionary<string, string>;
                _item = _scope[_scope.Count - 2] as PersistableObject;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if(disposing == true)
            {
                if(_scope != null)
                {
                    _scope.Clear();
                }
                if(_properties != null)
                {
                    _properties.Clear();
                }
            }

            _properties = null;
            _scope = null;
            // The XmlWriter is only dropped here, not closed.
            _writer = null;
            _info = null;
            _item = null;
        }

        #endregion
    }
}
