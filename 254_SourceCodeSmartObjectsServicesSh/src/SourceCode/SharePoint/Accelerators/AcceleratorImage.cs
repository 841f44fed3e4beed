namespace SourceCode.SharePoint.Accelerators
{
    /// <summary>
    /// The three sizes of an accelerator's image, as paths on the catalog's CDN.
    /// </summary>
    public class AcceleratorImage
    {
        public string ImageThumb { get; set; }

        public string ImageLarge { get; set; }

        public string ImageMax { get; set; }
    }
}
