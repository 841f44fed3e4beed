/*
 * Adapts a web forms ControlCollection to the generic ICollection<Control> interface by forwarding
 * each member to the wrapped collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.Framework
{
  internal class ControlCollectionWrapper : ICollection<Control>
  {
    private ControlCollection _controls;
    private IEnumerable<Control> _enumerable;

    public ControlCollectionWrapper(ControlCollection controls)
    {
      _controls = controls;
      // OfType is lazy, so each enumeration walks the collection's current contents rather than a
      // snapshot taken here.
      _enumerable = controls.OfType<Control>();
    }

    public void Add(Control item)
    {
      _controls.Add(item);
    }

    public void Clear()
    {
      _controls.Clear();
    }

    public bool Contains(Control item)
    {
      return _controls.Contains(item);
    }

    public void CopyTo(Control[] array, int arrayIndex)
    {
      _controls.CopyTo(array, arrayIndex);
    }

    public int Count
    {
      get { return _controls.Count; }
    }

    public bool IsReadOnly
    {
      get { return _controls.IsReadOnly; }
    }

    public bool Remove(Control item)
    {
      // ControlCollection.Remove returns nothing, so membership is checked first to report whether
      // the control was present.
      bool contains = Contains(item);

      _controls.Remove(item);

      return contains;
    }

    public IEnumerator<Control> GetEnumerator()
    {
      return _enumerable.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _enumerable.GetEnumerator();
    }
  }
}
