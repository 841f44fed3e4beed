using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Models
{
    /// <summary>
    /// Describes the outcome of attempting to detect the format of a workflow file.
    /// </summary>
    public class DocumentTypeResult
    {
        /// <summary>
        /// Detected document type (JSON/XML).
        /// </summary>
        public string DocumentType { get; set; }

        /// <summary>
        /// Indicates whether the file was successfully parsed as the reported type.
        /// </summary>
        public bool IsMatch { get; set; }

        /// <summary>
        /// Explanation when matching fails or for diagnostic purposes.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Optional metadata extracted during detection (e.g., first element info, root name).
        /// </summary>
        public Dictionary<string, object> Metadata { get; set; }
    }
}
