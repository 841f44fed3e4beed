/*
 * A package file holding raw bytes, exposed publicly so callers can create resource files and
 * replace their content. The public SetContent takes only byte arrays, and Content returns null
 * for any other stored type.
 */
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  public class ResourceFile : File
  {
    #region Constructors

    internal ResourceFile(string name) : base(name) {}

    public ResourceFile(string name, byte[] content) : base(name)
    {
      ValidateArgument(ValidateThat.IsNotNull, "content", content);

      base.SetContent(content);
    }
    
    #endregion

    #region Public Properties
    
    public new string Name
    {
      get { return base.Name; }
    }

    internal byte[] Content
    {
      get { return base.Content as byte[]; }
    }
    
    #endregion

    #region Public Methods

    public void SetContent(byte[] content)
    {
      base.SetContent(content);
    }
    
    #endregion
  }
}
