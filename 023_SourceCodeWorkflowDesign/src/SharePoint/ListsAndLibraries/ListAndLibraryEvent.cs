/*
 * Defines a server-side workflow event that starts with a new ListAndLibraryEventItem and exposes
 * it through a typed property hiding the base one.
 */
using System;
using SourceCode.Framework.Design;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.ListsAndLibraries
{
  [K2Image(typeof (ListAndLibraryEventIcon))]
  public class ListAndLibraryEvent : Event
  {
    public ListAndLibraryEvent()
    {
      this.Type = EventTypes.Server;
      this.EventItem = new ListAndLibraryEventItem();
    }

    public new ListAndLibraryEventItem EventItem
    {
      // The "as" cast returns null if the base item was set to some other type.
      get { return base.EventItem as ListAndLibraryEventItem; }
      set { base.EventItem = value; }
    }
  }
}
