/*
 * Defines a filter record of eleven string properties, each with an upper-case field name in its
 * attribute, together with a typed list of such records. RPYLBBO derives from
 * ServiceObjectModelStructure and is marked serializable. collectionRPYLBBO derives from
 * ServiceObjectModelCollection, casts entries to RPYLBBO when they are read, and reports that type
 * through GetElementType. Every property stores and returns its value unchanged, with null as the
 * only default.
 */
using System;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
  /// <summary>
  /// Type for Business Object RPYLBBO  / Filter Configuration for Request
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBO")]
  public class RPYLBBO : ServiceObjectModelStructure
  {
    /// <summary>
    /// The constructor sets nothing, so all eleven properties start null and a caller fills in only
    /// the ones it needs.
    /// </summary>
    public RPYLBBO()
    {}

    /// <summary>
    /// Each backing field sits directly above its property and is touched only by that property's
    /// getter and setter.
    /// </summary>
    private string _Allobjtyps ;
    /// <summary>
    /// Allobjtyps
    /// </summary>
    [ServiceObjectModelProperty("ALLOBJTYPS", ServiceObjectModelTypes.Flat)]
    public virtual string Allobjtyps
    {
      get
      {
        return _Allobjtyps;
      }
      set
      {
        _Allobjtyps = value;
      }
    }

    private string _Modelled ;
    /// <summary>
    /// Modelled
    /// </summary>
    [ServiceObjectModelProperty("MODELLED", ServiceObjectModelTypes.Flat)]
    public virtual string Modelled
    {
      get
      {
        return _Modelled;
      }
      set
      {
        _Modelled = value;
      }
    }

    private string _Implemnted ;
    /// <summary>
    /// Implemnted
    /// </summary>
    [ServiceObjectModelProperty("IMPLEMNTED", ServiceObjectModelTypes.Flat)]
    public virtual string Implemnted
    {
      get
      {
        return _Implemnted;
      }
      set
      {
        _Implemnted = value;
      }
    }

    private string _Released ;
    /// <summary>
    /// Released
    /// </summary>
    [ServiceObjectModelProperty("RELEASED", ServiceObjectModelTypes.Flat)]
    public virtual string Released
    {
      get
      {
        return _Released;
      }
      set
      {
        _Released = value;
      }
    }

    private string _Obsolete ;
    /// <summary>
    /// Obsolete
    /// </summary>
    [ServiceObjectModelProperty("OBSOLETE", ServiceObjectModelTypes.Flat)]
    public virtual string Obsolete
    {
      get
      {
        return _Obsolete;
      }
      set
      {
        _Obsolete = value;
      }
    }

    private string _Busobject ;
    /// <summary>
    /// Busobject
    /// </summary>
    [ServiceObjectModelProperty("BUSOBJECT", ServiceObjectModelTypes.Flat)]
    public virtual string Busobject
    {
      get
      {
        return _Busobject;
      }
      set
      {
        _Busobject = value;
      }
    }

    private string _Orgtypes ;
    /// <summary>
    /// Orgtypes
    /// </summary>
    [ServiceObjectModelProperty("ORGTYPES", ServiceObjectModelTypes.Flat)]
    public virtual string Orgtypes
    {
      get
      {
        return _Orgtypes;
      }
      set
      {
        _Orgtypes = value;
      }
    }

    private string _Others ;
    /// <summary>
    /// Others
    /// </summary>
    [ServiceObjectModelProperty("OTHERS", ServiceObjectModelTypes.Flat)]
    public virtual string Others
    {
      get
      {
        return _Others;
      }
      set
      {
        _Others = value;
      }
    }

    private string _Local ;
    /// <summary>
    /// Local
    /// </summary>
    [ServiceObjectModelProperty("LOCAL", ServiceObjectModelTypes.Flat)]
    public virtual string Local
    {
      get
      {
        return _Local;
      }
      set
      {
        _Local = value;
      }
    }

    private string _Global ;
    /// <summary>
    /// Global
    /// </summary>
    [ServiceObjectModelProperty("GLOBAL", ServiceObjectModelTypes.Flat)]
    public virtual string Global
    {
      get
      {
        return _Global;
      }
      set
      {
        _Global = value;
      }
    }

    /// <summary>
    /// The attribute string WITH_INTF differs from the property name WithIntf in case and
    /// underscore; the two are independent, so renaming the property leaves the attribute string as
    /// it is.
    /// </summary>
    private string _WithIntf ;
    /// <summary>
    /// WithIntf
    /// </summary>
    [ServiceObjectModelProperty("WITH_INTF", ServiceObjectModelTypes.Flat)]
    public virtual string WithIntf
    {
      get
      {
        return _WithIntf;
      }
      set
      {
        _WithIntf = value;
      }
    }
  }

  /// <summary>
  /// List of RPYLBBO / Filter Configuration for Request
  /// </summary>
  [Serializable()]
  [ServiceObjectModelObject("RPYLBBO")]
  public class collectionRPYLBBO : ServiceObjectModelCollection
  {
    /// <summary>
    /// The constructor adds nothing; entries are added through members inherited from
    /// ServiceObjectModelCollection.
    /// </summary>
    public collectionRPYLBBO() {}

    /// <param name="index" type="int">
    /// <para> indexer </para>
    /// </param>
    public virtual RPYLBBO this[int index]
    {
      get
      {
        // The cast passes a null entry through as null and throws InvalidCastException for an
        // entry of any other type.
        return (RPYLBBO)InnerList[index];
      }
      set
      {
        // The typed setter accepts only an RPYLBBO or a subclass, so values written here always
        // survive the getter's cast.
        InnerList[index] = value;
      }
    }

    /// <returns>RPYLBBO</returns>
    public override System.Type GetElementType()
    {
      // This must name the same type the indexer casts to.
      return typeof(RPYLBBO);
    }
  }
}
