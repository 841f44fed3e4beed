/*
 * Exposes default methods as a read-only list whose items are copied once from the constructor's
 * collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Management
{
  public class SmartObjectDefaultMethodCollection : System.Collections.ReadOnlyCollectionBase
  {
    public SmartObjectDefaultMethodCollection(ICollection defaultMethods)
    {
      this.InnerList.AddRange(defaultMethods);
    }
  }
}
