/*
 * Builds one AutoMapper mapper, on first use, that turns the FireAnt, Badger and Armadillo gateway
 * response objects into the output types the cmdlets write. Reading Instance calls GetConfig for
 * the configuration and creates the mapper from it, and both are cached in static fields. Later
 * reads return the same mapper for the whole process. The nested profile registers each
 * response-to-output pair. Most pairs copy properties by matching name, and two members are
 * converted to strings instead.
 */
using AutoMapper;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Powershell.GatewayMicro
{
    using SourceCode.Powershell.GatewayMicro.ArmadilloCommandlets.Config;
    using SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider;
    using SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment;
    using SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription;
    using SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Tenant;
    using SourceCode.Powershell.GatewayMicro.Net.Badger;
    using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

    internal static class EntityDtoMap
    {
        private static MapperConfiguration _configuration;
        private static IMapper _instance;

        internal static IMapper Instance
        {
            get
            {
                // Only the first read finds _instance null, so the configuration and mapper are
                // built once and then shared by every caller.
                if (_instance == null)
                {
                    _configuration = GetConfig();
                    _instance = _configuration.CreateMapper();
                }

                return _instance;
            }
        }

        private class GatewayDtoEntityMappingsProfile : Profile
        {
            public override string ProfileName
            {
                // Fixed profile name under which AutoMapper registers these maps.
                get { return "GatewayDtoEntityMappings"; }
            }

            public GatewayDtoEntityMappingsProfile()
            {
                ConfigureMappings();
            }
            private void ConfigureMappings()
            {
                // The destination name TenantId does not match the source name Id, so it needs an
                // explicit rule, which stores Id's ToString text.
                CreateMap<DetailTenantResponse, NewTenantOutput>()
                    .ForMember(dest => dest.TenantId, opt => opt.MapFrom(src => src.Id.ToString()));

                CreateMap<BasicTenantResponse, GetTenantListOutput>();
                CreateMap<DetailTenantResponse, GetTenantOutput>();
                CreateMap<DetailTenantResponse, SetTenantOutput>();

                CreateMap<DetailSubscriptionResponse, GetSubscriptionOutput>();
                CreateMap<BasicSubscriptionResponse, GetSubscriptionListOutput>();
                CreateMap<DetailSubscriptionResponse, AddSubscriptionOutput>();
                CreateMap<DetailSubscriptionResponse, SetSubscriptionOutput>();

                CreateMap<DetailEnvironmentResponse, AddEnvironmentOutput>();
                CreateMap<DetailEnvironmentResponse, SetEnvironmentOutput>();
                CreateMap<DetailEnvironmentResponse, GetEnvironmentOutput>();
                CreateMap<DetailEnvironmentResponse, GetEnvironmentListOutput>();

                CreateMap<GetProviderScheduleResponse, GetProviderScheduleOutput>();
                // Status is passed through ToString, so the output holds the status as text rather
                // than the source's own type.
                CreateMap<GetSyncProgressResponse, GetSyncAuditDetailsOutput>()
                    .ForMember(dest => dest.Status, opt => opt.MapFrom(src => src.Status.ToString()));
                CreateMap<GetProviderNotificationResponse, GetProviderNotificationOutput>();

                CreateMap<ListProviderConfigurationResponse, GetSubscriptionProvidersOutput>();
                CreateMap<GetAadProviderConfigResponse, GetAadProviderConfigOutput>();
                CreateMap<GetSpoProviderConfigResponse, GetSpoProviderConfigOutput>();

                // Armadillo Mappings
                CreateMap<BasicConfigResponse, AddPearlConfigOutput>();
                CreateMap<BasicConfigResponse, GetPearlConfigOutput>();
                CreateMap<BasicConfigResponse, SetPearlConfigOutput>();
            }
        }

        /// <summary>
        /// Returns the cached configuration if there is one; otherwise it builds one holding the
        /// single mapping profile and caches it in _configuration.
        /// </summary>
        private static MapperConfiguration GetConfig()
        {
            // No point in creating the profile if the configuration already exists
            if (_configuration != null)
                return _configuration;

            _configuration = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new GatewayDtoEntityMappingsProfile());
            });

            return _configuration;
        }


    }
}
