/*
 * Declares server utility calls that execute a path into a writer and map a path.
 */
using System.IO;

namespace SourceCode.BeltaTia.Interfaces
{
    internal interface IHttpServerUtilityProxy
    {
        void Execute(string path, TextWriter writer, bool preserveForm);
        string MapPath(string path);
    }
}
