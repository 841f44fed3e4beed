/*
 * SR turns resource key names into localized text and objects read from the resource set
 * "SourceCode.VisualStudio.Resources", which is embedded in the assembly that holds SR. The public
 * constants are the key names that callers pass in. All lookups go through one lazily created SR
 * instance from GetLoader. That instance is built under a lock whose object is itself created on
 * first use with Interlocked.CompareExchange. GetString and GetObject pass a null culture to the
 * shared ResourceManager and turn a MissingManifestResourceException into a readable fallback
 * message. No setup call is needed, because the first lookup from any thread creates the instance.
 */
using System.Resources;
using System.Globalization;
using System.Threading;

namespace SourceCode.VisualStudio
{
    /// <summary>
    /// Only GetLoader creates an instance of this class, and it keeps that instance in the static
    /// loader field. Each instance owns its own ResourceManager, so creating extra instances would
    /// only duplicate that manager.
    /// </summary>
    internal sealed class SR
    {
        /// <summary>
        /// Each constant holds the key string that GetString or GetObject looks up in the resource
        /// set. A key that is not in the resource set makes ResourceManager.GetString return null
        /// rather than throw.
        /// </summary>
        public const string MessageDeploymentPackageFailed = "MessageDeploymentPackageFailed";
        public const string CloseAndAddFileThatIsOpenInEditor = "CloseAndAddFileThatIsOpenInEditor";
        public const string ParameterMustBeAValidItemId = "ParameterMustBeAValidItemId";
        public const string FileOrFolderAlreadyExists = "FileOrFolderAlreadyExists";
        public const string MessageSaveDeploymentPackage = "MessageSaveDeploymentPackage";
        public const string UndoMessage_ChangeCode = "UndoMessage_ChangeCode";
        public const string PMINoInstancesExists = "PMINoInstancesExists";
        public const string PMIEndUpdateButton = "PMIEndUpdateButton";
        public const string PMIOpenButton = "PMIOpenButton";
        public const string PMIIdenticalItemsGroupHeader = "PMIIdenticalItemsGroupHeader";
        public const string PMIExistsOnSourceGroupHeader = "PMIExistsOnSourceGroupHeader";
        public const string PMIExistsOnDestGroupHeader = "PMIExistsOnDestGroupHeader";
        public const string PMIModifiedItemsGroupHeader = "PMIModifiedItemsGroupHeader";
        public const string PMIError = "PMIError";
        public const string PMIDeleteNotSupported = "PMIDeleteNotSupported";
        public const string PMICancelButton = "PMICancelButton";

        /// <summary>
        /// This group of PMIType keys is looked up through GetString in the same way as the other
        /// keys.
        /// </summary>
        public const string PMITypeProcess = "PMITypeProcess";
        public const string PMITypeActivity = "PMITypeActivity";
        public const string PMITypeLine = "PMITypeLine";
        public const string PMITypeEvent = "PMITypeEvent";
        public const string PMITypeAction = "PMITypeAction";
        public const string PMITypeEscalation = "PMITypeEscalation";
        public const string PMITypeXMLField = "PMITypeXMLField";
        public const string PMITypeDataField = "PMITypeDataField";

        /// <summary>
        /// This group of ER keys shares the same resource set and lookup path as every other key
        /// here.
        /// </summary>
        public const string ERNoPreviewAvailable = "ERNoPreviewAvailable";
        public const string ERProjectWillBeUnloaded = "ERProjectWillBeUnloaded";
        public const string ERErrorMessageBoxSource = "ERErrorMessageBoxSource";
        public const string ERCompilationFailed = "ERCompilationFailed";
        public const string ERRepairedByLabelPrefix = "ERRepairedByLabelPrefix";
        public const string ERRepairButton = "ERRepairButton";
        public const string ERErrorPortNotANumber = "ERErrorPortNotANumber";
        public const string ERCancelButton = "ERCancelButton";
        public const string EREndUpdateButton = "EREndUpdateButton";
        public const string ERRetryButton = "ERRetryButton";
        public const string ERStartRepairButton = "ERStartRepairButton";
        public const string ERStatusActive = "ERStatusActive";
        public const string ERStatusBusy = "ERStatusBusy";
        public const string ERStatusResolved = "ERStatusResolved";
        public const string ErrorErrorRepairingInProgress = "ErrorErrorRepairingInProgress";
        public const string NestedProjectFailedToReload = "NestedProjectFailedToReload";
                
