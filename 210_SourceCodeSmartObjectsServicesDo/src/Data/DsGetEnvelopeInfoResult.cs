/*
 * Inputs and outputs of an envelope search. DsEnvelopeSearchParameters carries optional criteria
 * alongside query-parameter names. DsEnvelopeSearchResults returns one page of DsFolderItem
 * entries together with its position values.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class DsEnvelopeSearchParameters
    {
        /// <summary>
        /// Snake-case names for the query criteria; they are plain constants, not tied to the
        /// properties below by any attribute.
        /// </summary>
        public const string ParamStartPosition = "start_position";
        public const string ParamFromDate = "from_date";
        public const string ParamToDate = "to_date";
        public const string ParamSearchText = "search_text";
        public const string ParamStatus = "status";
        public const string ParamOwnerName = "owner_name";
        public const string ParamOwnerEmail = "owner_email";

        /// <summary>
        /// Each criterion is nullable or a reference type, so null marks a criterion that was not
        /// set.
        /// </summary>
        public int? StartPosition
        {
            get;
            set;
        }
        public DateTime? FromDate
        {
            get;
            set;
        }
        public DateTime? ToDate
        {
            get;
            set;
        }
        public string SearchText
        {
            get;
            set;
        }
        public string OwnerName
        {
            get;
            set;
        }
        public string OwnerEmail
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The paging values are plain ints, so they read 0 when a response omits them.
    /// </summary>
    public class DsEnvelopeSearchResults
    {
        public int EndPosition
        {
            get;
            set;
        }
        public List<DsFolderItem> FolderItems
        {
            get;
            set;
        }
        public int ResultSetSize
        {
            get;
            set;
        }
        public int StartPosition
        {
            get;
            set;
        }
    }

    public class DsFolderItem
    {
        /// <summary>
        /// CreatedDateTime is non-nullable while CompletedDateTime is nullable, so an unfinished
        /// envelope can carry no completion time.
        /// </summary>
        public DateTime CreatedDateTime
        {
            get;
            set;
        }
        public DateTime? CompletedDateTime
        {
            get;
            set;
        }
        public string EnvelopeId
        {
            get;
            set;
        }
        public string EnvelopeUri
        {
            get;
            set;
        }
        public string OwnerName
        {
            get;
            set;
        }
        public string SenderEmail
        {
            get;
            set;
        }
        public string SenderName
        {
            get;
            set;
        }
        /// <summary>
        /// Unlike the other two times, SentDateTime is kept as a string and is not parsed.
        /// </summary>
        public string SentDateTime
        {
            get;
            set;
        }
        public string Status
        {
            get;
            set;
        }
        public string Subject
        {
            get;
            set;
        }
    }
}
