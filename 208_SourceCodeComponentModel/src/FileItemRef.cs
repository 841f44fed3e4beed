using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
  /// <summary>
  /// File Item Reference.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "firef", Namespace = "urn:SourceCode/ComponentModel")]
  [DebuggerDisplay("{DebuggerDisplay}")]
  public class FileItemRef : TypedItemRefBase
  {
    /// <summary>
    /// Holds a content hash string; it takes part in equality, hashing and serialization.
    /// </summary>
    private string _contentSHA;

    /// <summary>
    /// Internal constructor.
    /// </summary>
    internal FileItemRef()
    {
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="ns">The formal namespace.</param>
    public FileItemRef(string name, string ns)
      : base(name, ns)
    {
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="ns">Namespace.</param>
    /// <param name="sha">Content SHA</param>
    public FileItemRef(string name, string ns, string sha)
      : this(name, ns)
    {
      ContentSHA = sha;
    }

    /// <summary>
    /// Serialization constructor.
    /// </summary>
    /// <param name="info">Serialization Info</param>
    /// <param name="context">Context</param>
    protected FileItemRef(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Must use the same key that GetObjectData writes.
      ContentSHA = info.GetString("ContentSHA");
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="fileItem">File Item.</param>
    public FileItemRef(FileItem fileItem)
    {
      // Copies name, namespace and content hash from the file item; the item's identity is not
      // carried over.
      if (fileItem == null)
        throw new System.ArgumentNullException("fileItem");

      Name = fileItem.Name;
      Namespace = fileItem.Namespace;
      ContentSHA = fileItem.ContentSHA;
    }

    /// <summary>
    /// Gets the type of the item.
    /// </summary>
    /// <value>The type of the item.</value>
    public override ItemTypes ItemType
    {
      get { return ItemTypes.FileReference; }
    }

    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <param name="visitor">The visitor.</param>
    protected override void OnAccept(IVisitor visitor)
    {
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    protected override object OnClone()
    {
      var fileRef = (FileItemRef)base.OnClone();
      // base.OnClone does not copy the hash, so it is set here to keep a clone equal to its
      // source.
      fileRef.ContentSHA = ContentSHA;
      return fileRef;
    }

    /// <summary>
    /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
    /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("ContentSHA", _contentSHA);
    }

    /// <summary>
    /// Serves as a hash function for a particular type. 
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode()
    {
      // Mixing in the content hash keeps GetHashCode consistent with Equals, which also compares
      // ContentSHA.
      var hash = AdvancedMath.CalculateHashCode(
        base.GetHashCode(),
        this.ContentSHA
        );

      return hash;
    }

    /// <summary>
    /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
    /// </summary>
    /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
    /// <returns>
    /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
      var value = obj as FileItemRef;

      if (value == null)
        return false;

      if (!base.Equals(value))
        return false;

      if (!SystemExtensions.IsEqual(this.ContentSHA, value.ContentSHA))
        return false;

      return true;
    }

    /// <summary>
    /// ContentSHA
    /// </summary>
    public string ContentSHA
    {
      get { return _contentSHA; }
      set
      {
        // Goes through ChangeProperty so the change is tracked and notified like any other
        // property.
        this.ChangeProperty("ContentSHA", ref _contentSHA, value, AssociationType.None);
      }
    }
  }
}
