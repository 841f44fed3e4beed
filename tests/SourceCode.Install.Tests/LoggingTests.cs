/*
 * Tests the static Log facade, in two ways. Some tests point it at a real InstallTrace with
 * Log.ReInstantiate and read the written file. Others rely on the Scratch, where Log calls reach
 * scratch.Logger, whose LogList and LoggedErrors the assertions read. Redactions registered in
 * RedactionStore apply both to logged lines and to console output of important messages.
 */
using System;
using System.IO;
using SourceCode.Install.Logging;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void InstallTraceWritesTheLogWithItsSummary()
        {
            using (var scratch = new Scratch())
            {
                var trace = new InstallTrace(scratch.Folder, "Setup");
                // From here on, static Log calls write to this trace; Finish must run before
                // reading the file, since the legend and the warning and error counts are asserted
                // afterwards.
                Log.ReInstantiate(trace);

                Log.Write("Copy {0} files", 3);
                Log.WriteWarning("Disk {0} is slow", "C");
                Log.Finish();

                var text = File.ReadAllText(trace.TraceFile);
                Assert.StartsWith(Path.Combine(scratch.Folder, "Setup"), trace.TraceFile);
                Assert.Contains("Legend:", text);
                // Each line carries the calling class and method before the formatted message.
                Assert.Contains("LoggingTests.InstallTraceWritesTheLogWithItsSummary: Copy 3 files", text);
                Assert.Contains("Logged Warning: Disk C is slow", text);
                Assert.Contains("Logged warnings: 1", text);
                Assert.Contains("Logged errors: 0", text);
            }
        }

        [Fact]
        public void RegisteredValuesAreRedactedUnlessTooShort()
        {
            using (var scratch = new Scratch())
            {
                RedactionStore.AddRedaction("s3cr3t-pw", "*Redacted: [SQLPASS]*");
                // "42" is registered but expected to stay visible in the log, being too short to
                // redact, while the longer password is replaced.
                RedactionStore.AddRedaction("42", "[ANSWER]");

                Log.Write("Connect with s3cr3t-pw as 42");

                Assert.Contains("Connect with *Redacted: [SQLPASS]* as 42", scratch.Logger.LogList);
            }
        }

        [Fact]
        public void NewTraceFileNamesFollowTheHighestOfTheDay()
        {
            using (var scratch = new Scratch())
            {
                // The first name ends in _1.log; with _1 and _7 present, the next is _8, following
                // the highest number rather than filling the gap.
                var first = InstallTrace.GetUniqueFileName(scratch.Folder, "Trace");
                File.WriteAllText(first, "");
                File.WriteAllText(first.Replace("_1.log", "_7.log"), "");

                Assert.EndsWith("_1.log", first);
                Assert.EndsWith("_8.log", InstallTrace.GetUniqueFileName(scratch.Folder, "Trace"));
            }
        }

        [Fact]
        public void MessagesWithBadFormatsKeepTheirArguments()
        {
            using (var scratch = new Scratch())
            {
                // Index 1 has no argument, so instead of failing, the raw message is kept and the
                // arguments are appended after ". Args: ".
                Log.Write("Value {1}", "a");
                // The null argument produces its own "Null param received" line, then appears as
                // NULL in the formatted text, while the extra 5 has no placeholder.
                Log.Logger.Write("Values {0}", null, 5);

                Assert.Equal("Value {1}. Args: , a", scratch.Logger.LogList[0]);
                Assert.Equal("Null param received", scratch.Logger.LogList[1]);
                Assert.Equal("Values NULL", scratch.Logger.LogList[2]);
            }
        }

        [Fact]
        public void ErrorsWithBracesAndNoArgumentsAreLogged()
        {
            using (var scratch = new Scratch())
            {
                // Braces with no arguments pass through unformatted, behind the "Logged Error: "
                // prefix.
                Log.WriteError("Unexpected token {id} in settings");

                Assert.Equal("Logged Error: Unexpected token {id} in settings", scratch.Logger.LoggedErrors[0]);
            }
        }

        [Fact]
        public void ImportantMessagesAreRedactedOnTheConsole()
        {
            using (var scratch = new Scratch())
            {
                // Console.Out is swapped for a StringWriter and restored in finally, so a failing
                // call cannot leave later tests writing into this writer.
                var console = Console.Out;
                var output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    RedactionStore.AddRedaction("imp0rtant-pw", "*Redacted: [SETUPPASS]*");
                    Log.WriteImportant("Sign in with imp0rtant-pw");
                }
                finally
                {
                    Console.SetOut(console);
                }

                // Important messages go to the console behind a "!" and pass through the same
                // redaction as logged lines.
                Assert.Contains("!Sign in with *Redacted: [SETUPPASS]*", output.ToString());
                Assert.DoesNotContain("imp0rtant-pw", output.ToString());
            }
        }
    }
}