        /// <summary>
        /// These error keys, like the others, give unformatted text unless arguments are passed to
        /// the params overload of GetString.
        /// </summary>
        public const string ErrorEnvironmentViewsNotRegistered = "ErrorEnvironmentViewsNotRegistered";
        public const string ErrorEnvironmentVisibilityNotSupported = "ErrorEnvironmentVisibilityNotSupported";
        public const string ErrorEnvironmentNotRegistered = "ErrorEnvironmentNotRegistered";
        public const string ErrorContextProjectCannotBeFound = "ErrorContextProjectCannotBeFound";
        public const string ErrorProjectWizardNotFound = "ErrorProjectWizardNotFound";
        public const string ErrorExportWizardNotFound = "ErrorExportWizardNotFound";
                
        public const string Warning = "Warning";
        public const string Error = "Error";
        public const string ErrorInvalidProjectName = "ErrorInvalidProjectName";
        public const string FileAlreadyExists = "FileAlreadyExists";
        public const string PathTooLong = "PathTooLong";
        public const string FileCannotBeRenamedToAnExistingFile = "FileCannotBeRenamedToAnExistingFile";

        public const string UpdateStringTablesPropertyName = "UpdateStringTablesPropertyName";
        public const string UpdateStringTablesPropertyNameDescription = "UpdateStringTablesPropertyNameDescription";
        public const string DeployCaption = "DeployCaption";
        public const string ErrorMissingService = "ErrorMissingService";
        public const string ProcessActivated = "ProcessActivated";
        public const string ProcessActivatedDescription = "ProcessActivatedDescription";
        public const string ReferenceProperties = "ReferenceProperties";
        public const string ProcessProperties = "ProcessProperties";
        public const string SmartObjectProperties = "SmartObjectProperties";
        public const string SmartFunctionProperties = "SmartFunctionProperties";
        public const string SmartFormProperties = "SmartFormProperties";
        public const string CodeModuleProperties = "CodeModuleProperties";
        public const string BuildActionDescription = "BuildActionDescription";
        public const string Advanced = "Advanced";
        public const string BuildAction = "BuildAction";
        public const string Misc = "Misc";
        public const string Application = "Application";
        public const string ApplicationIcon = "ApplicationIcon";
        public const string ApplicationIconDescription = "ApplicationIconDescription";
        public const string AssemblyName = "AssemblyName";
        public const string AssemblyNameDescription = "AssemblyNameDescription";
        public const string DefaultNamespace = "DefaultNamespace";
        public const string DefaultNamespaceDescription = "DefaultNamespaceDescription";
        public const string GeneralCaption = "GeneralCaption";
        public const string OutputFile = "OutputFile";
        public const string OutputFileDescription = "OutputFileDescription";
        public const string OutputType = "OutputType";
        public const string OutputTypeDescription = "OutputTypeDescription";
        public const string Project = "Project";
        public const string ErrorOutputTypeNotSupported = "ErrorOutputTypeNotSupported";
        public const string ProjectFile = "ProjectFile";
        public const string ProjectFileDescription = "ProjectFileDescription";
        public const string ProjectFileExtensionFilter = "ProjectFileExtensionFilter";
        public const string ProjectFolder = "ProjectFolder";
        public const string ProjectFolderDescription = "ProjectFolderDescription";
        public const string WebReferencesContainer = "WebReferencesContainer";
        public const string CodeModulesContainer = "CodeModulesContainer";
        public const string WebReferencesUrl = "WebReferencesUrl";
        public const string WebReferencesUrlDescription = "WebReferencesUrlDescription";
        public const string StartupObject = "StartupObject";
        public const string StartupObjectDescription = "StartupObjectDescription";
        public const string TargetPlatform = "TargetPlatform";
        public const string TargetPlatformDescription = "TargetPlatformDescription";
        public const string TargetPlatformLocation = "TargetPlatformLocation";
        public const string TargetPlatformLocationDescription = "TargetPlatformLocationDescription";
                
