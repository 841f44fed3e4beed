// Stand-in for SharePoint Server's Word Automation Services (see the project file): only the
// members the SharePoint web services call.
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.Word.Server.Service
{
    /// <summary>
    /// The Word Automation Services of a farm, with its service applications.
    /// </summary>
    public class WordService : SPService
    {
        public List<SPServiceApplication> Applications { get; } = new List<SPServiceApplication>();
    }
}
