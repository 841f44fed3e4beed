/*
 * Typed collection of the FileProperty items owned by one File. The indexers return null through
 * the as cast when an entry is not a FileProperty, and the other members forward to
 * DesignerNameCollection.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  internal class FilePropertyCollection : DesignerNameCollection
  {
    /// <summary>
    /// Created by File in its own constructor, with the file as parent.
    /// </summary>
    internal FilePropertyCollection(File parent) : base(parent) {}

    #region Internal Properties

    internal new FileProperty this[int index]
    {
      get { return base[index] as FileProperty; }
      set { base[index] = value; }
    }

    internal new FileProperty this[string name]
    {
      get { return base[name] as FileProperty; }
      set { base[name] = value; }
    }

    #endregion

    #region Internal Methods

    internal int Add(FileProperty item)
    {
      return base.Add(item);
    }

    internal bool Contains(string name)
    {
      return base.Contains(name);
    }

    internal int IndexOf(string name)
    {
      return base.IndexOf(name);
    }

    internal void Remove(string name)
    {
      base.Remove(name);
    }

    #endregion
  }
}
