#region

using SourceCode.Hosting.Client.BaseAPI;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    #region Overrides of BaseAPI

    /// <summary>
    /// Exposes the protected remote call methods of BaseAPI under public names.
    /// </summary>
    internal class RemoteHostServer : BaseAPI {
        /// <summary>
        ///   Gets the remote call.
        /// </summary>
        /// <param name = "TypeName"> Name of the type.</param>
        /// <param name = "MethodName"> Name of the method.</param>
        /// <param name = "Parameters"> The params.</param>
        /// <param name = "NullList"> The null list.</param>
        /// <returns> </returns>
        public object RemoteHostServerCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList) {
            // Sends the call without session context. NullList is passed through unchanged next to
            // Parameters.
            return RemoteCall(TypeName, MethodName, Parameters, NullList);
        }

        /// <summary>
        /// Same as RemoteHostServerCall, but goes through the session-bound remote call.
        /// </summary>
        public object RemoteHostServerSessionCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList) {
            return RemoteSessionCall(TypeName, MethodName, Parameters, NullList);
        }
    }

    #endregion
}
