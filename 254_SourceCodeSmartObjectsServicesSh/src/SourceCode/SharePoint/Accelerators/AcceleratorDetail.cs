using System.Collections.Generic;

namespace SourceCode.SharePoint.Accelerators
{
    /// <summary>
    /// An accelerator with its description and images, as the catalog details it.
    /// </summary>
    public class AcceleratorDetail : Accelerator
    {
        public string Description { get; set; }

        public List<AcceleratorImage> Images { get; set; } = new List<AcceleratorImage>();
    }
}
