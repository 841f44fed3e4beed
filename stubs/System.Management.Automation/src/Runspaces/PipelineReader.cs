// Stand-in for the reader of a PowerShell pipeline's output or error stream: what the commands wrote,
// read in order.
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public class PipelineReader<T>
    {
        private readonly Queue<T> _items = new Queue<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public bool EndOfPipeline
        {
            get { return _items.Count == 0; }
        }

        public T Read()
        {
            return _items.Count == 0 ? default(T) : _items.Dequeue();
        }
    }
}
