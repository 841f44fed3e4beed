using System;
using System.IO;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// Stores one downloaded resource in the cache folder and gives the quoted local address that
    /// replaces the resource's address in the markup.
    /// </summary>
    interface IWebProcessingTask : IParseHierarchy
    {
        Uri BaseUri { get; set; }

        Uri CurrentUri { get; set; }

        string FileName { get; set; }

        string Extension { get; set; }

        MessageLogger MessageLogger { get; set; }

        int StartIndex { get; set; }

        Task<string> ProcessReponse(Stream result);
    }
}
