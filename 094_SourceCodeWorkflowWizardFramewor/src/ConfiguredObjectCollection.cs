using System;
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.WizardFramework
{
  /// <summary>
  /// This class defines a collection of IK2Object intefaces
  /// </summary>
  public sealed class ConfiguredObjectCollection : CollectionBase<Wizard, IWizardConfigurable>
  {
     /// <summary>
     /// Initializes a new instance of the F:ConfiguredObjectCollection class.
     /// </summary>
     /// <param name="wizard">The parent commoncomponents:wizard.</param>
     public ConfiguredObjectCollection(Wizard wizard)
        : base(wizard)
     {
     }
    
     /// <summary>
     /// Adds an item to the collection.
     /// </summary>
     /// <param name="item">The commoncomponents:configurable object to add.</param>
     /// <returns>The position into which the new element was inserted.</returns>
     public int Add(IWizardConfigurable item)
     {
        return base.Add(item);
     }

     /// <summary>
     /// Gets the positional index of a spedified item in the collection.
     /// </summary>
     /// <param name="name">The name of the item to find.</param>
     /// <returns>The zero-based index of the item if found, or -1 otherwise.</returns>
     protected override int GetItemIndexByName(string name)
     {
        for (int i = 0; i < this.InnerList.Count; i++)
        {
           // Names match ignoring case, and the first match wins, so duplicate names always
           // resolve to the lowest index. Each item is cast to IK2Object and then ISupportName; an
           // item lacking either interface throws InvalidCastException.
           if (String.Compare(((ISupportName)(IK2Object)this.InnerList[i]).Name, 
              name, true) == 0)
              return i;
        }
        // Also the result for an empty collection.
        return -1;
     }

     /// <summary>
     /// Exports all items to a typed array.
     /// </summary>
     /// <returns>An array containing all items in this collection as IK2Objects.</returns>
     public IK2Object[] ToArray() 
     {
        // Every stored item must be an IK2Object for this typed copy to succeed.
        return (IK2Object[])this.InnerList.ToArray(typeof(IK2Object));
     }
  }
}
