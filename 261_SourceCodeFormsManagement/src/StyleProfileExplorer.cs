/*
 * Holds a set of style profiles together with a tree of named groups whose members point back into
 * that set, and reads or writes both through ArchiveX. Load and Save handle StyleProfiles before
 * Groups, and that order is required: a group stores its members only as Guids, and Group.Load
 * resolves each one through the explorer's StyleProfiles indexer. Every Group and GroupCollection
 * keeps a reference to the same explorer, which is how nested groups find the profiles. A group's
 * record holds its key, its member count and Guids, then its child groups, written recursively.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    public class StyleProfileExplorer
  {
    internal StyleProfileExplorer(FormsManager manager) 
      : this(manager, null) { }

    /// <summary>
    /// The criteria is only stored here; the one-argument constructor passes null.
    /// </summary>
    internal StyleProfileExplorer(FormsManager manager, Criteria criteria)
    {
      this.Manager = manager;
      this.Criteria = criteria;
      this.StyleProfiles = new StyleProfileInfoCollection(this);
      this.Groups = new GroupCollection(this);
    }

    internal FormsManager Manager { get; private set; }

    public Criteria Criteria { get; private set; }

    public StyleProfileInfoCollection StyleProfiles { get; private set; }

    public GroupCollection Groups { get; private set; }

    internal void Load(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      this.StyleProfiles.Load(ax);
      this.Groups.Load(ax);
    }

    internal void Save(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      this.StyleProfiles.Save(ax);
      this.Groups.Save(ax);
    }

    public class Group
    {
      internal Group(StyleProfileExplorer explorer) 
        : this(explorer, null) { }

      internal Group(StyleProfileExplorer explorer, string key)
      {
        this.Key = key;
        this.Explorer = explorer;
        this.Members = new StyleProfileInfoCollection(explorer);
        this.Groups = new GroupCollection(explorer);
      }

      public StyleProfileExplorer Explorer { get; private set; }

      public string Key { get; private set; }

      public GroupCollection Groups { get; private set; }

      public StyleProfileInfoCollection Members { get; private set; }

      internal static Group Create(ArchiveX ax, StyleProfileExplorer explorer)
      {
        ThrowHelper.CheckNull<ArchiveX>("ax", ax);

        var group = new Group(explorer);

        group.Load(ax);

        return group;
      }

      internal void Load(ArchiveX ax)
      {
        ThrowHelper.CheckNull<ArchiveX>("ax", ax);

        this.Key = ax.GetString();
        var count = ax.GetInt32();

        while (count-- > 0)
        {
          var guid = ax.GetGuid();
          // The profile with this Guid must already be in StyleProfiles; whatever the indexer
          // returns is added as it is.
          var info = this.Explorer.StyleProfiles[guid];
          this.Members.Add(info);
        }

        // Child groups follow the members, matching the order Save writes them.
        this.Groups.Load(ax);
      }

      internal void Save(ArchiveX ax)
      {
        ThrowHelper.CheckNull<ArchiveX>("ax", ax);

        ax.AddString(this.Key);
        ax.AddInt32(this.Members.Count);

        foreach (var member in this.Members)
        {
          ax.AddGuid(member.Guid);
        }

        this.Groups.Save(ax);
      }
    }

    public class GroupCollection : IEnumerable<Group>
    {
      internal GroupCollection(StyleProfileExplorer explorer)
      {
        this.Explorer = explorer;
        this.Items = new Collection<Group>();
      }

      public StyleProfileExplorer Explorer { get; private set; }

      private Collection<Group> Items { get; set; }

      public int Count { get { return this.Items.Count; } }

      public Group this[int index]
      {
        get { return this.Items[index]; }
      }

      /// <summary>
      /// A case-insensitive search that returns the first group whose key matches, or null when
      /// none does. Example: with the keys Blue and Red, this["RED"] returns the Red group.
      /// </summary>
      public Group this[string key]
      {
        get
        {
          foreach (var group in this.Items)
          {
            if (group.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
            {
              return group;
            }
          }

          return null;
        }
      }

      internal void Add(Group item)
      {
        ThrowHelper.CheckNull<Group>("item", item);

        this.Items.Add(item);
      }

      /// <summary>
      /// Builds a separate collection for the given explorer and leaves this one unchanged.
      /// </summary>
      internal GroupCollection Create(ArchiveX ax, StyleProfileExplorer explorer)
      {
        ThrowHelper.CheckNull<ArchiveX>("ax", ax);

        var groups = new GroupCollection(explorer);

        groups.Load(ax);

        return groups;
      }

      /// <summary>
      /// Appends the loaded groups to any already present rather than clearing first.
      /// </summary>
      internal void Load(ArchiveX ax)
      {
        ThrowHelper.CheckNull<ArchiveX>("ax", ax);

        var count = ax.GetInt32();

        while (count-- > 0)
        {
          this.Items.Add(Group.Create(ax, this.Explorer));
        }
      }

      internal void Save(ArchiveX ax)
      {
        ThrowHelper.CheckNull<ArchiveX>("ax", ax);

        // The count prefix tells Load how many group records to read.
        ax.AddInt32(this.Count);

        foreach (var group in this)
        {
          group.Save(ax);
        }
      }

      IEnumerator<Group> IEnumerable<Group>.GetEnumerator()
      {
        return this.Items.GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this.Items.GetEnumerator();
      }
    }
  }
}
