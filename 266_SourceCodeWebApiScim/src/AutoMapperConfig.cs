using AutoMapper;
using SourceCode.Web.Api.Scim.Models;

namespace SourceCode.Web.Api.Scim
{
  /// <summary>
  /// Methods for configuring <see cref="AutoMapper.Mapper"/>
  /// </summary>
  public static class AutoMapperConfig
  {
    /// <summary>
    /// Calls <see cref="Mapper.Initialize"/> to set some global AutoMapper settings, and registers <see cref="ScimProfile"/>.
    /// </summary>
    /// <remarks>
    /// https://github.com/AutoMapper/AutoMapper/wiki/Configuration
    /// </remarks>
    /// <see cref="ScimProfile"/>
    public static void Register()
    {
      // Mapper.Initialize sets the static global configuration, so this runs once at startup
      // before any Mapper.Map call.
      AutoMapper.Mapper.Initialize(config =>
      {
        config.AllowNullDestinationValues = true;
        // Null source collections stay null in the destination instead of becoming empty
        // collections.
        config.AllowNullCollections = true;
        config.AddProfile<ScimProfile>();
      });
    }
  }
}
