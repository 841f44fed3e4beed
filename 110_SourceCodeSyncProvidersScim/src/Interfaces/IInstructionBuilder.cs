/*
 * Declares how SCIM resources and patches, loaded from JSON strings, become sequences of sync
 * instructions for create, update, replace and delete. The generic interface extends the plain one
 * with overloads limited to a resource type T and patch type U, each needing a parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Patching;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Providers.Scim.Interfaces
{
    internal interface IInstructionBuilder
    {
        /// <summary>
        /// Only create takes a setResourceId callback besides the identity service; delete needs
        /// just the id.
        /// </summary>
        IEnumerable<ISyncInstruction> CreateOperation(string resourceId, ScimResource resourceObj,
            Action<string> setResourceId, IScimIdentityService identityService);

        IEnumerable<ISyncInstruction> UpdateOperation(string resourceId, ScimPatch resourceObj, IScimIdentityService identityService);

        IEnumerable<ISyncInstruction> ReplaceOperation(string resourceId, ScimResource resourceObj, IScimIdentityService identityService);

        IEnumerable<ISyncInstruction> DeleteOperation(string resourceId);


        /// <summary>
        /// Parsing pairs with the operations: full resources feed create and replace, patches feed
        /// update.
        /// </summary>
        ScimResource LoadFromJsonString(string jsonString);

        ScimPatch LoadPatchResourceFromJsonString(string jsonString);
    }

    internal interface IInstructionBuilder<T, U> : IInstructionBuilder
        where T : ScimResource, new()
        where U : ScimPatch, new()
    {
        IEnumerable<ISyncInstruction> CreateOperation<TInput>(string resourceId, TInput resourceObj, Action<string> setResourceId,
            IScimIdentityService identityService)
            where TInput : T;

        IEnumerable<ISyncInstruction> UpdateOperation<TInput>(string resourceId, TInput resourceObj, IScimIdentityService identityService)
            where TInput : U;

        IEnumerable<ISyncInstruction> ReplaceOperation<TInput>(string resourceId, TInput resourceObj, IScimIdentityService identityService)
            where TInput : T;
    }
}
