/*
 * Models design-time references and their kinds. ReferenceCollection holds Reference objects and
 * merges an incoming reference into an existing similar one instead of adding a duplicate. It also
 * prunes leaf references by status, recursing through each reference's child collection, and
 * writes references to XML. When the collection is built with a parent Reference, it keeps each
 * item's Collection back-pointer in step with membership. ReferenceItem pairs an Item with an
 * optional ReferenceAs tag, accessors and rebind/unbind callbacks, while ReferenceType,
 * ReferenceTypeBase and ReferenceAsBase are namespace-qualified values.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Utilities.Design;

public class ReferenceTypeBase : NamespaceValue
{
  /// <summary>
  /// The protected parameterless constructor lets derived kinds build an empty value and fill it in
  /// later.
  /// </summary>
  protected ReferenceTypeBase()
  { }

  public ReferenceTypeBase(string @namespace, string value)
    : base(@namespace, value)
  { }
}

/// <summary>
/// Namespace-qualified tag that ReferenceItem stores as ReferenceAs and writes out as the
/// ReferenceAs attribute.
/// </summary>
public class ReferenceAsBase : NamespaceValue
{
  protected ReferenceAsBase()
  { }

  public ReferenceAsBase(string @namespace, string value)
    : base(@namespace, value)
  { }
}

/// <summary>
/// Ordered list of references that can own its items: only a collection created with a parent
/// Reference sets and clears each item's Collection pointer.
/// </summary>
public sealed class ReferenceCollection : Collection<Reference>, IDisposable
{
  /// <summary>
  /// A public collection has no parent, so inserts and removals leave each item's Collection
  /// pointer untouched.
  /// </summary>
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

  /// <summary>
  /// Merges each incoming reference in turn, so an item that duplicates an earlier one in the same
  /// batch is also merged rather than added twice.
  /// </summary>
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

  /// <summary>
  /// Adds the reference only when FindSimilar finds no match; otherwise it fills in the match's
  /// blank fields and leaves the incoming object out of the collection. Existing non-empty values
  /// are never overwritten.
  /// </summary>
  internal void AddOrUpdate(Reference reference)
  {
    Reference similarReference = FindSimilar(reference);
    if (similarReference == null)
    {
      Add(reference);
      return;
    }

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

    // Status only moves towards Resolved here; a resolved match is never downgraded by an
    // unresolved incoming reference.
    if (similarReference.ReferenceStatus != ReferenceStatus.Resolved && reference.ReferenceStatus == ReferenceStatus.Resolved)
    {
      similarReference.ReferenceStatus = ReferenceStatus.Resolved;
    }
  }

  /// <summary>
  /// Returns the first item of the same ReferenceType that matches in one of two ways. The first is
  /// the same name, ignoring case, with equal Guids or either Guid empty. The second is equal Guids
  /// with either name empty. For example, "Name1" with an empty Guid matches an existing "name1"
  /// that has a Guid. Two different non-empty Guids never match.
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

      // This second test also covers two empty Guids, so a nameless reference with no Guid matches
      // any item of the same type that has no Guid.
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
  /// When the collection has a parent, each item's back-pointer is cleared before the base class
  /// empties the list, while the items can still be enumerated.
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

  /// <summary>
  /// The item is read before base.RemoveItem runs, because afterwards the index no longer refers to
  /// it.
  /// </summary>
  protected override void RemoveItem(int index)
  {
    if (Parent != null)
    {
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

  /// <summary>
  /// Wraps the output of WriteXml in a References root element and returns the text built up in the
  /// StringBuilder once the writer is disposed.
  /// </summary>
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

  /// <summary>
  /// Writes a Reference element for each reference that Reference.IsNotResolved accepts and skips
  /// the rest. The caller must already have an open element to write into.
  /// </summary>
  internal void WriteXml(XmlWriter writer)
  {
    if (writer == null)
    {
      throw new ArgumentNullException("writer");
    }

    foreach (Reference reference in this)
    {
      if (Reference.IsNotResolved(reference))
      {
        writer.WriteStartElement("Reference");
        reference.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
  }

  /// <summary>
  /// Removes leaf references whose status is one of the given values, descending through child
  /// collections first. At least one status is required, otherwise ArgumentOutOfRangeException is
  /// thrown.
  /// </summary>
  public void Filter(params ReferenceStatus[] statusesToRemove)
  {
    if (statusesToRemove.Length == 0)
    {
      throw new ArgumentOutOfRangeException("statusesToRemove");
    }

    var statuses = new System.Collections.Generic.HashSet<ReferenceStatus>();
    foreach (ReferenceStatus status in statusesToRemove)
    {
      statuses.Add(status);
    }

    // The dictionary is shared across the whole recursion so each reference is examined only once,
    // even if it appears in several collections.
    Filter(statuses, new System.Collections.Generic.Dictionary<Reference, bool>());
  }

  /// <summary>
  /// Records each visited reference in processedReferences with whether it was marked for removal.
  /// A reference met again is removed from this collection too if it was marked earlier. Children
  /// are filtered before their parent is tested.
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

        // A parent qualifies once filtering has emptied its children. For example, filtering
        // Unresolved removes an Unresolved child, and then an Unresolved parent left with no
        // children is removed as well.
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

    // Removals are gathered first and applied after the loop, because removing items while
    // enumerating the collection would throw. Each reference is disposed before it leaves the
    // collection.
    foreach (Reference reference in items)
    {
      reference.Dispose();
      Remove(reference);
    }
  }

  /// <summary>
  /// Disposes every reference but leaves them in the collection.
  /// </summary>
  public void Dispose()
  {
    foreach (Reference reference in this)
    {
      reference.Dispose();
    }
  }
}

/// <summary>
/// Describes one referenced Item, how it is referred to (ReferenceAs), and optional accessors and
/// callbacks for reading or re-pointing the reference.
/// </summary>
public sealed class ReferenceItem
{
  /// <summary>
  /// Only item is required and is checked for null; every other argument may be null.
  /// </summary>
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

  /// <summary>
  /// Produces "As=&lt;tag&gt;, " followed by the item's text, omitting the prefix when ReferenceAs
  /// is null.
  /// </summary>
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

  /// <summary>
  /// The ReferenceAs attribute is written before Item.WriteXml, because XmlWriter only accepts
  /// attributes on the current element before any content is written into it. Nothing at all is
  /// written when Item is null.
  /// </summary>
  internal void WriteXml(XmlWriter writer)
  {
    if (writer == null)
    {
      throw new ArgumentNullException("writer");

    }

    if (Item != null)
    {
      if (!string.IsNullOrEmpty(ReferenceAs))
      {
        writer.WriteAttributeString("ReferenceAs", ReferenceAs);
      }

      Item.WriteXml(writer);
    }
  }
}

/// <summary>
/// The kinds of forms, views and SmartObject parts a reference can point at. Custom controls add
/// their own kinds by deriving from this class under their own namespace; the built-in kinds carry
/// no namespace, so their full name is the kind's name alone.
/// </summary>
public class ReferenceType : ReferenceTypeBase
{
  private const string NAMESPACE = "";

  /// <summary>
  /// Used by Parse to create an empty kind for Split to fill.
  /// </summary>
  protected ReferenceType()
  { }

  public ReferenceType(string @namespace, string value)
    : base(@namespace, value)
  { }

  /// <summary>
  /// Each built-in kind is a single shared instance created once with the type.
  /// </summary>
  public static readonly ReferenceType Action = new ReferenceType(NAMESPACE, "Action");
  public static readonly ReferenceType ActionProperty = new ReferenceType(NAMESPACE, "ActionProperty");
  public static readonly ReferenceType Area = new ReferenceType(NAMESPACE, "Area");
  public static readonly ReferenceType AreaItem = new ReferenceType(NAMESPACE, "AreaItem");
  public static readonly ReferenceType Condition = new ReferenceType(NAMESPACE, "Condition");
  public static readonly ReferenceType ConditionProperty = new ReferenceType(NAMESPACE, "ConditionProperty");
  public static readonly ReferenceType Control = new ReferenceType(NAMESPACE, "Control");
  public static readonly ReferenceType ControlEvent = new ReferenceType(NAMESPACE, "ControlEvent");
  public static readonly ReferenceType ControlExpression = new ReferenceType(NAMESPACE, "ControlExpression");
  public static readonly ReferenceType ControlField = new ReferenceType(NAMESPACE, "ControlField");
  public static readonly ReferenceType ControlMethod = new ReferenceType(NAMESPACE, "ControlMethod");
  public static readonly ReferenceType ControlProperty = new ReferenceType(NAMESPACE, "ControlProperty");
  public static readonly ReferenceType ControlType = new ReferenceType(NAMESPACE, "ControlType");
  public static readonly ReferenceType ControlTypeEvent = new ReferenceType(NAMESPACE, "ControlTypeEvent");
  public static readonly ReferenceType ControlTypeMethod = new ReferenceType(NAMESPACE, "ControlTypeMethod");
  public static readonly ReferenceType ControlTypeMethodParameter = new ReferenceType(NAMESPACE, "ControlTypeMethodParameter");
  public static readonly ReferenceType ControlTypeMethodResult = new ReferenceType(NAMESPACE, "ControlTypeMethodResult");
  public static readonly ReferenceType ControlTypeProperty = new ReferenceType(NAMESPACE, "ControlTypeProperty");
  public static readonly ReferenceType EnvironmentField = new ReferenceType(NAMESPACE, "EnvironmentField");
  public static readonly ReferenceType Event = new ReferenceType(NAMESPACE, "Event");
  public static readonly ReferenceType EventProperty = new ReferenceType(NAMESPACE, "EventProperty");
  public static readonly ReferenceType Expression = new ReferenceType(NAMESPACE, "Expression");
  public static readonly ReferenceType Filter = new ReferenceType(NAMESPACE, "Filter");
  public static readonly ReferenceType Form = new ReferenceType(NAMESPACE, "Form");
  public static readonly ReferenceType FormEvent = new ReferenceType(NAMESPACE, "FormEvent");
  public static readonly ReferenceType FormMethod = new ReferenceType(NAMESPACE, "FormMethod");
  public static readonly ReferenceType FormParameter = new ReferenceType(NAMESPACE, "FormParameter");
  public static readonly ReferenceType Function = new ReferenceType(NAMESPACE, "Function");
  public static readonly ReferenceType Handler = new ReferenceType(NAMESPACE, "Handler");
  public static readonly ReferenceType HandlerFunction = new ReferenceType(NAMESPACE, "HandlerFunction");
  public static readonly ReferenceType HandlerProperty = new ReferenceType(NAMESPACE, "HandlerProperty");
  public static readonly ReferenceType Layout = new ReferenceType(NAMESPACE, "Layout");
  public static readonly ReferenceType LayoutItem = new ReferenceType(NAMESPACE, "LayoutItem");
  public static readonly ReferenceType Object = new ReferenceType(NAMESPACE, "Object");
  public static readonly ReferenceType ObjectDefinitionAssociation = new ReferenceType(NAMESPACE, "ObjectDefinitionAssociation");
  public static readonly ReferenceType ObjectDefinitionAssociationProperty = new ReferenceType(NAMESPACE, "ObjectDefinitionAssociationProperty");
  public static readonly ReferenceType ObjectMethod = new ReferenceType(NAMESPACE, "ObjectMethod");
  public static readonly ReferenceType ObjectMethodInput = new ReferenceType(NAMESPACE, "ObjectMethodInput");
  public static readonly ReferenceType ObjectMethodParameter = new ReferenceType(NAMESPACE, "ObjectMethodParameter");
  public static readonly ReferenceType ObjectMethodReturn = new ReferenceType(NAMESPACE, "ObjectMethodReturn");
  public static readonly ReferenceType ObjectProperty = new ReferenceType(NAMESPACE, "ObjectProperty");
  public static readonly ReferenceType Order = new ReferenceType(NAMESPACE, "Order");
  public static readonly ReferenceType Panel = new ReferenceType(NAMESPACE, "Panel");
  public static readonly ReferenceType ParameterMapping = new ReferenceType(NAMESPACE, "ParameterMapping");
  public static readonly ReferenceType ResultMapping = new ReferenceType(NAMESPACE, "ResultMapping");
  public static readonly ReferenceType Source = new ReferenceType(NAMESPACE, "Source");
  public static readonly ReferenceType SourceField = new ReferenceType(NAMESPACE, "SourceField");
  public static readonly ReferenceType SourceValue = new ReferenceType(NAMESPACE, "SourceValue");
  public static readonly ReferenceType State = new ReferenceType(NAMESPACE, "State");
  public static readonly ReferenceType StateProperty = new ReferenceType(NAMESPACE, "StateProperty");
  public static readonly ReferenceType StyleProfile = new ReferenceType(NAMESPACE, "StyleProfile");
  public static readonly ReferenceType SubForm = new ReferenceType(NAMESPACE, "SubForm");
  public static readonly ReferenceType SystemVariable = new ReferenceType(NAMESPACE, "SystemVariable");
  public static readonly ReferenceType Theme = new ReferenceType(NAMESPACE, "Theme");
  public static readonly ReferenceType Unknown = new ReferenceType(NAMESPACE, "Unknown");
  public static readonly ReferenceType ValidationGroup = new ReferenceType(NAMESPACE, "ValidationGroup");
  public static readonly ReferenceType ValidationGroupControl = new ReferenceType(NAMESPACE, "ValidationGroupControl");
  public static readonly ReferenceType ValidationPattern = new ReferenceType(NAMESPACE, "ValidationPattern");
  public static readonly ReferenceType View = new ReferenceType(NAMESPACE, "View");
  public static readonly ReferenceType ViewEvent = new ReferenceType(NAMESPACE, "ViewEvent");
  public static readonly ReferenceType ViewInstance = new ReferenceType(NAMESPACE, "ViewInstance");
  public static readonly ReferenceType ViewMethod = new ReferenceType(NAMESPACE, "ViewMethod");
  public static readonly ReferenceType ViewParameter = new ReferenceType(NAMESPACE, "ViewParameter");
  public static readonly ReferenceType ViewSelection = new ReferenceType(NAMESPACE, "ViewSelection");
  public static readonly ReferenceType WorkflowActivityDataField = new ReferenceType(NAMESPACE, "WorkflowActivityDataField");
  public static readonly ReferenceType WorkflowActivityProperty = new ReferenceType(NAMESPACE, "WorkflowActivityProperty");
  public static readonly ReferenceType WorkflowActivityXmlField = new ReferenceType(NAMESPACE, "WorkflowActivityXmlField");
  public static readonly ReferenceType WorkflowEventProperty = new ReferenceType(NAMESPACE, "WorkflowEventProperty");
  public static readonly ReferenceType WorkflowProcess = new ReferenceType(NAMESPACE, "WorkflowProcess");
  public static readonly ReferenceType WorkflowProcessActivity = new ReferenceType(NAMESPACE, "WorkflowProcessActivity");
  public static readonly ReferenceType WorkflowProcessDataField = new ReferenceType(NAMESPACE, "WorkflowProcessDataField");
  public static readonly ReferenceType WorkflowProcessItemReference = new ReferenceType(NAMESPACE, "WorkflowProcessItemReference");
  public static readonly ReferenceType WorkflowProcessProperty = new ReferenceType(NAMESPACE, "WorkflowProcessProperty");
  public static readonly ReferenceType WorkflowProcessXmlField = new ReferenceType(NAMESPACE, "WorkflowProcessXmlField");

  /// <summary>
  /// Reads a kind back from its full name, as validation messages carry it.
  /// </summary>
  public static ReferenceType Parse(string fullName)
  {
    // Each call returns a new instance built by the inherited Split, not one of the static fields
    // above.
    var result = new ReferenceType();
    result.Split(fullName);
    return result;
  }
}
