using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.ObjectModel.SmartForms
{
    /// <summary>
    /// A SmartObject item a process refers to, as the designer reads it in JSON: the reference's
    /// name, the SmartObject and method it loads with, and the service and object types behind it.
    /// </summary>
    public class ItemReference
    {
        public string name { get; set; }

        public string displayName { get; set; }

        public bool primary { get; set; }

        public string primaryReference { get; set; }

        public string startMode { get; set; }

        public string smartObjectID { get; set; }

        public string smartObjectSourceID { get; set; }

        public string smartObjectName { get; set; }

        public string smartObjectDisplayName { get; set; }

        public string smartObjectMethodName { get; set; }

        public string smartObjectMethodDisplyName { get; set; }

        public string smartObjectMehtodType { get; set; }

        public List<string> serviceTypes { get; set; }

        public List<string> objectTypes { get; set; }

        public List<string> objectNames { get; set; }
    }
}
