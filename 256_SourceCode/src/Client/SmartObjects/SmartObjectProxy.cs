/*
 * Wraps a client SmartObject behind ISmartObject. Its properties and list methods are exposed
 * through proxy collections that read the wrapped object on each access. MethodToExecute and
 * IsEmpty pass straight through.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Proxy for <see cref="ISmartObject"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartObjectProxy : ISmartObject, IWrap<SmartObject>
    {
        #region Constructors

        public SmartObjectProxy(SmartObject subject)
        {
            WrappedObject = subject;
            // Both collection proxies hold this same SmartObject, so values written through
            // Properties land on the object that the server later unwraps and executes.
            Properties = new SmartPropertyCollectionProxy(subject);
            ListMethods = new SmartMethodListCollectionProxy(subject);
        }

        #endregion

        #region Public Methods

        public ISmartMethodBase GetMethod(string methodName)
        {
            // Setting MethodToExecute is a side effect of fetching the method, so a later execute
            // of this object runs the method just fetched.
            WrappedObject.MethodToExecute = methodName;
            return new SmartMethodBaseProxy(WrappedObject.GetMethod(methodName));
        }

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public SmartObject WrappedObject { get; private set; }

        /// <inheritdoc />
        public string MethodToExecute
        {
            get { return WrappedObject.MethodToExecute; }
            set { WrappedObject.MethodToExecute = value; }
        }

        /// <inheritdoc />
        public bool IsEmpty
        {
            get
            {
                return WrappedObject.IsEmpty;
            }
            set
            {
                WrappedObject.IsEmpty = value;
            }
        }

        /// <inheritdoc />
        public ISmartPropertyCollection Properties { get; set; }

        /// <inheritdoc />
        public ISmartMethodListCollection ListMethods { get; set; }

        #endregion
    }
}