        public const string ProcessesContainer = "ProcessesContainer";
        public const string SmartFunctionsContainer = "SmartFunctionsContainer";
        public const string SmartObjectsContainer = "SmartObjectsContainer";
        public const string SmartFormsContainer = "SmartFormsContainer";
        public const string ReferenceIdentity = "ReferenceIdentity";
        public const string ReferenceCopyLocal = "ReferenceCopyLocal";
        public const string ReferenceCopyLocalDescription = "ReferenceCopyLocalDescription";
        public const string ReferenceName = "ReferenceName";
        public const string ReferenceNameDescription = "ReferenceNameDescription";
        public const string ReferenceIdentityDescription = "ReferenceIdentityDescription";
        public const string ReferenceCulture = "ReferenceCulture";
        public const string ReferenceCultureDescription = "ReferenceCultureDescription";
        public const string ReferenceDescription = "ReferenceDescription";
        public const string ReferenceDescriptionDescription = "ReferenceDescriptionDescription";
        public const string ReferenceFileType = "ReferenceFileType";
        public const string ReferenceFileTypeDescription = "ReferenceFileTypeDescritpion";
        public const string ReferencePath = "ReferencePath";
        public const string ReferencePathDescription = "ReferencePathDescription";
        public const string ReferenceResolved = "ReferenceResolved";
        public const string ReferenceResolvedDescription = "ReferenceResolvedDescription";
        public const string ReferenceRuntimeVersion = "ReferenceRuntimeVersion";
        public const string ReferenceRuntimeVersionDescription = "ReferenceRuntimeVersionDescription";
        public const string ReferenceSpecificVersion = "ReferenceSpecificVersion";
        public const string ReferenceSpecificVersionDescription = "ReferenceSpecificVersionDescription";
        public const string ReferenceStrongName = "ReferenceStrongName";
        public const string ReferenceStrongNameDescription = "ReferenceStrongNameDescription";
        public const string ReferenceVersionDescription = "ReferenceVersionDescription";
        public const string ReferenceVersion = "ReferenceVersion";

        /// <summary>
        /// These keys name error texts. Texts that contain placeholders need the params overload of
        /// GetString so the placeholders are filled in.
        /// </summary>
        public const string ErrorDocDataHasNoActiveReadSession = "ErrorDocDataHasNoActiveReadSession";
        public const string ErrorDocDataHasNoActiveWriteSession = "ErrorDocDataHasNoActiveWriteSession";
        public const string ErrorDocDataHasActiveSession = "ErrorDocDataHasActiveSession";
        public const string ErrorDocDataNotInitialized = "ErrorDocDataNotInitialized";
        public const string ErrorCanNotCreateToolWindow = "ErrorCanNotCreateToolWindow";
        public const string ErrorEnvironmentNotInitialized = "ErrorEnvironmentNotInitialized";
        public const string ErrorExtenderServiceCouldNotBeLoaded = "ErrorExtenderServiceCouldNotBeLoaded";
        public const string ErrorIncompatibleDocumentData = "ErrorIncompatibleDocumentData";
        public const string ErrorInvalidEditorsFlagsOnlyOpenOrSilent = "ErrorInvalidEditorsFlagsOnlyOpenOrSilent";
        public const string ErrorItemNameNotUnique = "ErrorItemNameNotUnique";
        public const string ErrorItemNotFoundInProject = "ErrorItemNotFoundInProject";
        public const string ErrorNoCodeFilesToCompile = "ErrorNoCodeFilesToCompile";
        public const string ErrorNoRunningVSEnvironment = "ErrorNoRunningVSEnvironment";
        public const string ErrorProjectNameNotUnique = "ErrorProjectNameNotUnique";
        public const string ErrorMaximumCharactersReached = "ErrorMaximumCharactersReached";
        public const string ErrorUnableToCheckoutFile = "ErrorUnableToCheckoutFile";
        public const string ErrorUnsupportedProjectType = "ErrorUnsupportedProjectType";
        public const string ErrorVisualStudioNotInstalled = "ErrorVisualStudioNotInstalled";
        public const string MessageAddingFileToBuild = "MessageAddingFileToBuild";
        public const string MessageBuildResult = "MessageBuildResult";
        public const string MessageCreatingDeploymentPackage = "MessageCreatingDeploymentPackage";
        public const string MissingServiceException = "MissingServiceException";        
        public const string ObjectBrowserWindowCaption = "ObjectBrowserWindowCaption";
        public const string ErrorRepairWindowCaption = "ErrorRepairWindowCaption";
        public const string ProcessManagementWindowCaption = "ProcessManagementWindowCaption";

