using System;

namespace SourceCode.Install.Logging
{
    /// <summary>
    /// Disables the registered logger while an instance lives; Dispose re-enables it
    /// unconditionally.
    /// </summary>
    public sealed class Silencer : IDisposable
    {
        public Silencer()
        {
            Log.Logger.Disabled = true;
        }

        public void Dispose()
        {
            Log.Logger.Disabled = false;
        }
    }
}
