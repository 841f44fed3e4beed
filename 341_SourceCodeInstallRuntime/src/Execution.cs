/*
 * Tracks an install run and saves or restores its recovery state. A static constructor subscribes
 * to Executor progress events so each component's latest state is known, and IsExecuting reads
 * those states. The current install mode is kept in the private store variable [EXECUTION_TYPE],
 * and the mode predicates compare against it. SaveInstallState writes component actions, the
 * failed target, completed targets and store variables to a timestamped JSON file.
 * IsRecoverableState finds the newest state file, SetRecoveryState loads it back into the store,
 * the components and ProgressCounter, and three helpers rewrite single entries of a state file in
 * place.
 */
using Newtonsoft.Json;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Runtime.Models;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Install.Runtime
{
    public static class Execution
    {
        /// <summary>
        /// Holds the last reported state for each component; entries are only overwritten, never
        /// removed, so a component counts as in progress until an event reports another state for
        /// it.
        /// </summary>
        private static Dictionary<Component, Executor.ComponentState> _componentsState;

        /// <summary>
        /// Runs once before any member is first used, so the progress handler is attached only
        /// once.
        /// </summary>
        static Execution()
        {
            _componentsState = new Dictionary<Component, Executor.ComponentState>();
            Executor.OnComponentProgress += Executor_OnComponentProgress;
        }

        private static void Executor_OnComponentProgress(ComponentEventArgs args)
        {
            _componentsState[args.Component] = args.ComponentState;
        }

        /// <summary>
        /// Returns false when no progress events have arrived yet, because the dictionary is then
        /// empty.
        /// </summary>
        public static bool IsExecuting => _componentsState.Values.Any(compState => compState == Executor.ComponentState.InProgress);

        public static void SetState(string state)
        {
            // Read back by GetCurrentInstallState, which the mode predicates below compare
            // case-insensitively.
            Store.SetVariable("[EXECUTION_TYPE]", state, VariableType.Private, false);
        }

        [CommonAttribute.AvailableAsVariable()]
        public static string GetCurrentInstallState()
        {
            var state = Store.GetVariable("[EXECUTION_TYPE]");
            // A missing or empty mode becomes "Unknown" and is logged on every call, so every
            // predicate below then returns false.
            if (string.IsNullOrEmpty(state))
            {
                Log.WriteImportant("Current install state is Unknown", ConsoleColor.DarkYellow);
                state = "Unknown";
            }

            return state;
        }

        [CommonAttribute.AvailableAsVariable()]
        public static bool IsInstallType(string typeName)
            => GetCurrentInstallState().Equals(typeName, StringComparison.InvariantCultureIgnoreCase);

        [CommonAttribute.AvailableAsVariable()]
        public static bool IsUpdate => IsInstallType(nameof(IsUpdate).Replace("Is", string.Empty));

        [CommonAttribute.AvailableAsVariable("IsClean")]
        public static bool IsCleanInstall => IsInstallType("Install");

        [CommonAttribute.AvailableAsVariable("IsCleanOrRepair")]
        public static bool IsCleanInstallOrRepair => IsCleanInstall || IsRepair;

        [CommonAttribute.AvailableAsVariable()]
        public static bool IsRepair => IsInstallType(nameof(IsRepair).Replace("Is", string.Empty));

        [CommonAttribute.AvailableAsVariable()]
        public static bool IsModify => IsInstallType(nameof(IsModify).Replace("Is", string.Empty));

        /// <summary>
        /// Reconfigure corresponds to the stored mode "Configure", not "Reconfigure".
        /// </summary>
        [CommonAttribute.AvailableAsVariable()]
        public static bool IsReconfigure => IsInstallType("Configure");

        [CommonAttribute.AvailableAsVariable("IsCleanOrReconfigure")]
        public static bool IsCleanInstallOrReconfigure => IsCleanInstall || IsReconfigure;

        /// <summary>
        /// Exposed as IsUninstall but tests the stored mode "Remove".
        /// </summary>
        [CommonAttribute.AvailableAsVariable("IsUninstall")]
        public static bool IsRemove => IsInstallType(nameof(IsRemove).Replace("Is", string.Empty));

        /// <summary>
        /// Set to true here only when SetRecoveryState succeeds.
        /// </summary>
        [CommonAttribute.AvailableAsVariable()]
        public static bool IsExecutingRecover { get; set; } = false;

        /// <summary>
        /// On true, stateFileName holds the full path of the newest matching file by last write
        /// time in UTC; on false it is empty.
        /// </summary>
        public static bool IsRecoverableState(out string stateFileName)
        {
            Log.Write("Start.");
            stateFileName = string.Empty;
            // InstallDir is filled from the [INSTALLDIR] store variable only when it is still
            // empty, before StateDir is read.
            if (string.IsNullOrEmpty(DefaultFolderPaths.InstallDir))
            {
                DefaultFolderPaths.InstallDir = Store.GetVariable("[INSTALLDIR]");
            }

            var stateDir = new DirectoryInfo(DefaultFolderPaths.StateDir);
            if (stateDir.Exists == false)
            {
                Log.Write("No state directory.");
                return false;
            }

            // Only the top level of the directory is searched; an empty match yields an empty name
            // and a false result.
            stateFileName = stateDir.GetFiles("State*.json", SearchOption.TopDirectoryOnly).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName ?? string.Empty;

            if (string.IsNullOrEmpty(stateFileName) == false)
            {
                Log.Write($"State file found: {stateFileName}");
                return true;
            }

            Log.Write("No state file found.");
            return false;
        }

        internal static void SaveInstallState(Target failedTarget)
        {
            try
            {
                var componentActions = new Dictionary<string, ComponentAction>();

                // Components whose action is Unknown are left out; a repeated component ID makes
                // Add throw, which the catch logs, and no file is written.
                foreach (var component in ComponentManager.InstallPackageComponents.Where(c => c.ComponentAction != ComponentAction.Unknown))
                {
                    componentActions.Add(component.ID, component.ComponentAction);
                }

                // Sensitive variables are encrypted before Store.Variables is captured;
                // SetRecoveryState decrypts them after loading.
                Store.EncryptSensitiveVariables();
                var state = new State()
                {
                    ComponentActions = componentActions,
                    FailedTarget = failedTarget.ID,
                    CompletedTargets = ProgressCounter.InstalledTargets.Select(t => t.ID).ToList(),
                    Variables = Store.Variables
                };

                var path = System.IO.Path.Combine(DefaultFolderPaths.SetupDir, $"State");
                Directory.CreateDirectory(path);

                // The "H" format does not pad the hour, so 9:05:07 gives "_90507" and 19:05:07
                // gives "_190507", both in local time.
                var filename = System.IO.Path.Combine(path, $"State-{DateTime.Now.ToString("yyMMdd_Hmmss")}.json");

                // Null and default-valued members are left out of the JSON, so on reading they
                // come back as their defaults.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                };

                var json = JsonConvert.SerializeObject(state, settings);

                // Delete does nothing if the file is absent, and AppendAllText then creates it, so
                // the file holds only this JSON.
                File.Delete(filename);
                File.AppendAllText(filename, json);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not save install state: {ex.Message}");
            }

            // Sits outside the try, so the log is copied even when saving the state failed.
            if (Log.Logger is InstallTrace installTrace)
            {
                installTrace.CopyLog(ComponentManager.ProductConfig.GetLogDirectory(IsUpdate));
            }
        }

        public static bool SetRecoveryState(string recoveryFile)
        {
            try
            {
                Log.Write("Start.");
                // Any exception in the restore returns false and leaves IsExecutingRecover
                // unchanged, though store variables may already be updated.
                var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(recoveryFile));

                Store.Update(state.Variables);

                Store.DecryptSensitiveVariables();

                // Cleared first so that only targets listed in the file count as installed.
                ProgressCounter.InstalledTargets.Clear();

                foreach (var component in ComponentManager.InstallPackageComponents)
                {
                    ComponentAction componentAction = default;
                    // A component missing from the file keeps the default ComponentAction, the
                    // enum's zero value.
                    state.ComponentActions.TryGetValue(component.ID, out componentAction);

                    component.ComponentAction = componentAction;

                    foreach (var target in component.Targets)
                    {
                        // Target IDs are matched with List.Contains, so the comparison is exact
                        // and case-sensitive.
                        if (state.CompletedTargets.Contains(target.ID))
                        {
                            ProgressCounter.InstalledTargets.Add(target);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not set recovery state. Exception: {ex.Message}");
                return false;
            }

            Log.Write("Done.");
            // The assignment sets the flag and returns its value, true.
            return IsExecutingRecover = true;
        }

        public static void RemoveVariableFromStatefile(string statefilePath, string variableToken)
        {
            try
            {
                Log.Write($"Start. Remove '{variableToken}' from '{statefilePath}'.");
                var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(statefilePath));

                // Names match ignoring case; if none matches, Remove receives null, and the file
                // is rewritten without that change.
                var variable = state.Variables.FirstOrDefault(v => v.Name.Equals(variableToken, StringComparison.OrdinalIgnoreCase));
                state.Variables.Remove(variable);

                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                };

                var json = JsonConvert.SerializeObject(state, settings);

                // The file is replaced wholesale with the reserialized state, so members left at
                // null or default values are dropped from it.
                File.Delete(statefilePath);
                File.AppendAllText(statefilePath, json);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not remove the variable from the state file. Exception: {ex.Message}");
            }

            // Logged after failures as well, since the catch does not return.
            Log.Write("Done.");
        }

        public static void UpdateVariableInStatefile(string statefilePath, string variableToken, string value)
        {
            try
            {
                Log.Write($"Start. Update '{statefilePath}' with '{variableToken}'");
                var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(statefilePath));

                var variable = state.Variables.FirstOrDefault(v => v.Name.Equals(variableToken, StringComparison.OrdinalIgnoreCase));

                // An unknown token changes nothing, but the file is still rewritten.
                if (variable != null)
                {
                    variable.Value = value;
                }

                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                };

                var json = JsonConvert.SerializeObject(state, settings);

                File.Delete(statefilePath);
                File.AppendAllText(statefilePath, json);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not update the variable in the state file. Exception: {ex.Message}");
            }

            Log.Write("Done.");
        }

        public static void RemoveTargetFromStateFile(string statefilePath, string targetName)
        {
            try
            {
                Log.Write($"Start. Remove '{targetName}' from '{statefilePath}'.");
                var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(statefilePath));

                // Matching ignores case, and only the first matching entry is removed.
                var target = state.CompletedTargets.FirstOrDefault(v => v.Equals(targetName, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(target))
                {
                    state.CompletedTargets.Remove(target);
                }

                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                };

                var json = JsonConvert.SerializeObject(state, settings);

                File.Delete(statefilePath);
                File.AppendAllText(statefilePath, json);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not remove the target from the state file. Exception: {ex.Message}");
            }

            // Logged whether or not the rewrite succeeded.
            Log.Write("Done.");
        }
    }
}
