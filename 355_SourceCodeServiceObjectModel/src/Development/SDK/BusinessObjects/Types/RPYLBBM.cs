using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
  /// <summary>
  /// Type for Business Object RPYLBBM  / Query Request
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBM")]
  public class RPYLBBM : ServiceObjectModelStructure
  {
    /// <summary>
    /// Query request structure with a single flag; unlike the two types above, it derives from
    /// ServiceObjectModelStructure and is marked Serializable.
    /// </summary>
    public RPYLBBM()
    {}

    private string _Comphier ;

    /// <summary>
    /// Comphier
    /// </summary>
    [ServiceObjectModelProperty("COMPHIER", ServiceObjectModelTypes.Flat)]
    public virtual string Comphier
    {
      get
      {
        return _Comphier;
      }
      set
      {
        _Comphier = value;
      }
    }
  }

  /// <summary>
  /// List of RPYLBBM / Query Request
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBM")]
  public class collectionRPYLBBM : ServiceObjectModelCollection
  {
    /// <summary>
    /// Typed list of query requests; the indexer cast throws on a foreign element, and an index out
    /// of range throws.
    /// </summary>
    public collectionRPYLBBM() {}

    /// <param name="index" type="int">
    /// <para> indexer </para>
    /// </param>
    public virtual RPYLBBM this[int index]
    {
      get
      {
        return (RPYLBBM)InnerList[index];
      }
      set
      {
        InnerList[index] = value;
      }
    }

    /// <returns>RPYLBBM</returns>
    public override System.Type GetElementType()
    {
      return typeof(RPYLBBM);
    }
  }
}
