using System.Collections;

namespace ViewProcessInstance
{
    /// <summary>
    /// The events of an activity on the status map.
    /// </summary>
    public interface IEvents : IEnumerable
    {
        int Count { get; }
    }
}
