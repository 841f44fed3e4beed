using System;
using System.Collections.Generic;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
	internal class CredentialComparer : IEqualityComparer<ICredential>
	{
		static CredentialComparer m_CredentialComparer;

		/// <summary>
		/// Credentials are equal when their IDs match and their FQNs match ignoring case; null on
		/// either side is never equal.
		/// </summary>
		public bool Equals(ICredential lhs, ICredential rhs)
		{
			if (lhs != null && rhs != null &&
				(lhs.ID == rhs.ID &&
				string.Equals(lhs.FullyQualifiedName.FQN, rhs.FullyQualifiedName.FQN, StringComparison.OrdinalIgnoreCase)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// FQN.GetHashCode is case-sensitive, so two credentials that Equals treats as equal but
		/// that differ only in FQN case can hash differently.
		/// </summary>
		public int GetHashCode(ICredential credential)
		{
			Guid id = credential.ID;
			return credential.FullyQualifiedName.FQN.GetHashCode() ^ id.GetHashCode();
		}

		/// <summary>
		/// Lazily created without a lock; concurrent first calls may create separate instances,
		/// which behave the same.
		/// </summary>
		public static CredentialComparer Default
		{
			get
			{
				if (m_CredentialComparer == null)
				{
					m_CredentialComparer = new CredentialComparer();
				}
				return m_CredentialComparer;
			}
		}
	}
}
