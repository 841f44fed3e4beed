using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A template a web can be made from, as the web services hand it back.
    /// </summary>
    [Serializable]
    public class K2SPWebTemplate
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsHidden { get; set; }

        public static K2SPWebTemplate CreateObject(SPWebTemplate webTemplate)
        {
            K2SPWebTemplate result = new K2SPWebTemplate();
            result.ID = webTemplate.ID;
            result.Name = webTemplate.Name;
            result.Title = webTemplate.Title;
            result.Description = webTemplate.Description;
            result.IsHidden = webTemplate.IsHidden;
            return result;
        }
    }
}
