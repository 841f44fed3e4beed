/*
 * Attaches to and detaches from forms so their size can be recalled; it is also a service
 * provider.
 */
using System;
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    public interface IUISizeRecallService : IServiceProvider
    {
        void AttachTo(Form form);
        void DetachFrom(Form form);
    }
}
