/*
 * Exception raised when product configuration paths or a required entry are missing; its message
 * names the node, when given, and the application's own config file path.
 */
using System;
using System.Configuration;
using System.Web;
using SourceCode.Framework;

namespace SourceCode.Configuration
{
	[Serializable]
	public class ConfigurationNotInitializedException : Exception
	{
		/// <summary>
		/// Passes a null node name, so the message is built without one.
		/// </summary>
		public ConfigurationNotInitializedException() : this(null)
		{
		}

        public ConfigurationNotInitializedException(string nodeName) : base(BuildExceptionMessage(nodeName))
        {
        }

        private static string BuildExceptionMessage(string nodeName)
        {
            string configFilePath = null;

            // Any failure while opening the config is swallowed, so building the message does not
            // throw for that reason; the path is simply left null.
            try
            {
                System.Configuration.Configuration config = null;
                if (HttpContext.Current != null)
                {
                    config = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
                }
                else
                {
                    config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                }

                if (config != null)
                {
                    configFilePath = config.FilePath.ToString();
                }
            }
            catch { }

            string message = string.Format(Resources.ConfigurationNotInitializedExceptionMessage, nodeName, configFilePath);

            return message;
        }
	}
}
