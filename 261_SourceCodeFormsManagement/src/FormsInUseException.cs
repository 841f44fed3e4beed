namespace SourceCode.Forms.Management
{
  using System;

  /// <summary>
  /// One or more forms are in use and cannot be removed; the items that use them are its contexts.
  /// </summary>
  [Serializable]
  public class FormsInUseException : InUseException
  {
    public FormsInUseException()
      : base(SR.GetString(SR.ErrorFormsInUse), null)
    {
    }
  }
}
