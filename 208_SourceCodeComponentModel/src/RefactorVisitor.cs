/*
 * Renames items and rewrites their namespaces across a model as the visitor reaches each one. The
 * first constructor sets up a rename, with namespace rewriting added when two namespaces are given
 * and they differ; the second sets up a namespace-only move. OnVisit runs RenameMachingReferences
 * before RefactorNamespace for every typed item, and both read the old and new values held in the
 * fields. Namespace writes go through SetNamespace, which queues them in the RefactorContext when
 * one is given and otherwise applies them to the item at once.
 */
using System;

namespace SourceCode.ComponentModel
{
  public class RefactorVisitor : VisitorBase
  {
    /// <summary>
    /// Refactor kinds to run. OnVisit can widen this with Namespace, and the change then stays for
    /// every later item this visitor reaches.
    /// </summary>
    private RefactorTypes _options;

    private string _oldName;
    private string _newName;
    private ITypedItem _itemBeingRefactored;
    private FormalNamespace _oldNamespace;
    private FormalNamespace _newNamespace;

    private RefactorContext _context;

    public RefactorVisitor(RefactorContext context, ITypedItem itemBeingRefactored, string oldName, string newName, FormalNamespace oldNamespace, FormalNamespace newNamespace)
    {
      if (itemBeingRefactored == null) throw new ArgumentNullException("itemBeingRefactored");
      if (oldName == null) throw new ArgumentNullException("oldName");
      if (newName == null) throw new ArgumentNullException("newName");

      // Name alone is chosen when either namespace is missing, or when a TypedItemRefBase keeps
      // its namespace; for example, old and new namespaces that differ only in letter case count
      // as the same.
      if (oldNamespace == null || newNamespace == null || (itemBeingRefactored is TypedItemRefBase && oldNamespace.ToString().Equals(newNamespace.ToString(), StringComparison.OrdinalIgnoreCase)))
        _options = RefactorTypes.Name;
      else
        _options = RefactorTypes.Name | RefactorTypes.Namespace;

      _itemBeingRefactored = itemBeingRefactored;
      _oldNamespace = oldNamespace;
      _newNamespace = newNamespace;
      _oldName = oldName;
      _newName = newName;
      _context = context;
    }

    /// <summary>
    /// Namespace-only form: _oldName and _newName stay null, so RenameMachingReferences never
    /// matches a name and only the Property branch of RefactorNamespace can act.
    /// </summary>
    public RefactorVisitor(RefactorContext context, ITypedItem itemBeingRefactored, FormalNamespace oldNamespace, FormalNamespace newNamespace)
    {
      if (oldNamespace == null) throw new ArgumentNullException("oldNamespace");
      if (newNamespace == null) throw new ArgumentNullException("newNamespace");

      _options = RefactorTypes.Namespace;

      _oldNamespace = oldNamespace;
      _newNamespace = newNamespace;
      _itemBeingRefactored = itemBeingRefactored;
      _context = context;
    }

    protected override void OnVisit(INamedItem item)
    {
      ITypedItem ci = item as ITypedItem;
      if (ci != null)
      {
        // Items inheriting from the SharePoint urn always get namespace rewriting, even under a
        // name-only refactor.
        if (ci.IsInheritedFrom("urn:SourceCode/SharePoint") && !_options.Contains(RefactorTypes.Namespace))
          _options |= RefactorTypes.Namespace;

        // Renaming runs first, so RefactorNamespace sees any name or namespace that
        // RenameMachingReferences has just written to the item.
        if ((_options & RefactorTypes.Name) == RefactorTypes.Name)
          RenameMachingReferences(ci);
        if ((_options & RefactorTypes.Namespace) == RefactorTypes.Namespace)
          RefactorNamespace(ci);
      }

      base.OnVisit(item);

    }

