using System.IO;

namespace SourceCode.SmartObjects.Client.BaseClasses
{
    /// <summary>
    /// This interface defines methods allowing inheritees to save and
    /// load from a predefined stream. You should look at <see cref="Connection.Save(Stream)"/>
    /// and <see cref="Connection.Load(Stream)"/>.
    /// 
    /// This interface is implemented by <see cref="MethodBasic" /> and <see cref="SmartObjectBasic" /> classes.
    /// </summary>
    public interface ICachable
    {
        /// <summary>
        /// This method allows an object to save the "required" data in
        /// to a stream "as required". This was implemented because saving
        /// the same objects from a server is slow (in this case 
        /// <see cref="MethodBasic"/> and <see cref="SmartObjectBasic"/>),
        /// so this Save/Load functionality was introduced to allow objects
        /// to save their stuff to file and rather load that then to retrieve
        /// the same objects from a server.
        /// </summary>
        /// <param name="stream"></param>
        void Save(System.IO.Stream stream);

        /// <summary>
        /// This method allows an object to load the "required" data in
        /// to a stream "as required". This was implemented because saving
        /// the same objects from a server is slow (in this case 
        /// <see cref="MethodBasic"/> and <see cref="SmartObjectBasic"/>),
        /// so this Save/Load functionality was introduced to allow objects
        /// to save their stuff to file and rather load that then to retrieve
        /// the same objects from a server.
        /// </summary>
        /// <param name="stream"></param>
        void Load(System.IO.Stream stream);
    }

    /// <summary>
    /// This interface defines the "Deep Cloner" of an inheritee that inherits
    /// this interface. In this class, we declared the "DeepClone" method.
    /// 
    /// This interface is implemented in <see cref="BaseContainer"/> and
    /// <see cref="SmartFormButton"/> classes, although all the container classes.
    /// </summary>
    public interface IDeepClone
    {
        /// <summary>
        /// A Deep Clone copies the item to new Item - a deep clone copies all
        /// the field information to the clone.
        /// </summary>
        /// <returns></returns>
        object DeepClone();
    }
}
