/*
 * A growable integer list backed by an array that starts at 128 slots and doubles when full. Add
 * and Remove set m_Modified. Clear resets both flags, and Load sets m_Serialized and clears
 * m_Modified. Save and Load use the same layout: a count followed by that many values.
 */
using System;

using SourceCode.Workflow.Runtime;

class IntList
{
  internal bool m_Serialized;
  internal bool m_Modified;

  int m_Count, m_Size;
  int[] m_Items;

  public IntList()
  {
    Clear();
  }

  public void Add(int v)
  {
    int w = m_Size;
    if (w == m_Count) {
      // Capacity doubles only when the array is exactly full; for example, the 129th Add grows the
      // array from 128 to 256 slots.
      w <<= 1;
      m_Size = w;
      Array.Resize(ref m_Items, w);
    }
    m_Items[m_Count++] = v;
    m_Modified = true;
  }

  public void Clear()
  {
    m_Size = 128;
    m_Items = new int[128];
    m_Count = 0;
    m_Serialized = false;
    m_Modified = false;
  }

  public int Count
  { get { return m_Count; } }

  public int this[int i]
  { 
    get 
    {
      if (i >= 0  &&  i < m_Count) {
        return m_Items[i];
      }
      else {
        throw new ArgumentOutOfRangeException("i");
      }
    }
  }

  /// <summary>
  /// Linear search that returns the index of the first matching value, or -1 when the value is
  /// absent or the list is empty.
  /// </summary>
  public int Find(int v)
  {
    int c = m_Count;
    if (c > 0) {
      int i = 0, n = c;
      while (i < n) {
        if (m_Items[i] == v) {
          return i;
        }
        i++;
      }
    }
    return -1;
  }

  /// <summary>
  /// Remove takes an index, not a value, and shifts later items down one slot; for example,
  /// removing index 0 from [5,7,9] leaves [7,9]. An index outside 0..Count-1 throws.
  /// </summary>
  public void Remove(int i)
  {
    if (i >= 0) {
      int c = m_Count;
      if (i < c) {
        int n = --m_Count;
        int j = i;
        if (i < n) {
          do {
            int[] f = m_Items;
            int k = j+1;
            f[j] = f[k];
            j = k;
          } while (j < m_Count);
        }
        m_Modified = true;
        return;
      }
    }
    throw new ArgumentOutOfRangeException("i");
  }

  internal void Save(ArchiveX ar)
  {
    ar.AddInt32(m_Count);
    int c = m_Count;
    if (c > 0) {
      int i = 0;
      if (0 < c) {
        do {
          ar.AddInt32(m_Items[i]);
          i++;
        } while (i < m_Count);
      }
    }
  }

  internal void Load(ArchiveX ar)
  {
    int n = ar.GetInt32();
    m_Count = n;
    if (n > 0) {
      int l = m_Size;
      // Capacity doubles until it is strictly greater than the count; for example, 128 values in a
      // 128-slot list give 256, and 300 values give 512.
      if (n >= l) {
        int h = l;
        do {
          h <<= 1;
        } while (n >= h);
        m_Size = h;
      }
      l = m_Size;
      // The array is resized only when the capacity is above 128. Existing items are overwritten,
      // not appended, because m_Count was already set to the loaded count.
      if (l > 128) {
        Array.Resize(ref m_Items, l);
      }
      int i = 0;
      if (0 < m_Count) {
        do {
          m_Items[i] = ar.GetInt32();
          i++;
        } while (i < m_Count);
      }
    }
    m_Serialized = true;
    m_Modified = false;
  }
}
