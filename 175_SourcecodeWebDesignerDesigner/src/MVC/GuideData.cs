namespace Sourcecode.WebDesigner.Designer.MVC
{
    /// <summary>
    /// Holds the url and content width for page to load and adjust the padding
    /// </summary>
    public class GuideData
    {
        private string _url;
        private double _contentWidth;

        /// <summary>
        /// Initializes a new instance of the <see cref="GuideData"/> class.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="contentWidth">Width of the content.</param>
        public GuideData(string url, double contentWidth)
        {
            // Values are stored as given, without any checks; the width is used to adjust the page
            // padding.
            _url = url;
            _contentWidth = contentWidth;
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Gets Content Width.
        /// </summary>
        public double ContentWidth
        {
            get { return _contentWidth; }
        }
    }
}
