using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Web
{
    /// <summary>
    /// This class provides methods for managing the IIS web.config file.
    /// </summary>
    public static class WebConfig
    {
	    /// <summary>
	    /// Determines whether a specific collection element exists in the web.config.
	    /// </summary>
	    /// <param name="virutalPath">The virtual path to the site.</param>
	    /// <param name="section">The section to check in the web.config.</param>
	    /// <param name="matchAttribute">The child element to match.</param>
	    /// <param name="matchValue">The value of the child element.</param>
	    /// <returns></returns>
	    [AvailableAsVariable]
		public static bool CollectionElementExists(string virutalPath, string section, string matchAttribute, string matchValue)
	    {
			var rtn = GetCollectionElement(virutalPath, section, matchAttribute, matchValue) != null;
			Log.Write($"Done. Element exists: {rtn}");
			return rtn;
	    }

		/// <summary>
		/// Gets the collection element from the web.config of the specified IIS site.
		/// </summary>
		/// <param name="virtualPath">The virtual path to the site.</param>
		/// <param name="section">The section to check in the web.config.</param>
		/// <param name="matchAttribute">The child element to match.</param>
		/// <param name="matchValue">The value of the child element.</param>
		/// <returns></returns>
	    public static XElement GetCollectionElement(string virtualPath, string section, string matchAttribute, string matchValue)
	    {
		    XElement elementMatch = null;

		    try
		    {
				Log.Write("Get web config collection element. Params:");
		        Log.Write($"Virtual Path: {virtualPath}");
		        Log.Write($"Section: {section}");
				Log.Write($"Attribute Name: {matchAttribute}");
				Log.Write($"Attribute Value: {matchValue}");

			    var parameters = $"list config \"{virtualPath}\" /section:\"{section}\" /xml";

			    var appCmd = new ProcessWrapper
			    {
					Arguments = parameters,
					Timeout = Settings.ShortProcessTimeOutInMilliseconds / 4
			    };

			    if (appCmd.ExecuteAppCmd())
			    {
				    // The first descendant anywhere in the section is matched, comparing the
				    // attribute value case-insensitively; a null matchValue throws and is logged,
				    // and the result is null.
				    elementMatch = XDocument.Parse(appCmd.Output).Root?.Descendants()
					    .FirstOrDefault(elem => elem.Attribute(matchAttribute)?.Value.ToLowerInvariant() == matchValue.ToLowerInvariant());
			    }
		    }
		    catch (Exception ex)
		    {
			    Log.Write($"Could not get a mathing element. Exception: {ex.Message}");
		    }

			Log.Write($"Done. Result: {elementMatch?.ToString() ?? "No Element Found"}");

			return elementMatch;
	    }

		/// <summary>
		/// Gets the specified configuration property of the specified IIS site.
		/// </summary>
		/// <param name="virtualPath">The virtual path for the site.</param>
		/// <param name="section">The section.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>
		/// Returns a configuration property.
		/// </returns>
		public static string GetConfigurationProperty(string virtualPath, string section, string propertyName)
		{
			var sPropertyVal = string.Empty;

			try
			{
				Log.Write("Parameters:");
				Log.Write($"Virtual Path: {virtualPath}");
				Log.Write($"Section: {section}");
				Log.Write($"Property Name: {propertyName}");

				var strParams = $"list config \"{virtualPath}\" /section:\"{section}\" /text:{propertyName}";

			    var appCmd = new ProcessWrapper
			    {
					Arguments = strParams,
					Timeout = Settings.ShortProcessTimeOutInMilliseconds / 4
			    };

				if (appCmd.ExecuteAppCmd())
				{
					// The raw text output of the tool is returned with surrounding whitespace
					// trimmed.
					sPropertyVal = appCmd.Output.Trim();
				}
			}
			catch (Exception ex)
			{
				Log.Write($"Could not get a mathing element. Exception: {ex.Message}");
			}

			Log.Write($"Done. Result: {sPropertyVal}");

			return sPropertyVal;			
		}

		/// <summary>
		/// Sets the configuration setting.
		/// </summary>
		/// <param name="sitePath">The site path.</param>
        /// <param name="section">The section name in the web.config file.</param>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The value to set for the property.</param>
		/// <param name="unlockLevel">Specify the unlock level. Can be OVR, Machine, or App.</param>
		/// <param name="commitLevel">Specify the commit level. Can be OVR, Machine, or App.</param>
		public static bool SetConfig(string sitePath, string section, string property, string value, string unlockLevel, string commitLevel)
        {

			// Unlocking happens first so that a locked section can be set; when no unlock level is
			// given, this step counts as success.
			var result = !string.IsNullOrEmpty(unlockLevel)
			    ? ProcessWrapper.ExecuteSimpleAppCmd(string.Format("unlock config \"{0}\" /section:{1} /commit:{2}", sitePath, section, unlockLevel))
			    : true;

		    var commitStr = !string.IsNullOrEmpty(commitLevel) ? string.Format("/commit:{0}", commitLevel) : string.Empty;

			// The path and value are quoted, so a path or value containing spaces stays a
			// single token.
			var strParams = string.Format("set config \"{0}\" /section:{1} /{2}:\"{3}\" {4}", sitePath, section, property, value, commitStr);

			// The set runs even when the unlock failed; the result is true only if both succeed.
			result &= ProcessWrapper.ExecuteSimpleAppCmd(strParams);

		    return result;
        }

        /// <summary>
        /// Adds an element to a configuration collection.
        /// </summary>
        /// <param name="sitePath">The site path.</param>
        /// <param name="section">The section name in the web.config file.</param>
        /// <param name="configurationCollection">The configuration collection element to add.</param>
        /// <param name="action">Specify the add, remove or clear.</param>
        /// <param name="unlockLevel">Specify the unlock level. Can be OVR, Machine, or App.</param>
        /// <param name="commitLevel">Specify the commit level. Can be OVR, Machine, or App.</param>
        public static bool SetConfigCollection(string sitePath, string section, string configurationCollection, CollectionModifyAction action, string unlockLevel = "", string commitLevel = "")
        {
            var rtn = true;

		    // The tool's prefixes map to the actions: "+" adds, "-" removes and "~" clears; an
		    // unknown action is logged and falls back to add.
		    var actionAppCmd = "+";
            switch (action)
            {
                case CollectionModifyAction.Add:
                    actionAppCmd = "+";
                    break;
                case CollectionModifyAction.Remove:
                    actionAppCmd = "-";
                    break;
                case CollectionModifyAction.Clear:
                    actionAppCmd = "~";
                    break;
                default:
                    Log.Write(new ArgumentOutOfRangeException(nameof(action), action, null).Message);
                    break;
            }

			if (!string.IsNullOrEmpty(unlockLevel))
            {
                var unlockStr = $"/commit:{unlockLevel}";
                rtn = ProcessWrapper.ExecuteSimpleAppCmd($"unlock config \"{sitePath}\" /section:{section} {unlockStr}");
            }

            var commitStr = !string.IsNullOrEmpty(commitLevel) ? string.Format("/commit:{0}", commitLevel) : string.Empty;

            // The prefix is joined straight to the collection text, e.g. "/+[name='x']".
            var strParams = string.Format("set config \"{0}\" /section:{1} /{2}{3} {4}", sitePath, section, actionAppCmd, configurationCollection, commitStr);
            rtn &= ProcessWrapper.ExecuteSimpleAppCmd(strParams);
            return rtn;
        }

        /// <summary>
        /// Unlocks a configuration section in a site/virtual directory.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="section">The section.</param>
        /// <param name="unlockLevel">The App Level to unlock.</param>
        public static bool UnlockConfigSection(string url, string section, string unlockLevel)
        {
            return ProcessWrapper.ExecuteSimpleAppCmd(string.Format("unlock config {0} /section:{1} /commit:{2}", url, section, unlockLevel));
        }

        /// <summary>
        /// Specifies the type of collection modification that will take place.
        /// </summary>
        public enum CollectionModifyAction
        {
            /// <summary>
            /// Sets the config collection to be added.
            /// </summary>
            Add = 0,

            /// <summary>
            /// Sets the config collection to be removed.
            /// </summary>
            Remove = 1,

            /// <summary>
            /// Sets the config collection to be cleared.
            /// </summary>
            Clear = 2
        }
    }
}
