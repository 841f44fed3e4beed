/*
 * Wraps a client SmartListMethod behind ISmartListMethod. Name reads, and filter reads and writes,
 * go straight to the wrapped object, so a filter assigned here is the one that list method holds.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Client.Filters;

    /// <summary>
    /// Proxy for <see cref="ISmartListMethod"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartListMethodProxy : ISmartListMethod, IWrap<SmartListMethod>
    {
        public SmartListMethodProxy(SmartListMethod listMethod)
        {
            WrappedObject = listMethod;
        }

        /// <inheritdoc />
        public SmartListMethod WrappedObject { get; private set; }

        /// <inheritdoc />
        public string Name
        {
            get { return WrappedObject.Name; }
        }

        /// <inheritdoc />
        public Filter Filter
        {
            get
            {
                return WrappedObject.Filter;
            }

            set
            {
                // Assigns directly to the wrapped method, so every holder of the same
                // SmartListMethod sees this filter.
                WrappedObject.Filter = value;
            }
        }
    }
}
