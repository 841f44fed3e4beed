/*
 * Wraps a file name and its Base64-encoded bytes in the XML fragment that ImportTranslations
 * parses back.
 */
using System;
using System.IO.Compression;

namespace SourceCode.SmartObjects.Services.Translation
{
    public static class FileHelper
    {
        public static String FormatFile(String fileName, Byte[] file)
        {
            return $"<file><name>{fileName}</name><content>{Convert.ToBase64String(file)}</content></file>";
        }
    }
}
