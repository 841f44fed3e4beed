// Stand-in for the console's snap-in base class: the image list and the console that the snap-in's helpers use,
// and calls marshalled to the thread that created the snap-in. Without the console host, a snap-in is created
// and driven by its own code.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class SnapIn
    {
        readonly Thread _thread = Thread.CurrentThread;
        readonly SynchronizationContext _context = SynchronizationContext.Current;
        readonly ImageList _images = new ImageList();

        public SnapIn()
        {
            Console = new Console();
        }

        public ImageList.ImageCollection SmallImages { get { return _images.Images; } }

        public Console Console { get; private set; }

        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != _thread && _context != null; }
        }

        public object Invoke(Delegate method, object[] args)
        {
            if (!InvokeRequired)
                return method.DynamicInvoke(args);

            object result = null;
            _context.Send(state => result = method.DynamicInvoke(args), null);
            return result;
        }
    }
}
