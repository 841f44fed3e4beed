/*
 * Links a file id to a range name; TemplateFile lists these.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class AssociatedTemplateFile
    {
        public string fileId { get; set; }

        public string rangeName { get; set; }
    }
}
