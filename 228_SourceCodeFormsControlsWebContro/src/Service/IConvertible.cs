/*
 * A contract for types that write their data into a target object passed by reference.
 */
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Service
{
  public interface IConvertible<TTarget>
  {
    void ConvertInto(ref TTarget targetObject);
  }

}
