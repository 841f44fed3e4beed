/*
 * Represents one activity-instance grid row with every display value held as a string. The paging
 * data is kept as int and bool but goes to JSON only through string wrapper properties named
 * count, pagecount and hasNextPage. The typed properties are marked JsonIgnore so that each value
 * appears just once.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
    public class ActivityInstanceGridResult 
    {
        public ActivityInstanceGridResult()
        { }

        public string ActivityName { get; set; }

        public string ActivityDisplayName { get; set; }
        
        public string Duration { get; set; }
        
        public string StartDate { get; set; }
        
        public string FinishDate { get; set; }

        public string Priority { get; set; }

        public string Status { get; set; }

        public string ActInstID { get; set; }

        public string ProcName { get; set; }

        public string Version { get; set; }

        public string WorkflowName { get; set; }

        [JsonIgnore]
        public int ItemCount { get; set; }

        [JsonProperty("count")]
        public string ItemCountString
        {
            get { return ItemCount.ToString(); }
            // int.Parse throws if JSON supplies null or non-numeric text for count.
            set { ItemCount = int.Parse(value); }
        }

        [JsonIgnore]
        public int PageCount { get; set; }

        [JsonProperty("pagecount")]
        public string PageCountString
        {
            get { return PageCount.ToString(); }
            set { PageCount = int.Parse(value); }
        }

        [JsonIgnore]
        public bool HasNextPage { get; set; }

        [JsonProperty("hasNextPage")]
        public string HasNextPageString
        {
            // Writes "True" or "False"; bool.Parse on the way in accepts either case but throws on
            // anything else.
            get { return HasNextPage.ToString(); }
            set { HasNextPage = bool.Parse(value); }
        }
    }
}
