/*
 * A package file whose content is an XML document. The second constructor validates and stores the
 * document at once, and Content returns null when the stored content is not an XmlDocument.
 */
using System.Xml;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  internal class InputSourceFile : File
  {
    #region Constructors

    internal InputSourceFile(string name) : base(name) {}

    internal InputSourceFile(string name, XmlDocument content) : base(name)
    {
      ValidateArgument(ValidateThat.IsNotNull, "content", content);

      SetContent(content);
    }
    
    #endregion

    #region Internal Properties

    internal XmlDocument Content
    {
      get { return base.Content as XmlDocument; }
    }

    #endregion
  }
}
