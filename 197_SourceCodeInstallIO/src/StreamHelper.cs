using System.IO;
using System.Reflection;

using SourceCode.Install.Logging;

namespace SourceCode.Install.IO
{
    public static class StreamHelper
    {
        public static byte[] ReadStreamToByteArray(Stream input)
        {
            Log.Write("Read given stream to byte array");
            // Reads in fixed chunks so the copy never depends on the stream reporting its length;
            // the stream must be seekable because the position is reset to zero first.
            byte[] buffer = new byte[16384]; // 16K buffer might be okay. We could possibly be dealing with assemblies that are Gigabytes large so best read in chunks.

            // Read data into the stream by chunks.
            input.Position = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                byte[] resultArray = ms.ToArray();
                Log.Write($"Done, resulting memory stream size: {resultArray.Length}");
                return resultArray;
            }
        }

        public static Assembly GetAssemblyFromStream(Stream assemblyStream)
        {
            // Load the specified assembly DLL from the archive
            Log.Write("Load assembly from given stream.");
            // The whole stream is buffered into a byte array before loading, so the assembly is
            // loaded from memory and keeps no handle on a file.
            Assembly inMemoryAssembly = Assembly.Load(ReadStreamToByteArray(assemblyStream));
            return inMemoryAssembly;
        }
    }
}
