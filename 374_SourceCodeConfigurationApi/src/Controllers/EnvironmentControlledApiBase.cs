/*
 * Keeps derived controllers' repositories in a dictionary keyed by environment id. GetRepository
 * fills the dictionary from the factory, and the explicit Dispose, which ASP.NET Core calls when
 * the request ends, disposes and empties it.
 */
using Microsoft.AspNetCore.Mvc;

using SourceCode.Configuration.Api.Constants;
using SourceCode.Configuration.Interfaces;

namespace SourceCode.Configuration.Api.Controllers
{
    /// <summary>
    /// A controller whose actions work on one environment's configuration. Each environment's repository is opened once
    /// per request and disposed with the controller.
    /// </summary>
    public abstract class EnvironmentControlledApiBase : ControllerBase, IDisposable
    {
        private readonly IRepositoryFactory _repositoryFactory;
        private readonly Dictionary<Guid, IConfigurationRepository> _repositories = new Dictionary<Guid, IConfigurationRepository>();

        protected EnvironmentControlledApiBase(IRepositoryFactory repositoryFactory)
        {
            // A missing factory fails construction with the service's invalid-controller message.
            _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory), ServiceConstants.InvalidControllerMessage);
        }

        protected IConfigurationRepository GetRepository(Guid environmentId)
        {
            // The first call for an id asks the factory, and later calls with that id return the
            // same instance.
            if (!_repositories.TryGetValue(environmentId, out var repository))
            {
                repository = _repositoryFactory.GetRepository(environmentId);
                _repositories.Add(environmentId, repository);
            }

            return repository;
        }

        void IDisposable.Dispose()
        {
            foreach (var repository in _repositories.Values)
            {
                repository.Dispose();
            }

            // Clearing after disposing keeps a second Dispose from disposing the same repositories
            // again.
            _repositories.Clear();
        }
    }
}
