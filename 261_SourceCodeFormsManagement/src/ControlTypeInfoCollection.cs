using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using SCM = SourceCode.Serialization;
using System.Linq;

namespace SourceCode.Forms.Management
{
  /// <summary>
  /// Specialised enumerable collection of <see cref="ControlTypeInfo" /> that supports 
  /// retrieval based on a Guid or name.
  /// </summary>
  /// <remarks>
  /// Instances of this class are usually returned by the control explorer so that the callers
  /// can list the control types supported by the deployment.
  /// </remarks>
  [DebuggerDisplay("Count = {Count}")]
  [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
  public sealed class ControlTypeInfoCollection : IEnumerable<ControlTypeInfo>
  {
    /// <summary>
    /// Explorer stays null here. A collection built this way cannot be passed to
    /// ReadDataTypeControlTypes.
    /// </summary>
    internal ControlTypeInfoCollection()
    {
      this.Explorer = null;
      this.Items = new InnerCollection();
    }

    /// <summary>
    /// Explorer is not assigned here either, so it stays null.
    /// </summary>
    internal ControlTypeInfoCollection(IEnumerable<ControlTypeInfo> controlTypes)
    {
      this.Items = new InnerCollection();
      foreach (var controlType in controlTypes)
      {
        this.Items.Add(controlType);
      }
    }

    internal ControlTypeInfoCollection(ControlTypeExplorer explorer)
    {
      this.Explorer = explorer;
      this.Items = new InnerCollection();
    }

    internal ControlTypeExplorer Explorer
    {
      get;
      private set;
    }

    private InnerCollection Items
    {
      get;
      set;
    }
    #region Properties

    /// <summary>        
    /// <para>
    /// Gets the number of <see cref="ControlTypeInfo" /> instances in this collection.
    /// </para>
    /// </summary>      
    public int Count
    {
      get
      {
        return Items.Count;
      }
    }

    /// <summary>
    /// Gets the <see cref="ControlTypeInfo" /> instance at the specified index.
    /// </summary>
    public ControlTypeInfo this[int index]
    {
      get
      {
        return Items[index];
      }
    }

    /// <summary>
    /// Gets the <see cref="ControlTypeInfo" /> instance with the specified id.
    /// </summary>
    public ControlTypeInfo this[Guid guid]
    {
      get
      {
        return Items[guid];
      }
    }

    /// <summary>
    /// Gets the <see cref="ControlTypeInfo" /> instance with the specified name.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Name",
      Justification = "will break compat"),
    ]
    public ControlTypeInfo this[string name]
    {
      get
      {
        return Items[name];
      }
    }
    #endregion

    #region Control Types

    internal void Add(ControlTypeInfo item)
    {
      ThrowHelper.CheckNull("item", item);

      Items.Add(item);
    }

    internal void AddRange(IEnumerable<ControlTypeInfo> items)
    {
      ThrowHelper.CheckNull("items", items);

      Items.AddRange(items);
    }

    internal bool Contains(Guid guid)
    {
      return Items.Contains(guid);
    }

    /// <summary>        
    /// <para>
    /// Determines whether or not the collection contains the specified 
    /// <see cref="ControlTypeInfo" /> instance with the name specified.
    /// </para>
    /// </summary>      
    /// <param name="name">
    /// string representing the name to search for.
    /// </param>
    /// <returns></returns>
    public bool Contains(string name)
    {
      return Items.Contains(name);
    }

    /// <summary>
    /// Load clears the items first, so it replaces the contents rather than merging. The count
    /// prefix is written by Save, and zero loads an empty collection.
    /// </summary>
    internal void Load(SCM.ArchiveX ax)
    {
      ThrowHelper.CheckNull("ax", ax);

      this.Items.Clear();

      int count = ax.GetInt32();
      for (int i = 0; i < count; i++)
      {
        this.Items.Add(ControlTypeInfo.Create(ax));
      }
    }

    /// <summary>
    /// Save writes the count, then each item in enumeration order. That is the exact layout Load
    /// expects.
    /// </summary>
    internal void Save(SCM.ArchiveX ax)
    {
      ThrowHelper.CheckNull("ax", ax);

      ax.AddInt32(this.Count);

      foreach (var item in this)
      {
        item.Save(ax);
      }
    }
    #endregion   

    #region IEnumerable

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// <see cref="IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<ControlTypeInfo> GetEnumerator()
    {
      return Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return Items.GetEnumerator();
    }
    #endregion

    /// <summary>
    /// Items are keyed by Guid and by Name together. Both lookups go through this keyed collection,
    /// so each control type's Guid and Name act as its keys.
    /// </summary>
    private class InnerCollection : DualKeyedCollection<Guid, string, ControlTypeInfo>
    {
      protected override Guid GetPrimaryKeyForItem(ControlTypeInfo item)
      {
        ThrowHelper.CheckNull("item", item);
        return item.Guid;
      }

      protected override string GetSecondaryKeyForItem(ControlTypeInfo item)
      {
        ThrowHelper.CheckNull("item", item);
        return item.Name;
      }
    }
  }
}
