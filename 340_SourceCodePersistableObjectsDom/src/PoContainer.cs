using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.PersistableObjects.Dom.Properties;

namespace SourceCode.PersistableObjects.Dom
{
    public abstract class PoContainer : PoNode
    {
        internal readonly List<PoNode> _values;

        /// <summary>
        /// Initializes a new instance of the <see cref="PoContainer"/> class.
        /// </summary>
        /// <param name="values">An object that contains a list of objects to add to this class.</param>
        public PoContainer(IEnumerable<object> values)
        {
            // A container could have 20 property elements, or 2 thousand,
            // so the list is pre-sized for larger collections.
            var collection = values as ICollection;
            // Only collections larger than 9 are pre-sized from their count. Smaller or
            // non-collection inputs use the default capacity and grow as needed.
            if (collection != null && (collection.Count > 9))
            {
                _values = new List<PoNode>(collection.Count);
            }
            else
            {
                _values = new List<PoNode>();
            }
            // A null values argument leaves the container empty, because Append ignores null
            // sequences.
            Append(values);
        }

        /// <summary>
        /// Gets the number of nodes in this node.
        /// </summary>
        public int NodeCount
        {
            get { return _values.Count; }
        }

        internal override void UpdateDocument()
        {
            // The base update runs before the children, so each child is updated after this node.
            base.UpdateDocument();

            foreach (PoNode value in _values)
            {
                value.UpdateDocument();
            }
        }

        /// <summary>
        /// Adds the specified content as parameters.
        /// </summary>
        /// <param name="values">An object that contains a list of objects to add to this class.</param>
        public void Append(params object[] values)
        {
            Append((IEnumerable<object>)values);
        }

        /// <summary>
        /// Adds the specified content as parameters.
        /// </summary>
        /// <param name="values">An object that contains a list of objects to add to this class.</param>
        public void Append(IEnumerable<object> values)
        {
            if (values != null)
            {
                foreach (var value in values)
                {
                    Append(value);
                }
            }
        }

        /// <summary>
        /// Adds the specified content.
        /// </summary>
        /// <param name="value">The content to add.</param>
        public void Append(object value)
        {
            // A string is not an ICollection, so it is stored as one value rather than being split
            // into characters.
            var collection = value as ICollection;
            if (collection == null)
            {
                // We only allow one root object. Ensure the doc doesn't already have a root object.
                if (this is PoDocument && _values.Count > 0)
                {
                    // A document holds at most one child, its root. The check runs before the node
                    // is built, so a second append throws even when the value is a plain object
                    // that would have been wrapped in a PoValue.
                    throw new InvalidOperationException(Resources.RootObjectSet);
                }

                // Anything that is not already a PoNode, null included, is wrapped in a new
                // PoValue, so plain .NET values become child nodes.
                var node = (value as PoNode) ?? new PoValue(value);
                
                // We only allow a node to be added to one container. Node must be detached prior to adding.
                if (node.Parent != null)
                {
                    // Single ownership: a node must be detached (via RemoveChild, ReplaceChild or
                    // Clear) before it can be added to another container or added twice to this
                    // one.
                    throw new InvalidOperationException(Resources.NodeAlreadyParented);
                }

                node.Parent = this;
                _values.Add(node);
            }
            else
            {
                // A collection is flattened element by element, and nested collections are
                // flattened the same way, so it never becomes a single node. Each element goes
                // through the document root and ownership checks on its own.
                Append(collection.OfType<object>());
            }
        }

