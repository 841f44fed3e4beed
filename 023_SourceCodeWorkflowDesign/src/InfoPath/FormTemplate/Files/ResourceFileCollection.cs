/*
 * Public typed collection of resource files for a Solution. Add stamps each file with a fileType
 * of resource and raises ItemAdding, and Remove raises ItemRemoving. Name checks can look either
 * at this collection alone or at every package file of the solution.
 */
using System;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  public class ResourceFileCollection : DesignerNameCollection
  {
    internal ResourceFileCollection(Solution parent) : base(parent) {}

    #region Public Properties

    public new ResourceFile this[int index]
    {
      get { return base[index] as ResourceFile; }
      set { base[index] = value; }
    }

    public new ResourceFile this[string name]
    {
      get { return base[name] as ResourceFile; }
      set { base[name] = value; }
    }

    #endregion

    #region Public Methods

    public int Add(ResourceFile item)
    {
      // Rejects a file with no parent Solution when any package file, resource or not, already has
      // its name.
      ValidateArgument("FileNameNotExists", "item", item);

      AddFileProperties(item);

      // The event carries the index the item will receive, which is the current count.
      CollectionEventArgs e = new CollectionEventArgs(item, List.Count);
      OnItemAdding(e);
      return List.Add(item);
    }
    
    /// <summary>
    /// Passing true checks all package files, including non-resource ones; passing false looks only
    /// in this collection by name.
    /// </summary>
    public bool Contains(string name, bool checkHiddenFiles)
    {
      if (checkHiddenFiles)
      {
        return (Parent as Solution).GetPackageFiles().Contains(name);
      }
      else
      {
        if (this[name] == null)
        {
          return false;
        }

        return true;
      }
    }

    public int IndexOf(string name)
    {
      if (this[name] == null)
      {
        return -1;
      }

      return List.IndexOf(this[name]);
    }

    public void Remove(string name)
    {
      CollectionEventArgs e = new CollectionEventArgs(this[name], Parent);
      OnItemRemoving(e);
      List.Remove(this[name]);
    }

    #endregion

    #region Protected Methods

    protected override void ValidateArgument(string key, string name, object value)
    {
      if (key.CompareTo("FileNameNotExists") == 0)
      {
        if (Contains((value as ResourceFile).Name, true) && (value as ResourceFile).Parent == null)
        {
          throw new ArgumentException("A hidden file with this name already exists.", name);
        }
      }
      else if (key.CompareTo("FileNameExists") == 0)
      {
        if (!Contains((string)value, false))
        {
          throw new ArgumentException("An item with this name does not exist in the collection.", name);
        }
      }

      // The base checks run after the keys handled here, for every key.
      base.ValidateArgument(key, name, value);
    }

    #endregion

    #region Private Methods

    private void AddFileProperties(ResourceFile item)
    {
      if (item.Properties.Count > 0)
      {
        // Existing properties are dropped, so the resource file ends up with exactly one property.
        item.Properties.Clear();
      }

      FileProperty fileType = new FileProperty("fileType", "resource");
      item.Properties.Add(fileType);
    }

    #endregion
  }
}
