/*
 * Parses XML into a tree of persistable nodes under one root object, and keeps an index from guid
 * to the objects that carry it. Loading skips to the first element. ReadElement then recurses:
 * Type and Assembly attributes become a PoType, other attributes become PoAttribute children, and
 * nested elements, text and CDATA are added in order. One HashSet of guids is shared across a
 * whole load, so each guid produces an object only the first time it appears. Objects with guids
 * are recorded through NotifyAdd, pruned in NotifyRemove and read back through Lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SourceCode.PersistableObjects.Dom
{
    public class PoDocument : PoContainer
    {
        /// <summary>
        /// Several objects may share one guid, so each guid maps to a list. The references are
        /// weak, so this index alone does not keep an object alive.
        /// </summary>
        private Dictionary<Guid, List<WeakReference<PoObject>>> _objects = new();

        public PoObject? RootObject
        {
            // The root is the container's first value, and it is cast to PoObject.
            get => _values.Count > 0 ? (PoObject)_values[0] : null;
            set
            {
                // Setting the root on an empty document appends it. Otherwise the existing first
                // node is replaced, so a second root is never added.
                if (_values.Count == 0)
                    Append(value);
                else
                    _values[0].ReplaceWith(value);
            }
        }

        public PoDocument()
            : base(null)
        {
        }

        public PoDocument(PoObject rootObject)
            : this() => RootObject = rootObject;

        public override void WriteTo(XmlWriter writer) => WriteNodesTo(writer);

        public override object Clone() => new PoDocument((PoObject?)RootObject?.Clone());

        internal IEnumerable<PoObject> Lookup(Guid guid)
        {
            _objects.TryGetValue(guid, out List<WeakReference<PoObject>>? references);
            // If the guid was never registered, references is null and the count is treated as 0,
            // so nothing is yielded.
            for (int i = 0; i < (references?.Count ?? 0); i++)
            {
                // Entries that are collected or belong to another document are skipped here but
                // not removed. Only NotifyRemove prunes the list.
                if (references![i].TryGetTarget(out PoObject po) && po.Document == this)
                    yield return po;
            }
        }

        internal void NotifyAdd(PoNode poNode)
        {
            if (poNode is PoObject po)
            {
                if (po.Guid.HasValue)
                {
                    // The first object with a given guid creates its list. Later objects with the
                    // same guid are appended, so duplicates are all kept.
                    if (!_objects.TryGetValue(po.Guid.Value, out List<WeakReference<PoObject>>? references))
                        _objects.Add(po.Guid.Value, references = new List<WeakReference<PoObject>>());

                    references.Add(new WeakReference<PoObject>(po));
                }
            }
        }

        internal void NotifyRemove(PoNode poNode)
        {
            if (poNode is PoObject po)
            {
                if (po.Guid.HasValue)
                {
                    if (_objects.TryGetValue(po.Guid.Value, out List<WeakReference<PoObject>>? references))
                    {
                        // The whole list is swept, not just po. An entry goes if its target is
                        // dead or its Document is no longer this, so po's own entry goes only if
                        // its Document already differs. The i-- revisits the slot that shifted
                        // down: for [dead A, B], removing A at i=0 leaves i at 0 after the
                        // increment, so B is checked next.
                        for (int i = 0; i < references.Count; i++)
                        {
                            if (!references[i].TryGetTarget(out PoObject obj) || obj.Document != this)
                                references.RemoveAt(i--);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All loaders use the same settings. Comments, processing instructions and whitespace
        /// never reach the parser, a DTD causes an exception, and CloseInput false leaves a
        /// caller's stream or reader open.
        /// </summary>
        public static PoDocument Load(string inputUri)
        {
            using XmlReader reader = XmlReader.Create(inputUri, new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                ProhibitDtd = true,
                CloseInput = false,
            });
            return Load(reader);
        }

        public static PoDocument Load(Stream stream)
        {
            using XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                ProhibitDtd = true,
                CloseInput = false,
            });
            return Load(reader);
        }

        public static PoDocument Load(TextReader textReader)
        {
            using XmlReader reader = XmlReader.Create(textReader, new XmlReaderSettings()
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                ProhibitDtd = true,
                CloseInput = false,
            });
            return Load(reader);
        }

        public static PoDocument Load(XmlReader xmlReader)
        {
            // Skips the declaration and other leading nodes. If no element exists, the reader ends
            // and LoadImpl returns null.
            while (xmlReader.Read() && xmlReader.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            var seenGuids = new HashSet<Guid>();
            // If the first node parsed is not a PoObject, the cast gives a null root.
            return new PoDocument(LoadImpl(xmlReader, seenGuids) as PoObject);
        }

        private static PoNode? LoadImpl(XmlReader xmlReader, HashSet<Guid> seenGuids)
        {
            while (true)
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element: return ReadElement(xmlReader, seenGuids);
                    case XmlNodeType.Text: return ReadText(xmlReader);
                    case XmlNodeType.CDATA: return ReadText(xmlReader).AsCData();
                    // Other node types are stepped over, and null is returned at end of input.
                    default: if (!xmlReader.Read()) return null; break;
                }
            }
        }

        /// <summary>
        /// ReadContentAsString consumes the adjacent text nodes and leaves the reader on the node
        /// after them.
        /// </summary>
        private static PoValue ReadText(XmlReader xmlReader) => new PoValue(xmlReader.ReadContentAsString());

        private static PoNode? ReadElement(XmlReader xmlReader, HashSet<Guid> seenGuids)
        {
            string nodeName = xmlReader.Name;
            string? typeName = null;
            string? assemblyName = null;
            var children = new List<PoNode>();
            while (xmlReader.MoveToNextAttribute())
            {
                switch (xmlReader.Name)
                {
                    case "Type":
                        typeName = xmlReader.Value;
                        break;
                    case "Assembly":
                        assemblyName = xmlReader.Value;
                        break;
                    default:
                        children.Add(new PoAttribute(xmlReader.Name, xmlReader.Value));
                        break;
                }
            }

            // Moves the reader back from the last attribute to the element, so IsEmptyElement and
            // Read act on the element itself.
            xmlReader.MoveToElement();
            PoType? poType = null;
            // A PoType is resolved only when both Type and Assembly are present.
            if (typeName is not null && assemblyName is not null)
                poType = PoType.GetType(assemblyName, typeName);

            if (xmlReader.IsEmptyElement)
            {
                // An empty element has no Guid child, so it is never deduplicated, and its only
                // children are its attributes.
                return new PoObject(nodeName, poType, null, new object[] { children });
            }
            else
            {
                Guid? guid = null;
                bool isFirstInstance = true;
                while (xmlReader.Read() && xmlReader.NodeType != XmlNodeType.EndElement)
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Guid")
                    {
                        // Guid text that is not valid makes the Guid constructor throw. If there
                        // are several Guid elements, the last one decides isFirstInstance.
                        guid = new Guid(xmlReader.ReadString());
                        isFirstInstance = seenGuids.Add(guid.Value);
                    }
                    else if (xmlReader.NodeType == XmlNodeType.CDATA)
                    {
                        children.Add(ReadText(xmlReader).AsCData());
                        // Text or CDATA content ends the scan. The reader is already past the
                        // text, just as when the loop exits on EndElement.
                        break;
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        children.Add(ReadText(xmlReader));
                        break;
                    }
                    else if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // A null child is a repeated guid and is dropped.
                        PoNode? child = ReadElement(xmlReader, seenGuids);
                        if (child is not null)
                            children.Add(child);
                    }
                }

                // For a repeated guid, null discards this whole subtree. With two elements both
                // carrying guid G, the first becomes an object and the second is left out of its
                // parent.
                return isFirstInstance
                    ? new PoObject(nodeName, poType, guid, new object[] { children })
                    : null;
            }
        }
    }
}
