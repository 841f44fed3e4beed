using System;
using System.Collections.Generic;

namespace SourceCode.PersistableObjects.Dom
{
    /// <summary>
    /// Collection of shortcut methods to ease navigation of a persistable object DOM tree.
    /// </summary>
    public static class PoExtensions
    {
        /// <summary>
        /// Enumerates the nodes of each container in the sequence.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoNode"/>&gt; representing the child nodes.</returns>
        public static IEnumerable<PoNode> Nodes<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // Because this method is an iterator, the null check and all other work run only when
            // the result is first enumerated, not when the method is called. A null sequence then
            // gives an empty result instead of throwing, which is what makes calls on a missing
            // group safe to chain.
            if (containers == null)
                yield break;
            // The results are the children of the first container, then those of the next, and so
            // on, in the order the source sequence gives. Nothing is removed as a duplicate, so a
            // container that appears twice in the input gives its children twice.
            foreach (var container in containers)
                foreach (var node in container.Nodes())
                    yield return node;
        }

        /// <summary>
        /// Returns a collection of the descendant nodes.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoNode"/>&gt; representing the descendant nodes.</returns>
        public static IEnumerable<PoNode> DescendantNodes<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // As in Nodes, this null check is deferred until enumeration begins, and a null
            // sequence gives an empty result.
            if (containers == null)
                yield break;
            // Nothing is removed as a duplicate. If one input container is itself a descendant of
            // another input container, its descendant nodes are returned once for each of the two.
            // Callers that pass overlapping containers must remove duplicates themselves.
            foreach (var container in containers)
                foreach (var node in container.DescendantNodes())
                    yield return node;
        }

        /// <summary>
        /// Returns a collection containing this element and all descendant nodes.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoNode"/>&gt; representing the descendant nodes.</returns>
        public static IEnumerable<PoNode> DescendantNodesAndSelf<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check runs when enumeration begins, not
            // at the call.
            if (containers == null)
                yield break;
            // Each container comes first, followed by its descendants, and this repeats for each
            // container in turn. Overlapping inputs give repeated nodes.
            foreach (var container in containers)
                foreach (var node in container.DescendantNodesAndSelf())
                    yield return node;
        }

        /// <summary>
        /// Enumerates this container's child containers.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing the children.</returns>
        public static IEnumerable<PoContainer> Containers<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check is deferred until enumeration
            // begins.
            if (containers == null)
                yield break;
            // Only the direct child containers of each input are returned. The input containers
            // themselves are not included.
            foreach (var container in containers)
                foreach (var childContainer in container.Containers())
                    yield return childContainer;
        }

        /// <summary>
        /// Enumerates this container's child objects.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoObject"/>&gt; representing the direct child objects.</returns>
        public static IEnumerable<PoObject> Objects<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check runs only when enumeration begins.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var obj in container.Objects())
                    yield return obj;
        }

        /// <summary>
        /// Enumerates this container's child objects.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="guid">The guid.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoObject"/>&gt; representing the direct child objects.</returns>
        public static IEnumerable<PoObject> Objects<T>(this IEnumerable<T> containers, Guid? guid) where T : PoContainer
        {
            // A null sequence gives an empty result whatever guid is passed. The guid is handed to
            // each container as it is, including null.
            if (containers == null)
                yield break;
            // Each container applies the guid filter on its own, so objects that match in several
            // containers are all returned.
            foreach (var container in containers)
                foreach (var obj in container.Objects(guid))
                    yield return obj;
        }

        /// <summary>
        /// Enumerates this container's child objects.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="type">The type of the nodes to return.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoObject"/>&gt; representing the direct child objects.</returns>
        public static IEnumerable<PoObject> Objects<T>(this IEnumerable<T> containers, PoType type) where T : PoContainer
        {
            // A null sequence gives an empty result whatever type is passed. The type is handed to
            // each container unchanged.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var obj in container.Objects(type))
                    yield return obj;
        }

        /// <summary>
        /// Enumerates this container's child objects with the specified name. If the name contains a dot (.)
        /// the name is split, and the first instance is used as the namespace...
        /// <example>calling container.Objects("person.name") is the same as container.Objects("name", "person") </example>
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="name">The name of the child objects to enumerate</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoObject"/>&gt; representing the direct child objects.</returns>
        public static IEnumerable<PoObject> Properties<T>(this IEnumerable<T> containers, string name) where T : PoContainer
        {
            // A null sequence gives an empty result. Name splitting and matching are left entirely
            // to each container's Properties method.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var obj in container.Properties(name))
                    yield return obj;
        }

        /// <summary>
        /// Gets the attribute(s) in a collection of PoContainers filtered by name.
        /// <para>Containers that have no attribute with the given name are skipped, so no
        /// null PoAttribute values are included in the output.</para>
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="name">The name of the attribute.</param>
        /// <returns>System.Collections.Generic.IEnumerable&lt;PoAttribute&gt;</returns>
        public static IEnumerable<PoAttribute> Attributes<T>(this IEnumerable<T> containers, string name) where T : PoContainer
        {
            // A null sequence gives an empty result. The check is deferred until enumeration
            // begins.
            if (containers == null)
                yield break;
            foreach (var container in containers)
            {
                // Only one attribute is taken from each container, so the output has at most as
                // many items as the input sequence. A container without a matching attribute adds
                // nothing, rather than a null, so callers can use each result without checking it.
                var attr = container.Attribute(name);
                // Leaving out this check would pass nulls on to callers, who would then have to
                // filter them out again.
                if (attr != null)
                    yield return attr;
            }
        }

        /// <summary>
        /// Enumerate the value(s) part of this container
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>The values of the containers (if any).</returns>
        public static IEnumerable<PoValue> Values<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check runs when enumeration begins.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var value in container.Values())
                    yield return value;
        }

        /// <summary>
        /// Returns a collection of the descendant containers.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing the descendant containers.</returns>
        public static IEnumerable<PoContainer> DescendantContainers<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check is deferred until enumeration
            // begins.
            if (containers == null)
                yield break;
            // The input containers are not included. When inputs overlap, shared descendants are
            // returned more than once.
            foreach (var container in containers)
                foreach (var childContainer in container.DescendantContainers())
                    yield return childContainer;
        }

        /// <summary>
        /// Returns a collection containing each container and all its descendant containers.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing the descendant containers.</returns>
        public static IEnumerable<PoContainer> DescendantContainersAndSelf<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check runs when enumeration begins.
            if (containers == null)
                yield break;
            // Each input container can appear twice: once as itself and again as a descendant of
            // another input container.
            foreach (var container in containers)
                foreach (var childContainer in container.DescendantContainersAndSelf())
                    yield return childContainer;
        }


        /// <summary>
        /// Returns a collection of the descendant objects in the specified container collection.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing the descendant objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjects<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check is deferred until enumeration
            // begins.
            if (containers == null)
                yield break;
            // The results are grouped by input container and are not made unique. Overlapping
            // inputs give repeated objects.
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjects())
                    yield return indexedObject;
        }

        /// <summary>
        /// Returns a collection of this container and the descendant objects in the specified container collection.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing the descendant objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjectsAndSelf<T>(this IEnumerable<T> containers) where T : PoContainer
        {
            // A null sequence gives an empty result. The check runs when enumeration begins.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjectsAndSelf())
                    yield return indexedObject;
        }

        /// <summary>
        /// Returns the descendant objects in the specified container collection, filtered by GUID. PoObjects
        /// that are members of a collection cannot be identified by GUID, since PoCollection objects do not
        /// have GUID attributes.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="guid">The GUID to filter the descendant objects by.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing all matching descendant objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjects<T>(this IEnumerable<T> containers, Guid? guid) where T : PoContainer
        {
            // A null sequence gives an empty result. The guid is handed to each container
            // unchanged, including null.
            if (containers == null)
                yield break;
            // Because the filter runs per container, the same GUID can match in more than one
            // input and yield several objects.
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjects(guid))
                    yield return indexedObject;
        }

        /// <summary>
        /// Returns the descendant objects in the specified container collection, and containers themselves, filtered by GUID. PoObjects
        /// that are members of a collection cannot be identified by GUID, since PoCollection objects do not
        /// have GUID attributes.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="guid">The GUID to filter the descendant objects by.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing all matching descendant objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjectsAndSelf<T>(this IEnumerable<T> containers, Guid? guid) where T : PoContainer
        {
            // A null sequence gives an empty result. The check is deferred until enumeration
            // begins.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjectsAndSelf(guid))
                    yield return indexedObject;
        }


        /// <summary>
        /// Returns the descendant objects in the specified container collection, filtered by type. 
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="type">The type to filter the descendant objects by.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing all matching descendant objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjects<T>(this IEnumerable<T> containers, PoType type) where T : PoContainer
        {
            // A null sequence gives an empty result. The check runs when enumeration begins.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjects(type))
                    yield return indexedObject;
        }

        /// <summary>
        /// Returns the descendant objects in the specified container collection, and containers themselves, filtered by type. 
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="type">The type to filter the descendant objects by.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing all matching descendant objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjectsAndSelf<T>(this IEnumerable<T> containers, PoType type) where T : PoContainer
        {
            // A null sequence gives an empty result. The type is handed to each container
            // unchanged.
            if (containers == null)
                yield break;
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjectsAndSelf(type))
                    yield return indexedObject;
        }

        /// <summary>
        /// Returns the descendant properties of this element with the matching name.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="name">The name to match.</param>
        /// <returns>An System.Collections.Generic.IEnumerable&lt;<see cref="PoContainer"/>&gt; representing matching properties.</returns>
        public static IEnumerable<PoContainer> DescendantProperties<T>(this IEnumerable<T> containers, string name) where T : PoContainer
        {
            // A null sequence gives an empty result. Name matching is left to each container.
            if (containers == null)
                yield break;
            // Overlapping input containers can return the same property more than once.
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantProperties(name))
                    yield return indexedObject;
        }

        /// <summary>
        /// Gets the descendant objects in a collection of Objects (and the object itself) with a matching name.
        /// </summary>
        /// <typeparam name="T">IEnumerable of T (must inherit from <see cref="PoContainer"/>)</typeparam>
        /// <param name="containers">collection of <see cref="PoContainer">containers</see> to iterate (can be null)</param>
        /// <param name="name">The name of the objects to match.</param>
        /// <returns>System.Collections.Generic.IEnumerable&lt;PoContainer&gt; representing matching objects.</returns>
        public static IEnumerable<PoContainer> DescendantObjectsAndSelfByName<T>(this IEnumerable<T> containers, string name) where T : PoContainer
        {
            // A null sequence gives an empty result. The check is deferred until enumeration
            // begins.
            if (containers == null)
                yield break;
            // The container itself and its descendants are matched by each container on its own,
            // so overlapping inputs can yield repeats.
            foreach (var container in containers)
                foreach (var indexedObject in container.DescendantObjectsAndSelfByName(name))
                    yield return indexedObject;
        }
    }
}
