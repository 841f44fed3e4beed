/*
 * Drag-and-drop expression element with editable text, focus set by cursor position, a text width
 * measured to the selection, and XML output.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Sourcecode.WebDesigner.Designer.DragDrop;


namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IExpressionObject : IDragDrop
    {
        void SetFocus(int textCursorPosition);

        string TextValue { get; set; }
        
        double GetCurrentTextWidthToSelection();

        string GetXml();

        bool HasFocus { get; }
    }
}
