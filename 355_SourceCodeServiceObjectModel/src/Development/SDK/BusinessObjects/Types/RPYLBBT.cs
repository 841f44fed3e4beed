/*
 * Models one node of a hierarchy as a flat record and lets callers pull out the direct children of
 * a node from a list of such nodes. Each RPYLBBT carries a uint Id and the uint values Level,
 * Parent, Child and Next, alongside string descriptions and markers, and all of them are set and
 * read without checks. collectionRPYLBBT offers typed indexing and GetChildrenByID, which scans
 * the whole list and keeps the entries whose Parent equals a given number. Child and Next are not
 * read by any code here, and reaching deeper levels takes one call per node.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
  /// <summary>
  /// Type for Business Object RPYLBBT  / BAPI Object Type Hierarchy
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBT")]
  public class RPYLBBT : ServiceObjectModelStructure
  {
    /// <summary>
    /// Every uint property starts at 0 and every string at null, so an unpopulated node has Parent
    /// 0 and is returned by GetChildrenByID(0).
    /// </summary>
    public RPYLBBT()
    {}

    /// <summary>
    /// GetChildrenByID compares Parent values with a number the caller supplies. Passing a node's
    /// Id returns the nodes that name it as Parent, and if two nodes share an Id, their children
    /// come back mixed in one result.
    /// </summary>
    private uint _Id ;
    /// <summary>
    /// Id
    /// </summary>
    [ServiceObjectModelProperty("ID", ServiceObjectModelTypes.Flat)]
    public virtual uint Id
    {
      get
      {
        return _Id;
      }
      set
      {
        _Id = value;
      }
    }

    private string _Type ;
    /// <summary>
    /// Type
    /// </summary>
    [ServiceObjectModelProperty("TYPE", ServiceObjectModelTypes.Flat)]
    public virtual string Type
    {
      get
      {
        return _Type;
      }
      set
      {
        _Type = value;
      }
    }

    private string _Name ;
    /// <summary>
    /// Name
    /// </summary>
    [ServiceObjectModelProperty("NAME", ServiceObjectModelTypes.Flat)]
    public virtual string Name
    {
      get
      {
        return _Name;
      }
      set
      {
        _Name = value;
      }
    }

    /// <summary>
    /// Level is stored as given and is never checked against Parent; nothing here derives one value
    /// from the other.
    /// </summary>
    private uint _Level ;
    /// <summary>
    /// Level
    /// </summary>
    [ServiceObjectModelProperty("LEVEL", ServiceObjectModelTypes.Flat)]
    public virtual uint Level
    {
      get
      {
        return _Level;
      }
      set
      {
        _Level = value;
      }
    }

    private uint _Parent ;
    /// <summary>
    /// Parent
    /// </summary>
    [ServiceObjectModelProperty("PARENT", ServiceObjectModelTypes.Flat)]
    public virtual uint Parent
    {
      get
      {
        return _Parent;
      }
      set
      {
        _Parent = value;
      }
    }

    /// <summary>
    /// Child and Next are plain stored numbers; GetChildrenByID does not follow them and relies on
    /// Parent alone.
    /// </summary>
    private uint _Child ;
    /// <summary>
    /// Child
    /// </summary>
    [ServiceObjectModelProperty("CHILD", ServiceObjectModelTypes.Flat)]
    public virtual uint Child
    {
      get
      {
        return _Child;
      }
      set
      {
        _Child = value;
      }
    }

    private uint _Next ;
    /// <summary>
    /// Next
    /// </summary>
    [ServiceObjectModelProperty("NEXT", ServiceObjectModelTypes.Flat)]
    public virtual uint Next
    {
      get
      {
        return _Next;
      }
      set
      {
        _Next = value;
      }
    }

    private string _Expandable ;
    /// <summary>
    /// Expandable
    /// </summary>
    [ServiceObjectModelProperty("EXPANDABLE", ServiceObjectModelTypes.Flat)]
    public virtual string Expandable
    {
      get
      {
        return _Expandable;
      }
      set
      {
        _Expandable = value;
      }
    }

    private string _IntId ;
    /// <summary>
    /// IntId
    /// </summary>
    [ServiceObjectModelProperty("INT_ID", ServiceObjectModelTypes.Flat)]
    public virtual string IntId
    {
      get
      {
        return _IntId;
      }
      set
      {
        _IntId = value;
      }
    }

    private string _ExtName ;
    /// <summary>
    /// ExtName
    /// </summary>
    [ServiceObjectModelProperty("EXT_NAME", ServiceObjectModelTypes.Flat)]
    public virtual string ExtName
    {
      get
      {
        return _ExtName;
      }
      set
      {
        _ExtName = value;
      }
    }

    private string _ShortText ;
    /// <summary>
    /// ShortText
    /// </summary>
    [ServiceObjectModelProperty("SHORT_TEXT", ServiceObjectModelTypes.Flat)]
    public virtual string ShortText
    {
      get
      {
        return _ShortText;
      }
      set
      {
        _ShortText = value;
      }
    }

    private string _IsModelld ;
    /// <summary>
    /// IsModelld
    /// </summary>
    [ServiceObjectModelProperty("IS_MODELLD", ServiceObjectModelTypes.Flat)]
    public virtual string IsModelld
    {
      get
      {
        return _IsModelld;
      }
      set
      {
        _IsModelld = value;
      }
    }

    private string _IsImplem ;
    /// <summary>
    /// IsImplem
    /// </summary>
    [ServiceObjectModelProperty("IS_IMPLEM", ServiceObjectModelTypes.Flat)]
    public virtual string IsImplem
    {
      get
      {
        return _IsImplem;
      }
      set
      {
        _IsImplem = value;
      }
    }

    private string _IsReleasd ;
    /// <summary>
    /// IsReleasd
    /// </summary>
    [ServiceObjectModelProperty("IS_RELEASD", ServiceObjectModelTypes.Flat)]
    public virtual string IsReleasd
    {
      get
      {
        return _IsReleasd;
      }
      set
      {
        _IsReleasd = value;
      }
    }

    private string _IsObsolet ;
    /// <summary>
    /// IsObsolet
    /// </summary>
    [ServiceObjectModelProperty("IS_OBSOLET", ServiceObjectModelTypes.Flat)]
    public virtual string IsObsolet
    {
      get
      {
        return _IsObsolet;
      }
      set
      {
        _IsObsolet = value;
      }
    }

    private string _IsBusobj ;
    /// <summary>
    /// IsBusobj
    /// </summary>
    [ServiceObjectModelProperty("IS_BUSOBJ", ServiceObjectModelTypes.Flat)]
    public virtual string IsBusobj
    {
      get
      {
        return _IsBusobj;
      }
      set
      {
        _IsBusobj = value;
      }
    }

    private string _IsGen ;
    /// <summary>
    /// IsGen
    /// </summary>
    [ServiceObjectModelProperty("IS_GEN", ServiceObjectModelTypes.Flat)]
    public virtual string IsGen
    {
      get
      {
        return _IsGen;
      }
      set
      {
        _IsGen = value;
      }
    }
  }

  /// <summary>
  /// List of RPYLBBT / BAPI Object Type Hierarchy
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBT")]
  public class collectionRPYLBBT : ServiceObjectModelCollection
  {
    /// <summary>
    /// The constructor adds nothing; GetChildrenByID uses it to start an empty result that it then
    /// fills through Add.
    /// </summary>
    public collectionRPYLBBT() {}

    /// <param name="index" type="int">
    /// <para> indexer </para>
    /// </param>
    public virtual RPYLBBT this[int index]
    {
      get
      {
        // A null entry comes back as null, and an entry of another type throws
        // InvalidCastException.
        return (RPYLBBT)InnerList[index];
      }
      set
      {
        InnerList[index] = value;
      }
    }

    /// <returns>collectionRPYLBBT</returns>
    public collectionRPYLBBT GetChildrenByID(uint ID)
    {
      // A new collection is built on every call, so the result is empty rather than null when
      // nothing matches, and this collection is not modified.
      collectionRPYLBBT list = new collectionRPYLBBT();
      // The foreach casts each entry to RPYLBBT, so an entry of another type throws
      // InvalidCastException here, and a null entry throws NullReferenceException when its Parent
      // is read.
      foreach(RPYLBBT obj in this)
      {
        // Example: given entries Id 1/Parent 0, Id 2/Parent 1, Id 3/Parent 2 and Id 4/Parent 1,
        // GetChildrenByID(1) returns entries 2 and 4. Entry 3 is a grandchild and is left out.
        if (obj.Parent == ID)
          list.Add(obj);
      }

      // The matches keep the order they had in this list.
      return list;
    }
    public override System.Type GetElementType()
    {
      // Keep this in step with the indexer's cast type.
      return typeof(RPYLBBT);
    }
  }
}
