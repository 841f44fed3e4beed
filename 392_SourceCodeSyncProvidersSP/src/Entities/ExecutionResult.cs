using SourceCode.Sync.Interfaces;
using System.Collections.Generic;

namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// The result from the Execute method of the SPO provider, which indicates whether it was successful, and if the number
    /// of sync instructions
    /// </summary>
    public sealed class ExecutionResult
    {
        /// <summary>
        /// Gets the change token.
        /// </summary>
        /// <value>The change token.</value>
        internal string ChangeToken { get; private set; }

        /// <summary>
        /// Gets the list of sync instructions.
        /// </summary>
        /// <value>The sync instructions.</value>
        internal List<ISyncInstruction> SyncInstructions { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionResult" /> class.
        /// </summary>
        internal ExecutionResult()
        {
            // This constructor leaves ChangeToken null. Callers must treat a null token as meaning
            // no token was produced, while the instruction list starts empty rather than null.
            this.SyncInstructions = new List<ISyncInstruction>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionResult" /> class.
        /// </summary>
        /// <param name="changeToken">The change token.</param>
        /// <param name="syncInstructions">The sync instructions.</param>
        internal ExecutionResult(string changeToken, List<ISyncInstruction> syncInstructions)
        {
            // The list passed in is stored as given, not copied, and may be null.
            this.ChangeToken = changeToken;
            this.SyncInstructions = syncInstructions;
        }
    }
}
