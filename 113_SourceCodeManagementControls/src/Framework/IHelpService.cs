/*
 * Shows help by numeric id, which defaults to 0, or opens an online help link.
 */
using System;

namespace SourceCode.Management.Controls.Framework
{
    public interface IHelpService : IDisposable
    {
        void ShowHelp(int id = 0);
        void ShowOnlineHelp(string helpDirectUrl);
    }
}
