/*
 * Gives hosted services the host's configuration by passing almost every call to the framework
 * context kept by the base class. It reads the executable's configuration file path once, during
 * construction, and keeps an in-memory, case-insensitive set of feature names that are switched
 * on. If reading that path throws, the base is disposed before the exception leaves the
 * constructor. The feature set is the only state this class owns, and every access to it takes a
 * lock on the set itself.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;

namespace SourceCode.Hosting.Server.Runtime
{
	using SourceCode.Licensing;
	using SourceCode.Hosting.Server.Interfaces;

	internal class HostConfigurationManager : HostBase, IConfigurationManager
    {
        /// <summary>
        /// Path of the running program's own configuration file, not a per-user one because the
        /// level is None; it is set once in the constructor and never changed.
        /// </summary>
        private string m_FilePath;
        /// <summary>
        /// OrdinalIgnoreCase makes "Audit" and "audit" the same feature.
        /// </summary>
        private readonly HashSet<string> m_Features = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public HostConfigurationManager(IFramework FrameWorkContext) : base(FrameWorkContext)
        {
            // The flag lets the finally block tell a normal exit from an exception without
            // catching and rethrowing it.
            bool success = false;
            try
            {
                m_FilePath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
                success = true;
            }
            finally
            {
                // The base is disposed only on failure, so a partly built object does not keep
                // what the base acquired; on success nothing is released here.
                if (!success)
                    base.Dispose(true);
            }
        }

        public virtual string AssemblyExecutionPath
        {
            get
            {
                return m_FrameWorkContext.GetAssemblyExecutionPath();
            }
        }

        public virtual string HostServerConfigFileName
        {
            get
            {
                return m_FilePath;
            }
        }

        public virtual string HostServerDBConnectionName
        {
            get
            {
                // Returns a constant name and does not read it from the file at m_FilePath.
                return "HostserverDB";
            }
        }

        public virtual int Port
        {
            get { return m_FrameWorkContext.GetPort(); }
        }

		public virtual bool UseFips
		{
			// U1 marshalling sends the bool to unmanaged callers as a single byte instead of the
			// default four-byte Win32 BOOL.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_FrameWorkContext.GetFips(); }
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsRunningAsService()
        {
            return m_FrameWorkContext.IsRunningAsService();
        }

        public virtual Dictionary<string, K2License> GetLicenses(string hostableTypeName)
        {
            return m_FrameWorkContext.GetLicenseManagerContext().GetLicenses(hostableTypeName);
        }

		public virtual int GetUserCount(string securityLabel, [MarshalAs(UnmanagedType.U1)] bool primaryOnly)
        {
            return this.m_FrameWorkContext.GetSecurityManagerContext().GetUserCount(securityLabel, primaryOnly);
        }

		public virtual int GetUserCount([MarshalAs(UnmanagedType.U1)] bool primaryOnly)
        {
            return this.m_FrameWorkContext.GetSecurityManagerContext().GetUserCount(primaryOnly);
        }

        public virtual int GetUserCount()
        {
            return this.m_FrameWorkContext.GetSecurityManagerContext().GetUserCount();
        }

        public virtual int GetActiveSessionCount()
        {
            return this.m_FrameWorkContext.GetSessionManagerContext().GetActiveSessionCount(); ;
        }
        public virtual string GetServerKey()
        {
            return this.m_FrameWorkContext.GetLicenseManagerContext().GetServerKey();
        }
        public virtual string GetFixedKey(string inData)
        {
            return this.m_FrameWorkContext.GetLicenseManagerContext().GetFixedKey(inData);
        }
        public virtual void ResetValidationCount(string licenseKey)
        {
            this.m_FrameWorkContext.GetLicenseManagerContext().ResetValidationCount(licenseKey);
        }

       public virtual K2License ValidateLicense(string licenseText, string licenseData, string licenseKey, string machineCode)
        {
            // Validation is forwarded only when the calling assembly has the same public key as
            // this assembly; any other caller gets a plain Exception instead of a result.
            return Utilities.GeneralUtils.ComparePublicKeys(System.Reflection.Assembly.GetExecutingAssembly(), System.Reflection.Assembly.GetCallingAssembly()) ?
                m_FrameWorkContext.GetLicenseManagerContext().ValidateLicense(licenseText, licenseData, licenseKey, machineCode) :
                throw new Exception("Validation called from invalid source.");
        }

		public virtual void ReconnectDB()
        {
            this.m_FrameWorkContext.ReconnectDB();
        }

        /// <summary>
        /// Features are switched on and off by the hosted services for the life of this host
        /// server; a feature no one has switched on is off.
        /// </summary>
        public virtual bool GetFeatureStatus(string featureName)
        {
            // Get and Set lock the same set, so a read never sees an Add or Remove that is only
            // half done.
            lock (m_Features)
            {
                return m_Features.Contains(featureName);
            }
        }

        public virtual void SetFeatureStatus(string featureName, bool isActive)
        {
            lock (m_Features)
            {
                // Adding a name that is already present, or removing one that is absent, changes
                // nothing, so repeated calls are harmless.
                if (isActive)
                    m_Features.Add(featureName);
                else
                    m_Features.Remove(featureName);
            }
        }
    }
}
