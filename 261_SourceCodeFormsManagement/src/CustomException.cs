/*
 * Carries a reason as the message; two constructors also put extra strings in the base
 * Exception.Data dictionary under the keys Type, Source and Description, so handlers can read them
 * without parsing the message.
 */
using System;

namespace SourceCode.Forms.Management
{
  [Serializable()]
  public class CustomException : FormsManagementException
  {
    private Exception _innerexception;
    public CustomException(string reason, Exception inner)
      : base(reason, inner)
    {
      _innerexception = inner;
    }

    public CustomException(string reason)
      : base(reason)
    { }

    public CustomException(string reason, string error, string description)
      : base(reason)
    {
      Data.Add("Type", error);
      Data.Add("Source", description);
    }

    public CustomException(string reason, string error, string description, string detail)
      : base(reason)
    {
      Data.Add("Type", error);
      Data.Add("Source", description);
      Data.Add("Description", detail);
    }
  }
}
