using System;
using System.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Common.Interfaces;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
  /// <summary>
  /// Base class for service objects.
  /// </summary>
  internal abstract class BaseServiceObject : IExecute<ExchangeServiceSettings>, IDescribeSchema<ExchangeServiceSettings>
  {
    /// <summary>
    /// Shared by all instances through the static field, so anything locking on it serializes
    /// across every service object.
    /// </summary>
    internal static readonly object _lock = new object();
    protected internal readonly Mapper _mapper;
    protected internal readonly MGMapper _mgmapper;
    protected internal readonly IEnumDescriptionHelper _enumDescriptionHelper;
    protected internal ServicePackage ServicePackage { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseServiceObject"/> class.
    /// </summary>
    /// <param name="serviceSettings">The service settings.</param>
    public BaseServiceObject(ExchangeServiceSettings serviceSettings)
      : this(null, null, null, serviceSettings)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseServiceObject"/> class.
    /// </summary>
    /// <param name="enumDescriptionHelper">The enum description helper.</param>
    /// <param name="mapper">The mapper.</param>
    /// <param name="mgmapper">The mgmapper.</param>
    /// <param name="serviceSettings">The service settings.</param>
    public BaseServiceObject(IEnumDescriptionHelper enumDescriptionHelper, Mapper mapper, MGMapper mgmapper, ExchangeServiceSettings serviceSettings)
    {
      Requires.NotNull(serviceSettings, nameof(serviceSettings));

      this.ServiceSettings = serviceSettings;

      // The enum description mapping differs by backend, so enum values are described with the
      // table matching the configured client.
      if (serviceSettings.IsMSGraph)
      {
        this._enumDescriptionHelper = enumDescriptionHelper ?? new EnumDescriptionHelper(EnumDescriptions.ResourceManager, Constants.MSG_EnumDescriptionMappings);
      }
      else
      {
        this._enumDescriptionHelper = enumDescriptionHelper ?? new EnumDescriptionHelper(EnumDescriptions.ResourceManager, Constants.EnumDescriptionMappings);
      }

      // The mappers reuse the chosen helper, so an injected helper also drives the default
      // mappers.
      this._mapper = mapper ?? new Mapper(this._enumDescriptionHelper);
      this._mgmapper = mgmapper ?? new MGMapper(this._enumDescriptionHelper);
    }

    /// <summary>
    /// Gets or sets the service settings.
    /// </summary>
    /// <value>
    /// The service settings.
    /// </value>
    public ExchangeServiceSettings ServiceSettings { get; set; }

    /// <summary>
    /// Executes the provided service object.
    /// </summary>
    /// <param name="serviceObject">The service object.</param>
    /// <returns>Result table.</returns>
    public virtual DataTable Execute(ServiceObject serviceObject)
    {
      Requires.NotNull(serviceObject, nameof(serviceObject));
      // The service package sits three parents above the service object; any missing level yields
      // null and the check below throws.
      var parent = serviceObject?.Parent?.Parent?.Parent?.ServicePackage;

      this.ServicePackage = parent;

      if (this.ServicePackage == null)
      {
        throw new InvalidOperationException(ExceptionMessage.ServicePackageIsRequired);
      }

      // Result columns are set up from the object's properties before the table is built, so
      // derived classes only add rows.
      serviceObject.Properties.InitResultTable();

      return serviceObject.Properties.ToTable();
    }

    /// <summary>
    /// Describes schema and adds it to service instance.
    /// </summary>
    /// <param name="serviceInstance">The service instance.</param>
    public abstract void DescribeSchema(ServiceInstance serviceInstance);
  }
}
