/*
 * Represents one user-performance grid row holding string values, with the user name, final action
 * and paging fields renamed for JSON. ItemCount, PageCount and HasNextPage are JsonIgnore and
 * travel as strings through the count, pagecount and hasNextPage wrappers.
 */
using Newtonsoft.Json;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Grids
{
    public class UserPerformanceGridResult
    {
        public string DestinationUser { get; set; }
       
        /// <summary>
        /// Renamed to Full_User, the same key the chart-side UserPerformanceResult uses.
        /// </summary>
        [JsonProperty("Full_User")]
        public string FullUser { get; set; }
        
        public string Duration { get; set; }
        
        public string StartDate { get; set; }
        
        public string FinishDate { get; set; }
        
        [JsonProperty("final_action")]
        public string FinalAction { get; set; }

        public string WorkflowInstanceID {get; set;}

        public string ActivityInstanceID { get; set; }

        public string Version { get; set; }

        public string ActInstDestID { get; set; }


        [JsonIgnore]
        public int ItemCount { get; set; }

        [JsonProperty("count")]
        public string ItemCountString
        {
            get { return ItemCount.ToString(); }
            // A missing or non-numeric count throws during deserialization, because int.Parse
            // rejects null and non-digits.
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
            get { return HasNextPage.ToString(); }
            // Accepts "true" or "false" in any case; other text throws.
            set { HasNextPage = bool.Parse(value); }
        }
    }
}
