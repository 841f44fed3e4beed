using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.ComponentModel.Design;
using SourceCode.ComponentModel.Design;

namespace SourceCode.ComponentModel
{
  /// <summary>
  /// Common extension methods.
  /// </summary>
  public static class Extensions
  {
    /// <summary>
    /// Gets the string value of the property value.
    /// </summary>
    /// <param name="property">The property to get the value from.</param>
    /// <returns>The string value of the property value.</returns>
    public static String GetValue(this Property property)
    {
      // Returns null when the property, its value, or the resolved value is missing, so callers
      // must treat null as "no value" rather than an empty string.
      if (property != null && property.Value != null)
      {
        // Follows property, parameter and variable references down to the ValueRef that actually
        // holds the data.
        var prop = property.Value.GetValueRefFromReference();

        if (prop != null && prop.Value != null)
          return prop.Value.ToString();
      }

      return null;
    }

    /// <summary>
    /// Gets a list of the selected objects of the supplied type.
    /// </summary>
    /// <typeparam name="T">The type of object to retrieve.</typeparam>
    /// <param name="item">The selection service to filter.</param>
    /// <returns>A list of the selected objects filtered by type.</returns>
    public static IList<T> GetSelectedItemsOfType<T>(this ISelectionService item)
    {
      // When nothing is selected an empty list is returned instead of querying the service, so
      // callers never receive null.
      return item.SelectionCount > 0 ? item.GetSelectedComponents().Cast<Object>().OfType<T>().ToList() : new List<T>();
    }

    /// <summary>
    /// Gets the changes that have been applied to this item.
    /// </summary>
    public static ICollection<IModelChange> GetChanges(this IModelItem item)
    {
      // Throws through GetRequiredService when the model has no changeset manager registered.
      return item.Model.GetRequiredService<IChangesetManagerService>().GetChanges(item.Id);
    }

    /// <summary>
    /// Checks if the specified complex type inherits from the type with an extra check for namespace equality.
    /// </summary>
    public static bool IsInheritedFrom(this ComplexType ct, String name, String ns)
    {
      return ct.BaseType.IsInheritedFrom(name, ns);
    }

    /// <summary>
    /// Checks if the specified item has the type of the name and namespace specified as a base type.
    /// </summary>
    public static bool IsInheritedFrom(this ITypedItem item, String name, String ns)
    {
      // Walks up the base-type chain starting with the item itself, so an item whose own name and
      // namespace match counts as inheriting from itself.
      var baseType = item;

      while (baseType != null)
      {
        if (baseType.Name == name && baseType.Namespace == ns)
          return true;

        // Only TypeRef and ComplexType expose a base type; any other typed item ends the walk.
        if (baseType is TypeRef)
          baseType = ((TypeRef)baseType).BaseType;
        else if (baseType is ComplexType)
          baseType = ((ComplexType)baseType).BaseType;
        else
          baseType = null;
      }

      return false;
    }

    /// <summary>
    /// Checks if the specified complex type inherits from a type that has the specified namespace.
    /// </summary>
    public static bool IsInheritedFrom(this ComplexType ct, String ns)
    {
      return ct.BaseType.IsInheritedFrom(ns);
    }

    /// <summary>
    /// Checks if the specified item has the specified namespace specified as their base type anywhere in their hierachy.
    /// </summary>
    public static bool IsInheritedFrom(this ITypedItem item, String ns)
    {
      // Same walk as the name-based overload, but any namespace match anywhere in the chain,
      // including the item itself, is enough.
      var baseType = item;

      while (baseType != null)
      {
        if (baseType.Namespace == ns)
          return true;

        if (baseType is TypeRef)
          baseType = ((TypeRef)baseType).BaseType;
        else if (baseType is ComplexType)
          baseType = ((ComplexType)baseType).BaseType;
        else
          baseType = null;
      }

      return false;
    }

    /// <summary>
    /// Gets the member with the specified name and namespace.
    /// </summary>
    public static T GetMember<T>(this ComplexType complexType, String name, String ns = null) where T : MemberItemBase
    {
      if (complexType == null)
        throw new ArgumentNullException("complexType");

      // A null ns matches any namespace, and the first member that matches by name wins.
      foreach (var mi in complexType.Members)
        if (mi is T)
          if ((((T)mi).Name == name) && (((T)mi).Namespace == ns || ns == null))
            return (T)mi;

      return default(T);
    }

