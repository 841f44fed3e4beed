/*
 * Node holding one item and a public link to the following node, for building a singly linked
 * chain.
 */
namespace SourceCode.Collections.Concurrent
{
  internal class SingleLinkNode<T>
  {
    public SingleLinkNode<T> Next;

    public T Item;
  }
}
