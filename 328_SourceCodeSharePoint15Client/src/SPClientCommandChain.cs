namespace SourceCode.SharePoint15.Client
{
    using System.Collections.Generic;
    using System.Dynamic;

    /// <summary>
    /// A collection of commands which is performed against a SP client library
    /// </summary>
    public class SPClientCommandChain
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPClientCommandChain" /> class.
        /// </summary>        
        public SPClientCommandChain()
        {
            // Starts empty; each entry maps an int key to the dynamic data of one command.
            this.ChainedCommands = new Dictionary<int, ExpandoObject>();
        }

        /// <summary>
        /// Gets or sets collection of all chained command
        /// </summary>
        public IDictionary<int, ExpandoObject> ChainedCommands { get; set; }
    }
}