    /// <summary>
    /// Creates a changeset for the specified model.
    /// </summary>
    public static IModelChangeset CreateChangeset(this IModel model, String description)
    {
      if (model == null)
        throw new ArgumentNullException("model");

      return model.GetRequiredService<IChangesetManagerService>().Create(description);
    }

    /// <summary>
    /// Finds all the items in the specified model using linq predicate.
    /// </summary>
    /// <typeparam name="T">The type of item to return.</typeparam>
    /// <param name="modelItem">The model item to start the recursive linq search from.</param>
    /// <param name="predicate">The predicate to apply to the selection.</param>
    /// <returns>The selected items.</returns>
    public static IEnumerable<T> FindItems<T>(this ModelItemBase modelItem, Predicate<T> predicate) where T : ModelItemBase
    {
      // The Select(x => x) has no effect; the predicate is applied lazily to every descendant of
      // type T.
      return modelItem.GetDescendants<T>().Select(x => x).Where(x => predicate(x));
    }

    /// <summary>
    /// Gets the object referenced by the target if any.
    /// </summary>
    /// <typeparam name="T">The type of object to retrieve.</typeparam>
    /// <param name="target">The target reference to get the object from if any.</param>
    /// <returns>The object if any.</returns>
    public static T GetTargetOfType<T>(this RefBase target) where T : MemberRefBase
    {
      var reference = target;

      // The starting reference is always stepped past at least once, even when it is already a T,
      // so the result is what it points to and never the reference itself.
      while (!(reference is T) || target == reference)
      {
        if (reference == null)
          break;

        switch (reference.ItemType)
        {
          case ItemTypes.MethodReference: reference = ((MethodRef)reference).Target; break;
          case ItemTypes.PropertyReference: reference = ((PropertyRef)reference).Target; break;
          // A parameter reference has no direct target, so the walk moves to the method reference
          // that contains it.
          case ItemTypes.ParameterReference: reference = ((ParameterRef)reference).ParentItem.GetParentOfType<MethodRef>(); break;
          case ItemTypes.VariableReference: reference = ((VariableRef)reference).Target; break;
          case ItemTypes.TypeReference: reference = ((TypeRef)reference).Target; break;
          case ItemTypes.ListOfTypeReference: reference = ((ListOfTypeRef)reference).Target; break;
          // File and value references are end points and return straight away; a non-matching type
          // gives null.
          case ItemTypes.FileReference: return reference as T;
          case ItemTypes.ValueReference: return reference as T;
          // An unhandled item type leaves the reference unchanged, so the loop exits only through
          // a T or a null reference.
          default: break;
        }
      }

      return reference as T;
    }

    /// <summary>
    /// Gets the underlying value represented by a reference.
    /// </summary>
    /// <param name="reference">The reference to get the value of.</param>
    /// <returns>The reference that represents the value.</returns>
    public static ValueRef GetValueRefFromReference(this RefBase reference)
    {
      if (reference != null)
      {
        switch (reference.ItemType)
        {
          case ItemTypes.PropertyReference: return ((PropertyRef)reference).Value.GetValueRefFromReference();
          case ItemTypes.ParameterReference: return ((ParameterRef)reference).Value.GetValueRefFromReference();
          case ItemTypes.VariableReference:

            // Inside a model the variable is looked up by id first and then by name and namespace;
            // a variable reference outside a model uses its own Value.
            if (reference.Model != null)
            {
              var variable = (reference.Model.GetItemFromReference(reference.Id) as Variable) ?? reference.Model.GetModelItemsByName<Variable>(reference.Name, ((VariableRef)reference).Namespace).FirstOrDefault();

              if (variable != null)
                return variable.Value.GetValueRefFromReference();
            }
            else
              return ((VariableRef)reference).Value.GetValueRefFromReference();

            // An unresolved variable inside a model falls through to null.
            break;

          case ItemTypes.ValueReference: return reference as ValueRef;

          default: break;
        }
      }

      return null;
    }

