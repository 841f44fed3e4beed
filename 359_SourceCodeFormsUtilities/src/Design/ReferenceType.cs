using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Utilities.Design;

public class ReferenceTypeBase : NamespaceValue
{
  protected ReferenceTypeBase()
  { }

  public ReferenceTypeBase(string @namespace, string value)
    : base(@namespace, value)
  { }
}

public class ReferenceAsBase : NamespaceValue
{
  protected ReferenceAsBase()
  { }

  public ReferenceAsBase(string @namespace, string value)
    : base(@namespace, value)
  { }
}

public sealed class ReferenceCollection : Collection<Reference>, IDisposable
{
  public ReferenceCollection() : this(null)
  {
  }

  internal ReferenceCollection(Reference parent) => Parent = parent;

  internal Reference Parent { get; private set; }

  public void AddRange(System.Collections.Generic.IEnumerable<Reference> items)
  {
    if (items == null)
    {
      throw new ArgumentNullException("items");
    }

    foreach (Reference item in items)
    {
      Add(item);
    }
  }

  internal void UpdateRange(System.Collections.Generic.IEnumerable<Reference> items)
  {
    if (items == null)
    {
      throw new ArgumentNullException("items");
    }

    foreach (Reference item in items)
    {
      AddOrUpdate(item);
    }
  }

  internal void AddOrUpdate(Reference reference)
  {
    // Merges a reference into an entry already judged the same; the existing entry is kept and
    // only its missing parts are filled in, so duplicates never add a second item.
    Reference similarReference = FindSimilar(reference);
    if (similarReference == null)
    {
      Add(reference);
      return;
    }

    // Known values are never overwritten: an empty Guid or empty name is filled from the incoming
    // reference, and Resolved can be set but never cleared by a merge.
    if (similarReference.Guid == System.Guid.Empty && reference.Guid != System.Guid.Empty)
    {
      similarReference.Guid = reference.Guid;
    }

    if (string.IsNullOrEmpty(similarReference.Name) && !string.IsNullOrEmpty(reference.Name))
    {
      similarReference.Name = reference.Name;
    }

    if (string.IsNullOrEmpty(similarReference.DisplayName) && !string.IsNullOrEmpty(reference.DisplayName))
    {
      similarReference.DisplayName = reference.DisplayName;
    }

    if (similarReference.ReferenceStatus != ReferenceStatus.Resolved && reference.ReferenceStatus == ReferenceStatus.Resolved)
    {
      similarReference.ReferenceStatus = ReferenceStatus.Resolved;
    }
  }