        /// <summary>
        /// These upgrade keys are plain resource names and go through the same cached
        /// ResourceManager as the rest.
        /// </summary>
        public const string UpgradeProjectConversionSuccesfull = "UpgradeProjectConversionSuccesfull";
        public const string UpgradeProjectCountNotConvert = "UpgradeProjectCountNotConvert";
        public const string UpgradeProjectFileBackupUp = "UpgradeProjectFileBackupUp";
        public const string UpgradeProjectNotConverted = "UpgradeProjectNotConverted";
        public const string UpgradeErrorProjectNameAlreadyExists = "UpgradeErrorProjectNameAlreadyExists";
        public const string UpgradeErrorSolutionNameAlreadyExists = "UpgradeErrorSolutionNameAlreadyExists";

        /// <summary>
        /// Keys for the target framework property and its reload prompt, resolved like all the
        /// other keys.
        /// </summary>
        public const string TargetFrameworkMoniker = "TargetFrameworkMoniker";
        public const string TargetFrameworkMonikerDescription = "TargetFrameworkMonikerDescription";
        public const string ReloadPromptOnTargetFxChanged = "ReloadPromptOnTargetFxChanged";
        public const string ReloadPromptOnTargetFxChangedCaption = "ReloadPromptOnTargetFxChangedCaption";

        /// <summary>
        /// This is the single ResourceManager per SR instance. It is set once in the constructor
        /// and is never replaced. Because only one SR instance exists, every lookup shares this
        /// manager and its cache of resource sets.
        /// </summary>
        private ResourceManager resources;

        /// <summary>
        /// The lock object is created on demand. CompareExchange stores the new object only if the
        /// field is still null, so threads that race here all end up with the object that was
        /// stored first. Objects created by the losing threads are discarded.
        /// </summary>
        private static object InternalSyncObject
        {
            get
            {
                if (s_InternalSyncObject == null)
                {
                    object value = new object();
                    System.Threading.Interlocked.CompareExchange(ref s_InternalSyncObject, value, null);
                }

                // The getter returns the field rather than the local value, so a thread that lost
                // the CompareExchange race still gets the object that was actually stored.
                return s_InternalSyncObject;
            }
        }

        /// <summary>
        /// This field is written only through the CompareExchange above. After it is first set, it
        /// never changes.
        /// </summary>
        private static object s_InternalSyncObject;

        /// <summary>
        /// The ResourceManager binds the base name to SR's own assembly but does not read any
        /// resources yet. A missing or misnamed embedded resource therefore surfaces later, as a
        /// MissingManifestResourceException during a lookup, and the Get methods catch that
        /// exception.
        /// </summary>
        internal SR()
        {
            resources = new ResourceManager("SourceCode.VisualStudio.Resources", this.GetType().Assembly);
        }

