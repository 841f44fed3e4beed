using System.Collections.Generic;
using System.Threading;

namespace SourceCode.Collections.Concurrent
{
  /// <summary>
  /// This class mimics some of the methods from the .Net <see cref="Stack{T}"/> class that have been constructed
  /// with the CAS framework to make lock-free memory allocations to the items pushed on and off the stack.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class ConcurrentStack<T> : IProducerConsumerCollection<T>
  {
    /// <summary>
    /// Sentinel whose Next is the top of the stack. Only head.Next is ever swapped.
    /// </summary>
    SingleLinkNode<T> head;
    int _count;
    public ConcurrentStack()
    {
      head = new SingleLinkNode<T>();
    }

    public void Push(T item)
    {
      SingleLinkNode<T> entry = new SingleLinkNode<T>();
      entry.Item = item;
      SingleLinkNode<T> currentEntry;

      // Retries until no other push or pop has changed the top between the read and the swap.
      do
      {
        currentEntry = head.Next;
        entry.Next = currentEntry;
      } while (!UtilityExtensions.CAS(ref head.Next, currentEntry, entry));

      Interlocked.Increment(ref _count);
    }

    /// <summary>
    /// Updated after the swap, so Count can briefly lag the actual contents.
    /// </summary>
    public int Count { get { return _count; } }
    public void Clear()
    {
      while (Count > 0)
        Pop();
    }
    public bool TryPop(out T item)
    {
      SingleLinkNode<T> node;
      do
      {
        node = head.Next;
        if (node == null)
        {
          item = default(T);
          return false;
        }
      } while (!UtilityExtensions.CAS(ref head.Next, node, node.Next));

      // The successful swap unlinked this node, so only this thread returns its item.
      item = node.Item;

      Interlocked.Decrement(ref _count);

      return true;
    }
    /// <summary>
    /// Returns default(T) when empty. Use TryPop to tell that apart from a stored default.
    /// </summary>
    public T Pop()
    {
      T item;
      this.TryPop(out item);
      return item;
    }


    #region IProducerConsumerCollection<T> Members

    bool IProducerConsumerCollection<T>.TryAdd(T item)
    {
      this.Push(item);
      return true;
    }

    bool IProducerConsumerCollection<T>.TryTake(out T item)
    {
      return this.TryPop(out item);
    }

    #endregion
  }
}
