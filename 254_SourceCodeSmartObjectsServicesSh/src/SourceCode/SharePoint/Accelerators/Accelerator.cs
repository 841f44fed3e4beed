using System;

namespace SourceCode.SharePoint.Accelerators
{
    /// <summary>
    /// An accelerator of the catalog, as the catalog lists it.
    /// </summary>
    public class Accelerator
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Vendor { get; set; }

        public string Icon { get; set; }

        public string ListType { get; set; }

        public int TemplateTypeId { get; set; }

        public string Version { get; set; }

        public DateTime CreatedDateUtc { get; set; }
    }
}
