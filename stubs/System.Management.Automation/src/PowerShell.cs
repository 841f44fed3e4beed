// Stand-in for the PowerShell pipeline object: running it needs the engine, which these machines lack.
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public Runspace Runspace { get; set; }

        public PSCommand Commands { get; set; } = new PSCommand();

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public event EventHandler<PSInvocationStateChangedEventArgs> InvocationStateChanged;

        public PowerShell AddParameter(string parameterName, object value)
        {
            Commands.AddParameter(parameterName, value);
            return this;
        }

        public IAsyncResult BeginInvoke<TInput, TOutput>(PSDataCollection<TInput> input, PSDataCollection<TOutput> output)
        {
            throw Engine.NotAvailable();
        }

        public Collection<PSObject> Invoke()
        {
            throw Engine.NotAvailable();
        }

        public Collection<T> Invoke<T>()
        {
            throw Engine.NotAvailable();
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
