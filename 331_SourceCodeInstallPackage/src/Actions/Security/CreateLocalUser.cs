using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Security
{
    /// <summary>
    /// Creates a local user account.
    /// </summary>
    public class CreateLocalUser : SimpleAction
    {
        /// <summary>
        /// Tokens that contain the input values.
        /// </summary>
        public class Tokens : TokenPayload
        {
            /// <summary>
            /// Gets/Sets the Username.
            /// </summary>
            [InputParameter("Username")]
            [Required]
            public string Username { get; set; }

            /// <summary>
            /// Gets/Sets the Password.
            /// </summary>
            [InputParameter("Password")]
            public string Password { get; set; }

            /// <summary>
            /// Gets/Sets the User's Full Name.
            /// </summary>
            [InputParameter("FullName")]
            public string FullName { get; set; }

            /// <summary>
            /// Gets/Sets the User's Description.
            /// </summary>
            [InputParameter("Description")]
            public string Description { get; set; }
        }

        /// <summary>
        /// Tokens that contain the input values.
        /// </summary>
        public readonly Tokens InputTokens = new Tokens();

        /// <summary>
        /// Executes the SimpleAction
        /// </summary>
        /// <returns>A Boolean indicating success or failure.</returns>
        public override bool Execute()
        {
            Log.Write("Start.");

            // Every value is quoted on the net command line, so a double quote in any of them is
            // rejected before the process runs.
            if ($"{InputTokens.Username}{InputTokens.Password}{InputTokens.FullName}{InputTokens.Description}".Contains("\""))
            {
                Log.Write("User values cannot contain double quotes.");
                return false;
            }

            // The repeated spaces between the arguments are just padding. /passwordreq:No lets the
            // account be created without a password, so an empty Password is accepted.
            string arguments =
                $"user /add \"{InputTokens.Username}\" " +
                $"          \"{InputTokens.Password}\"  " +
                "          /Y  " +
                $"          /fullname:\"{InputTokens.FullName}\"  " +
                $"          /comment:\"{InputTokens.Description}\"  " +
                "          /passwordreq:No";

            // ReSharper disable once IdentifierTypo
            ProcessWrapper netSvc = new ProcessWrapper
            {
                ProcessFilename = "net",
                Arguments = arguments,
                Timeout = 3000,
                LogOutput = true
            };

            // Success depends only on the result of ProcessWrapper.Execute.
            return netSvc.Execute();
        }

        /// <summary>
        /// Populates the InputTokens and validates that all Required Tokens are provided.
        /// </summary>
        /// <param name="target">The target being executed.</param>
        /// <returns>A boolean indicating success or failure.</returns>
        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }

        /// <summary>
        /// Checks the Install Action
        /// </summary>
        /// <returns>A Boolean indicating success or failure.</returns>
        public override bool Check()
        {
            ProcessWrapper wrapper = new ProcessWrapper
            {
                ProcessFilename = "net",
                Arguments = $"user \"{InputTokens.Username?.Replace("\"", string.Empty)}\""
            };

            wrapper.Execute();

            // Matching is a case-sensitive substring search of the output, so any text that
            // contains the name counts as the user being present.
            return string.IsNullOrEmpty(InputTokens.Username) || !wrapper.Output.Contains(InputTokens.Username);
        }
    }
}
