namespace SourceCode.DeploymentTasks.Deployment.NotificationService
{
	using System;
	
	
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resource {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		internal Resource() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.DeploymentTasks.Deployment.NotificationService.Resource", typeof(Resource).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Notification task error: {0}.
		/// </summary>
		internal static string NotificationTask_TaskLoggerError_Error {
			get {
				return ResourceManager.GetString("NotificationTask_TaskLoggerError_Error", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Notification task completed at {0}.
		/// </summary>
		internal static string NotificationTask_TaskLoggerMessage_CompletedWithDate {
			get {
				return ResourceManager.GetString("NotificationTask_TaskLoggerMessage_CompletedWithDate", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Notification task error: {0} at {1}.
		/// </summary>
		internal static string NotificationTask_TaskLoggerMessage_ErrorWithDate {
			get {
				return ResourceManager.GetString("NotificationTask_TaskLoggerMessage_ErrorWithDate", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Notification task was not completed at {0}.
		/// </summary>
		internal static string NotificationTask_TaskLoggerMessage_NotCompletedWithDate {
			get {
				return ResourceManager.GetString("NotificationTask_TaskLoggerMessage_NotCompletedWithDate", resourceCulture);
			}
		}
		
		/// <summary>
		///   Looks up a localized string similar to Notification task started at {0}.
		/// </summary>
		internal static string NotificationTask_TaskLoggerMessage_StartedWithDate {
			get {
				return ResourceManager.GetString("NotificationTask_TaskLoggerMessage_StartedWithDate", resourceCulture);
			}
		}
	}
}
