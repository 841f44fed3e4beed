using System;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The parts of a culture's formatting that StyleHelper.GetCultures gives for each culture; the runtime's AJAX handler
    /// reads them by name from its styleResultTypes list and combines them as flags.
    /// </summary>
    [Flags]
    public enum StyleResultTypes
    {
        Number = 1,
        Currency = 2,
        Percent = 4,
        Date = 8,
        Time = 16
    }
}
