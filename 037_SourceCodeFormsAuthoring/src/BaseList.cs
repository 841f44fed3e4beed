/*
 * Common base for the authoring object lists, built with or without a parent object.
 */
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    public abstract class BaseList<T> : PersistableObjectList<T>
        where T : BaseObject
    {
        protected BaseList()
        {
        }

        protected BaseList(BaseObject parent)
            : base(parent)
        {
        }
    }
}
