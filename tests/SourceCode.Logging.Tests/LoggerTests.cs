/*
 * Each test writes a Logging.config into its own temporary folder and builds a Logger from it. The
 * configured FileExtension writes test.log into that folder, and assertions read the file back
 * through the extension's QualifiedLogFileName. The tests show that scope, location level, logger
 * level, active state and user filters decide what gets written. They also cover the async queue
 * flushing on stop, message lookup and formatting by ID, ThrowLogMessage, password redaction and
 * the checksum file. Dispose deletes the folder.
 */
using System;
using System.IO;
using SourceCode.Logging;
using Xunit;

namespace SourceCode.Logging.Tests
{
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and log
        /// file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "LoggerTests" + Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // A logger read from a configuration file with one file extension writing into the test folder.
        private Logger CreateLogger(string rootAttributes, string extensionChildren, string locations, string messages = "")
        {
            // rootAttributes go on the Logging element, extensionChildren follow the two file
            // properties inside the extension, and locations and messages fill their sections.
            string config = Path.Combine(folder, "Logging.config");
            File.WriteAllText(config,
                "<Logging " + rootAttributes + "><Extensions>" +
                "<Extension Name='FileExtension' Type='SourceCode.Logging.Extension.FileExtension'>" +
                "<Property Name='LogFileName' Value='test.log' /><Property Name='LogFilePath' Value='" + folder + "' />" + extensionChildren +
                "</Extension></Extensions><LogLocations>" + locations + "</LogLocations><Messages>" + messages + "</Messages></Logging>");
            return new Logger(config);
        }

