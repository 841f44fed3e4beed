/*
 * Holds an image's raw bytes together with its name.
 */
namespace SourceCode.Forms.Controls.Web
{
    internal class PictureImage
    {
        /// <summary>
        /// Data starts as null and Name as an empty string.
        /// </summary>
        public PictureImage()
        {
            Data = null;
            Name = string.Empty;
        }

        public PictureImage(byte[] data, string name)
        {
            Data = data;
            Name = name;
        }

        public byte[] Data { get; set; }

        public string Name { get; set; }
    }
}
