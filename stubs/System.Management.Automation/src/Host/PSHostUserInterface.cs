// Stand-in for a PowerShell host's user interface: writes to the console.
namespace System.Management.Automation.Host
{
    /// <summary>
    /// Concrete and writes straight to the console, whereas PowerShell's class is abstract and each
    /// host supplies its own output.
    /// </summary>
    public class PSHostUserInterface
    {
        public void WriteLine(string value)
        {
            Console.WriteLine(value);
        }

        public void WriteErrorLine(string value)
        {
            Console.Error.WriteLine(value);
        }

        public void WriteVerboseLine(string message)
        {
            Console.WriteLine("VERBOSE: " + message);
        }

        public void WriteWarningLine(string message)
        {
            Console.WriteLine("WARNING: " + message);
        }

        public void WriteProgress(long sourceId, ProgressRecord record)
        {
            Console.WriteLine("{0}: {1} ({2}%)", record.Activity, record.StatusDescription, record.PercentComplete);
        }
    }
}
