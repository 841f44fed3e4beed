/*
 * Defines a relationship filter record with three string properties, named by attribute
 * ALLRELSHIP, INHSUB and COMPPART, plus a typed list that casts its entries to RPYLBBR. The values
 * are stored and returned without any checks.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
  /// <summary>
  /// Type for Business Object RPYLBBR  / Filter configuration for relationships
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBR")]
  public class RPYLBBR : ServiceObjectModelStructure
  {
    /// <summary>
    /// All three properties start null until they are set.
    /// </summary>
    public RPYLBBR()
    {}

    private string _Allrelship ;

    /// <summary>
    /// Allrelship
    /// </summary>
    [ServiceObjectModelProperty("ALLRELSHIP", ServiceObjectModelTypes.Flat)]
    public virtual string Allrelship
    {
      get
      {
        return _Allrelship;
      }
      set
      {
        _Allrelship = value;
      }
    }

    private string _Inhsub ;

    /// <summary>
    /// Inhsub
    /// </summary>
    [ServiceObjectModelProperty("INHSUB", ServiceObjectModelTypes.Flat)]
    public virtual string Inhsub
    {
      get
      {
        return _Inhsub;
      }
      set
      {
        _Inhsub = value;
      }
    }

    private string _Comppart ;

    /// <summary>
    /// Comppart
    /// </summary>
    [ServiceObjectModelProperty("COMPPART", ServiceObjectModelTypes.Flat)]
    public virtual string Comppart
    {
      get
      {
        return _Comppart;
      }
      set
      {
        _Comppart = value;
      }
    }
  }

  /// <summary>
  /// List of RPYLBBR / Filter configuration for relationships
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBR")]
  public class collectionRPYLBBR : ServiceObjectModelCollection
  {
    public collectionRPYLBBR() {}

    /// <param name="index" type="int">
    /// <para> indexer </para>
    /// </param>
    public virtual RPYLBBR this[int index]
    {
      get
      {
        // A null entry comes back as null, and an entry of another type throws
        // InvalidCastException here.
        return (RPYLBBR)InnerList[index];
      }
      set
      {
        // The typed setter admits only an RPYLBBR or a subclass.
        InnerList[index] = value;
      }
    }

    /// <returns>RPYLBBR</returns>
    public override System.Type GetElementType()
    {
      // Keep this in step with the indexer's cast type.
      return typeof(RPYLBBR);
    }
  }
}
