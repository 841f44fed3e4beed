/*
 * Declares the signing-service operations the SmartObject layer calls, so callers depend on this
 * contract rather than on AssureSignClient. The optional accountID and username parameters default
 * to empty strings, which the implementation replaces with the context's cached account or context
 * user.
 */
using SourceCode.SmartObjects.Services.AssureSign.Models;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AssureSign.Interfaces
{
    public interface IAssureSignClient
    {
        void Login();

        UserAccount GetDefaultUserAccount(string username = "");

        List<UserAccount> GetUserAccounts(string username = "");

        List<Placeholder> GetPlaceholders(string templateID, bool includeAll = false, string accountID = "");

        List<Placeholder> GetSignerPlaceholders(string templateID, string accountID = "");

        TemplateParsed GetTemplate(string templateID, string accountID = "");

        List<Template> GetTemplates(bool includeArchived = false, bool includeContent = false, string accountID = "");

        SubmitResult Submit(TemplateParsed submissionTemplate, string accountID = "");

        List<UserEnvironment> GetUserEnvironments(string username);

        Envelope GetEnvelope(string envelopeID, string accountID = "");

        List<Document> GetEnvelopeDocuments(string envelopeID, string accountID = "");
    }
}
