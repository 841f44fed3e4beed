/*
 * Stores the features, service types, services and variables of one environment through an Entity
 * Framework context. Every read goes through the filtered query properties, so lookups by name or
 * id only see rows with this repository's environment id. Services carry no environment themselves
 * and are filtered through their service type. A variable row is either for one node or for all
 * nodes (NodeName null); reads prefer the node's own row, and writes only touch the all-nodes row.
 * Each write saves at once.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;

using SourceCode.Configuration.Interfaces;
using SourceCode.Configuration.Interfaces.Dto;
using SourceCode.Configuration.Interfaces.Exceptions;
using SourceCode.Configuration.Repository.Models;

namespace SourceCode.Configuration.Repository
{
    /// <summary>
    /// The configuration of one environment, over its own context; disposing the repository disposes
    /// the context. Variables asked to be encrypted are stored protected and read back in plain text.
    /// </summary>
    public sealed class ConfigurationRepository : IConfigurationRepository
    {
        /// <summary>
        /// Filters every query and is stamped on every new feature, service type and variable.
        /// </summary>
        private readonly Guid _environmentId;
        private readonly ConfigurationContext _context;
        private readonly IDataProtector _protector;

        public ConfigurationRepository(Guid environmentId, ConfigurationContext context, IDataProtector protector)
        {
            _environmentId = environmentId;
            // The context is owned here: Dispose disposes it, so it must not be shared with
            // another owner.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _protector = protector ?? throw new ArgumentNullException(nameof(protector));
        }

        /// <summary>
        /// Queries are built from these properties rather than from the raw sets, so a name or id
        /// can never reach another environment's rows.
        /// </summary>
        private IQueryable<Feature> Features => _context.Features.Where(f => f.EnvironmentId == _environmentId);

        private IQueryable<ServiceType> ServiceTypes => _context.ServiceTypes.Where(t => t.EnvironmentId == _environmentId);

        /// <summary>
        /// Include loads each service's type, which PollAsync needs for TimeoutInMinutes and ToDto
        /// needs to nest the type.
        /// </summary>
        private IQueryable<Service> Services => _context.Services.Include(s => s.ServiceType).Where(s => s.ServiceType.EnvironmentId == _environmentId);

        private IQueryable<Variable> Variables => _context.Variables.Where(v => v.EnvironmentId == _environmentId);

        /// <summary>
        /// Marks as stopped every running service whose last announcement is older than the timeout of
        /// its type.
        /// </summary>
        public async Task PollAsync(CancellationToken cancellationToken)
        {
            var now = DateTime.UtcNow;
            // Running services are loaded first and the timeout is checked in memory. Example:
            // LastUpdate 10:00 and a timeout of 5 give 10:05; at 10:06 the service is stopped, but
            // at exactly 10:05 it is not, because the comparison is strict.
            var running = await Services.Where(s => s.IsRunning).ToListAsync(cancellationToken).ConfigureAwait(false);
            // now is taken once, so every service is judged against the same instant.
            foreach (var service in running.Where(s => s.LastUpdate.AddMinutes(s.ServiceType.TimeoutInMinutes) < now))
            {
                service.IsRunning = false;
            }

            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<FeatureResponseDto> GetFeatureAsync(string featureName, CancellationToken cancellationToken)
        {
            // A missing feature yields null, not an exception.
            var feature = await Features.FirstOrDefaultAsync(f => f.Name == featureName, cancellationToken).ConfigureAwait(false);
            return feature == null ? null : ToDto(feature);
        }

        public async Task<IEnumerable<FeatureResponseDto>> GetFeaturesAsync(CancellationToken cancellationToken)
        {
            var features = await Features.OrderBy(f => f.Name).ToListAsync(cancellationToken).ConfigureAwait(false);
            return features.Select(ToDto).ToList();
        }

        public async Task SetFeatureStatusAsync(string featureName, bool enabled, CancellationToken cancellationToken)
        {
            // FirstAsync throws InvalidOperationException when this environment has no feature of
            // that name.
            var feature = await Features.FirstAsync(f => f.Name == featureName, cancellationToken).ConfigureAwait(false);
            feature.IsActive = enabled;
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task RegisterFeatureAsync(FeatureRegisterRequestDto featureToRegisterDto, CancellationToken cancellationToken)
        {
            // The feature is added through the unfiltered set, so the environment id has to be set
            // explicitly here.
            _context.Features.Add(new Feature
            {
                EnvironmentId = _environmentId,
                Name = featureToRegisterDto.Name,
                DisplayName = featureToRegisterDto.DisplayName,
                Description = featureToRegisterDto.Description,
                IsActive = featureToRegisterDto.IsActive
            });
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task UnregisterFeature(string featureName, CancellationToken cancellationToken)
        {
            // Every feature of that name is removed; finding none is not an error and only saves
            // nothing.
            _context.Features.RemoveRange(await Features.Where(f => f.Name == featureName).ToListAsync(cancellationToken).ConfigureAwait(false));
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServiceResponseDto> RegisterServiceAsync(Guid serviceTypeId, ServiceRequestDto newService, CancellationToken cancellationToken)
        {
            // FirstAsync throws when the type is not in this environment, so a service can't be
            // registered under another environment's type.
            var service = new Service
            {
                ServiceType = await ServiceTypes.FirstAsync(t => t.Id == serviceTypeId, cancellationToken).ConfigureAwait(false),
                Name = newService.Name,
                Port = newService.Port,
                LastUpdate = DateTime.UtcNow
            };
            _context.Services.Add(service);
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            // The dto is built after saving, so it carries any key the store generates.
            return ToDto(service);
        }

        public async Task AnnounceServiceAsync(Guid serviceTypeId, int serviceId, bool running, CancellationToken cancellationToken)
        {
            // An announcement refreshes LastUpdate even when running is false; regular
            // announcements are what keep PollAsync from marking a service stopped.
            var service = await Services.FirstAsync(s => s.ServiceTypeId == serviceTypeId && s.Id == serviceId, cancellationToken).ConfigureAwait(false);
            service.IsRunning = running;
            service.LastUpdate = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServiceResponseDto> GetServiceAsync(Guid serviceTypeId, int serviceId, CancellationToken cancellationToken)
        {
            var service = await Services.FirstOrDefaultAsync(s => s.ServiceTypeId == serviceTypeId && s.Id == serviceId, cancellationToken).ConfigureAwait(false);
            return service == null ? null : ToDto(service);
        }

        public async Task<IEnumerable<ServiceResponseDto>> GetServicesAsync(Guid serviceTypeId, CancellationToken cancellationToken)
        {
            var services = await Services.Where(s => s.ServiceTypeId == serviceTypeId).OrderBy(s => s.Id).ToListAsync(cancellationToken).ConfigureAwait(false);
            return services.Select(ToDto).ToList();
        }

        public async Task AddServiceTypeAsync(ServiceTypeDto serviceType, CancellationToken cancellationToken)
        {
            // A stub holding only the id and environment is added unsaved. UpdateServiceTypeAsync
            // then finds it in Local, fills in the remaining fields and saves once.
            _context.ServiceTypes.Add(new ServiceType { Id = serviceType.ID, EnvironmentId = _environmentId });
            await UpdateServiceTypeAsync(serviceType, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ServiceTypeDto> GetServiceTypeAsync(Guid serviceTypeId, CancellationToken cancellationToken)
        {
            var serviceType = await ServiceTypes.FirstOrDefaultAsync(t => t.Id == serviceTypeId, cancellationToken).ConfigureAwait(false);
            return serviceType == null ? null : ToDto(serviceType);
        }

        public async Task<IEnumerable<ServiceTypeDto>> GetServiceTypesAsync(CancellationToken cancellationToken)
        {
            var serviceTypes = await ServiceTypes.OrderBy(t => t.DisplayName).ToListAsync(cancellationToken).ConfigureAwait(false);
            return serviceTypes.Select(ToDto).ToList();
        }

        public async Task RemoveServiceTypeAsync(Guid serviceTypeId, CancellationToken cancellationToken)
        {
            // Removing a type that isn't found is not an error.
            _context.ServiceTypes.RemoveRange(await ServiceTypes.Where(t => t.Id == serviceTypeId).ToListAsync(cancellationToken).ConfigureAwait(false));
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateServiceTypeAsync(ServiceTypeDto serviceType, CancellationToken cancellationToken)
        {
            // Local is searched first because the stub added by AddServiceTypeAsync is not in the
            // database yet. The environment check is repeated because Local is not filtered.
            // Otherwise FirstAsync throws when the type does not exist in this environment.
            var stored = _context.ServiceTypes.Local.FirstOrDefault(t => t.Id == serviceType.ID && t.EnvironmentId == _environmentId)
                ?? await ServiceTypes.FirstAsync(t => t.Id == serviceType.ID, cancellationToken).ConfigureAwait(false);
            stored.DisplayName = serviceType.DisplayName;
            stored.Endpoint = serviceType.Endpoint;
            stored.Enabled = serviceType.Enabled;
            stored.TimeoutInMinutes = serviceType.TimeoutInMinutes;
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteServiceAsync(Guid serviceTypeId, int serviceId, CancellationToken cancellationToken)
        {
            // Finding no matching service removes nothing and raises no error.
            _context.Services.RemoveRange(await Services.Where(s => s.ServiceTypeId == serviceTypeId && s.Id == serviceId).ToListAsync(cancellationToken).ConfigureAwait(false));
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteVariableAsync(string variableToken, CancellationToken cancellationToken)
        {
            // Both the all-nodes row and every node-specific row with this token are deleted.
            var variables = await Variables.Where(v => v.Token == variableToken).ToListAsync(cancellationToken).ConfigureAwait(false);
            if (variables.Count == 0)
            {
                throw new VariableNotFoundException(variableToken);
            }

            _context.Variables.RemoveRange(variables);
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The node's own value of the variable, else the one for every node.
        /// </summary>
        public async Task<VariableResponseDto> GetVariableAsync(string nodeName, string variableToken, CancellationToken cancellationToken)
        {
            // Ordering by the bool puts false first, so the node's own row comes before the
            // all-nodes row. Example: rows ("a", "x") and (null, "y"); node "a" gets "x", while
            // node "b" only matches the null row and gets "y".
            var variable = (await Variables.Where(v => v.Token == variableToken && (v.NodeName == nodeName || v.NodeName == null)).ToListAsync(cancellationToken).ConfigureAwait(false))
                .OrderBy(v => v.NodeName == null)
                .FirstOrDefault();
            // Neither a node row nor an all-nodes row is found, so the method throws instead of
            // returning null.
            return variable == null ? throw new VariableNotFoundException(variableToken) : ToDto(variable);
        }

        public async Task<IEnumerable<VariableResponseDto>> GetVariablesAsync(string nodeName, CancellationToken cancellationToken)
        {
            var variables = await Variables.Where(v => v.NodeName == nodeName || v.NodeName == null).ToListAsync(cancellationToken).ConfigureAwait(false);
            // The same preference is applied per token: each group keeps its node row if there is
            // one, and the result is sorted by token.
            return variables.GroupBy(v => v.Token)
                .Select(g => g.OrderBy(v => v.NodeName == null).First())
                .OrderBy(v => v.Token)
                .Select(ToDto)
                .ToList();
        }

        /// <summary>
        /// Sets the value for every node, adding the variable when it is new.
        /// </summary>
        public async Task UpdateVariableAsync(string variableToken, string variableValue, bool encrypt, CancellationToken cancellationToken)
        {
            // Only the all-nodes row is written, so a node with its own row keeps reading its own
            // value.
            var variable = await Variables.FirstOrDefaultAsync(v => v.Token == variableToken && v.NodeName == null, cancellationToken).ConfigureAwait(false);
            if (variable == null)
            {
                variable = new Variable { EnvironmentId = _environmentId, Token = variableToken };
                _context.Variables.Add(variable);
            }

            // IsEncrypted is stored next to the value so ToDto knows whether to unprotect it.
            // Writing with encrypt false stores plain text and clears the flag.
            variable.Value = encrypt ? _protector.Protect(variableValue) : variableValue;
            variable.IsEncrypted = encrypt;
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _context.Dispose();
        }

        private static FeatureResponseDto ToDto(Feature feature)
        {
            return new FeatureResponseDto(feature.Name, feature.DisplayName, feature.Description, feature.IsActive);
        }

        private static ServiceTypeDto ToDto(ServiceType serviceType)
        {
            return new ServiceTypeDto(serviceType.Id, serviceType.DisplayName, serviceType.Endpoint, serviceType.Enabled, serviceType.TimeoutInMinutes);
        }

        private static ServiceResponseDto ToDto(Service service)
        {
            // LastUpdate is sent as round-trip ("o") text, which keeps its full precision and its
            // kind.
            return new ServiceResponseDto(service.Id, service.Name, service.Port, service.IsRunning, service.LastUpdate.ToString("o"), ToDto(service.ServiceType));
        }

        private VariableResponseDto ToDto(Variable variable)
        {
            // Unprotect throws a CryptographicException when the stored value cannot be
            // unprotected by this protector.
            return new VariableResponseDto(variable.Token, variable.IsEncrypted ? _protector.Unprotect(variable.Value) : variable.Value);
        }
    }
}
