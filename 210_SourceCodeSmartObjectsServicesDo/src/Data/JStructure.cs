/*
 * Builds small JSON request bodies with Json.NET's JObject. Each single-item method wraps its
 * argument in a one-element array and delegates to the list form. The send and void methods return
 * fixed status objects.
 */
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    internal class JStructure
    {
        /// <summary>
        /// Produces {"envelopeIds":[...]} with the ids in the given order; an empty array yields an
        /// empty list.
        /// </summary>
        internal static JObject ParseDeleteEnvelopes(string[] envelopeIds)
        {
            var vObject = new JObject();
            vObject.Add("envelopeIds", new JArray(envelopeIds));
            return vObject;
        }

        /// <summary>
        /// Each id becomes an object holding the number as a string, e.g. [3, 7] gives
        /// {"documents":[{"documentId":"3"},{"documentId":"7"}]}.
        /// </summary>
        internal static JObject ParseDeleteDocuments(int[] documentIds)
        {
            var vObject = new JArray();
            foreach (var vId in documentIds)
            {
                vObject.Add(new JObject { { "documentId", vId.ToString() } });
            }

            return new JObject { { "documents", vObject } };
        }

        internal static JObject ParseDeleteDocument(int documentId)
        {
            return ParseDeleteDocuments(new int[] { documentId });
        }

        internal static JObject ParseDeleteEnvelope(string envelopeId)
        {
            return ParseDeleteEnvelopes(new[] { envelopeId });
        }

        internal static JObject ParseMoveEnvelope(string envelopeId, string folderId)
        {
            return ParseMoveEnvelopes(new[] { envelopeId });
        }

        /// <summary>
        /// Builds the same {"envelopeIds":[...]} shape as ParseDeleteEnvelopes.
        /// </summary>
        internal static JObject ParseMoveEnvelopes(string[] envelopeIds)
        {
            var vObject = new JObject();
            vObject.Add("envelopeIds", new JArray(envelopeIds));
            return vObject;
        }

        internal static JObject ParseSendEnvelope()
        {
            return new JObject { { "status", "sent" } };
        }

        /// <summary>
        /// The reason defaults to an empty string, so voidedReason is always present in the body.
        /// </summary>
        internal static JObject ParseVoidEnvelope(string voidReason = "")
        {
            return new JObject
            {
                {"status", "voided"},
                {"voidedReason", voidReason}
            };
        }
    }
}
