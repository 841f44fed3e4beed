/*
 * An ArrayList of boxed integers with int-typed Add, Contains, IndexOf, Remove and a read-only int
 * indexer. Save and Load write and read a count followed by each value through an ArchiveX.
 */
using System;
using System.Collections;

using SourceCode.Workflow.Runtime;

class IntArrayList: ArrayList
{
	public IntArrayList()
	{
	}

	public void Add(int _value)
  {
    base.Add(_value);
  }

  new
  public bool Contains(int value)
  {
    return base.Contains(value);
  }

  public int IndexOf(int value)
  {
    return base.IndexOf(value);
  }

  new
  public void Remove(int value)
  {
    base.Remove(value);
  }

  new
  public virtual int this[int value]
  { 
    get 
    {
      // The element is unboxed to int, so an element added through the base ArrayList API with
      // another type throws InvalidCastException here.
      return (int)(this as IList)[value];
    }
  }

  internal void Save(ArchiveX ar)
  {
    ar.AddInt32(this.Count);
    int c = this.Count;
    if (c > 0) {
      int i = 0;
      if (0 < c) {
        do {
          ar.AddInt32(this[i]);
          i++;
        } while (i < this.Count);
      }
    }
  }

  internal void Load(ArchiveX ar)
  {
    // Load appends to whatever the list already holds; it does not clear it first.
    int c = ar.GetInt32();
    if (c > 0) {
      int i = 0;
      if (0 < c) {
        do {
          this.Add(ar.GetInt32());
          i++;
        } while (i < c);
      }
    }
  }
}
