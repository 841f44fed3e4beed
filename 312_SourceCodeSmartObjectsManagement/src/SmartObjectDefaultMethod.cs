/*
 * Pairs a default method's name with its SmartObjectDefaultsMethodType.
 */
using System;

namespace SourceCode.SmartObjects.Management
{
  public class SmartObjectDefaultMethod
  {
    public string Name { get; set; }
    public SmartObjectDefaultsMethodType Type { get; set; }
  }
}
