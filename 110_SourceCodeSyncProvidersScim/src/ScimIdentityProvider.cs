using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Providers.Scim.Instructions;
using SourceCode.Sync.Providers.Scim.Interfaces;

namespace SourceCode.Sync.Providers.Scim
{
    /// <summary>
    /// The provider the sync engine loads for the SCIM provider type. It reads no directory of its
    /// own: each SCIM request that the runtime hands the run as its data is turned into the
    /// instructions of its resource's builder, with the identity service of this instance
    /// resolving member and manager ids, and written to the controller.
    /// </summary>
    public class ScimIdentityProvider : ISyncProvider<IdentityProviderSyncResult>
    {
        public async Task<IdentityProviderSyncResult> SyncAsync(ISyncContext context, CancellationToken token)
        {
            var identityService = context.Dependencies.Get<IScimIdentityService>();
            var result = new IdentityProviderSyncResult();

            foreach (IScimData data in context.Controller.SyncData.OfType<IScimData>().ToList())
            {
                token.ThrowIfCancellationRequested();
                var instructions = InstructionBuilderFactory.BuildInstructions(data.ResourceId, data.ResourceType, data.ResourceMethod, data.ResourceContent, id => data.ResourceId = id, identityService);
                foreach (ISyncInstruction instruction in instructions)
                {
                    await context.Controller.WriteAsync(instruction, token);
                    switch (instruction)
                    {
                        case IdentityInstruction _:
                            result.IdentityCount++;
                            break;
                        case PropertyInstruction property:
                            result.PropertyCount += property.Properties.Count;
                            break;
                        case LinkInstruction _:
                            result.LinkCount++;
                            break;
                    }
                }
            }

            await context.Controller.FlushAsync(token);
            return result;
        }
    }
}
