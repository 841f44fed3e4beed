/*
 * Kinds of items a deployment handles, from SmartObjects and services down to data rows.
 */
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.SmartObjects
{
  public enum DeploymentItemType
  {
    SmartObject,
    ServiceInstance,
    ServiceObject,
    Service,
    Association,
    SmartObjectDataRow,
    SmartObjectData,
  }
}