        private static string LogText(Logger logger)
        {
            string file = (string)logger.GetExtension("FileExtension").GetProperty("QualifiedLogFileName");
            // No file yet means empty text, so DoesNotContain still passes when nothing was
            // logged.
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>
        /// The Default scope sends every level from Debug up to the file.
        /// </summary>
        private const string DefaultDebug = "<Scope Name='Default'><LogLocation Name='FileExtension' Active='True' LogLevel='Debug' /></Scope>";

        [Fact]
        public void ConfiguredFileExtensionWritesTheEntryIntoItsFile()
        {
            Logger logger = CreateLogger("", "", DefaultDebug);

            logger.LogInfoMessage("Tests.Source", "Started", "Server started", "15", 15001);

            string file = (string)logger.GetExtension("FileExtension").GetProperty("QualifiedLogFileName");
            Assert.StartsWith(folder, file);
            // Fields are written quoted and comma-separated: the number 15001, then "15", the
            // title, the level Info, the source and the text.
            Assert.Contains("\"15001\",\"15\",\"Started\",\"Info\",\"Tests.Source\",\"Server started\"", File.ReadAllText(file));
        }

        [Fact]
        public void LocationLevelAndNamespaceScopeDecideWhatIsWritten()
        {
            // Default takes Warning and up; Acme.Verbose.Worker falls under the Acme.Verbose scope
            // at Debug, while Acme.VerboseOther does not and falls back to Default, where Debug is
            // dropped.
            Logger logger = CreateLogger("", "",
                "<Scope Name='Default'><LogLocation Name='FileExtension' Active='True' LogLevel='Warning' /></Scope>" +
                "<Scope Name='Acme.Verbose'><LogLocation Name='FileExtension' Active='True' LogLevel='Debug' /></Scope>");

            logger.LogInfoMessage("Other.Source", "below default level");
            logger.LogWarningMessage("Other.Source", "at default level");
            logger.LogDebugMessage("Acme.Verbose.Worker", "verbose scope debug");
            logger.LogDebugMessage("Acme.VerboseOther", "not in the scope");

            string text = LogText(logger);
            Assert.DoesNotContain("below default level", text);
            Assert.Contains("at default level", text);
            Assert.Contains("verbose scope debug", text);
            Assert.DoesNotContain("not in the scope", text);
        }

        [Fact]
        public void LoggerLevelAndInactiveLocationDropMessages()
        {
            // The logger-wide Warning level drops Info even though the location allows Debug, and
            // LogInfoMessage reports the drop by returning false.
            Logger logger = CreateLogger("LogLevel='Warning'", "", DefaultDebug);

            Assert.False(logger.LogInfoMessage("S", "under logger level"));
            logger.LogErrorMessage("S", "written error");
            // Deactivating the location stops even Error entries from being written.
            logger.SetLogLocationActive("Default", "FileExtension", false);
            logger.LogErrorMessage("S", "inactive location");

            string text = LogText(logger);
            Assert.DoesNotContain("under logger level", text);
            Assert.Contains("written error", text);
            Assert.DoesNotContain("inactive location", text);
        }

        [Fact]
        public void UserFilterDeniesOnlyTheMatchingUser()
        {
            // The Deny filter on user "bob" drops bob's entry, while alice's passes.
            Logger logger = CreateLogger("", "<Filter Key='user' Operator='eq' Value='bob' Action='Deny' />", DefaultDebug);

            logger.LogInfoMessage("S", "from bob", new MessageIdentityObject("bob", "10.0.0.1"));
            logger.LogInfoMessage("S", "from alice", new MessageIdentityObject("alice", "10.0.0.2"));

            string text = LogText(logger);
            Assert.DoesNotContain("from bob", text);
            Assert.Contains("from alice", text);
        }

        [Fact]
        public void AsyncQueueWritesQueuedEntriesByStop()
        {
            // With the async queue on, entries are written by the worker, and StopLogger must
            // flush all 250 before the state turns Stopped.
            Logger logger = CreateLogger("AsyncQueueEnabled='True'", "", DefaultDebug);
            logger.StartLogger();
            Assert.Equal(Logger.WorkerState.Running, logger.RunningState);

            for (int i = 0; i < 250; i++)
                logger.LogDebugMessage("S", "queued " + i);
            logger.StopLogger();

            Assert.Equal(Logger.WorkerState.Stopped, logger.RunningState);
            string text = LogText(logger);
            // The closing quote pins the end of the text field, so "queued 2" could not pass by
            // matching "queued 249".
            Assert.Contains("queued 0\"", text);
            Assert.Contains("queued 249\"", text);
        }

        [Fact]
        public void MessageIDIsLookedUpAndParameterised()
        {
            // ID 1060 has a Warning message with {0} and {1}, so the entry is written at Warning
            // with the ID put before the formatted text.
            Logger logger = CreateLogger("", "", DefaultDebug, "<Message ID='1060' Severity='Warning'>Host address changed to {0} ({1})</Message>");

            logger.LogMessage("Host", 1060L, new[] { "srv", "10.1.1.1" });

            Assert.Contains("\"Warning\",\"Host\",\"1060 Host address changed to srv (10.1.1.1)\"", LogText(logger));
            // ID 7 has no message in the table, so the result is the ID and the parameters joined
            // by spaces.
            Assert.Equal("7 a b", logger.GetMessageAndParseObjFromID(7, new[] { "a", "b" }).MessageString);
        }

        [Fact]
        public void ThrowLogMessageLogsAndThrows()
        {
            Logger logger = CreateLogger("", "", DefaultDebug);

            // ID 42 is not in the table either, so the text is "42 failed"; it is written at Error
            // before the LoggerException is thrown.
            LoggerException e = Assert.Throws<LoggerException>(() => logger.ThrowLogMessage("S", 42, new[] { "failed" }));

            Assert.Equal("42 failed", e.Message);
            Assert.Contains("\"Error\",\"S\",\"42 failed\"", LogText(logger));
        }

        [Fact]
        public void PasswordsAreRedactedBeforeWriting()
        {
            Logger logger = CreateLogger("", "", DefaultDebug);

            // The Password value in the connection-string text is replaced before the entry
            // reaches the file.
            logger.LogInfoMessage("S", "Server=db;User=sa;Password=Secret1;");

            string text = LogText(logger);
            Assert.DoesNotContain("Secret1", text);
            Assert.Contains("Password=[Redacted Password]", text);
        }

        [Fact]
        public void ConfiguredHashAlgorithmWritesTheChecksumFile()
        {
            // The MD5 setting writes a checksum file beside the log, with the .MD5 extension,
            // naming the log file in quotes.
            Logger logger = CreateLogger("", "<Property Name='HashAlgorithm' Value='MD5' />", DefaultDebug);

            logger.LogInfoMessage("S", "Hashed entry");

            string file = (string)logger.GetExtension("FileExtension").GetProperty("QualifiedLogFileName");
            string checksum = Path.ChangeExtension(file, ".MD5");
            Assert.True(File.Exists(checksum));
            Assert.Contains("\"" + file + "\"", File.ReadAllText(checksum));
        }
    }
}
