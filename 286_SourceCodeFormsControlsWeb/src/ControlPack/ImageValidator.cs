/*
 * Checks that an image's bytes agree with the type its file extension claims. GetImageSupport
 * reduces an extension to a SupportedImageExtension value. ValidateImageData then uses MatchBytes
 * to test whether the buffer starts with a signature known for that type. The caller chains the
 * two: the result of GetImageSupport is passed into ValidateImageData together with the bytes.
 */
using System;
using System.Text;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Validates if the image type is valid.  A simple image header match
    /// </summary>
    public class ImageValidator
    {
        /// <summary>
        /// Six four-byte prefixes are accepted for JPG data; a buffer passes if it starts with any
        /// one of them.
        /// </summary>
        private static readonly byte[] JPG1 = new byte[] { 0xFF, 0xD8, 0xFF, 0xDB };
        private static readonly byte[] JPG2 = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 };
        private static readonly byte[] JPG3 = new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 };
        private static readonly byte[] JPG4 = new byte[] { 0xFF, 0xD8, 0xFF, 0xE2 };
        private static readonly byte[] JPG5 = new byte[] { 0xFF, 0xD8, 0xFF, 0xE3 };
        private static readonly byte[] JPG6 = new byte[] { 0xFF, 0xD8, 0xFF, 0xE8 };

        // ASCII encoding of 'BM'
        private static readonly byte[] BMP = Encoding.ASCII.GetBytes("BM");

        // ASCII encoding of 'GIF'
        private static readonly byte[] GIF = Encoding.ASCII.GetBytes("GIF");

        // Magic number for PNG files
        private static readonly byte[] PNG = new byte[] { 137, 80, 78, 71 };


        /// <summary>
        /// Matches bytes
        /// </summary>
        /// <param name="full"></param>
        /// <param name="fragment"></param>
        /// <returns></returns>
        public static bool MatchBytes(byte[] full, byte[] fragment)
        {
            // A buffer shorter than the signature cannot match. For example, a 3-byte buffer
            // tested against a 4-byte JPG prefix returns false rather than reading past its end.
            // Only the first fragment.Length bytes are compared, so later data is ignored, and an
            // empty fragment matches any buffer.
            if (full.Length < fragment.Length)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < fragment.Length; i++)
                {
                    if (fragment[i] != full[i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Matches the file extension
        /// </summary>
        /// <param name="fileExtension"></param>
        /// <returns></returns>
        public static SupportedImageExtension GetImageSupport(string fileExtension)
        {
            // Removes every dot, not just a leading one, and converts to upper case. So ".jpeg"
            // becomes "JPEG" and maps to JPG, while a full name such as "photo.png" becomes
            // "PHOTOPNG" and is NotSupported. A null argument throws NullReferenceException.
            fileExtension = fileExtension.Replace(".", "").ToUpper();

            if (fileExtension == "BMP")
                return SupportedImageExtension.BMP;
            else if (fileExtension == "JPG" || fileExtension == "JPEG" || fileExtension == "JPE")
                return SupportedImageExtension.JPG;
            else if (fileExtension == "PNG")
                return SupportedImageExtension.PNG;
            else if (fileExtension == "GIF")
                return SupportedImageExtension.GIF;
            else
                return SupportedImageExtension.NotSupported;
        }

        /// <summary>
        /// Validates the image data
        /// </summary>
        /// <param name="imageBuffer"></param>
        /// <param name="supported"></param>
        /// <returns></returns>
        public static bool ValidateImageData(byte[] imageBuffer, SupportedImageExtension supported)
        {
            // Only the signatures for the given type are tried, so PNG bytes checked as JPG return
            // false. NotSupported, or any other value, falls to default and returns false; a null
            // buffer throws inside MatchBytes.
            switch (supported)
            {
                case SupportedImageExtension.JPG:
                    if (MatchBytes(imageBuffer, JPG1) ||
                        MatchBytes(imageBuffer, JPG2) ||
                        MatchBytes(imageBuffer, JPG3) ||
                        MatchBytes(imageBuffer, JPG4) ||
                        MatchBytes(imageBuffer, JPG5) ||
                        MatchBytes(imageBuffer, JPG6))
                    {
                        return true;
                    }
                    break;
                case SupportedImageExtension.BMP:
                    if (MatchBytes(imageBuffer, BMP))
                    {
                        return true;
                    }
                    break;
                case SupportedImageExtension.GIF:
                    if (MatchBytes(imageBuffer, GIF))
                    {
                        return true;
                    }
                    break;
                case SupportedImageExtension.PNG:
                    if (MatchBytes(imageBuffer, PNG))
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            return false;
        }
    }
}
