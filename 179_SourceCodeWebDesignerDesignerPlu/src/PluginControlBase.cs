/*
 * Provides a WPF UserControl base that implements IPlugin with default answers. By default a page
 * produces no result (empty strings), always allows finishing, has help id -1, requires a context
 * browser showing data and reference fields, needs no user search and disables min/max. Initialize
 * and BeginAsynchronousIsComplete only store their arguments in protected fields, and derived
 * pages read those fields. Dispose clears the fields on its first call. NotifyHostWhenInitialized
 * is the one member every subclass must implement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceCode.WebDesigner.DesignerPlugin
{
    public abstract class PluginControlBase : UserControl, IPlugin, IDisposable
    {
        protected string _xmlData;
        protected string _objectData;
        /// <summary>
        /// Holds the callback handed to BeginAsynchronousIsComplete. Nothing in this class invokes
        /// it.
        /// </summary>
        protected object _onAsynchronousFinishedMethodDelegate;
        protected bool _onAsynchronousFinishShowMessages;
        bool _isDipsosed;

        #region IPlugin Members

        public abstract void NotifyHostWhenInitialized(object onInitializationCompleted);

        public virtual void Initialize(string xmlData, string objectData)
        {
            // Both strings are stored as given, with no parsing or null check. Subclasses
            // overriding Initialize should call the base or set these fields themselves.
            _xmlData = xmlData;
            _objectData = objectData;
        }

        public virtual event EventHandler<KeyEventArgs> KeyDown;

        public virtual bool CanFinish(bool showMessage)
        {
            return true;
        }

        public virtual string GetResultXml()
        {
            return string.Empty;
        }

        public virtual string GetResultDisplayText()
        {
            return string.Empty;
        }

        public virtual string GetResultReturnType()
        {
            return string.Empty;
        }

        public virtual int HelpId
        {
            get { return -1; }
        }

        public virtual string PageTitle
        {
            get { return string.Empty; }
        }

        public virtual string PageHeading
        {
            get { return string.Empty; }
        }

        public virtual bool RequiresIcon
        {
            get { return true; }
        }

        public virtual string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public virtual bool RequiresContextBrowser
        {
            get { return true; }
        }

        public virtual bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { }
        }

        public virtual void OnPageSizeMaximized(Size newSize)
        {

        }

        public virtual void OnPageSizeRestored()
        {

        }

        public virtual bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public virtual bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public virtual bool RequiresUsersSearch
        {
            get { return false; }
        }

        public virtual void OnActivate(object wizardContainer, object parent, object[] allPages)
        {

        }

        /// <summary>
        /// Returning false tells callers no asynchronous completion check is pending. The stored
        /// callback and flag matter only when a subclass returns true.
        /// </summary>
        public virtual bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public virtual void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            _onAsynchronousFinishedMethodDelegate = onFinishedMethod;
            _onAsynchronousFinishShowMessages = showMessages;
        }

        public virtual void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {

        }


        #endregion




        public virtual void Dispose()
        {
            // The flag makes repeated calls do nothing. Note that
            // _onAsynchronousFinishShowMessages is left unchanged.
            if (!_isDipsosed)
            {
                _isDipsosed = true;
                // Strings are reset to empty rather than null, so derived code reading them after
                // disposal gets "" instead of a null reference.
                _objectData = string.Empty;
                _xmlData = string.Empty;
                _onAsynchronousFinishedMethodDelegate = null;
            }

        }

        public bool IsDisposed
        {
            get { return _isDipsosed; }
        }
    }
}
