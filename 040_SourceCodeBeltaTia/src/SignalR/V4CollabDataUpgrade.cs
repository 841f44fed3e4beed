/*
 * Marks a project as upgraded to V4 without touching its JSON: Upgrade returns the context's open
 * project and root object as they came in and sets the upgraded flag. IsUpgradeRequired decides
 * whether the step is needed by asking the repository for the project's session id, so Initialize
 * must supply that repository first.
 */
using Newtonsoft.Json;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.SignalR;
using System;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    internal class V4CollabDataUpgrade : UpgradeBase, IUpgrade
    {
        private bool _upgraded = default;
        private SourceCode.Designer.Client.IDesignerClient _manager;
        private IRepository _repository;
        private JsonSerializerSettings _jsonSerializerSettings;

        public V4CollabDataUpgrade()
            : base(VersionManager.Version.V4) { }

        public void Initialize(SourceCode.Designer.Client.IDesignerClient beltaTiaManagementClient, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (beltaTiaManagementClient == null)
            {
                throw new ArgumentNullException(nameof(beltaTiaManagementClient));
            }
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }
            if (jsonSerializerSettings == null)
            {
                throw new ArgumentNullException(nameof(jsonSerializerSettings));
            }
            _manager = beltaTiaManagementClient;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Reads the first element as a project id; e.g. {"42"} whose session id is Guid.Empty
        /// returns false, while null, empty, a non-numeric first element like "abc", or any
        /// non-empty session id return true.
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            if (data != null && data.Any())
            {
                if (int.TryParse(data[0], out int projectId) && _repository != null)
                {
                    var sessionId = _repository.GetSessionIdForProject(projectId);
                    var nonVersionedProject = Guid.Empty;

                    // An empty session id is treated as a non-versioned project, which skips this
                    // upgrade.
                    if (nonVersionedProject.Equals(sessionId))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies only to designer versions strictly below V4.
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            return designerVersion < (int)VersionNumber;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (context.OpenProject == null)
            {
                throw new ArgumentNullException(nameof(IUpgradeContext.OpenProject));
            }
            if (context.RootObject == null)
            {
                throw new ArgumentNullException(nameof(IUpgradeContext.RootObject));
            }
            var result = context.OpenProject;
            rootObject = context.RootObject;

            // Set on every call that passes the checks above, so Upgraded reports true once any
            // project has gone through this instance.
            _upgraded = true;
            return result;
        }
    }
}