    /// <summary>
    /// Gets the member of the specified reference if any.
    /// </summary>
    /// <typeparam name="T">The type of object to retrieve.</typeparam>
    /// <param name="reference">The reference to get the member from.</param>
    /// <returns>The member if any.</returns>
    public static T GetItem<T>(this MemberRefBase reference) where T : class, ITypedItem
    {
      if (reference == null)
        throw new ArgumentNullException("reference");

      // Resolving needs the owning model, so a detached reference is rejected instead of returning
      // null.
      if (reference.Model == null)
        throw new ArgumentException(String.Format(Resources.ErrorItemNotPartOfModel, reference.Name));

      return reference.Model.GetModelItem<T>(reference);
    }

    /// <summary>
    /// Gets the parent of this item of a specific type recursively.
    /// </summary>
    /// <typeparam name="T">The type of parent to retrieve.</typeparam>
    /// <returns>The parent model item if any, otherwise null.</returns>
    public static T GetParentOfType<T>(this IModelItem modelItem) where T : class
    {
      if (modelItem == null)
        return null;

      // The search starts from the parent, so the item itself is never returned even when it is a
      // T.
      var item = modelItem.ParentItem;

      while (item != null)
      {
        if (item is T)
          break;

        item = item.ParentItem;
      }

      return item as T;
    }

    /// <summary>
    /// Gets the root parent of this item of a specific type recursively.
    /// </summary>
    /// <typeparam name="T">The type of parent to retrieve.</typeparam>
    /// <returns>The parent model item if any, otherwise null.</returns>
    public static T GetRootParentOfType<T>(this IModelItem modelItem) where T : ModelItemBase
    {
      // Finds the outermost ancestor of type T whose own parent is not null, which can leave out a
      // T sitting at the very top of the tree.
      var parentOfType = modelItem.GetParentOfType<T>();

      if (parentOfType != null)
      {
        var parentOfType2 = parentOfType;

        while (parentOfType != null)
        {
          if (parentOfType.ParentItem == null)
            break;

          parentOfType2 = parentOfType;
          // Climbs from one T ancestor to the next T ancestor.
          parentOfType = (parentOfType as IModelItem).GetParentOfType<T>();
        }

        return parentOfType2;
      }

      return parentOfType;
    }

    /// <summary>
    /// Saves the settings to the model's settings file.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="setttings">The settings to save.</param>
    public static void SaveSettings(this IModel model, Dictionary<String, String> setttings)
    {
      // An empty dictionary writes nothing and leaves any existing settings file as it is, so
      // settings cannot be cleared this way.
      if (setttings.Count == 0)
      {
        return;
      }

      var fileStorage = model.GetService<IServicePackage>();
      var saveOptions = new XmlWriterSettings();
      saveOptions.Indent = true;

      // FileMode.Create overwrites the whole file, so every save must include every setting.
      using (var strm = fileStorage.GetStream(new Uri(Resources.SettingsFileName, UriKind.Relative), FileMode.Create))
      {
        using (var writer = XmlWriter.Create(strm, saveOptions))
        {
          writer.WriteStartDocument();
          writer.WriteStartElement(Resources.ModelSettingsElementName);

          // Each setting becomes one element, with its key in the name attribute and its value in
          // the value attribute.
          foreach (var key in setttings.Keys)
          {
            writer.WriteStartElement("setting");
            writer.WriteAttributeString("name", key);
            writer.WriteAttributeString("value", setttings[key]);
            writer.WriteEndElement();
          }

          writer.WriteEndElement();
          writer.WriteEndDocument();
        }
      }
    }

