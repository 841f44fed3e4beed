/*
 * Treats two credentials as equal when their IDs match and their FQN strings match ignoring case,
 * and hashes them the same way. A null on either side is never equal, not even null to null.
 * Default creates one shared instance on first use.
 */
using System;
using System.Collections.Generic;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
	internal class CredentialComparer : IEqualityComparer<ICredential>
	{
		static CredentialComparer m_CredentialComparer;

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
		/// The FQN is hashed ignoring case, so two credentials that Equals treats as equal
		/// hash the same.
		/// </summary>
		public int GetHashCode(ICredential credential)
		{
			Guid id = credential.ID;
			return StringComparer.OrdinalIgnoreCase.GetHashCode(credential.FullyQualifiedName.FQN) ^ id.GetHashCode();
		}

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
