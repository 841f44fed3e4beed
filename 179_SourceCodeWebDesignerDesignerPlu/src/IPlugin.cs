/*
 * Defines the contract a host uses to drive a plugin page. The host initializes it from XML and
 * object strings, asks CanFinish before collecting the result as XML, display text and return
 * type, and reads flags that shape the context browser and window sizing. Activation, resize and
 * parent-type notifications arrive through the On and Set methods, and IDisposable lets the host
 * release it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SourceCode.WebDesigner.DesignerPlugin
{
    public interface IPlugin:IDisposable
    {
        void Initialize(string xmlData, string objectData);
        
        void NotifyHostWhenInitialized(object onInitializationCompleted);
        
        event EventHandler<KeyEventArgs> KeyDown;

        bool CanFinish(bool showMessage);
        
        string GetResultXml();
        
        string GetResultDisplayText();
        
        string GetResultReturnType();

        int HelpId { get; }
        
        string ContextBrowserType { get; }
        
        bool RequiresContextBrowser { get; }
        
        bool IsMinMaxButtonEnabled { get; }
        
        void OnPageSizeMaximized(Size newSize);
        
        void OnPageSizeRestored();
        
        bool ShowDataFieldsInContextBrowser { get; }
        
        bool ShowReferenceFieldsInContextBrowser { get; }

        bool RequiresUsersSearch { get; }

        void OnActivate(object wizardContainer, object parent, object[] allPages);

        bool WaitForAsynchronousIsComplete();

        /// <summary>
        /// Takes the completion callback as an object, so implementers must cast it to whatever
        /// delegate type they expect.
        /// </summary>
        void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod);

        void SetParentType(string parentType, bool parentExtendedStringDragDrop);
    }
}
