/*
 * Builds the formal namespace for an event item by following its Parent reference. The ref
 * attribute is parsed as a Guid, and the object it matches in the owning document gives the event
 * name while that object's grandparent gives the activity name. A property that is missing, an
 * empty or malformed reference, no document or an unmatched Guid each fall back to the base
 * namespace.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Configuration;
using SourceCode.Runtime.Services.Workflow;

namespace SourceCode.Runtime.Services.Workflow.Extenders
{
  public class EventExtenderBase : WorkflowExtenderBase
  {

    #region OnCreateNamespace

    protected sealed override FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
    {
      var eventItemParent = obj.Property("Parent");
      if (eventItemParent != null)
      {
        var eventItemParentRef = eventItemParent.Attribute("ref");
        // A reference is tried only when it holds a non-empty string; a value of any other type
        // goes straight to the base namespace.
        if (eventItemParentRef != null && eventItemParentRef.Value is string && !String.IsNullOrEmpty((string)eventItemParentRef.Value))
        {
          Guid guid;
          try
          {
            // Surrounding whitespace is trimmed before parsing, and a string that is not a valid
            // Guid is caught here so it yields the base namespace instead of throwing.
            guid = new Guid(((string)eventItemParentRef.Value).Trim());
          }
          catch
          {
            return base.OnCreateNamespace(formalNamespace, obj, getOptions);
          }
          if (obj.Document != null)
          {
            var activity = obj.Document.DescendantObjects(guid).FirstOrDefault();
            if (activity != null)
            {
              var eventName = (string)activity.PropertyValue("Name");
              var activityName = (string)activity.Parent.Parent.PropertyValue("Name");

              // The incoming namespace is wrapped first by the Activity atom, then by the Event
              // atom, with the unnamed EventItem atom innermost.
              return new FormalNamespace(
                new FormalNamespace(
                  new FormalNamespace(
                      formalNamespace,
                  new FormalNamespaceAtom("Activity", activityName)),
                    new FormalNamespaceAtom("Event", eventName)),
                  new FormalNamespaceAtom("EventItem"));
            }
          }
        }
      }
      return base.OnCreateNamespace(formalNamespace, obj, getOptions);
    }

    #endregion

    #region CreateBaseType

    protected override TypeRef CreateBaseType()
    {
      return new TypeRef("EventItem", "urn:SourceCode/Workflow", base.CreateBaseType());
    }
    #endregion
  }
}
