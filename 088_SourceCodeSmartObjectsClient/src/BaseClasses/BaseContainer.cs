using System;
using System.Collections.Generic;
using System.Collections;


namespace SourceCode.SmartObjects.Client.BaseClasses
{
    /// <summary>
    /// Represents a base container. Many of the SmartObject objects
    /// are containers in the Client API, that contains a collection
    /// of other objects - SmartObject contains collection of 
    /// SmartProperties, SmartMethods collection of SmartParameters
    /// etc. This class, provides some handy functionality which is
    /// inherited by all the container object. All containers have
    /// a pointer to its container and each has a collection of
    /// objects. In this class we have also declared a method
    /// "DeepClone" which is implemented by each inheritee of this
    /// base class.
    /// </summary>
    public abstract class BaseContainer : IDisposable, IDeepClone
    {
        /// <summary>
        /// Holds the instance of "Container".
        /// </summary>
        private BaseContainer _container;
        
        /// <summary>
        /// Constructor of this class.
        /// </summary>
        public BaseContainer()
        {
            // A new container is not yet in any collection; Add or Insert sets this later.
            _container = null;
        }

        /// <summary>
        /// ContainedList - this is the list of objects that are
        /// contianed by the inheritee of this base class. This is
        /// a managed list of objects.
        /// </summary>
        protected internal abstract IEnumerable ContainedList { get; }

        /// <summary>
        /// Property to get/set the container of this BaseContainer.
        /// </summary>
        public BaseContainer Container
        {
            get { return _container; }
            // Only this assembly or subclasses may set it, so collections can keep the parent link
            // in step with their contents.
            protected internal set { _container = value; }
        }

        /// <summary>
        /// Virtual method <see cref="Dispose()"/>.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// A deep Clone method, which will clone this complete
        /// object.
        /// </summary>
        /// <returns></returns>
        public abstract object DeepClone();
    }
}
