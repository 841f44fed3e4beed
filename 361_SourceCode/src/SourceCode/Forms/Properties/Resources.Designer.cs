using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security;

namespace SourceCode.Forms.Properties {
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	[CompilerGenerated]
	internal class Resources {

		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("SourceCode.Forms.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string ErrorArgumentEmpty => ResourceManager.GetString("ErrorArgumentEmpty", resourceCulture);

		internal static string ErrorArgumentInvalid => ResourceManager.GetString("ErrorArgumentInvalid", resourceCulture);

		internal static string ErrorArgumentNull => ResourceManager.GetString("ErrorArgumentNull", resourceCulture);

		internal static string ErrorArgumentNullOrEmpty => ResourceManager.GetString("ErrorArgumentNullOrEmpty", resourceCulture);

		internal static string ErrorArgumentTypeShouldBeAnEnum => ResourceManager.GetString("ErrorArgumentTypeShouldBeAnEnum", resourceCulture);

		internal static string ErrorAssociationPropertyMissing => ResourceManager.GetString("ErrorAssociationPropertyMissing", resourceCulture);

		internal static string ErrorAsyncOperationFailed => ResourceManager.GetString("ErrorAsyncOperationFailed", resourceCulture);

		internal static string ErrorAttributeNotSupported => ResourceManager.GetString("ErrorAttributeNotSupported", resourceCulture);

		internal static string ErrorCouldNotDetermineUserPrincipalName => ResourceManager.GetString("ErrorCouldNotDetermineUserPrincipalName", resourceCulture);

		internal static string ErrorElementNotSupported => ResourceManager.GetString("ErrorElementNotSupported", resourceCulture);

		internal static string ErrorFailedToApplyTokenToConnection => ResourceManager.GetString("ErrorFailedToApplyTokenToConnection", resourceCulture);

		internal static string ErrorFailedToDecryptToken => ResourceManager.GetString("ErrorFailedToDecryptToken", resourceCulture);

		internal static string ErrorFailedToGetResource => ResourceManager.GetString("ErrorFailedToGetResource", resourceCulture);

		internal static string ErrorFormsIdentityExpected => ResourceManager.GetString("ErrorFormsIdentityExpected", resourceCulture);

		internal static string ErrorMaxConnectionPoolSizeReached => ResourceManager.GetString("ErrorMaxConnectionPoolSizeReached", resourceCulture);

		internal static string ErrorObjectDisposed => ResourceManager.GetString("ErrorObjectDisposed", resourceCulture);

		internal static string ErrorPropertyNotSupported => ResourceManager.GetString("ErrorPropertyNotSupported", resourceCulture);

		internal static string ErrorRemoteCacheUpdateFailed => ResourceManager.GetString("ErrorRemoteCacheUpdateFailed", resourceCulture);

		internal static string ErrorRemoteCacheUpdateFailedToComplete => ResourceManager.GetString("ErrorRemoteCacheUpdateFailedToComplete", resourceCulture);

		internal static string ErrorRemoteCacheUpdateFailedToStart => ResourceManager.GetString("ErrorRemoteCacheUpdateFailedToStart", resourceCulture);

		internal static string event_RequestFormStart => ResourceManager.GetString("event_RequestFormStart", resourceCulture);

		internal static string event_RequestFormStop => ResourceManager.GetString("event_RequestFormStop", resourceCulture);

		internal static string event_RequestViewStart => ResourceManager.GetString("event_RequestViewStart", resourceCulture);

		internal static string event_RequestViewStop => ResourceManager.GetString("event_RequestViewStop", resourceCulture);

		internal static string LegacyFormProperties => ResourceManager.GetString("LegacyFormProperties", resourceCulture);
	}
}
