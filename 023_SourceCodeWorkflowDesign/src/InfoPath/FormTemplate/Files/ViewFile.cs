/*
 * Package file that exposes its content publicly as an XmlDocument, or null when the stored
 * content is of another type.
 */
using System.ComponentModel;
using System.Xml;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class ViewFile : File
  {
    #region Constructors

    internal ViewFile(string name) : base(name) {}

    #endregion

    #region Public Properties

    public XmlDocument Content
    {
      get { return base.Content as XmlDocument; }
    }

    #endregion
  }
}
