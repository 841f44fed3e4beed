/*
 * Holds one immutable name/value pair and derives its CoreProperty from the name once, during
 * construction. Names that match no known core property map to CoreProperty.None, so any extra
 * attribute can still be carried as a plain property.
 */
using SourceCode.Sync.Identity.Enums;
using CoreProperty = SourceCode.Sync.Identity.Enums.CoreProperty;

namespace SourceCode.Sync.Providers.Legacy {
	internal sealed class SyncIdentityProperty : ISyncIdentityProperty {
		private readonly string _name;
		private readonly string _value;
		private readonly CoreProperty _coreProperty;

		#region Interface Properties
		public string Name => _name;

		public string Value => _value;

		public CoreProperty CoreProperty => _coreProperty;

		#endregion

		#region Constructors
		public SyncIdentityProperty(string name, string value) {
			_name = name;
			_value = value;
			// The mapping is computed here and stored, so CoreProperty never changes for the life
			// of the instance.
			_coreProperty = GetCoreProperty(name);
		}

		#endregion

		#region Members
		/// <summary>
		/// Matching uses string ==, which is ordinal and case-sensitive. For example, "Email" gives
		/// CoreProperty.Email, but "email" or "Mail" gives None. A null name matches no branch and
		/// also gives None. The method reads no instance state.
		/// </summary>
		internal CoreProperty GetCoreProperty(string name) {
			var coreProperty = CoreProperty.None;
			if (name == "Name") {
				coreProperty = CoreProperty.Name;

			} else if (name == "FirstName") {
				coreProperty = CoreProperty.FirstName;

			} else if (name == "LastName") {
				coreProperty = CoreProperty.LastName;

			} else if (name == "DisplayName") {
				coreProperty = CoreProperty.DisplayName;

			} else if (name == "Description") {
				coreProperty = CoreProperty.Description;

			} else if (name == "Department") {
				coreProperty = CoreProperty.Department;

			} else if (name == "Email") {
				coreProperty = CoreProperty.Email;

			} else if (name == "PhoneNumber") {
				coreProperty = CoreProperty.PhoneNumber;

			} else if (name == "MobileNumber") {
				coreProperty = CoreProperty.MobileNumber;

			} else if (name == "SipAddress") {
				coreProperty = CoreProperty.SipAddress;

			} else if (name == "ThumbnailUrl") {
				coreProperty = CoreProperty.ThumbnailUrl;

			}

			return coreProperty;
		}

		#endregion
	}
}
