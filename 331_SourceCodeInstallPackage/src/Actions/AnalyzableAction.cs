using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
    /// <summary>
    /// Base for actions run as populate, then check, then execute; subclasses supply those three
    /// steps and the check message texts.
    /// </summary>
    public abstract class AnalyzableAction : ActionBase, IAnalyzableAction
    {
        /// <summary>
        ///     Gets or sets the check failed message.
        /// </summary>
        /// <value>Gets or sets the check failed message.</value>
        public string CheckFailedMessage { get; set; }

        /// <summary>
        ///     Gets or sets the check succeeded message.
        /// </summary>
        /// <value>Gets or sets the check succeeded message.</value>
        public string CheckSucceededMessage { get; set; }

        /// <summary>
        ///     The repair message the action should return.
        /// </summary>
        /// <value>Gets or sets the check additional info message.</value>
        public string CheckAdditionalInfoMessage { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance can be forced to do a repair.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance can be forced to do a repair; otherwise, <c>false</c>.
        /// </value>
        public bool CanForceRepair { get; set; }

        /// <summary>
        ///     Gets or sets the check title to place in the check message.
        /// </summary>
        /// <value>Gets or sets the check title.</value>
        public string CheckTitle { get; set; }

        /// <summary>
        /// Executes the specified <see cref="ActionBase"/> action.
        /// </summary>
        /// <returns><c>True</c> if successful; otherwise <c>False</c>.</returns>
        public override bool Execute(Target target)
        {
            //make sure the action is bound to a target
            if (target.Action == null)
            {
                //target.Action is null if the action was not declared in the package definition
                //The action was probably defined in the packagedefinition of the server package so add it here.
                target.Action = this;
            }

            // Binding must happen first, since PopulateValidateAndExecute reads the action back
            // from target.Action.
            var success = PopulateValidateAndExecute(target);
            // The raw result passes through LogWarningsErrors, so what this method returns is
            // whatever that call returns.
            return LogWarningsErrors(success, target);
        }

        public abstract bool Check();

        public abstract bool Execute();

        public abstract bool Populate(Target target);

        /// <summary>
        /// Populates, validates and executes the specified <see cref="IAnalyzableAction"/>
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns><c>True</c> if successful; otherwise <c>False</c>.</returns>
        public static bool PopulateValidateAndExecute(Target target)
        {
            // Throws NullReferenceException below if target.Action is not an IAnalyzableAction,
            // because the "as" cast yields null; that exception is raised before the try block.
            var action = target.Action as IAnalyzableAction;
            var actionName = $"{action}: {target.ID}";

            Log.WriteIndent($"Start execute standard action: {actionName}");

            var success = true;

            try
            {
                // Order matters: Check and Execute rely on values Populate loaded from the target.
                if (!action.Populate(target))
                {
                    Log.WriteError("Population of variables failed");
                    success = false;
                }
                else
                {
                    // A false Check is not a failure: the action is skipped and the result stays
                    // true.
                    if (action.Check())
                    {
                        success = action.Execute();
                    }
                    else
                    {
                        Log.Write("Check returned false, skipping action.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the three steps is logged and turned into a false result
                // instead of propagating.
                Log.Write($"Error while running action: {ex}");
                success = false;
            }

            Log.WriteUnindent($"End execute standard action: {actionName}, result: {success}");
            return success;
        }

        /// <summary>
        /// Always false, so these actions are never offered for analysis.
        /// </summary>
        public bool IsEnabledForAnalysis => false;

    }
}
