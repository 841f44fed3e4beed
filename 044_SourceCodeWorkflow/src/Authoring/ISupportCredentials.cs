using System;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  ///   Extensibility console object support Credentials
  /// </summary>
  public interface ISupportCredentials : IExtender, IRequireReferences
  {
    /// <summary>
    ///   Gets or sets the credential id
    /// </summary>
    Guid CredentialGuid
    {
      // IRequireReferences is already inherited through IExtender, so listing it again changes
      // nothing.
      get; set;
    }
  }
}
