/*
 * A lock-free FIFO queue built on a singly linked list with a sentinel node. Enqueue links nodes
 * after the tail by compare-and-swap, and TryDequeue swings the head forward. Both help advance a
 * tail that has fallen behind. The count changes only after a successful link or unlink, so it may
 * briefly trail the list.
 */
using System.Collections.Generic;
using System.Threading;

namespace SourceCode.Collections.Concurrent
{
  /// <summary>
  /// Implements the basic queue functions from the <see cref="System.Collections.Queue"/> class constructed in a lock-free way using Compare-And-Swap methods.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class ConcurrentQueue<T> : IProducerConsumerCollection<T>
  {
    /// <summary>
    /// Always points to a sentinel whose Item is not part of the queue; the first queued value is
    /// _head.Next.Item.
    /// </summary>
    private SingleLinkNode<T> _head;
    private SingleLinkNode<T> _tail;
    private int _count = 0;

    public int Count { get { return _count; } }

    public void Clear()
    {
      while (Count > 0)
        this.Dequeue();
    }

    public ConcurrentQueue()
    {
      _head = new SingleLinkNode<T>();
      _tail = _head;
    }
    public bool Enqueue(T value)
    {
      SingleLinkNode<T> tail = null;
      SingleLinkNode<T> next = null;
      SingleLinkNode<T> newNode = new SingleLinkNode<T>();  //move out from loop to improve performance during contention
      newNode.Item = value;
      // Captured so the return value can report whether the new node was linked directly after the
      // node that was the head when the call started.
      var initialHead = _head;
      bool flag = false;
      while (!flag)
      {
        tail = _tail;
        next = tail.Next;
        
        if (_tail == tail) //ensure tail is synchronized
        {
          if (next == null) //known: true if we are still referencing the current tail
          {
            flag = UtilityExtensions.CAS(ref _tail.Next, null, newNode);
          }
          else
          {
            // The tail lags behind a node that is already linked, so move it forward before
            // retrying the link.
            UtilityExtensions.CAS(ref _tail, tail, next);
          }
        }
      }
      
      Interlocked.Increment(ref _count);

      UtilityExtensions.CAS(ref _tail, tail, newNode);

      return tail == initialHead;
    }
    public bool TryDequeue(out T value)
    {
      value = default(T);

      SingleLinkNode<T> head = null, tail = null, next = null;
      bool flag = false;
      while (!flag)
      {
        head = _head;
        tail = _tail;
        next = head.Next;
        
        if (head == _head)
        {
          if (head == tail)
          {
            if (next == null)
            {
              return false;
            }
            // Head equals tail but a node follows, so the tail lags; push it forward and retry
            // rather than moving the head past the tail.
            UtilityExtensions.CAS(ref _tail, tail, next);
          }
          else
          {
            // Read before the swap, because once the head moves this node becomes the new
            // sentinel.
            value = next.Item;
            flag = UtilityExtensions.CAS(ref _head, head, next);
          }
        }
      }
      Interlocked.Decrement(ref _count);
      return true;
    }
    public T Dequeue()
    {
      T value;
      this.TryDequeue(out value);
      return value;
    }


    #region IProducerConsumerCollection<T> Members

    bool IProducerConsumerCollection<T>.TryAdd(T item)
    {
      this.Enqueue(item);
      return true;
    }
    bool IProducerConsumerCollection<T>.TryTake(out T item)
    {
      return this.TryDequeue(out item);
    }
    #endregion
  }
}
