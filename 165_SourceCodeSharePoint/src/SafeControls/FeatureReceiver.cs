/*
 * Handles activation and deactivation of a feature whose parent is a web application, by
 * scheduling the timer job that adds or removes the application pages safe controls. Both handlers
 * log an information message before scheduling. Any exception is logged instead of rethrown, so
 * activation or deactivation completes even when scheduling fails. The job name comes from the web
 * application id, so the add and remove jobs for one web application share a name and replace each
 * other.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using SourceCode.SharePoint.JobDefinitions;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.SafeControls
{
	public class FeatureReceiver : SPFeatureReceiver
	{
		public override void FeatureActivated(SPFeatureReceiverProperties properties)
		{
			try
			{
				// If the feature's parent is not a web application, spWebApp is null. The next use
				// then throws, and the catch below logs the error.
				SPWebApplication spWebApp = properties.Feature.Parent as SPWebApplication;

				using (Logger logger = new Logger())
				{
					logger.Level = new[] { LogLevel.Information, LogLevel.Warnings, LogLevel.Errors, LogLevel.Debug };
					logger.Verbosity = LogVerbosity.Detailed;
					// This is logged before the job is scheduled, so the message appears even if
					// scheduling then fails.
					logger.LogInformation(LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.ApplicationPages Safe Control added for " + spWebApp.DisplayName);
				}

				WebApplicationConfiguration.AddSafeControls(spWebApp, "WebApplicationConfiguration_" + spWebApp.Id.ToString());
			}
			catch (Exception ex)
			{
				using (Logger logger = new Logger())
				{
					logger.Level = new[] { LogLevel.Information, LogLevel.Warnings, LogLevel.Errors, LogLevel.Debug };
					logger.Verbosity = LogVerbosity.Detailed;
					logger.LogError(LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.SafeControls.FeatureReceiver", "FeatureActivated", ex);
				}
			}
		}

		public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
		{
			try
			{
				SPWebApplication spWebApp = properties.Feature.Parent as SPWebApplication;

				using (Logger logger = new Logger())
				{
					logger.Level = new[] { LogLevel.Information, LogLevel.Warnings, LogLevel.Errors, LogLevel.Debug };
					logger.Verbosity = LogVerbosity.Detailed;
					logger.LogInformation(LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.ApplicationPages Safe Control removed for " + spWebApp.DisplayName);
				}
				// Uses the same job name as activation, so a pending add job for this web
				// application is deleted before the remove job is queued.
				WebApplicationConfiguration.RemoveSafeControls(spWebApp, "WebApplicationConfiguration_" + spWebApp.Id.ToString());
			}
			catch (Exception ex)
			{
				using (Logger logger = new Logger())
				{
					logger.Level = new[] { LogLevel.Information, LogLevel.Warnings, LogLevel.Errors, LogLevel.Debug };
					logger.Verbosity = LogVerbosity.Detailed;
					logger.LogError(LogSourceTypes.K2SharePoint, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.SafeControls.FeatureReceiver", "FeatureDeactivating", ex);
				}
			}
		}

		/// <summary>
		/// Install and uninstall do no work; web.config changes follow only activation and
		/// deactivation.
		/// </summary>
		public override void FeatureInstalled(SPFeatureReceiverProperties properties)
		{
		}

		public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
		{
		}
	}
}
