/*
 * Represents a named file in a form template package. Its content is an XmlDocument, an XmlSchema
 * or raw bytes, and it carries a collection of name/value properties. Load reads content from the
 * owning Solution's folder according to the file extension, and Save writes it back according to
 * the content's runtime type. SetContent announces a change through PropertyChanging before
 * storing it. Without a parent Solution, both Load and Save do nothing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class File : DesignerNameObject
  {
    private FilePropertyCollection _properties;
    private object _content;

    #region Constructors

    internal File(string name) : base(name)
    {
      _properties = new FilePropertyCollection(this);
    }

    #endregion

    #region Internal Properties

    internal virtual string Name
    {
      get { return base.Name; }
    }

    internal FilePropertyCollection Properties
    {
      get { return _properties; }
    }

    internal object Content
    {
      get { return _content; }
    }

    internal Solution Parent
    {
      get { return base.Parent as Solution; }
    }

    #endregion

    #region Internal Methods

    internal void SetContent(object content)
    {
      ValidateArgument(ValidateThat.IsNotNull, "content", content);

      // The event fires before the field changes, so handlers see both the old and the new value.
      // PackageFiles reacts to a Content change by saving the new value to disk.
      PropertyEventArgs e = new PropertyEventArgs("Content", _content, content);
      OnPropertyChanging(e);
      _content = content;
    }

    internal void Load()
    {
      if (Parent == null)
      {
        return;
      }

      // The extension match ignores case. view.XSL loads as XML, schema.xsd loads as a schema, and
      // anything else, such as image.png, loads as bytes.
      if (Path.GetExtension(base.Name).ToLower().CompareTo(".xml") == 0 ||
          Path.GetExtension(base.Name).ToLower().CompareTo(".xsl") == 0)
      {
        _content = Utilities.LoadXmlFile(Path.Combine(Parent.SolutionFiles.FullName, base.Name));
      }
      else if (Path.GetExtension(base.Name).ToLower().CompareTo(".xsd") == 0)
      {
        _content = Utilities.LoadXsdFile(Path.Combine(Parent.SolutionFiles.FullName, base.Name));
      }
      else
      {
        _content = Utilities.GetBytes(Path.Combine(Parent.SolutionFiles.FullName, base.Name));
      }
    }

    internal virtual void Save()
    {
      Save(_content);
    }

    internal virtual void Save(object content)
    {
      if (content == null || Parent == null)
      {
        return;
      }

      // The content is stored even when its type matches none of the cases below; in that case
      // nothing is written.
      _content = content;

      if (_content is XmlDocument)
      {
        Utilities.SaveXmlFile((XmlDocument)_content, Path.Combine(Parent.SolutionFiles.FullName, base.Name), false);
      }
      else if (_content is XmlSchema)
      {
        Utilities.SaveXsdFile((XmlSchema)_content, Path.Combine(Parent.SolutionFiles.FullName, base.Name));
      }
      else if (_content is byte[])
      {
        Utilities.SaveFile((byte[])_content, Path.Combine(Parent.SolutionFiles.FullName, base.Name));
      }
    }

    #endregion

    #region Public Methods

    public override bool HasDependencies()
    {
      return base.HasDependencies();
    }

    public override bool NameExists(string name)
    {
      if (Parent == null)
      {
        return false;
      }

      // Names are checked against every package file of the solution, not only one collection.
      return Parent.GetPackageFiles().Contains(name);
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      if (disposing &&
          _properties != null)
      {
        _properties.Dispose();
      }

      _properties = null;
      _content = null;

      base.Dispose(disposing);
    }

    #endregion
  }
}
