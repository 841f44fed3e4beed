/*
 * Compiles LESS stylesheets in the directories touched by file system changes. ProcessChanges
 * filters the change events through the base class's WillProcessChange, reduces them to distinct
 * directory names, and compiles each one with a LessCompiler. That compiler calls back into
 * GetStandardVariableDeclarations for each file to get quoted relative paths to the shared
 * designer, control-mixin and theme files. A failure in one directory is logged and skipped so the
 * rest still compile. Every run after the first clears the forms cache once compiling is done.
 */
using dotless.Core.Loggers;
using SourceCode.Forms.Utilities;
using SourceCode.Web.Less;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace SourceCode.Forms.AppFramework.IO
{
    /// <summary>
    /// The LessCompileStrategy class is an implementation of the <see cref="FileWatcherStrategyBase{T}"/>.
    /// When processing changes from a <see cref="WatcherService"/> it will compile any of the changed less directories for stylesheets found.
    /// </summary>
    public class LessCompileStrategy : FileWatcherStrategyBase<CompileDirectoryResult>
    {
        private const string DEFAULT_THEME_PATH = "~/Styles/Themes";
        private const string DESIGNER_VARIABLES_FILENAME = "Designer_Variables.less";
        private const string CONTROL_MIXINS_FILENAME = "Control_Mixins.less";
        private const string THEME_VARIABLES_FILENAME = "Theme_Variables.less";

        private const string DESIGNER_VARIABLES_VARIABLE_NAME = "SourceCode-Designer-Variables-File";
        private const string CONTROL_VARIABLES_VARIABLE_NAME = "SourceCode-Designer-Control-Mixins-File";
        private const string THEME_VARIABLES_VARIABLE_NAME = "SourceCode-Runtime-Theme-Variables-File";
        private const string THEME_FOLDER_VARIABLE_NAME = "SourceCode-Runtime-Theme-Folder";
        /// <summary>
        /// Passed to every CompileDirectory call. Defaults to "_images" only when the app setting
        /// is absent; an empty setting stays empty.
        /// </summary>
        private string _blacklistFileRegex;
        private ILogger _lessLogger;
        /// <summary>
        /// Stays true until one ProcessChanges call gets past its compile loop. Runs that return
        /// early with nothing to process leave it unchanged.
        /// </summary>
        private bool _isInitialLessCompilation = true;

        /// <summary>
        /// Default constructor for the LessCompileStrategy
        /// </summary>
        public LessCompileStrategy()
        {
            this._blacklistFileRegex = ConfigurationManager.AppSettings["Forms.Less.BlacklistFileNameRegex"] ?? "_images";

            this._lessLogger = new LessLoggerAdapter();
        }

        /// <summary>
        /// Maps each LESS variable name to a path relative to compileDirectory. The theme entries
        /// are added only when the directory is inside a theme folder, so the map holds either two
        /// or four entries.
        /// </summary>
        internal Dictionary<string, string> GetStandardVariableDeclarations(string fileName, string compileDirectory)
        {
            string themeInstallationFolder = DirectoryHelper.MapVirtualPath(ConfigurationManager.AppSettings["Forms.ThemeInstallationFolder"] ?? DEFAULT_THEME_PATH);
            Dictionary<string, string> variables = new Dictionary<string, string>();
            // Adds a trailing separator before any relative path is computed from this directory,
            // e.g. C:\site\Styles becomes C:\site\Styles\.
            if (!compileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                compileDirectory += Path.DirectorySeparatorChar;
            }

            // The app setting, when present, replaces the default virtual path
            // ~/Designer_Variables.less; either form is mapped to a physical path first.
            string designerVariablePath = ConfigurationManager.AppSettings["Forms.Less.DesignerUtilityLessFile"] ?? "~/" + DESIGNER_VARIABLES_FILENAME;
            variables.Add(DESIGNER_VARIABLES_VARIABLE_NAME, DirectoryHelper.MakeRelativePath(compileDirectory, DirectoryHelper.MapVirtualPath(designerVariablePath)));

            string controlVariablePath = ConfigurationManager.AppSettings["Forms.Less.ControlUtilityLessFile"] ?? "~/" + CONTROL_MIXINS_FILENAME;
            variables.Add(CONTROL_VARIABLES_VARIABLE_NAME, DirectoryHelper.MakeRelativePath(compileDirectory, DirectoryHelper.MapVirtualPath(controlVariablePath)));

            string themeFolderName;
            // themeFolderName is only meaningful when this returns true.
            if (DirectoryHelper.IsThemeDirectory(compileDirectory, themeInstallationFolder, out themeFolderName))
            {
                string fullThemePath = Path.Combine(themeInstallationFolder, themeFolderName);
                variables.Add(THEME_FOLDER_VARIABLE_NAME, DirectoryHelper.MakeRelativePath(compileDirectory, fullThemePath));
                variables.Add(THEME_VARIABLES_VARIABLE_NAME, DirectoryHelper.MakeRelativePath(compileDirectory, Path.Combine(fullThemePath, THEME_VARIABLES_FILENAME)));
            }

            // Copies the keys first so the dictionary can be written to while looping. Each value
            // is wrapped in double quotes, so ..\Designer_Variables.less becomes
            // "..\Designer_Variables.less" as a LESS string literal.
            foreach (string key in variables.Keys.ToList())
            {
                variables[key] = $"\"{variables[key]}\"";
            }

            return variables;
        }

        public override IEnumerable<CompileDirectoryResult> ProcessChanges(IEnumerable<FileSystemEventArgs> changes)
        {
            List<Exception> exceptionList = new List<Exception>();

            try
            {
                LessCompiler compiler = new LessCompiler(this._lessLogger);
                compiler.GetFileVariables = GetStandardVariableDeclarations;
                Logging.Instance.WriteToLog(
                    LogType.Info,
                    LoggingCategoryType.Less,
                    nameof(LessCompileStrategy),
                    nameof(ProcessChanges),
                    "Initiating less conversion (changes = {0})",
                    changes.Count());

                List<CompileDirectoryResult> toReturn = new List<CompileDirectoryResult>();

                // GroupBy followed by Key yields each directory once, so changes to a.less and
                // b.less in the same folder cause a single compile of that folder.
                List<string> changedDirectories = changes.Where(change => this.WillProcessChange(change))
                    .Select(change => Path.GetDirectoryName(change.FullPath))
                    .GroupBy(change => change)
                    .Select(g => g.Key)
                    .ToList();
                Logging.Instance.WriteToLog(
                    LogType.Info,
                    LoggingCategoryType.Less,
                    nameof(LessCompileStrategy),
                    nameof(ProcessChanges),
                    "Changes that will be processes = {0}",
                    changedDirectories.Count);

                if (!changedDirectories.Any())
                {
                    Logging.Instance.WriteToLog(
                        LogType.Info,
                        LoggingCategoryType.Less,
                        nameof(LessCompileStrategy),
                        nameof(ProcessChanges),
                        "Found no items to process, ignoring");
                    return Enumerable.Empty<CompileDirectoryResult>();
                }

                foreach (string toProcess in changedDirectories)
                {
                    // GetDirectoryName returns null for a root path, and such entries are skipped
                    // here.
                    if (string.IsNullOrWhiteSpace(toProcess))
                    {
                        continue;
                    }

                    Logging.Instance.WriteToLog(
                        LogType.Debug,
                        LoggingCategoryType.Less,
                        nameof(LessCompileStrategy),
                        nameof(ProcessChanges),
                        $"Less compile Processing directory {toProcess}");

                    // A failing directory is logged and added to exceptionList, and the loop moves
                    // on. This path still returns toReturn without those results rather than
                    // throwing.
                    try
                    {
                        toReturn.Add(compiler.CompileDirectory(toProcess, this._blacklistFileRegex));
                    }
                    catch (Exception ex)
                    {
                        exceptionList.Add(ex);
                        SourceCode.Forms.Utilities.Logging.Instance.LogException(ex);
                    }
                }
                // The first successful run only builds the stylesheets. Later runs clear the cache
                // so that any cached content is rebuilt after recompiling.
                if (!_isInitialLessCompilation)
                {
                    SourceCode.Forms.Caching.Cache.Clear();
                }
                _isInitialLessCompilation = false;
                return toReturn;
            }
            catch (Exception ex)
            {
                exceptionList.Add(ex);
                SourceCode.Forms.Utilities.Logging.Instance.LogException(ex);
            }
            // Only failures caught by the outer catch reach this point. Any per-directory failures
            // already in the list are thrown together with the outer failure as an
            // AggregateException; a lone outer failure is rethrown directly.
            if (exceptionList.Count > 1)
                throw new AggregateException(exceptionList);
            if (exceptionList.Count == 1)
                throw exceptionList[0];
            return null;
        }
    }
}
