using System.IO;
using System.Text;

namespace SourceCode.Install.Logging
{
    /// <summary>
    /// Text writer that forwards each written line to the log, prefixed with its name.
    /// </summary>
    public class LogWriter : TextWriter
    {
        public string Name { get; set; }

        public LogWriter(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Writes the value to the log, prefixed with the writer's name.
        /// </summary>
        /// <param name="value"></param>
        public override void WriteLine(string value)
        {
            // Each call becomes one log entry. A null value is concatenated as empty, giving
            // "Name: ", and a null Name likewise gives ": value".
            Log.Write(Name + ": " + value);
        }

        /// <summary>
        /// When overridden in a derived class, returns the <see cref="T:System.Text.Encoding"/> in which the output is written.
        /// </summary>
        public override Encoding Encoding
        {
            // Only reported to callers; this writer encodes nothing itself, since text goes to Log
            // as strings.
            get { return Encoding.Unicode; }
        }
    }
}
