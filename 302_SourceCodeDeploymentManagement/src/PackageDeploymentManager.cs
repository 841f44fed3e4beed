/*
 * Client for the deployment server: every call goes through the inherited BaseAPI remote session
 * call to the one server type in _serverType, with the method named as a string. Sessions are
 * opened or created by name and wrapped in ClientSession. Opened session data, deployment plans
 * and sync states travel as byte arrays handled by one shared FastBinaryFormatter. Packages are
 * uploaded in 8 KB chunks as server resources, with an UploadProgress event that can cancel the
 * upload. The manager also serves itself as a service, falls back to a parent provider, and
 * deletes and disposes its connection on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Runtime.Serialization;
using SourceCode.Security.OAuth;

namespace SourceCode.Deployment.Management
{
    public class PackageDeploymentManager : BaseAPI, IServiceProvider, IDisposable
    {
        const string _serverType = "SourceCode.Deployment.Runtime.DeploymentServer";
        static readonly System.Runtime.Serialization.IFormatter _formatter = new FastBinaryFormatter();
        /// <summary>
        /// Set only by the provider constructor and cleared on Dispose. GetService hands it every
        /// service type it does not answer itself.
        /// </summary>
        IServiceProvider _parentServiceProvider;

        public PackageDeploymentManager()
        {
        }

        public PackageDeploymentManager(IServiceProvider provider) :
            this()
        {
            _parentServiceProvider = provider;
        }

        public event EventHandler<UploadEventArgs> UploadProgress;

        /// <summary>
        /// These internal new overloads forward to BaseAPI's RemoteSessionCall so other types in
        /// this assembly can call the server through this manager. The generic ones cast the
        /// returned object to T, so a mismatched type throws InvalidCastException.
        /// </summary>
        internal new object RemoteSessionCall(string TypeName, string MethodName, params object[] Parameters)
        {
            return base.RemoteSessionCall(TypeName, MethodName, Parameters);
        }

        internal new object RemoteSessionCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList)
        {
            return base.RemoteSessionCall(TypeName, MethodName, Parameters, NullList);
        }

        internal new T RemoteSessionCall<T>(string TypeName, string MethodName, params object[] Parameters)
        {
            return (T)base.RemoteSessionCall(TypeName, MethodName, Parameters);
        }

        internal new T RemoteSessionCall<T>(string TypeName, string MethodName, object[] Parameters, bool[] NullList)
        {
            return (T)base.RemoteSessionCall(TypeName, MethodName, Parameters, NullList);
        }

        /// <summary>
        /// UploadStreamSync calls the server only through these virtual wrappers. A subclass can
        /// therefore intercept resource creation, writes, commit and delete without touching the
        /// upload loop.
        /// </summary>
        protected virtual object ExecuteRemoteMethod(string TypeName, string MethodName, params object[] Parameters)
        {
            return RemoteSessionCall(TypeName, MethodName, Parameters);
        }

        protected virtual T ExecuteRemoteMethod<T>(string TypeName, string MethodName, params object[] Parameters)
        {
            return this.RemoteSessionCall<T>(TypeName, MethodName, Parameters);
        }

        public void ValidateUserRights()
        {
            RemoteSessionCall(_serverType, "ValidateUserRights");
        }

        public OAuthToken GetOAuthTokenByFQN(string fqn, Guid resourceID, string resourceAudience, bool forceTokenRefresh)
        {
            return (OAuthToken)RemoteSessionCall(_serverType, "GetOAuthTokenByFQN", fqn, resourceID, resourceAudience, forceTokenRefresh);
        }

        public IEnumerable<TypeRef> GetCategoriesAndDataWithoutRights(bool throwExceptionIfAny)
        {
            return RemoteSessionCall<IEnumerable<TypeRef>>(_serverType, "GetCategoriesAndDataWithoutRights", throwExceptionIfAny);
        }

        public IEnumerable<TypeRef> GetSPCategoriesAndDataWithoutModifyRights(bool throwExceptionIfAny)
        {
            return RemoteSessionCall<IEnumerable<TypeRef>>(_serverType, "GetSPCategoriesAndDataWithoutModifyRights", throwExceptionIfAny);
        }
        

        /// <summary>
        /// Pings the deployment server; returns false if the call fails.
        /// </summary>
        public bool Ping()
        {
            bool response = false;

            try
            {
                response = (bool)this.RemoteSessionCall(_serverType, "Ping");
            }
            catch { }

            return response;
        }

        #region Open Session
       
        public ClientSession OpenSession(string sessionName)
        {
            return OpenSession(this, sessionName, OpenSessionOptions.All);
        }

        public ClientSession OpenSession(string sessionName, OpenSessionOptions options)
        {
            return OpenSession(this, sessionName, options);
        }

        /// <summary>
        /// The server answers with an object array whose items 0 and 1 are the succeeded and failed
        /// counts, unboxed as uint. A null answer returns false and leaves both ref values as they
        /// were.
        /// </summary>
        public bool GetDeploymentResults(string sessionName, ref uint succeededDeploymentCount, ref uint failedDeploymentCount)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            object[] results = this.RemoteSessionCall<object[]>(_serverType, "GetDeploymentResults", sessionName);
            if (results == null)
                return false;

            succeededDeploymentCount = (uint)results[0];
            failedDeploymentCount = (uint)results[1];
            return true;
        }

        /// <summary>
        /// Returns false, with result null, when the server returns null for that session and mode.
        /// </summary>
        public bool GetProgress(string sessionName, SessionMode mode, out ProgressResult result)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            result = this.RemoteSessionCall<ProgressResult>(_serverType, "GetProgress", sessionName, mode);
            if (result == null)
                return false;

            return true;
        }   

        /// <summary>
        /// Throws on a null provider or name and returns null when the server sends no session
        /// data. Otherwise it wraps the data in a ClientSession bound to the provider, which the
        /// public overloads set to this manager.
        /// </summary>
        ClientSession OpenSession(IServiceProvider provider, string sessionName, OpenSessionOptions options)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            SessionData data = OpenSessionRaw(sessionName, options);
            if (data == null)
                return null;

            return new ClientSession(provider, data);
        }

        /// <summary>
        /// The server returns the session as a byte array. Null passes through as null; otherwise
        /// the shared formatter turns the bytes back into SessionData.
        /// </summary>
        internal SessionData OpenSessionRaw(string sessionName, OpenSessionOptions options)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            byte[] data = this.RemoteSessionCall<byte[]>(_serverType, "OpenSession", sessionName, options);
            if (data == null)
                return null;

            using (MemoryStream ms = new MemoryStream(data))
            {
                return (SessionData)_formatter.Deserialize(ms);
            }
        }

        #endregion
        #region Create Session
        /// <summary>
        /// Logs an Info trace before the remote call, so the entry is written even if creation then
        /// fails. Unlike OpenSession, the server returns SessionData directly rather than bytes.
        /// </summary>
        public ClientSession CreateSession(string sessionName)
        {

            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            this.LogMessage(sessionName, new LoggingData.CodeLocation("PackageDeploymentManager.cs", "public ClientSession CreateSession(string sessionName)", 0), "Create Session", System.Diagnostics.TraceLevel.Info, LoggingData.Operation.Null);

            return new ClientSession(this, this.RemoteSessionCall<SessionData>(_serverType, "CreateSession", sessionName));
        }

        public ClientSession CreateSession(string sessionName, Stream packageStream)
        {
            return CreateSession(this, sessionName, packageStream, null);
        }

        /// <summary>
        /// The server first creates an edit session by name, and the package is loaded into it
        /// afterwards with no caller state.
        /// </summary>
        public ClientSession CreateEditSession(string sessionName, Stream packageStream)
        {

            this.LogMessage(sessionName, new LoggingData.CodeLocation("PackageDeploymentManager.cs", "public ClientSession CreateEditSession(string sessionName, Stream packageStream)", 0), "Create Edit Session", System.Diagnostics.TraceLevel.Info, LoggingData.Operation.Null);

            ClientSession session = new ClientSession(this, this.RemoteSessionCall<SessionData>(_serverType, "CreateEditSession", sessionName));
            session.Load(packageStream, null);
            return session;
        }

        /// <summary>
        /// Creates the session by name, then loads the package stream into it, passing state on to
        /// Load.
        /// </summary>
        ClientSession CreateSession(IServiceProvider provider, string sessionName, Stream packageStream, object state)
        {
            ClientSession session = CreateSession(sessionName);
            session.Load(packageStream, state);
            return session;
        }


        /// <summary>
        /// Uses the same byte-array path as OpenSessionRaw: null stays null, otherwise the bytes
        /// are deserialized into a DeploymentPlan.
        /// </summary>
        internal DeploymentPlan CreateDeploymentPlan(string sessionName)
        {
            byte[] data = this.RemoteSessionCall<byte[]>(_serverType, "CreateDeploymentPlan", sessionName);
            if (data == null)
                return null;

            using (MemoryStream ms = new MemoryStream(data))
            {
                return (DeploymentPlan)_formatter.Deserialize(ms);
            }
        }
        #endregion

        #region Upload
        /// <summary>
        /// Failures of the remote delete are swallowed, so this call does not throw.
        /// </summary>
        internal void DeleteResource(int resourceId)
        {
            try
            {
                RemoteSessionCall(_serverType, "DeleteResource", resourceId);
            }
            catch { }
        }

        /// <summary>
        /// Uploads the stream from its current position as a new server resource and returns its
        /// id. Example: 20000 bytes left gives writes of 8192, 8192 and 3616 bytes and reported
        /// progress of 0, 41 and 81, then 100 after the commit.
        /// </summary>
        internal int UploadStreamSync(string resourceName, Stream stream, object state)
        {
            long origPos = stream.Position;
            int? resourceId = null;
            long streamLength = -1;
            long bytesSent = 0;

            // Find total length of stream (if supported)
            try
            {
                // Length throws on streams that cannot seek. In that case the length stays -1,
                // which UploadEventArgs reports as Progress -1.
                streamLength = stream.Length - origPos;
            }
            catch { }

            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            EventHandler<UploadEventArgs> temp = UploadProgress;
            if (temp != null)
            {
                UploadEventArgs args = new UploadEventArgs(false, streamLength, bytesSent, state);
                temp(this, args);
                // A cancel here happens before any resource exists, so there is nothing on the
                // server to delete.
                if (args.Cancel)
                    throw new OperationCanceledException(Properties.Resources.Upload_Cancelled);
            }

            try
            {
                // Once resourceId has a value, any failure or cancellation below deletes the
                // resource in the catch block.
                resourceId = ExecuteRemoteMethod<int>(_serverType, "CreateResource", resourceName);

                byte[] buffer = new byte[8192];
                int read = 0;
                while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    byte[] temp2 = buffer;
                    // A short read is copied into an exact-size array, so the server gets only the
                    // bytes read and not leftover data from the end of the buffer.
                    if (read != buffer.Length)
                    {
                        temp2 = new byte[read];
                        Buffer.BlockCopy(buffer, 0, temp2, 0, read);
                    }

                    ExecuteRemoteMethod(_serverType, "WriteToResource", resourceId.Value, temp2);
                    bytesSent += read;

                    temp = UploadProgress;
                    if (temp != null)
                    {
                        UploadEventArgs args = new UploadEventArgs(false, streamLength, bytesSent, state);
                        temp(this, args);
                        if (args.Cancel)
                            throw new OperationCanceledException(Properties.Resources.Upload_Cancelled);
                    }
                }

                // A cancel from the completed event below still throws inside the try, so even a
                // committed resource is then deleted.
                ExecuteRemoteMethod(_serverType, "CommitWriteToResource", resourceId);
                temp = UploadProgress;
                if (temp != null)
                {
                    // IsCompleted is true, so UploadEventArgs sets the total to bytesSent and
                    // reports 100 for any non-empty stream.
                    UploadEventArgs args = new UploadEventArgs(true, bytesSent, bytesSent, state);
                    temp(this, args);
                    if (args.Cancel)
                        throw new OperationCanceledException(Properties.Resources.Upload_Cancelled);
                }

                return resourceId.Value;
            }
            catch
            {
                // Errors from the cleanup delete are swallowed so that the rethrow below carries
                // the original exception.
                try
                {   
                    if (resourceId.HasValue)
                        ExecuteRemoteMethod(_serverType, "DeleteResource", resourceId.Value);
                }
                catch { }

                throw;
            }
            finally
            {
                // Restoring the start position after success or failure lets the caller read the
                // same stream again. A stream that cannot seek stays wherever reading stopped.
                if (stream.CanSeek)
                    stream.Position = origPos;
            }
        }

        #endregion

        #region Session Actions

        /// <summary>
        /// The four cancel calls share one shape: a null session name throws ArgumentNullException
        /// before any server call, and the cancelling itself is left to the server.
        /// </summary>
        internal void CancelComparisonForSession(string sessionName)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            RemoteSessionCall(_serverType, "CancelComparisonForSession", sessionName);
        }

        internal void CancelValidationForSession(string sessionName)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            RemoteSessionCall(_serverType, "CancelValidationForSession", sessionName);
        }

        internal void CancelDeploymentForSession(string sessionName)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            RemoteSessionCall(_serverType, "CancelDeploymentForSession", sessionName);
        }

        internal void CancelPackageForSession(string sessionName)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            RemoteSessionCall(_serverType, "CancelPackageForSession", sessionName);
        }

        /// <summary>
        /// The Info trace is written before the remote close, so it appears even if closing fails.
        /// </summary>
        public void CloseSession(string sessionName)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            this.LogMessage(sessionName, new LoggingData.CodeLocation("PackageDeploymentManager.cs", "public void CloseSession(string sessionName)", 0), "Close Session", System.Diagnostics.TraceLevel.Info, LoggingData.Operation.Null);
            RemoteSessionCall(_serverType, "CloseSession", sessionName);
        }

        #endregion

        /// <summary>
        /// The state makes a round trip as bytes: it is serialized with the shared formatter, sent
        /// with the session name, and the reply is deserialized. A null reply returns null.
        /// </summary>
        public SyncState Send(string sessionName, SyncState state)
        {
            if (sessionName == null)
                throw new ArgumentNullException("sessionName");

            using (MemoryStream ms = new MemoryStream())
            {
                _formatter.Serialize(ms, state);
                byte[] result = this.RemoteSessionCall<byte[]>(_serverType, "Send", sessionName, ms.ToArray());
                if (result == null)
                    return null;

                using (MemoryStream ms2 = new MemoryStream(result))
                {
                    return (SyncState)_formatter.Deserialize(ms2);
                }
            }
        }

        /// <summary>
        /// Answers IQueryContext and PackageDeploymentManager with this instance and hands every
        /// other type to the parent provider. It returns null when no parent was supplied.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IQueryContext))
                return this;
            if (serviceType == typeof(PackageDeploymentManager))
                return this;
            if (_parentServiceProvider != null)
                return _parentServiceProvider.GetService(serviceType);
            
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, DeleteConnection runs inside a using on the current Connection, so
        /// the connection is disposed after it is deleted. Both references are cleared in either
        /// case.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                using (this.Connection)
                    this.DeleteConnection();
            }

            _parentServiceProvider = null;
            this.Connection = null;
        }

        internal void SetSessionOption(string sessionName, string setting, object value)
        {
            RemoteSessionCall(_serverType, "SetSessionOption", sessionName, setting, value);
        }

        public List<ServiceObjectDifference> CompareServiceObjectsXml(string sourceSOXml, string targetSOXml)
        {
            return this.RemoteSessionCall<List<ServiceObjectDifference>>(_serverType, "CompareServiceObjectsXml", sourceSOXml, targetSOXml);
        }
    }
}
