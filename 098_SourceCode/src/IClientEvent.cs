/*
 * Declares one method for implementers that receive XML process and input data, an activity node,
 * and the authoring objects to fill.
 */
using SourceCode.Workflow.Authoring;
using System.Xml;
using SourceCode.WebDesigner.DynamicEvents;

public interface IClientEvent
{
  /// <summary>
  /// Because this is passed by ref, an implementation may replace the caller's instance.
  /// </summary>
  void CreateDynamicClientEvent(
    XmlDocument xmlProcess,
   XmlDocument xmlInputData,
   XmlNode activity,
   Activity newActivity,
   Process newProcess,
   string UserName,
   ref DynamicEvents _dynamicEvents,
   K2Field SmartObjectServer,
   string _smartObjectServer,
  string _ContextType,
  string _CurrentEnvironment);
}