        /// <summary>
        /// Replaces the node in the collection with the specified <paramref name="replacement"/> node.
        /// </summary>
        /// <param name="node">The node to replace.</param>
        /// <param name="replacement">The node to replace it with.</param>
        public void ReplaceChild(PoNode node, PoNode replacement)
        {
            // we don't handle the "no replacement" node scenario since "remove" is a really easy command anyway

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (replacement == null)
            {
                throw new ArgumentNullException("replacement");
            }

            if (node.Parent != this)
            {
                throw new ArgumentOutOfRangeException("node", Resources.NodeNotContained);
            }

            var nodeIndex = _values.IndexOf(node);
            // Checking Parent first is not enough: a node can point at this container as its
            // parent without being in the list, so the index lookup is the real membership test. A
            // missing node is rejected before any Parent field is changed.
            if (nodeIndex == -1)
            {
                throw new ArgumentOutOfRangeException("node", Resources.NodeNotContained);
            }

            // As in Append, the replacement must be detached before it can be placed here, unless
            // it is the node being replaced. The old node is detached first so it can be appended
            // elsewhere afterwards.
            if (replacement.Parent != null && !ReferenceEquals(replacement, node))
            {
                throw new InvalidOperationException(Resources.NodeAlreadyParented);
            }

            node.Parent = null;
            replacement.Parent = this;
            _values[nodeIndex] = replacement;
        }

        /// <summary>
        /// Removes the specified node from this container.
        /// </summary>
        /// <param name="node">The node to remove.</param>
        public void RemoveChild(PoNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Remove uses the node's equality and drops only the first match; Parent is cleared
            // only after removal succeeds, so a node that is not a child keeps its Parent and the
            // call throws.
            if (_values.Remove(node) == false)
            {
                throw new ArgumentOutOfRangeException("node");
            }
            node.Parent = null;
        }

        /// <summary>
        /// Removes all child nodes from this container.
        /// </summary>
        public void Clear()
        {
            // Every child is detached before the list is emptied. Without this, the removed nodes
            // would keep this container as Parent and could never be appended anywhere else.
            for (int index = 0; index < _values.Count; index++)
            {
                _values[index].Parent = null;
            }
            _values.Clear();
        }

        /// <summary>
        /// Returns the nodes present in this container.
        /// </summary>
        /// <returns>A collection of nodes.</returns>
        public virtual IEnumerable<PoNode> Nodes()
        {
            // This returns the live list, not a copy, so appending or removing while a caller is
            // enumerating it makes that enumeration fail.
            return _values;
        }

        #region Properties

        /// <summary>
        /// Returns a collection of all descendant objects.
        /// Relative to this container. Includes children and their children etc. 
        /// </summary>
        /// <returns>
        /// A collection of descendant nodes.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjects()
        {
            return DescendantNodes().OfType<PoObject>();
        }

