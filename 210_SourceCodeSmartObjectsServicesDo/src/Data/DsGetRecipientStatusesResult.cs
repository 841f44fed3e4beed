/*
 * Shape of a recipient-status reply: a count, the current routing order and one RecipientStatus
 * per recipient. Each entry extends RecipientIdentifer with name, contact, role and timing
 * details.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class RecipientStatusResponse
    {
        public int RecipientCount
        {
            get;
            set;
        }
        /// <summary>
        /// CurrentRoutingOrder is an int, but each recipient's RoutingOrder is a string, so
        /// comparing the two needs a conversion.
        /// </summary>
        public int CurrentRoutingOrder
        {
            get;
            set;
        }

        public List<RecipientStatus> Recipients
        {
            get;
            set;
        }
    }

    public class RecipientStatus : RecipientIdentifer
    {
        public string Name
        {
            get;
            set;
        }

        public string SignInEachLocation
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
        public string RecipientIdGuid
        {
            get;
            set;
        }
        /// <summary>
        /// RequireIdLookup, SignInEachLocation, TemplateLocked and TemplateRequired are strings
        /// here, unlike the bools on TemplateRecipient.
        /// </summary>
        public string RequireIdLookup
        {
            get;
            set;
        }
        public string UserId
        {
            get;
            set;
        }
        public string RoleName
        {
            get;
            set;
        }
        public string RoutingOrder
        {
            get;
            set;
        }
        public string Status
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so a recipient who has not yet signed or received the envelope can have no
        /// time.
        /// </summary>
        public DateTime? SignedDateTime
        {
            get;
            set;
        }
        public DateTime? DeliveredDateTime
        {
            get;
            set;
        }
        public string TemplateLocked
        {
            get;
            set;
        }
        public string TemplateRequired
        {
            get;
            set;
        }
        public string ClientUserId
        {
            get;
            set;
        }
    }
}