    /// <summary>
    /// Loads the settings from the model's settings file.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>The loaded settings.</returns>
    public static Dictionary<String, String> LoadSettings(this IModel model)
    {
      var result = new Dictionary<String, String>();

      try
      {
        var fileStorage = model.GetService<IServicePackage>();
        var readOptions = new XmlReaderSettings();
        readOptions.IgnoreWhitespace = true;
        var uri = new Uri(Resources.SettingsFileName, UriKind.Relative);

        // With no settings file, an empty dictionary is returned.
        if (fileStorage.Contains(uri))
        {
          using (var strm = fileStorage.GetStream(uri, FileMode.Open))
          {
            using (var reader = XmlReader.Create(strm, readOptions))
            {
              // The do/while checks the root node before the first Read call, so a root element
              // that happens to be named setting is also read.
              reader.MoveToContent();

              do
              {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("setting"))
                {
                  var k = reader.GetAttribute("name");
                  var v = reader.GetAttribute("value");
                  // A duplicate name makes Add throw ArgumentException, which the catch below
                  // drops, keeping the settings read up to that point.
                  result.Add(k, v);
                }
              } while (reader.Read());
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Only FormatException reaches the caller. Every other failure, including malformed XML,
        // is dropped and a partial or empty dictionary is returned.
        if (ex is FormatException)
          throw ex;
      }

      return result;
    }

    /// <summary>
    /// Removes the item from the graph.
    /// </summary>
    public static void RemoveItemFromGraph(this Dependencies.DependencyGraph<uint> graph, INamedItem item)
    {
      graph.Remove(item.Id);
    }

    /// <summary>
    /// Gets all the items in the graph in the correct order and returns them enumerably.
    /// </summary>
    public static IEnumerable<INamedItem> GetGraphItems(this Dependencies.DependencyGraph<uint> graph, Model model)
    {
      // Resolve returns groups in dependency order; they are flattened, and each node key is
      // looked up again as an item id.
      return graph.Resolve().SelectMany(x => (IEnumerable<Dependencies.DependencyNode<uint>>)x).Select(x => model.GetModelItem<ModelItemBase>(x.Key)).Cast<INamedItem>().ToList();
    }

    /// <summary>
    /// The model's typed items in the order they depend on each other.
    /// </summary>
    public static IEnumerable<ITypedItem> GetGraphItems(this Model model)
    {
      var graph = new Dependencies.DependencyGraph<uint>();
      foreach (var member in model.Members)
        graph.AddItemToGraph(member);
      return graph.GetGraphItems(model).OfType<ITypedItem>().ToList();
    }

    /// <summary>
    /// The item extensions under the name the management controls (part 113) call them by.
    /// </summary>
    public static class ITypedItemExtensions
    {
      public static bool IsInheritedFrom(ITypedItem item, String name, String ns)
      {
        return Extensions.IsInheritedFrom(item, name, ns);
      }
    }

    /// <summary>
    /// The reference to the item.
    /// </summary>
    public static TypedItemRefBase GetReference(this TypedItemBase item)
    {
      return ((IReferableItem)item).GetReference();
    }

    /// <summary>
    /// The references the item and its members hold.
    /// </summary>
    public static ICollection<RefBase> GetReferences(this TypedItemBase item)
    {
      return ReferenceVisitor.GetReferences(item);
    }

    /// <summary>
    /// The model's items grouped by their dependencies, in the order they depend on each other: a
    /// group of items that depend on each other in a cycle is cyclic.
    /// </summary>
    public static IEnumerable<Dependencies.DependencyAggregateNode<uint>> GetGraphIdGroups(this Model model)
    {
      var graph = new Dependencies.DependencyGraph<uint>();
      foreach (var member in model.Members)
        graph.AddItemToGraph(member);
      return graph.Resolve();
    }

    /// <summary>
    /// Determines whether the base namespace is the root namespace of the item namespace.
    /// </summary>
    public static Boolean IsRootNamespaceOf(this String baseNs, String itemNs)
    {
      // Climbs the item namespace root by root and compares each level with the base namespace
      // root, ignoring case.
      var rootNamespace = FormalNamespace.GetRootNamespace(itemNs);

      while (!String.IsNullOrEmpty(rootNamespace))
      {
        if (FormalNamespace.GetRootNamespace(baseNs).Equals(rootNamespace, StringComparison.OrdinalIgnoreCase))
          return true;

        var nextRootNamespace = FormalNamespace.GetRootNamespace(rootNamespace);

        // The loop stops once a root is its own root, so it cannot run forever.
        if (nextRootNamespace.Equals(rootNamespace))
          break;

        rootNamespace = nextRootNamespace;
      }

      return false;
    }

    /// <summary>
    /// Determines whether the base namespace is the root namespace of the item namespace.
    /// </summary>
    public static Boolean IsRootNamespaceOf(this FormalNamespace baseNs, FormalNamespace itemNs)
    {
      var rootNamespace = itemNs.RootNamespace;

      while (!String.IsNullOrEmpty(rootNamespace))
      {
        if (baseNs.RootNamespace.Equals(rootNamespace, StringComparison.OrdinalIgnoreCase))
          return true;

        var nextRootNamespace = FormalNamespace.GetRootNamespace(rootNamespace);

        if (nextRootNamespace.Equals(rootNamespace))
          break;

        rootNamespace = nextRootNamespace;
      }

      return false;
    }

    /// <summary>
    /// Adds the item to graph.
    /// </summary>
    /// <param name="item">The item.</param>
    public static void AddItemToGraph(this Dependencies.DependencyGraph<uint> graph, INamedItem item)
    {
      if (item == null)
        return;

      // Items outside a model cannot take part in the graph and are skipped.
      if (item.Model == null)
        return;

      var parent = item.GetParentOfType<MemberItemBase>();
      var model = item.Model as Model;

      switch (item.ItemType)
      {
        case ItemTypes.Method:
        case ItemTypes.Variable:
        case ItemTypes.Property:
        case ItemTypes.ComplexType:

          // A member hangs off its nearest member parent, or off the model id when it is at the
          // top level.
          if (parent != null)
            graph.Add(parent.Id, item.Id);
          else
            graph.Add(model.Id, item.Id);

          // Adding an empty dependency list makes sure the item is a node even when nothing points
          // to it.
          graph.Add(item.Id, new uint[] { });

          // References to this member are added recursively, so they end up in the graph as well.
          foreach (var reference in model.GetItemReferences((TypedItemBase)(MemberItemBase)item))
            graph.AddItemToGraph(reference);

          break;

        case ItemTypes.VariableReference:
        case ItemTypes.PropertyReference:
        case ItemTypes.MethodReference:
        case ItemTypes.ListOfTypeReference:
        case ItemTypes.TypeReference:

          if (parent != null)
            graph.Add(parent.Id, item.Id);

          // A reference depends on the item it resolves to; an unresolved reference is still added
          // as a standalone node.
          var typedItem = model.GetItemFromReference(item.Id);

          if (typedItem != null)
            graph.Add(item.Id, typedItem.Id);
          else
            graph.Add(item.Id, new uint[] { });

          // Value containers also depend on their return type, which is added recursively.
          if (item is IValueContainer && ((IValueContainer)item).ReturnType != null)
          {
            graph.Add(item.Id, ((IValueContainer)item).ReturnType.Id);
            graph.AddItemToGraph(((IValueContainer)item).ReturnType);
          }

          break;

        default: break;
      }
    }

    /// <summary>
    /// Gets the base type dislpay name.
    /// </summary>
    public static String GetBaseTypeDislpayName(this TypeRef reference, Services.IQueryContext context)
    {
      // This blocks on the query result, and falls back to the reference name when the query does
      // not give a ComplexType.
      var ct = context.GetItem(GetItemOptions.Create(reference)).Result as ComplexType;

      if (ct != null)
        return ct.DisplayName;

      return reference.Name;
    }

    public static void SerializeToWriter<T>(this BinaryWriter writer, T item)
    {
      var formatter = new Runtime.Serialization.FastBinaryFormatter();

      using (var stream = new MemoryStream())
      {
        formatter.Serialize(stream, item);
        stream.Seek(0, SeekOrigin.Begin);
        var bytes = stream.ToArray();
        // The payload is written with an Int32 length prefix, and DeserializeFromReader relies on
        // that prefix to read exactly one item back.
        writer.Write(bytes.Length);
        writer.Write(bytes);
      }
    }

    public static T DeserializeFromReader<T>(this BinaryReader reader)
    {
      var formatter = new Runtime.Serialization.FastBinaryFormatter();

      // Reads the length prefix that SerializeToWriter wrote, then only that many bytes, so the
      // reader ends up just past the item.
      var length = reader.ReadInt32();

      using (var stream = new MemoryStream(reader.ReadBytes(length)))
      {
        return (T)formatter.Deserialize(stream);
      }
    }
  }
}
