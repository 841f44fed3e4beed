namespace SourceCode.Runtime.Services.SmartObjects
{
  /// <summary>
  /// A service object extension that IDataService.ExtendService sends to the service broker.
  /// </summary>
  public interface IExtendObject
  {
  }
}