    private void RefactorNamespace(ITypedItem item)
    {
      // Items with no parent or no namespace are left alone.
      if (item.ParentItem != null && item.Namespace != null)
      {
        FormalNamespace fns = null;
        string rootNamespace = null;
        string objectName = null;
        switch (item.ItemType)
        {
          case ItemTypes.FileReference:
          case ItemTypes.PropertyReference:
          case ItemTypes.MethodReference:
          case ItemTypes.ParameterReference:
          case ItemTypes.ListOfTypeReference:
          case ItemTypes.TypeReference:
          case ItemTypes.VariableReference:
          case ItemTypes.ModelReference:
            // A reference is rewritten when its namespace differs from the target, or when it
            // still holds the old name somewhere in its namespace text.
            if (!item.Namespace.IsEqual(_newNamespace) || (_oldName != null && item.Namespace.Contains(_oldName)))
            {
              if (fns == null)
              {
                fns = FormalNamespace.Parse(item.Namespace);
                rootNamespace = fns.RootNamespace;
                objectName = fns.ObjectName;
              }

              FormalNamespace newFns = RefactorNamespaceImpl(fns, _newNamespace, _oldName, _newName);

              SetNamespace(item, newFns);

              // When a context is given, SetNamespace only queues the change, so this test and the
              // later checks still read the item's current namespace.
              if (item.Namespace.StartsWith("urn:SourceCode/SharePoint"))
              {
                //update parent's namespace as all baseservice items on the itemtype can affect namespace
                ComplexType spBaseItem = item.GetRootParentOfType<ComplexType>();
                // The root ComplexType parent gets its namespace worked out again from its own
                // current value.
                if (spBaseItem != null)
                {
                  FormalNamespace newFns2 = RefactorNamespaceImpl(FormalNamespace.Parse(spBaseItem.Namespace), _newNamespace, _oldName, _newName);
                  SetNamespace(spBaseItem, newFns2);
                }
              }
            }
            break;

          case ItemTypes.Property:
            // Only a Property other than the one being refactored, in a different namespace, and
            // only when there is no old name (the namespace-only form), is moved by its namespace.
            if (!item.Name.Equals(_itemBeingRefactored.Name, StringComparison.OrdinalIgnoreCase)
                && !item.Namespace.Equals(_itemBeingRefactored.Namespace, StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrEmpty(_oldName))
            {
              if (fns == null)
              {
                fns = FormalNamespace.Parse(item.Namespace);
                rootNamespace = fns.RootNamespace;
                objectName = fns.ObjectName;
              }

              FormalNamespace newFns2 = RefactorNamespaceImplForTypedItems(fns);

              SetNamespace(item, newFns2);

            }
            break;
        }

        // rootNamespace and objectName come from the namespace as it was parsed before this call,
        // unless no case above parsed it.
        if (rootNamespace == null)
          rootNamespace = FormalNamespace.GetRootNamespace(item.Namespace, out objectName);

        // Items whose root namespace differs from that of the item being refactored get no further
        // change.
        if (!rootNamespace.IsEqual(FormalNamespace.GetRootNamespace(_itemBeingRefactored.Namespace)))
          return;

        // A last pass on the string form covers typed-item refactors where the namespace still
        // differs from the target, and any item whose object name matches the old name exactly,
        // case included.
        if (((objectName != null && _itemBeingRefactored is TypedItemBase && !item.Namespace.IsEqual(_newNamespace)) || (_oldName != null && string.Equals(objectName, _oldName, StringComparison.Ordinal))))
        {
          string newFns = RefactorNamespaceImpl(item.Namespace, _newNamespace.ToString(), _oldName, _newName);
          SetNamespace(item, newFns);
        }
      }
    }

    private void SetNamespace(ITypedItem item, string fns)
    {
      // No-op when the namespace text is already equal; otherwise the last change queued for an
      // item Id replaces any earlier one.
      if (string.Equals(item.Namespace, fns.ToString(), StringComparison.Ordinal)) return;

      if (_context != null)
      {
        if (!_context.NamespaceChanges.ContainsKey(item.Id))
          _context.NamespaceChanges.Add(item.Id, FormalNamespace.Parse(fns));
        else
          _context.NamespaceChanges[item.Id] = FormalNamespace.Parse(fns);
      }
      else
        item.Namespace = fns;
    }

    private void SetNamespace(ITypedItem item, FormalNamespace fns)
    {
      if (string.Equals(item.Namespace, fns.ToString(), StringComparison.Ordinal)) return;

      if (_context != null)
      {
        if (!_context.NamespaceChanges.ContainsKey(item.Id))
          _context.NamespaceChanges.Add(item.Id, fns);
        else
          _context.NamespaceChanges[item.Id] = fns;

      }
      else
        item.Namespace = fns.ToString();
    }

    /// <summary>
    /// Rebuilds a namespace from the root outward: roots are resolved first, and any level whose
    /// root sits under the old namespace is placed under the new namespace, keeping its object
    /// name.
    /// </summary>
    private FormalNamespace RefactorNamespaceImplForTypedItems(FormalNamespace itemNs)
    {
      // A namespace without an object name is a root and ends the recursion unchanged.
      if (itemNs.ObjectName == null) return itemNs;

      FormalNamespace rootFns = RefactorNamespaceImplForTypedItems(FormalNamespace.Parse(itemNs.RootNamespace));

      if (_oldNamespace.RootNamespace.Equals(rootFns.RootNamespace, StringComparison.OrdinalIgnoreCase) || _oldNamespace.IsRootNamespaceOf(rootFns))
        return new FormalNamespace(_newNamespace.ToString(), itemNs.ObjectName, itemNs);
      else
        return new FormalNamespace(rootFns.ToString(), itemNs.ObjectName, itemNs);
    }


    /// <summary>
    /// Walks up the root chain in the same way; a level under the new namespace's root whose object
    /// name equals oldName, ignoring case, becomes newNamespace with newName, and other levels keep
    /// their object name under the rebuilt parent.
    /// </summary>
    private FormalNamespace RefactorNamespaceImpl(FormalNamespace itemNs, FormalNamespace newNamespace, string oldName, string newName)
    {

      if (itemNs.ObjectName == null) return itemNs;

      // The parent is resolved even when the rename below returns first and does not use it.
      FormalNamespace rootFns = RefactorNamespaceImpl(FormalNamespace.Parse(itemNs.RootNamespace), newNamespace, oldName, newName);

      if (newNamespace.RootNamespace.Equals(itemNs.RootNamespace, StringComparison.OrdinalIgnoreCase) || newNamespace.IsRootNamespaceOf(itemNs))
        if (itemNs.ObjectName != null && itemNs.ObjectName.Equals(oldName, StringComparison.OrdinalIgnoreCase))
          return new FormalNamespace(newNamespace.ToString(), newName, itemNs);

      return new FormalNamespace(rootFns.ToString(), itemNs.ObjectName, itemNs);
    }

    /// <summary>
    /// String twin of the method above, built on GetRootNamespace rather than parsing at each
    /// level.
    /// </summary>
    private string RefactorNamespaceImpl(string itemNs, string newNamespace, string oldName, string newName)
    {
      string objectName;
      string rootNamespace = FormalNamespace.GetRootNamespace(itemNs, out objectName);
      if (objectName == null) return itemNs;

      string newRootNamespace = FormalNamespace.GetRootNamespace(newNamespace);
      string parentRootNamespace = RefactorNamespaceImpl(rootNamespace, newNamespace, oldName, newName);

      if (newRootNamespace.Equals(rootNamespace, StringComparison.OrdinalIgnoreCase) || newNamespace.IsRootNamespaceOf(itemNs))
        if (objectName != null && objectName.Equals(oldName, StringComparison.OrdinalIgnoreCase))
          return new FormalNamespace(newNamespace, newName, FormalNamespace.Parse(itemNs)).ToString();

      // When no parent level changed, the original text is returned as it is and not rebuilt.
      if (string.Equals(parentRootNamespace, rootNamespace, StringComparison.Ordinal)) return itemNs;
      return new FormalNamespace(parentRootNamespace, objectName, FormalNamespace.Parse(itemNs)).ToString();
    }

    /// <summary>
    /// Renames reference items of the same item type whose name equals the old name exactly, case
    /// included.
    /// </summary>
    private void RenameMachingReferences(ITypedItem item)
    {
      if (item.ItemType == _itemBeingRefactored.ItemType && item.Name.Equals(_oldName, StringComparison.Ordinal))
      {
        FormalNamespace itemNs = FormalNamespace.Parse(item.Namespace);
        switch (item.ItemType)
        {
          case ItemTypes.FileReference:
          case ItemTypes.PropertyReference:
          case ItemTypes.MethodReference:
          case ItemTypes.ParameterReference:
          case ItemTypes.ListOfTypeReference:
          case ItemTypes.TypeReference:
          case ItemTypes.VariableReference:
          case ItemTypes.ModelReference:
            // Without an old namespace, a name-only refactor matches on name and item type alone.
            if ((_oldNamespace == null || _oldNamespace.Equals(itemNs)) && item.Name == _oldName)
            {
              item.Name = _newName;

              // When the old namespace has an object name that matches the item's, the namespace
              // moves to the new root and object name. This writes to the item directly, even when
              // a context is given.
              if (_oldNamespace != null && _oldNamespace.ObjectName != null && _newNamespace != null)
                if (_oldNamespace.ObjectName == itemNs.ObjectName)
                  item.Namespace = new FormalNamespace(_newNamespace.RootNamespace, _newNamespace.ObjectName, itemNs).ToString();
            }
            break;
        }
      }
    }
  }
}
