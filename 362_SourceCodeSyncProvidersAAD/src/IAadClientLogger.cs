/*
 * Logging hooks for the client, each taking the environment id first. Most come as Start/Stop
 * pairs around a differential query, a token request, a sync page query, a callback and a single
 * query, with QueryFailed for errors. WriteInstruction has one overload per instruction kind, and
 * QueryResponseJson receives raw response text.
 */
using System;
using SourceCode.Sync.Identity;

namespace SourceCode.Sync.Providers.AAD
{
    internal interface IAadClientLogger
    {
        void ExecuteDifferentialQueryStart(Guid environmentId, Uri baseUrl);

        void ExecuteDifferentialQueryStop(Guid environmentId, int pageCount);

        void GetOAuthTokenStart(Guid environmentId, string authEndpoint, string clientId);

        void GetOAuthTokenStop(Guid environmentId);

        void ExecuteSyncQueryStart(Guid environmentId, int pageIndex, Uri queryUri);

        void ExecuteSyncQueryStop(Guid environmentId, AadPageInfo pageInfo);

        void InvokeCallbackStart(Guid environmentId, string callbackName, AadPageInfo pageInfo);

        void InvokeCallbackStop(Guid environmentId);

        void WriteInstruction(Guid environmentId, IdentityInstruction instruction);

        void WriteInstruction(Guid environmentId, PropertyInstruction instruction);

        void WriteInstruction(Guid environmentId, LinkInstruction instruction);

        void QueryStart(Guid environmentId, Uri queryUri, string accessToken);

        void QueryFailed(Guid environmentId, Exception e);

        void QueryStop(Guid environmentId);

        void QueryResponseJson(Guid environmentId, string json);
    }
}
