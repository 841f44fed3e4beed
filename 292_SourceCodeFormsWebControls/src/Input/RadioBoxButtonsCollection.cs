/*
 * A typed list of RadioBoxButton built on CollectionBase and used as RadioBox's Buttons property.
 * Most members go through List, which runs CollectionBase's hooks and throws when asked to remove
 * an absent item. Remove works on InnerList instead, so removing a button that is not present does
 * nothing.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;

namespace SourceCode.Forms.Web.Controls.Input
{
  public class RadioBoxButtonsCollection : CollectionBase
  {
    public RadioBoxButtonsCollection()
    {
    }

    public RadioBoxButton this[int index]
    {
      get
      {
        return (RadioBoxButton)List[index];
      }
      set
      {
        List[index] = value;
      }
    }

    public int IndexOf(RadioBoxButton item)
    {
      return List.IndexOf(item);
    }

    public int Add(RadioBoxButton item)
    {
      return List.Add(item);
    }

    public void Remove(RadioBoxButton item)
    {
      InnerList.Remove(item);
    }

    public void CopyTo(Array array, int index)
    {
      List.CopyTo(array, index);
    }

    public void AddRange(RadioBoxButtonsCollection collection)
    {
      // Count is read on each pass, and a null argument throws NullReferenceException at that
      // read.
      for (int i = 0; i < collection.Count; i = i + 1)
      {
        List.Add(collection[i]);
      }
    }

    public void AddRange(RadioBoxButton[] collection)
    {
      for (int i = 0; i < collection.Length; i = i + 1)
      {
        List.Add(collection[i]);
      }
    }

    public bool Contains(RadioBoxButton item)
    {
      return List.Contains(item);
    }

    public void Insert(int index, RadioBoxButton item)
    {
      List.Insert(index, item);
    }
  }
}
