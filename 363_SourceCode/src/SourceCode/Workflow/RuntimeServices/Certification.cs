/*
 * Supplies a static certificate callback that accepts a server's TLS certificate only when the
 * framework reports no policy errors. It also carries a dispose pattern whose flag records that
 * disposal has run.
 */
#region Namespaces

using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

#endregion

namespace SourceCode.Workflow.RuntimeServices
{
	/// <summary>
	/// Client certification authentication services.  Use ValidateServerCertificate for blocking acceptance of servers that have problems with their cert.
	/// </summary>
	public class Certification
	{
		#region Variables

		private bool _isDisposed;

		#endregion
		#region Construction

		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		public Certification()
		{
		}

		#endregion
		#region Methods

		/// <summary>
		/// Validation call back for the server certification.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="cert">X509Certificate certificate.</param>
		/// <param name="chain">X509Chain chain.</param>
		/// <param name="errors">SslPolicyErrors errors.</param>
		/// <returns>True when the certificate has no errors.</returns>
		public static bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
		{
			// If true, we just say no errors exist
			if (errors == SslPolicyErrors.None)
			{
				// Any flag, such as a name mismatch, a chain error or a missing certificate, falls
				// through and rejects the connection.
				return true;
			}

			// If false, we found one or more errors in the certificate so
			// there is no point in trying to verify it. Return false.
			return false;
		}

		#endregion

		#region Disposal

		/// <summary>
		/// Destructor.
		/// </summary>
		~Certification()
		{
			// The finalizer passes false so that overrides release only unmanaged state.
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Dispose method for releasing the object.
		/// </summary>
		public void Dispose()
		{
			// This guard makes every Dispose call after the first do nothing.
			if (_isDisposed)
			{
				return;
			}
			Dispose(true);
			// Stops the finalizer from running Dispose(false) again after a full disposal.
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Clean up the object.
		/// </summary>
		/// <param name="disposing">True when called from Dispose.</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Gets the Disposed state of the object.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		#endregion
	}
}
