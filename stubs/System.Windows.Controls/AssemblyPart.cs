// Stand-in (see the project file): Silverlight's AssemblyPart, an assembly of the application
// package. Load reads the assembly from the stream and loads it into the running domain.
using System.IO;
using System.Reflection;

namespace System.Windows
{
    public class AssemblyPart
    {
        public string Source { get; set; }

        public Assembly Load(Stream assemblyStream)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                assemblyStream.CopyTo(buffer);
                return Assembly.Load(buffer.ToArray());
            }
        }
    }
}
