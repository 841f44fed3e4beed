/*
 * Receives key-down notifications as a single Key value rather than event args.
 */
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer.MVC
{
    public interface IKeyboardReceiver
    {
        void OnKeyDown(Key key);
    }
}