        /// <summary>
        /// Returns the shared SR instance using double-checked locking. After the first call, the
        /// outer null check lets callers skip the lock entirely.
        /// </summary>
        private static SR GetLoader()
        {
#pragma warning disable 0420
            // This is the fast path. Once loader is set, no lock is taken.
            if (loader == null)
            {
                // lockTaken starts as false so that the finally block releases the monitor only if
                // Enter actually acquired it.
                var lockTaken = false;
                object sync = null;
                try
                {
                    // The sync object is captured in a local variable, so Exit in the finally
                    // block releases the same object that Enter locked. The Enter overload that
                    // takes ref lockTaken sets the flag even if an exception interrupts the call.
                    Monitor.Enter(sync = SR.InternalSyncObject, ref lockTaken);
                    // The null check is repeated under the lock. Two threads can both pass the
                    // outer check before one of them acquires the lock, and without this second
                    // check each would create its own SR.
                    if (loader == null)
                    {
                        loader = new SR();
                    }
                }
                finally
                {
                    // The monitor is released only when it was acquired, so an exception before
                    // acquisition does not cause a SynchronizationLockException here.
                    if (lockTaken) Monitor.Exit(sync);

                }
            }

            return loader;
#pragma warning restore 0420
        }

        /// <summary>
        /// A null culture makes ResourceManager.GetString and GetObject use the current thread's
        /// CurrentUICulture. The params overload of GetString formats with CurrentCulture instead,
        /// so the text language and the number and date formats can come from different cultures.
        /// </summary>
        private static CultureInfo Culture
        {
            get { return null; }
        }

        /// <summary>
        /// Exposes the shared manager for direct use. Reading this property creates the loader if
        /// it does not exist yet.
        /// </summary>
        public static ResourceManager Resources
        {
            get
            {
                return GetLoader().resources;
            }
        }

        /// <summary>
        /// Looks up the text for name, then fills in any placeholders from args. For example, if
        /// the resource "X" is "Cannot open {0}" and args is { "a.txt" }, the method returns
        /// "Cannot open a.txt". A call with only a name binds to the single-argument overload below
        /// instead of this one.
        /// </summary>
        public static string GetString(string name, params object[] args)
        {
            try
            {
                SR sys = GetLoader();

                if (sys == null)
                {
                    return null;
                }

                // With the null culture, the ResourceManager falls back through parent cultures to
                // the neutral resources when no localized entry exists.
                string res = sys.resources.GetString(name, Culture);

                // When args is null or empty, the raw resource text is returned unformatted, so
                // any braces in it stay as they are.
                if (args != null && args.Length > 0)
                {
                    // Placeholder indexes must stay below args.Length. For example, "{1}" with a
                    // single argument throws a FormatException, which the catch below does not
                    // handle.
                    return string.Format(CultureInfo.CurrentCulture, res, args);
                }

                return res;
            }
            catch (MissingManifestResourceException)
            {
                // Only a missing resource set is caught here. The fallback text names the key but
                // not the arguments, and any other exception still propagates to the caller.
                return string.Format("Error retrieving Resource for '{0}' usings args", name);
            }
        }

        /// <summary>
        /// Returns the resource text exactly as stored, without formatting. A key with no entry
        /// yields null rather than an exception.
        /// </summary>
        public static string GetString(string name)
        {
            try
            {
                SR sys = GetLoader();

                if (sys == null)
                {
                    return null;
                }

                return sys.resources.GetString(name, Culture);
            }
            catch (MissingManifestResourceException)
            {
                // The message is returned in place of the resource text, so the caller receives a
                // string even when the embedded resources cannot be found.
                return string.Format("Error retrieving Resource for '{0}'", name);
            }
        }

        /// <summary>
        /// Returns a resource of any type, such as an image or a stored string, as object, and the
        /// caller casts it to the expected type. Because the catch returns a string, a caller that
        /// casts directly to another type should expect that string when the resource set is
        /// missing.
        /// </summary>
        public static object GetObject(string name)
        {
            try
            {
                SR sys = GetLoader();

                if (sys == null)
                {
                    return null;
                }

                // The null culture again means CurrentUICulture applies, with the same fallback
                // through parent cultures as in GetString.
                return sys.resources.GetObject(name, Culture);
            }
            catch (MissingManifestResourceException)
            {
                return string.Format("Error retrieving Resource for '{0}'", name);
            }
        }

        /// <summary>
        /// Holds the single shared instance. GetLoader assigns it once, under the lock, and it is
        /// never cleared.
        /// </summary>
        private static SR loader = null;
    }
}
