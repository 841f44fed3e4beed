namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;
    using System;

    /// <summary>
    /// Proxy for <see cref="ISmartProperty"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartPropertyProxy : ISmartProperty, ICloneable, IWrap<SmartProperty>
    {
        #region Constructors

        /// <summary>
        /// With this constructor WrappedObject stays null, so any member access throws until one is
        /// set.
        /// </summary>
        public SmartPropertyProxy()
        {
        }

        public SmartPropertyProxy(SmartProperty subject)
        {
            WrappedObject = subject;
        }

        #endregion

        #region Public Methods

        public string Value
        {
            get
            {
                return WrappedObject.Value;
            }
            set
            {
                WrappedObject.Value = value;
            }
        }

        #endregion

        /// <inheritdoc />
        public SmartProperty WrappedObject { get; private set; }

        private string _name;

        public string Name
        {
            // The client's SmartProperty.Name cannot be set from here, so a name set on the proxy
            // is kept by the proxy and read in place of the wrapped property's.
            get { return _name ?? WrappedObject.Name; }
            set { _name = value; }
        }

        public object Clone()
        {
            // The clone wraps a client clone, so changes to it do not reach the original property.
            return new SmartPropertyProxy(WrappedObject.Clone()) { _name = _name };
        }
    }
}
