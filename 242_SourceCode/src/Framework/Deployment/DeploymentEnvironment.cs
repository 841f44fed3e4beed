/*
 * Holds a named deployment environment with its own string property collection and a
 * back-reference to the package it belongs to, which only code in the same assembly can set.
 * Disposal clears the properties and drops every reference, and the public Dispose runs that
 * cleanup once, guarded by the disposed flag.
 */
using System;

namespace SourceCode.Framework.Deployment
{
	public class DeploymentEnvironment : IDisposable
	{
		string _name;
        DeploymentPackage _package;
		DeploymentEnvironmentPropertyCollection _properties;
		bool _isDisposed;

        internal DeploymentEnvironment(string name)
		{
            // An empty name is rejected as well, with the same exception type as a null one.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
			_name = name;

			_properties = new DeploymentEnvironmentPropertyCollection(this);
		}

        public DeploymentPackage Package
        {
            get { return _package; }
            internal set { _package = value; }
        }

		public string Name
		{
			get { return _name; }
		}

		public DeploymentEnvironmentPropertyCollection Properties
		{
			get 
			{
				return _properties;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (_isDisposed) return;

			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_properties != null) _properties.Clear();
			_name = null;
			_package = null;
			_properties = null;
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
	
		#endregion
	}
}
