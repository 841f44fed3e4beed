/*
 * Wraps a hosting-server client connection so that deployment calls can be forwarded to another
 * server. The constructor creates and opens the underlying connection once. The RemoteSessionCall
 * overloads pass a type name, a method name and an argument array straight through to the base
 * client. Dispose deletes the connection, so each instance must be disposed to release it.
 */
using System;
using System.Security.Principal;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Deployment.Runtime
{
    /// <summary>Connection unit that is used to communicate with another server</summary>
    internal class DeploymentServerConnection : BaseAPI, IDisposable
    {
        /// <summary>Creates and opens a new DSC</summary>
        /// <param name="connectionString">The connection string to the server, including the <b>Host=&lt;ServerName&gt;</b> value.</param>
        public DeploymentServerConnection(SCConnectionStringBuilder connectionString)
        {
            // Impersonating a zero token runs the connect under the process's own Windows identity
            // instead of any impersonated caller, and the previous identity is restored when the
            // using block ends.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The connection object has to exist before Open is called on it; the builder's
                // string, including its Host value, picks the target server.
                CreateConnection();
                Connection.Open(connectionString.ToString());
            }
        }

        /// <summary>Releases all resources used by the <see cref="SourceCode.Hosting.Client.BaseAPI.BaseAPI"/></summary>
        public void Dispose()
        {
            // Releases the connection created in the constructor.
            DeleteConnection();
        }

        /// <summary>Method allows the use of provided <see cref="T:SCConnection"/> objects to remote execute methods.</summary>
        /// <param name="TypeName">The name of the type to be called.</param>
        /// <param name="MethodName">The name of the method to be executed.</param>
        /// <param name="Parameters">Parameter objects to be passed to method.</param>
        public new object RemoteSessionCall(string TypeName, string MethodName, params object[] Parameters)
        {
            // Declared with new, so these overloads hide the base members and forward the
            // arguments unchanged; the params form lets callers pass arguments inline or as one
            // array.
            return base.RemoteSessionCall(TypeName, MethodName, Parameters);
        }

        /// <summary>Method allows the use of provided <see cref="T:SCConnection"/> objects to remote execute methods.</summary>
        /// <param name="TypeName">The name of the type to be called.</param>
        /// <param name="MethodName">The name of the method to be executed.</param>
        /// <param name="Parameters">Parameter objects to be passed to method.</param>
        /// <param name="NullList">An array of flags that identify whether a specific item within the <paramref name="Parameters"/> array should be <c>null</c>. The array must be the same length as <paramref name="Parameters"/> and should be <c>true</c> at any index where the parameter should be <c>null</c>, and <c>false</c> where the parameter should not be <c>null</c>.</param>
        public new object RemoteSessionCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList)
        {
            // NullList is forwarded as given; nothing here checks its length against Parameters.
            return base.RemoteSessionCall(TypeName, MethodName, Parameters, NullList);
        }

        /// <summary>Method allows the use of provided <see cref="T:SCConnection"/> objects to remote execute methods.</summary>
        /// <param name="TypeName">The name of the type to be called.</param>
        /// <param name="MethodName">The name of the method to be executed.</param>
        /// <param name="Parameters">Parameter objects to be passed to method.</param>
        public new T RemoteSessionCall<T>(string TypeName, string MethodName, params object[] Parameters)
        {
            // The result is cast to T. A null result works for a reference-type T, a result of
            // another type throws InvalidCastException, and a null result with a value-type T
            // throws NullReferenceException.
            return (T)base.RemoteSessionCall(TypeName, MethodName, Parameters);
        }

        /// <summary>Method allows the use of provided <see cref="T:SCConnection"/> objects to remote execute methods.</summary>
        /// <param name="TypeName">The name of the type to be called.</param>
        /// <param name="MethodName">The name of the method to be executed.</param>
        /// <param name="Parameters">Parameter objects to be passed to method.</param>
        /// <param name="NullList">An array of flags that identify whether a specific item within the <paramref name="Parameters"/> array should be <c>null</c>. The array must be the same length as <paramref name="Parameters"/> and should be <c>true</c> at any index where the parameter should be <c>null</c>, and <c>false</c> where the parameter should not be <c>null</c>.</param>
        public new T RemoteSessionCall<T>(string TypeName, string MethodName, object[] Parameters, bool[] NullList)
        {
            // Uses the same cast as the params overload, with NullList forwarded as given.
            return (T)base.RemoteSessionCall(TypeName, MethodName, Parameters, NullList);
        }
    }
}
