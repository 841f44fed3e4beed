/*
 * Builds a one-line debugger text for a persistable object: its runtime type name, then either ",
 * Container=null" or the container's runtime type name in quotes. For example, an object of type A
 * inside a container of type B gives A, Container="B".
 */
namespace SourceCode.Framework
{
    internal struct DebuggerDisplayPersistableObjectProxy
    {
        PersistableObject _persistableObject;

        public DebuggerDisplayPersistableObjectProxy(PersistableObject persistableObject)
        {
            _persistableObject = persistableObject;
        }

        public override string ToString()
        {
            string text = _persistableObject.GetType().Name;
            if (_persistableObject.Container == null)
            {
                text += string.Format(", Container=null");
            }
            else
            {
                text += string.Format(", Container=\"{0}\"", _persistableObject.Container.GetType().Name);
            }
            return text;
        }
    }
}