        /// <summary>
        /// Returns a collection of all descendant objects, including this node.
        /// Relative to this container. Includes children and their children etc, includes this container. 
        /// </summary>
        /// <returns>
        /// A collection of descendant nodes, including this node.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjectsAndSelf()
        {
            return DescendantNodesAndSelf().OfType<PoObject>();
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified GUID.
        /// </summary>
        /// <param name="guid">The GUID of the property to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjects(Guid? guid)
        {
            if (guid == null)
            {
                return Enumerable.Empty<PoObject>();
            }

            // When the container belongs to a document, or is the document itself, the search uses
            // the document's lookup instead of walking the tree. The result then covers the whole
            // document, not just this subtree.
            var document = Document ?? this as PoDocument;
            if (document != null)
            {
                return document.Lookup(guid.Value);
            }

            // A detached container falls back to a depth-first walk of its own subtree.
            return DescendantNodes().OfType<PoObject>().Where(x => x.Guid == guid);
        }

        /// <summary>
        /// Returns a collection of descendant properties of the specified types.
        /// </summary>
        /// <param name="types">The types of the objects to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjects(IEnumerable<PoType> types)
        {
            // exists as a common code path
            var set = types as HashSet<PoType> ?? new HashSet<PoType>(types);
            // An existing HashSet is used as is; any other sequence is copied once so each
            // membership test is constant time. A null types argument throws from the HashSet
            // constructor.
            return DescendantObjects().Where(x => set.Contains(x.ObjectType));
        }

        /// <summary>
        /// Returns a collection of descendant objects with the specified GUID, including potentially this node.
        /// </summary>
        /// <param name="guid">The GUID of the objects to search for.</param>
        /// <returns>
        /// A collection of matching objects, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjectsAndSelf(Guid? guid)
        {
            if (guid == null)
            {
                return Enumerable.Empty<PoObject>();
            }

            // Unlike the overload above, this one does not check whether the container is itself a
            // PoDocument, so a document searches by walking its own tree.
            if (Document != null)
            {
                return Document.Lookup(guid.Value);
            }

            return this.DescendantNodesAndSelf().OfType<PoObject>().Where(x => x.Guid == guid);
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjects(PoType type)
        {
            return DescendantNodes().OfType<PoObject>().Where(x => x.ObjectType == type);
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified <paramref name="types"/>.
        /// Only objects that are directly owned by this container are returned.
        /// </summary>
        /// <param name="types">The types to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> FirstLevelDescendantObjects(params PoType[] types)
        {
            return FirstLevelDescendantObjects((IEnumerable<PoType>)types);
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified <paramref name="types"/>.
        /// Only objects that are directly owned by this container are returned.
        /// </summary>
        /// <param name="types">The types to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> FirstLevelDescendantObjects(IEnumerable<PoType> types)
        {
            var stack = new Stack<PoContainer>();
            // The set is built when enumeration starts, not when the method is called, because
            // this is an iterator.
            var set = types as HashSet<PoType> ?? new HashSet<PoType>(types);

            stack.Push(this);
            while (stack.Count > 0)
            {
                var container = stack.Pop();
                foreach (var node in container.Nodes())
                {
                    var po = node as PoObject;
                    // A matching object is returned and its subtree is not searched, so only the
                    // topmost matches along each branch are returned. Objects without a type, and
                    // non-matching containers, are searched further down.
                    if (po != null && po.ObjectType != null && set.Contains(po.ObjectType))
                    {
                        yield return po;
                    }
                    else if (node is PoContainer)
                    {
                        // The stack makes the visit order last-pushed first. Sibling subtrees are
                        // therefore searched in reverse order, and results are not in document
                        // order.
                        stack.Push((PoContainer)node);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjectsAndSelf(PoType type)
        {
            return DescendantNodesAndSelf().OfType<PoObject>().Where(x => x.ObjectType == type);
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the property to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantProperties(string name)
        {
            // Names are compared ordinally and case-insensitively, so "Name" and "NAME" both
            // match. Attribute below uses exact, case-sensitive comparison instead.
            return DescendantNodes().OfType<PoObject>().Where(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, name));
        }

        /// <summary>
        /// Returns a collection of descendant properties with the specified <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the property to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> DescendantObjectsAndSelfByName(string name)
        {
            return DescendantNodesAndSelf().OfType<PoObject>().Where(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, name));
        }

        /// <summary>
        /// Returns a collection of all descendant containers.
        /// Relative to this container. Includes children and their children etc. 
        /// </summary>
        /// <returns>
        /// A collection of descendant containers.
        /// </returns>
        public IEnumerable<PoContainer> DescendantContainers()
        {
            return DescendantNodes().OfType<PoContainer>();
        }

        /// <summary>
        /// Returns a collection of all descendant containers, including this container.
        /// Relative to this container. Includes children and their children etc, includes this container. 
        /// </summary>
        /// <returns>
        /// A collection of descendant containers.
        /// </returns>
        public IEnumerable<PoContainer> DescendantContainersAndSelf()
        {
            return DescendantNodesAndSelf().OfType<PoContainer>();
        }

        /// <summary>
        /// Returns a collection of all descendant nodes.
        /// Relative to this container. Includes children and their children etc. 
        /// </summary>
        /// <returns>
        /// A collection of descendant nodes.
        /// </returns>
        public IEnumerable<PoNode> DescendantNodes()
        {
            // This is Depth-First search.

            foreach (var node in this.Nodes())
            {
                // Each node is returned before its children (pre-order). Nesting is handled by
                // recursion, so a very deep tree costs one nested iterator per level.
                yield return node;

                var container = node as PoContainer;
                if (container != null)
                {
                    foreach (var descendant in container.DescendantNodes())
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a collection of all descendant nodes, including this node.
        /// Includes this container, as well as children and their children etc.
        /// </summary>
        /// <returns>
        /// A collection of descendant nodes, including this node.
        /// </returns>
        public IEnumerable<PoNode> DescendantNodesAndSelf()
        {
            yield return this;

            foreach (var node in DescendantNodes())
            {
                yield return node;
            }
        }

        /// <summary>
        /// Returns a collection of child nodes.
        /// </summary>
        /// <returns>A collection of child nodes.</returns>
        public IEnumerable<PoContainer> Containers()
        {
            return Nodes().OfType<PoContainer>();
        }

        /// <summary>
        /// Returns a collection of child nodes.
        /// </summary>
        /// <returns>A collection of child nodes.</returns>
        public IEnumerable<PoObject> Objects()
        {
            return Nodes().OfType<PoObject>();
        }

        /// <summary>
        /// Returns a collection of direct descendant properties with the specified GUID.
        /// </summary>
        /// <param name="guid">The GUID of the property to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> Objects(Guid? guid)
        {
            return Nodes().OfType<PoObject>().Where(x => x.Guid == guid);
        }

        /// <summary>
        /// Returns a collection of direct descendant properties with the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="type">The type to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> Objects(PoType type)
        {
            return Nodes().OfType<PoObject>().Where(x => x.ObjectType == type);
        }

        /// <summary>
        /// Returns a collection of direct descendant properties with the specified <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the property to search for.</param>
        /// <returns>
        /// A collection of matching properties, or an empty collection if none were found.
        /// </returns>
        public IEnumerable<PoObject> Properties(string name)
        {
            return Nodes().OfType<PoObject>().Where(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, name));
        }

        /// <summary>
        /// Returns the first property with the given name.
        /// </summary>
        /// <param name="name">The name of the property to search for.</param>
        /// <returns>The first matching property, or <c>null</c> if no matching property.</returns>
        public PoObject Property(string name)
        {
            return Properties(name).FirstOrDefault();
        }

        /// <summary>
        /// A convenience method for returning the first property with the given name,
        /// auto-unwrapping the value if it's in a PoValue container, otherwise returning the actual value/property.
        /// </summary>
        /// <param name="name">The name of the property to search for.</param>
        /// <returns>The PoValue of the first matching property, or <c>null</c> if no matching property.</returns>
        public PoValue PropertyValue(string name)
        {
            // The name filter is the same as Properties(name). The result is the first value
            // produced by the Values extension over the matches, not necessarily from the first
            // matching property.
            return Nodes()
                .OfType<PoObject>()
                .Where(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, name))
                .Values()
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns an enumeration of all direct PoValue children of this container
        /// </summary>
        /// <returns>A collection of child values.</returns>
        /// <remarks>
        /// Gets all children of this container of type PoValue, which will include both .NET values
        /// (such as primitives and DateTimes) as well as children PoValues.
        /// </remarks>
        public IEnumerable<PoValue> Values()
        {
            return this.Nodes().OfType<PoValue>();
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Returns the first attribute with the given name.
        /// </summary>
        /// <param name="name">The name of the attribute to search for.</param>
        /// <returns>The first matching attribute, or <c>null</c> if no matching attribute.</returns>
        public PoAttribute Attribute(string name)
        {
            return Nodes().OfType<PoAttribute>().Where(x => x.Name == name).FirstOrDefault();
        }
        #endregion

        #region IDomContainer Members
        protected void WriteAttributesTo(XmlWriter writer)
        {
            // Attributes are written before the nodes, since XmlWriter accepts attributes only
            // while an element's start tag is still open. Callers should call this first, then
            // WriteNodesTo.
            foreach (var at in Nodes().OfType<PoAttribute>())
            {
                at.WriteTo(writer);
            }
        }

        /// <summary>
        /// Writes the nodes in this container to the specified xml writer.
        /// </summary>
        /// <param name="writer">The xml writer</param>
        protected void WriteNodesTo(XmlWriter writer)
        {
            // Attributes are skipped here because WriteAttributesTo already wrote them.
            foreach (var node in Nodes().Where(x => x is PoAttribute == false))
            {
                node.WriteTo(writer);
            }
        }

        protected virtual IEnumerable<object> CloneValues()
        {
            // Each child is cloned lazily, when the result is enumerated, and a null entry stays
            // null.
            return _values.Select<PoNode, object>(x => x == null ? null : x.Clone());
        }

        #endregion
    }
}
