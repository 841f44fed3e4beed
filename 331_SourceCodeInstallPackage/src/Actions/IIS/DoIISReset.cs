// ReSharper disable ExplicitCallerInfoArgument
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions.Windows;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <inheritdoc />
    /// <summary>
    /// Does an iisreset.
    /// </summary>
    public class DoIISReset : SimpleAction
    {
        /// <inheritdoc />
        public override TargetParameterCollection TargetParameters => this.InputTokens.TargetParameters;

        /// <summary>
        /// Performs an IISReset
        /// </summary>
        public static void Reset()
        {
            // Start begins with its own Stop, so a reset runs Stop twice, then starts the IIS
            // controller and the W3SVC and WAS services.
            Stop();
            Start();
        }

        /// <summary>
        /// Stops and then starts IIS and its services.
        /// </summary>
        public static void Start()
        {
            Log.Write("Start IIS");
            Stop();
            SourceCode.Install.Windows.IISController.Start();
            StartService.Start("W3SVC");
            StartService.Start("WAS");
        }

        /// <summary>
        /// Stops IIS.
        /// </summary>
        public static void Stop()
        {
            Log.Write("Stop IIS:");
            SourceCode.Install.Windows.IISController.Stop();
        }

        /// <summary>
        /// Besides numbers, these member names are the only Option text Enum.Parse accepts, and it
        /// matches them case-sensitively: "reset" throws. "5" parses to a value with no member,
        /// matches no case, and Execute logs completion and returns true with nothing done.
        /// </summary>
        public enum Option
        {
            Reset,
            Stop,
            Start
        }

        public class Tokens : TokenPayload
        {
            [InputParameter("Option"), Default("Reset")]
            public string Option { get; set; }
        }

        /// <summary>
        /// Populate fills this field, and its TargetParameters are what the action exposes, so the
        /// Tokens class defines the action's inputs.
        /// </summary>
        public Tokens InputTokens = new Tokens();

        /// <inheritdoc />
        public override bool Execute()
        {
            Log.Write($"Run IIS Action, Option: {InputTokens.Option}");
            // A null Option throws ArgumentNullException and unknown text throws
            // ArgumentException. Neither is caught here, so Execute only ever returns true.
            switch ((Option)Enum.Parse(typeof(Option), InputTokens.Option))
            {
                case Option.Reset:
                    Reset();
                    break;
                case Option.Stop:
                    Stop();
                    break;
                case Option.Start:
                    Start();
                    break;
            }

            Log.Write("Action complete");
            return true;
        }

        /// <inheritdoc />
        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
    }
}
