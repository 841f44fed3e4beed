using System.Web;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Structure with the image that is uploaded by the PictureControl.
  /// </summary>
  internal class PictureImage
  {
    /// <summary>
    /// Initializes a new instance of the PictureImage class.
    /// </summary>
    public PictureImage()
    {
      // Data stays null here, so readers must check it before using the bytes.
      Data = null;
      Name = string.Empty;
    }

    /// <summary>
    /// Initializes a new instance of the PictureImage class with a file's data and name.
    /// </summary>
    /// <param name="data">Data of the file.</param>
    /// <param name="name">Name of the file.</param>
    public PictureImage(byte[] data, string name)
    {
      // The array reference is stored as given, so later changes by the caller show through Data.
      Data = data;
      Name = name;
    }

    /// <summary>
    /// Gets or sets the file data.
    /// </summary>
    public byte[] Data
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the file name.
    /// </summary>
    public string Name
    {
      get;
      set;
    }
  }
}
