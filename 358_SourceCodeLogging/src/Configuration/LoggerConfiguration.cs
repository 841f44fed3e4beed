/*
 * Reads an XML logging configuration into an existing Logger, changing a setting only where the
 * root element carries that attribute, then building extensions, scoped log locations and message
 * templates in that order. The Logger creates each extension, and the extension receives its
 * properties and filters. It is registered only after its Init returns true. All attribute parsing
 * goes through the two Read helpers, which fall back to the value passed in when the attribute is
 * absent.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using SourceCode.Logging.Extension;

namespace SourceCode.Logging.Configuration
{
    /// <summary>
    /// Reads a logging configuration file into a Logger:
    /// <code>
    /// &lt;Logging LogLevel="All" AsyncQueueEnabled="True" LogThreadPriority="BelowNormal" PreserveSequence="True"
    ///          IncludeStackTrace="False" AddGUID="False" RowHash="False" RowHashAlgorithm="CRC32"&gt;
    ///   &lt;Extensions&gt;
    ///     &lt;Extension Name="FileExtension" Type="SourceCode.Logging.Extension.FileExtension" AssemblyPath=""&gt;
    ///       &lt;Property Name="LogFileName" Value="HostServer.log" /&gt;
    ///       &lt;Filter Key="user" Operator="eq" Value="system" Action="Deny" /&gt;
    ///     &lt;/Extension&gt;
    ///   &lt;/Extensions&gt;
    ///   &lt;LogLocations&gt;
    ///     &lt;Scope Name="Default"&gt;
    ///       &lt;LogLocation Name="FileExtension" Active="True" LogLevel="Info" /&gt;
    ///     &lt;/Scope&gt;
    ///   &lt;/LogLocations&gt;
    ///   &lt;Messages&gt;
    ///     &lt;Message ID="1060" Severity="Info"&gt;Host address changed to {0} ({1})&lt;/Message&gt;
    ///   &lt;/Messages&gt;
    /// &lt;/Logging&gt;
    /// </code>
    /// Each extension gets its properties and filters, then Init; one whose Init fails is left out.
    /// </summary>
    public static class LoggerConfiguration
    {
        public const string DefaultFileName = "HostServerLogging.config";

        public static string DefaultPath
        {
            // This is the base directory of the current AppDomain, which is the application's
            // folder, not the process's working directory.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName); }
        }

        public static void Load(string configFilePath, Logger logger)
        {
            // A null, empty or nonexistent path is not an error, and the logger keeps the defaults
            // its constructor set.
            if (string.IsNullOrEmpty(configFilePath) || !File.Exists(configFilePath))
                return;

            XmlDocument document = new XmlDocument();
            // Malformed XML throws here, before any logger setting has been changed.
            document.Load(configFilePath);
            XmlElement root = document.DocumentElement;

            // Each Read gets the logger's current value as its fallback, so an absent attribute
            // leaves that setting as it was.
            logger.LogLevel = Read(root, "LogLevel", logger.LogLevel);
            logger.LogThreadPriority = Read(root, "LogThreadPriority", logger.LogThreadPriority);
            logger.AsyncQueueEnabled = Read(root, "AsyncQueueEnabled", logger.AsyncQueueEnabled);
            logger.PreserveSequence = Read(root, "PreserveSequence", logger.PreserveSequence);
            logger.IncludeStackTrace = Read(root, "IncludeStackTrace", logger.IncludeStackTrace);
            logger.AddGUID = Read(root, "AddGUID", logger.AddGUID);
            logger.RowHash = Read(root, "RowHash", logger.RowHash);
            // Only a present attribute replaces the algorithm set by the constructor, and a fresh
            // FileExtension instance turns the name into an algorithm.
            if (root.HasAttribute("RowHashAlgorithm"))
                logger.RowHashAlgorithm = new FileExtension().StringToHashAlgorithm(root.GetAttribute("RowHashAlgorithm"));

            foreach (XmlElement element in root.SelectNodes("Extensions/Extension"))
            {
                // If the type cannot be loaded this throws, and the extensions, locations and
                // messages after it are not read.
                IExtension extension = logger.CreateExtension(element.GetAttribute("Name"), element.GetAttribute("Type"), element.GetAttribute("AssemblyPath"));
                foreach (XmlElement property in element.SelectNodes("Property"))
                    extension.SetProperty(property.GetAttribute("Name"), property.GetAttribute("Value"));
                // Each Filter element passes its whole attribute collection, so the extension
                // decides which attributes matter.
                foreach (XmlElement filter in element.SelectNodes("Filter"))
                    extension.SetFilter(filter.Attributes);
                // An extension whose Init returns false is dropped without an error and never
                // receives messages.
                if (extension.Init())
                    logger.AddExtension(extension);
            }

            foreach (XmlElement scope in root.SelectNodes("LogLocations/Scope"))
            {
                // When the attribute is missing, Active defaults to true and LogLevel defaults to
                // Severity.All.
                foreach (XmlElement location in scope.SelectNodes("LogLocation"))
                    logger.AddLogLocation(scope.GetAttribute("Name"), location.GetAttribute("Name"), Read(location, "Active", true), Read(location, "LogLevel", Severity.All));
            }

            // A missing or non-numeric ID makes long.Parse throw. A repeated ID replaces the
            // earlier text, because AddMessage stores by indexer.
            foreach (XmlElement message in root.SelectNodes("Messages/Message"))
                logger.AddMessage(long.Parse(message.GetAttribute("ID")), Read(message, "Severity", Severity.Info), message.InnerText);
        }

        private static bool Read(XmlElement element, string name, bool value)
        {
            // Convert.ToBoolean accepts "True" or "false" in any letter case, and any other text
            // throws a FormatException.
            return element.HasAttribute(name) ? Convert.ToBoolean(element.GetAttribute(name)) : value;
        }

        private static T Read<T>(XmlElement element, string name, T value) where T : struct
        {
            // Parsing ignores case, so "info" gives Severity.Info. T must be an enum, because
            // Enum.Parse throws for other types.
            return element.HasAttribute(name) ? (T)Enum.Parse(typeof(T), element.GetAttribute(name), true) : value;
        }
    }
}
