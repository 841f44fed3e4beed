// Stand-in for the console's snap-in base class: the image list, the console and the root node that the snap-in
// sets up, the calls the console makes on it (initialize, load and save its data, the first-run wizard, shut
// down), and calls marshalled to the thread that created the snap-in. Without the console host, a snap-in is
// created and driven by its own code.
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
        ScopeNode _rootNode;

        public SnapIn()
        {
            Console = new Console();
        }

        public ImageList.ImageCollection SmallImages { get { return _images.Images; } }

        public Console Console { get; private set; }

        /// <summary>
        /// The node at the top of the snap-in's scope tree; it and its children belong to this snap-in.
        /// </summary>
        public ScopeNode RootNode
        {
            get { return _rootNode; }
            set
            {
                _rootNode = value;
                if (value != null)
                    value.SnapIn = this;
            }
        }

        public bool IsModified { get; set; }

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

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnLoadCustomData(AsyncStatus status, byte[] persistenceData)
        {
        }

        protected virtual byte[] OnSaveCustomData(SyncStatus status)
        {
            return null;
        }

        protected virtual bool OnShowInitializationWizard()
        {
            return true;
        }

        protected virtual void OnShutdown(AsyncStatus status)
        {
        }
    }
}
