/*
 * Two thread-safe dictionaries keyed by string: one holds EventLayout entries (a service object
 * name and its property names), the other holds lists of value lists. Both can be filled
 * concurrently.
 */
using System.Collections.Concurrent;

namespace SourceCode.JsServiceProvider.Host.V1.Models;

public class EventResponseModel
{
    public ConcurrentDictionary<string, EventLayout> EventsLayouts { get; } = new();
    public ConcurrentDictionary<string, List<List<object>>> Events { get; } = new();
}

public class EventLayout
{
    /// <summary>
    /// Leaves ServiceObjectName null and Properties empty.
    /// </summary>
    public EventLayout()
    {
    }

    public EventLayout(string serviceObjectName, IList<string> properties)
    {
        Properties = properties;
        ServiceObjectName = serviceObjectName;
    }

    public IList<string> Properties { get; set; } = [];
    public string ServiceObjectName { get; set; }
}
