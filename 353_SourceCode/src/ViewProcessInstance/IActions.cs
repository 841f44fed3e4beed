using System.Collections;

namespace ViewProcessInstance
{
    /// <summary>
    /// The actions offered on an event of the status map.
    /// </summary>
    public interface IActions : IEnumerable
    {
        int Count { get; }
    }
}