  /// <summary>
  /// Returns the first entry of the same ReferenceType that matches by name ignoring case (equal
  /// Guids, or either Guid empty) or by Guid with either name empty. Two empty Guids with one empty
  /// name count as the same entry.
  /// </summary>
  private Reference FindSimilar(Reference reference)
  {
    foreach (Reference item in this)
    {
      if (item.ReferenceType != reference.ReferenceType)
      {
        continue;
      }

      if (string.Equals(item.Name, reference.Name, StringComparison.OrdinalIgnoreCase))
      {
        if (item.Guid == reference.Guid)
        {
          return item;
        }
        else if (item.Guid == System.Guid.Empty || reference.Guid == System.Guid.Empty)
        {
          return item;
        }
      }

      if (item.Guid == reference.Guid)
      {
        if (string.IsNullOrEmpty(item.Name) || string.IsNullOrEmpty(reference.Name))
        {
          return item;
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Entries are detached only when the collection has a parent, matching how InsertItem and
  /// SetItem attach them.
  /// </summary>
  protected override void ClearItems()
  {
    if (Parent != null)
    {
      foreach (Reference item in this)
      {
        item.Collection = null;
      }
    }

    base.ClearItems();
  }

  protected override void InsertItem(int index, Reference item)
  {
    if (Parent != null)
    {
      item.Collection = this;
    }

    base.InsertItem(index, item);
  }

  protected override void RemoveItem(int index)
  {
    if (Parent != null)
    {
      // The entry is detached before base removal, while the index still points at it.
      this[index].Collection = null;
    }

    base.RemoveItem(index);
  }

  protected override void SetItem(int index, Reference item)
  {
    if (Parent != null)
    {
      item.Collection = this;
    }

    base.SetItem(index, item);
  }

  public string ToXml()
  {
    var sb = new StringBuilder();
    using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(sb))
    {
      xmlWriter.WriteStartElement("References");

      WriteXml(xmlWriter);

      xmlWriter.WriteEndElement();
    }

    return sb.ToString();
  }

  internal void WriteXml(XmlWriter writer)
  {
    if (writer == null)
    {
      throw new ArgumentNullException("writer");
    }

    foreach (Reference reference in this)
    {
      // Only references that are not resolved are written; resolved ones are left out of the XML.
      if (Reference.IsNotResolved(reference))
      {
        writer.WriteStartElement("Reference");
        reference.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
  }

  public void Filter(params ReferenceStatus[] statusesToRemove)
  {
    // An empty status list is rejected rather than treated as "remove nothing".
    if (statusesToRemove.Length == 0)
    {
      throw new ArgumentOutOfRangeException("statusesToRemove");
    }

    var statuses = new System.Collections.Generic.HashSet<ReferenceStatus>();
    foreach (ReferenceStatus status in statusesToRemove)
    {
      statuses.Add(status);
    }

    Filter(statuses, new System.Collections.Generic.Dictionary<Reference, bool>());
  }

  /// <summary>
  /// Walks children first so an entry whose children were all removed can itself be removed in the
  /// same pass. The dictionary records each visited reference and whether it was removed, so a
  /// reference reachable through several parents is handled once and then removed from each
  /// collection that holds it.
  /// </summary>
  private void Filter(System.Collections.Generic.HashSet<ReferenceStatus> statusesToRemove, System.Collections.Generic.Dictionary<Reference, bool> processedReferences)
  {
    var items = new Collection<Reference>();
    foreach (Reference item in this)
    {
      if (!processedReferences.ContainsKey(item))
      {
        processedReferences.Add(item, false);
        if (item._children != null && item._children.Count > 0)
        {
          item._children.Filter(statusesToRemove, processedReferences);
        }

        // Only entries with no remaining children are removed; a parent keeps its place while any
        // child survives.
        if ((item._children == null || item._children.Count == 0) && statusesToRemove.Contains(item.ReferenceStatus))
        {
          items.Add(item);
          processedReferences[item] = true;
        }
      }
      else if (processedReferences[item])
      {
        items.Add(item);
      }
    }

    // Removal is deferred to this loop because changing the collection while enumerating it would
    // throw.
    foreach (Reference reference in items)
    {
      reference.Dispose();
      Remove(reference);
    }
  }

  public void Dispose()
  {
    foreach (Reference reference in this)
    {
      reference.Dispose();
    }
  }
}

/// <summary>
/// Describes one dependency of an item, with optional accessors for its identity and the hooks used
/// to rebind or unbind it.
/// </summary>
public sealed class ReferenceItem
{
  public ReferenceItem(ReferenceAsBase referenceAs, Item item, Accessor<Guid> guidReference = null, Accessor<string> nameReference = null, Accessor<string> displayNameReference = null, Accessor<object> subTypeReference = null, Action<Reference> rebind = null, Action unbind = null)
  {
    if (item == null)
    {
      throw new ArgumentNullException("item");
    }

    ReferenceAs = referenceAs;
    this.Item = item;

    GuidReference = guidReference;
    NameReference = nameReference;
    DisplayNameReference = displayNameReference;
    SubTypeReference = subTypeReference;

    Rebind = rebind;
    Unbind = unbind;
  }

  public ReferenceAsBase ReferenceAs { get; private set; }

  public Item Item { get; private set; }

  public Accessor<Guid> GuidReference { get; set; }

  public Accessor<string> NameReference { get; set; }

  public Accessor<string> DisplayNameReference { get; set; }

  public Accessor<object> SubTypeReference { get; set; }

  public Action<Reference> Rebind { get; set; }

  public Action Unbind { get; set; }

  public override string ToString()
  {
    var sb = new StringBuilder();
    if (ReferenceAs != null)
    {
      sb.Append("As=");
      sb.Append((string)ReferenceAs);
      sb.Append(", ");
    }

    if (Item != null)
    {
      sb.Append(Item);
    }

    return sb.ToString();
  }

  internal void WriteXml(XmlWriter writer)
  {
    if (writer == null)
    {
      throw new ArgumentNullException("writer");

    }

    if (Item != null)
    {
      // The ReferenceAs attribute is written before Item.WriteXml, since XmlWriter accepts
      // attributes only before any child content of the open element.
      if (!string.IsNullOrEmpty(ReferenceAs))
      {
        writer.WriteAttributeString("ReferenceAs", ReferenceAs);
      }

      Item.WriteXml(writer);
    }
  }
}
