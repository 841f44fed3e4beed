/*
 * Supplies a set of template files, each identified by a string.
 */
using System.Collections.Generic;

namespace SourceCode.BeltaTia.TemplateCaching
{
    internal interface ITemplateFileProvider
    {
        IEnumerable<string> GetTemplateFiles();
    }
}
