#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using SourceCode.Hosting.Server.Interfaces;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    #region HostTypeLoader class

    /// <summary>
    /// Utility class used to load and control the lifetime of hostable types
    /// </summary>
    internal partial class HostTypeLoader : HostBase {
        /// <summary>
        /// Initializes a new instance of the HostTypeLoader class
        /// </summary>
        /// <param name="FrameWorkContext">Reference to a Framework implementation instance</param>
        public HostTypeLoader(IFramework FrameWorkContext) : base(FrameWorkContext) {
        }

        /// <summary>
        /// Finds all hostable types of a hierarchy hosted by the framework instance
        /// Calls Init on the instances passing the framework instance as argument
        /// Registers the instances with the framework using the interface name
        /// </summary>
        /// <param name="InterfaceName">The name of an interface that all hosted types and services should implement</param>
        public void InitAndEnrollHostableTypes(string InterfaceName) {
            int Index;
            // Every type the framework reports is handled, in the order given; an empty array
            // enrolls nothing.
            var hostableTypes = m_FrameWorkContext.ListHostedTypes();

            for(Index = 0; Index < hostableTypes.Length; Index++) {
                // An exception here stops the loop, so the types after the one that failed are not
                // enrolled.
                InitAndEnrollHostableType(hostableTypes[Index], InterfaceName);
            }
        }

        /// <summary>
        /// Checks if a specific type is the same or inherited from a certain type
        /// </summary>
        /// <param name="typeObj">Reference type</param>
        /// <param name="criteriaObj">Type to check</param>
        /// <returns>True if the type matches, False otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsAssignableFrom(Type typeObj, object criteriaObj) {
            // criteriaObj must be a Type, or the cast throws InvalidCastException. Argument order
            // matters: true when criteriaObj equals typeObj or derives from it or implements it.
            // The object parameter fits the shape of a type-filter callback.
            return (typeObj.IsAssignableFrom((Type) criteriaObj));
        }

        /// <summary>
        /// Only attributes declared directly on the type are read (inherit is false). Returns one
        /// dependency name per attribute, and an empty list when there are none.
        /// </summary>
        private List<string> GetHostedServerDependencyAttribute(Type hostableType) {
            int Index;
            var returnObj = new List<string>();
            var Attributes =
                (HostedServerDependencyAttribute[])hostableType.GetCustomAttributes(typeof (HostedServerDependencyAttribute),
                    false);
            for(Index = 0; Index < Attributes.Length; Index++) {
                returnObj.Add(Attributes[Index].Dependency);
            }

            return (returnObj);
        }
    }

    #endregion
}
