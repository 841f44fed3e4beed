/*
 * Owns the function list for a forms manager and passes archive load and save straight to it. The
 * collection is created with a back reference to this explorer.
 */
namespace SourceCode.Forms.Management.Filters
{
    public class FunctionExplorer
    {
        internal FunctionExplorer(FormsManager manager)
        {
            Manager = manager;
            Functions = new FunctionCollection(this);
        }
        internal FormsManager Manager { get; private set; }

        public FunctionCollection Functions { get; private set; }

        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            Functions.Load(ax);
        }
        internal void Save(SourceCode.Serialization.ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            Functions.Save(ax);
        }
    }
}
