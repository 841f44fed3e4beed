/*
 * Hosts the workflow object browser tree view in a Visual Studio tool window and keeps the object
 * browser service's Context pointed at the root component of the active designer document.
 * Initialize subscribes to shell selection events, wraps the tree view in a ContentHolder that
 * Window hands to the shell, and gives the tree view a dialog owner handle and the service from
 * the environment. It then seeds Context from the current document frame. OnElementValueChanged
 * repeats that lookup whenever the document or window frame changes, and Dispose unsubscribes with
 * the stored cookie.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.UI;
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace SourceCode.VisualStudio
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("2827409B-AE81-4909-95D7-73E4B44360A9")]
    [ProvideToolWindow(typeof(ObjectBrowserToolWindow), Orientation = ToolWindowOrientation.Left)]
    public class ObjectBrowserToolWindow : ToolWindowPane, IVsSelectionEvents
    {
        private Workflow.Plugins.UI.ObjectBrowserTreeView _child = null;
        private IVsMonitorSelection _selection = null;
        private ContentHolder _childHolder = null;
        /// <summary>
        /// Fetched from the environment in Initialize; its Context is what the selection handlers
        /// update.
        /// </summary>
        private IObjectBrowserService _objectBrowserService = null;
        /// <summary>
        /// Cookie returned by AdviseSelectionEvents; it stays zero when Initialize never
        /// subscribed, which Dispose checks before unadvising.
        /// </summary>
        private uint _selectionCookie = 0;

        /// <summary>
        /// Standard constructor for the tool window.
        /// </summary>
        public ObjectBrowserToolWindow() :
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = SR.GetString("ObjectBrowserWindowCaption");
            this.BitmapResourceID = 301;
            this.BitmapIndex = 0;
        }

        protected override void OnClose()
        {
            if (_childHolder != null) _childHolder.Dispose();
            // Nulling the holder after disposing it lets a later Dispose call skip it.
            _childHolder = null;
            base.OnClose();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Registers this pane for selection events; the cookie is kept so Dispose can
            // unregister.
            _selection = this.GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;
            if (_selection != null)
                _selection.AdviseSelectionEvents(this, out _selectionCookie);

            // The holder, not the tree view itself, is what the Window property returns to the
            // shell.
            _childHolder = new ContentHolder(this);

            // Create the object browser.
            _child = new Workflow.Plugins.UI.ObjectBrowserTreeView();
            _childHolder.View = _child;

            IVsUIShell shell = this.GetService(typeof(IVsUIShell)) as IVsUIShell;
            IntPtr hwndPtr;
            if (shell != null)
            {
                hwndPtr = IntPtr.Zero;
                // The shell's dialog owner window is passed to the tree view only when the call
                // succeeds.
                if (ErrorHandler.Succeeded(shell.GetDialogOwnerHwnd(out hwndPtr)))
                {
                    _child.SetParentWindowHandle(hwndPtr);
                }
            }

            // Get the environment implementation to host the host client UI.
            Framework.IEnvironment env = this.GetService(typeof(Framework.IEnvironment)) as Framework.IEnvironment;
            if (env != null)
            {
                _objectBrowserService = env.GetService(typeof(Workflow.Plugins.IObjectBrowserService)) as Workflow.Plugins.IObjectBrowserService;
                // The tree view's handle is given to the service before Initialize wires the two
                // together.
                _objectBrowserService.WindowHandle = _child.WindowHandle;
                _child.Initialize(null, _objectBrowserService);
            }

            object selectedValue;
            // Seeds Context from whichever document frame is already active, so the browser is
            // filled without waiting for the next selection change.
            _selection.GetCurrentElementValue(SEC.SEID_DocumentFrame, out selectedValue);
            if (selectedValue != null && selectedValue is IVsWindowFrame)
            {
                object selectedObject;
                IVsWindowFrame frame = selectedValue as IVsWindowFrame;
                // VSFPROPID_DocView yields the document's view object; designer views expose
                // IDesignerHost through IServiceProvider.
                frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out selectedObject);

                IServiceProvider selectedDocumentProvider = selectedObject as IServiceProvider;
                if (selectedDocumentProvider != null)
                {
                    IDesignerHost hostContext = (IDesignerHost)selectedDocumentProvider.GetService(typeof(IDesignerHost));
                    // Context is reassigned only when the root component differs, and cleared when
                    // the view has no designer host.
                    if (hostContext != null && _objectBrowserService.Context != hostContext.RootComponent)
                        _objectBrowserService.Context = hostContext.RootComponent;
                    else if (hostContext == null)
                        _objectBrowserService.Context = null;
                }
            }
        }
        #region IVsSelectionEvents Members

        int IVsSelectionEvents.OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
        {
            // Command UI context changes are not used by this window.
            return VSConstants.E_NOTIMPL;
        }

        int IVsSelectionEvents.OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
        {
            // Only document and window frame changes matter here; every other element returns
            // E_NOTIMPL.
            if (elementid == SEC.SEID_DocumentFrame || elementid == SEC.SEID_WindowFrame)
            {
                // Activating this tool window itself leaves Context unchanged, so the browser
                // keeps showing the last designer's components.
                if (Frame == varValueNew)
                    return 0;

                IVsWindowFrame windowFrame = varValueNew as IVsWindowFrame;
                if (windowFrame != null)
                {
                    object selectedObject;
                    windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out selectedObject);

                    IServiceProvider selectedDocumentProvider = selectedObject as IServiceProvider;
                    if (selectedDocumentProvider != null)
                    {
                        IDesignerHost hostContext = (IDesignerHost)selectedDocumentProvider.GetService(typeof(IDesignerHost));
                        if (hostContext != null && _objectBrowserService.Context != hostContext.RootComponent)
                        {
                            // A PersistableObject root is adopted only if it is not disposed; a
                            // root of any other type is adopted as it is.
                            if ((hostContext.RootComponent is Framework.PersistableObject && !((Framework.PersistableObject)hostContext.RootComponent).IsDisposed) ||
                                (!(hostContext.RootComponent is Framework.PersistableObject)))
                                _objectBrowserService.Context = hostContext.RootComponent;
                        }
                        else if (hostContext == null && _objectBrowserService.Context != null)
                        {
                            // The new view has no designer host, so Context is cleared.
                            _objectBrowserService.Context = null;
                        }
                        return 0;
                    }
                    else if (_objectBrowserService.Context != null)
                        _objectBrowserService.Context = null;
                }
                else if (_objectBrowserService.Context != null)
                {
                    // The new value is not a window frame, for example null when no frame is
                    // active, so Context is cleared.
                    _objectBrowserService.Context = null;
                    return 0;
                }

                return 0;
            }

            return VSConstants.E_NOTIMPL;
        }

        int IVsSelectionEvents.OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld, IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
        {
            // Hierarchy selection changes are not used by this window.
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public IWin32Window Window
        {
            get
            {
                // The shell hosts the ContentHolder, which carries the tree view set as its View
                // in Initialize.
                return _childHolder;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unadvises only when a subscription was made, since the cookie stays zero
                // otherwise.
                if (_selection != null && _selectionCookie != 0)
                    _selection.UnadviseSelectionEvents(_selectionCookie);
                if (_childHolder != null) _childHolder.Dispose();
                _childHolder = null;
            }
            base.Dispose(disposing);
        }
    }
}
