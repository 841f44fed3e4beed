using System;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// Asks the handlers of <see cref="ResolverManager.RequestResolver"/> for the resolver of an
	/// id that the manager does not hold.
	/// </summary>
	public class RequestResolverEventArgs : EventArgs
	{
		private string _resolverId;
		private IRuntimeDataResolver _resolver;

		public RequestResolverEventArgs(string resolverId)
		{
			_resolverId = resolverId;
		}

		public string ResolverId
		{
			get { return _resolverId; }
		}

		/// <summary>
		/// Gets or sets the resolver found; it stays null when no handler knows the id.
		/// </summary>
		public IRuntimeDataResolver Resolver
		{
			get { return _resolver; }
			set { _resolver = value; }
		}
	}
}
