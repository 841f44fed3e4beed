/*
 * Maps an image file name to an HTTP Content-Type and checks file names against a fixed list of
 * image extensions. Both paths take the text after the last dot and compare it in upper case.
 * SetResponseContentType writes the mapped type onto an ASP.NET response, while
 * IsSupportedImageFileName passes the extension to a binary search over the sorted list.
 */
using System;
using System.Web;

namespace SourceCode.Forms.Utilities
{
  public class FormImageHelper
  {
    /// <summary>
    /// Returned whenever no extension can be read: a null or empty name, no dot, or a trailing dot
    /// such as "photo.".
    /// </summary>
    private static string defaultImageMineType = "image/jpeg";
    /// <summary>
    /// Must stay in ascending order and in upper case, because IsSupportedImageExtension
    /// binary-searches it with an upper-cased key; an entry out of order can make other entries
    /// unfindable.
    /// </summary>
    private static string[] _imageSupportedExtensions = new string[15]
    {
      "BMP",
      "DIB",
      "EMF",
      "EXIF",
      "GIF",
      "ICO",
      "JPE",
      "JPEG",
      "JPG",
      "PJPG",
      "PNG",
      "PNZ",
      "TIF",
      "TIFF",
      "WMF"
    };

    private static string GetMimeMapping(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        return FormImageHelper.defaultImageMineType;
      int num = fileName.LastIndexOf(".");
      if (num < 0 || num == fileName.Length - 1)
        return FormImageHelper.defaultImageMineType;
      string str1 = fileName.Substring(num + 1);
      if (string.IsNullOrEmpty(str1))
        return FormImageHelper.defaultImageMineType;
      string str2;
      // Example: "a.b.Jpg" gives "Jpg" after the last dot, "JPG" selects "jpeg", and the result is
      // "image/jpeg". Unlisted extensions, including supported ones such as EMF, fall to the
      // default and keep the caller's casing, so "x.Emf" yields "image/Emf".
      switch (str1.ToUpperInvariant())
      {
        case "COD":
          str2 = "cis-cod";
          break;
        case "DIB":
        case "BMP":
          str2 = "bmp";
          break;
        case "EIF":
          str2 = "eif";
          break;
        case "GIF":
          str2 = "gif";
          break;
        case "ICO":
          str2 = "x-icon";
          break;
        case "JFIF":
          str2 = "pjpeg";
          break;
        case "JPE":
        case "JPEG":
        case "JPG":
          str2 = "jpeg";
          break;
        case "PBM":
          str2 = "x-portable-bitmap";
          break;
        case "PGM":
          str2 = "x-portable-graymap";
          break;
        case "PNG":
        case "PNZ":
          str2 = "png";
          break;
        case "PNM":
          str2 = "x-portable-anymap";
          break;
        case "PPM":
          str2 = "x-portable-pixmap";
          break;
        case "RAS":
          str2 = "x-cmu-raster";
          break;
        case "ART":
          str2 = "x-jg";
          break;
        case "RF":
          str2 = "vnd.rn-realflash";
          break;
        case "RGB":
          str2 = "x-rgb";
          break;
        case "SVG":
        case "SVGZ":
          str2 = "svg+xml";
          break;
        case "TIF":
        case "TIFF":
          str2 = "tiff";
          break;
        case "WBMP":
          str2 = "vnd.wap.wbmp";
          break;
        case "CMX":
          str2 = "x-cmx";
          break;
        case "XBM":
          str2 = "x-xbitmap";
          break;
        case "XPM":
          str2 = "x-xpixmap";
          break;
        case "XWD":
          str2 = "x-xwindowdump";
          break;
        default:
          str2 = str1;
          break;
      }
      return "image/" + str2;
    }

    public static void SetResponseContentType(string fileName, HttpResponse response)
    {
      if (response == null)
        throw new ArgumentNullException(nameof (response));
      // A null or extensionless fileName still sets a type, the JPEG default; only a null response
      // throws.
      response.ContentType = FormImageHelper.GetMimeMapping(fileName);
    }

    public static bool IsSupportedImageFileName(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        return false;
      int num = fileName.LastIndexOf(".");
      if (num < 0 || num == fileName.Length - 1)
        return false;
      string str = fileName.Substring(num + 1);
      return !string.IsNullOrEmpty(str) && FormImageHelper.IsSupportedImageExtension(str);
    }

    public static bool IsSupportedImageExtension(string extension)
    {
      // A null extension throws at ToUpperInvariant, and IsSupportedImageFileName never passes
      // one. Matching ignores case only because the key is upper-cased to meet the upper-case
      // list.
      return Array.BinarySearch<string>(FormImageHelper._imageSupportedExtensions, extension.ToUpperInvariant()) >= 0;
    }
  }
}
