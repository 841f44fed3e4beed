namespace SourceCode.Workflow.Design.InfoPath.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resource
    {
        private static System.Resources.ResourceManager _resourceManager;

        private static System.Globalization.CultureInfo _resourceCulture;

        internal Resource()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((_resourceManager == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SourceCode.Workflow.Design.InfoPath.Resources.Resource", typeof(Resource).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return _resourceCulture;
            }
            set
            {
                _resourceCulture = value;
            }
        }

        internal static string _deploymentTargetDescription
        {
            get
            {
                return ResourceManager.GetString("_deploymentTargetDescription", _resourceCulture);
            }
        }

        internal static string _deploymentTargetText
        {
            get
            {
                return ResourceManager.GetString("_deploymentTargetText", _resourceCulture);
            }
        }

        internal static string _newTaskPaneHtm
        {
            get
            {
                return ResourceManager.GetString("_newTaskPaneHtm", _resourceCulture);
            }
        }

        internal static string _projectFolderName
        {
            get
            {
                return ResourceManager.GetString("_projectFolderName", _resourceCulture);
            }
        }

        internal static string _publishInfoPathFormTemplateTaskDescription
        {
            get
            {
                return ResourceManager.GetString("_publishInfoPathFormTemplateTaskDescription", _resourceCulture);
            }
        }

        internal static string _publishInfoPathFormTemplateTaskText
        {
            get
            {
                return ResourceManager.GetString("_publishInfoPathFormTemplateTaskText", _resourceCulture);
            }
        }

        internal static string _taskPaneCaption
        {
            get
            {
                return ResourceManager.GetString("_taskPaneCaption", _resourceCulture);
            }
        }

        internal static string _taskPaneCss
        {
            get
            {
                return ResourceManager.GetString("_taskPaneCss", _resourceCulture);
            }
        }

        internal static string _taskPaneHtm
        {
            get
            {
                return ResourceManager.GetString("_taskPaneHtm", _resourceCulture);
            }
        }

        internal static string errorCabFileNotCreated
        {
            get
            {
                return ResourceManager.GetString("errorCabFileNotCreated", _resourceCulture);
            }
        }

        internal static string errorCannotCopyFormTemplateFileToLocalDisk
        {
            get
            {
                return ResourceManager.GetString("errorCannotCopyFormTemplateFileToLocalDisk", _resourceCulture);
            }
        }

        internal static string errorCannotCopyFormTemplateFileToOriginalLocation
        {
            get
            {
                return ResourceManager.GetString("errorCannotCopyFormTemplateFileToOriginalLocation", _resourceCulture);
            }
        }

        internal static string errorCannotCreateCabFile
        {
            get
            {
                return ResourceManager.GetString("errorCannotCreateCabFile", _resourceCulture);
            }
        }

        internal static string errorCannotCreateCabSetupFile
        {
            get
            {
                return ResourceManager.GetString("errorCannotCreateCabSetupFile", _resourceCulture);
            }
        }

        internal static string errorCannotDeleteDirectory
        {
            get
            {
                return ResourceManager.GetString("errorCannotDeleteDirectory", _resourceCulture);
            }
        }

        internal static string errorCannotExtractSolutionFiles
        {
            get
            {
                return ResourceManager.GetString("errorCannotExtractSolutionFiles", _resourceCulture);
            }
        }

        internal static string errorCannotGetSchemaFileNameFromManifest
        {
            get
            {
                return ResourceManager.GetString("errorCannotGetSchemaFileNameFromManifest", _resourceCulture);
            }
        }

        internal static string errorCannotGetUniqueActivityName
        {
            get
            {
                return ResourceManager.GetString("errorCannotGetUniqueActivityName", _resourceCulture);
            }
        }

        internal static string errorCannotGetUniqueFileName
        {
            get
            {
                return ResourceManager.GetString("errorCannotGetUniqueFileName", _resourceCulture);
            }
        }

        internal static string errorCannotGetUniqueFolderName
        {
            get
            {
                return ResourceManager.GetString("errorCannotGetUniqueFolderName", _resourceCulture);
            }
        }

        internal static string errorCannotGetUniqueXmlFieldName
        {
            get
            {
                return ResourceManager.GetString("errorCannotGetUniqueXmlFieldName", _resourceCulture);
            }
        }

        internal static string errorConnectionFailed
        {
            get
            {
                return ResourceManager.GetString("errorConnectionFailed", _resourceCulture);
            }
        }

        internal static string errorDifferentProductVersion
        {
            get
            {
                return ResourceManager.GetString("errorDifferentProductVersion", _resourceCulture);
            }
        }

        internal static string errorFileNotCreated
        {
            get
            {
                return ResourceManager.GetString("errorFileNotCreated", _resourceCulture);
            }
        }

        internal static string errorFileNotFound
        {
            get
            {
                return ResourceManager.GetString("errorFileNotFound", _resourceCulture);
            }
        }

        internal static string errorFormTemplateFileNotFound
        {
            get
            {
                return ResourceManager.GetString("errorFormTemplateFileNotFound", _resourceCulture);
            }
        }

        internal static string errorHasCodeSubmitConfigured
        {
            get
            {
                return ResourceManager.GetString("errorHasCodeSubmitConfigured", _resourceCulture);
            }
        }

        internal static string errorHasSingleSubmitConfigured
        {
            get
            {
                return ResourceManager.GetString("errorHasSingleSubmitConfigured", _resourceCulture);
            }
        }

        internal static string errorHasSingleSubmitConfigured2
        {
            get
            {
                return ResourceManager.GetString("errorHasSingleSubmitConfigured2", _resourceCulture);
            }
        }

        internal static string errorHasSwitchViewRules
        {
            get
            {
                return ResourceManager.GetString("errorHasSwitchViewRules", _resourceCulture);
            }
        }

        internal static string errorInvalidUrl
        {
            get
            {
                return ResourceManager.GetString("errorInvalidUrl", _resourceCulture);
            }
        }

        internal static string errorIPNotInstalled
        {
            get
            {
                return ResourceManager.GetString("errorIPNotInstalled", _resourceCulture);
            }
        }

        internal static string errorK2ScriptChanged
        {
            get
            {
                return ResourceManager.GetString("errorK2ScriptChanged", _resourceCulture);
            }
        }

        internal static string errorNeedJScriptProgramming
        {
            get
            {
                return ResourceManager.GetString("errorNeedJScriptProgramming", _resourceCulture);
            }
        }

        internal static string errorNotInitialized
        {
            get
            {
                return ResourceManager.GetString("errorNotInitialized", _resourceCulture);
            }
        }

        internal static string errorNotSupport2007Functionality
        {
            get
            {
                return ResourceManager.GetString("errorNotSupport2007Functionality", _resourceCulture);
            }
        }

        internal static string errorNotXsnFile
        {
            get
            {
                return ResourceManager.GetString("errorNotXsnFile", _resourceCulture);
            }
        }

        internal static string errorSchemaFileNotFound
        {
            get
            {
                return ResourceManager.GetString("errorSchemaFileNotFound", _resourceCulture);
            }
        }

        internal static string errorServerEmpty
        {
            get
            {
                return ResourceManager.GetString("errorServerEmpty", _resourceCulture);
            }
        }

        internal static string errorSiteUrlEmpty
        {
            get
            {
                return ResourceManager.GetString("errorSiteUrlEmpty", _resourceCulture);
            }
        }

        internal static string errorSolutionFilesNotExtracted
        {
            get
            {
                return ResourceManager.GetString("errorSolutionFilesNotExtracted", _resourceCulture);
            }
        }

        internal static string errorUpdatedFormTemplateFileNotCreated
        {
            get
            {
                return ResourceManager.GetString("errorUpdatedFormTemplateFileNotCreated", _resourceCulture);
            }
        }

        internal static string errorUrlNotValid
        {
            get
            {
                return ResourceManager.GetString("errorUrlNotValid", _resourceCulture);
            }
        }

        internal static string labelTaskActionControlLabel
        {
            get
            {
                return ResourceManager.GetString("labelTaskActionControlLabel", _resourceCulture);
            }
        }

        internal static string lblPublishFormLocation
        {
            get
            {
                return ResourceManager.GetString("lblPublishFormLocation", _resourceCulture);
            }
        }

        internal static string lblPublishFormLocationDescription
        {
            get
            {
                return ResourceManager.GetString("lblPublishFormLocationDescription", _resourceCulture);
            }
        }

        internal static string lblSaveFormDocLib
        {
            get
            {
                return ResourceManager.GetString("lblSaveFormDocLib", _resourceCulture);
            }
        }

        internal static string lblSaveFormDocLibDescription
        {
            get
            {
                return ResourceManager.GetString("lblSaveFormDocLibDescription", _resourceCulture);
            }
        }

        internal static string lblSaveFormPath
        {
            get
            {
                return ResourceManager.GetString("lblSaveFormPath", _resourceCulture);
            }
        }

        internal static string lblSaveFormPathDescription
        {
            get
            {
                return ResourceManager.GetString("lblSaveFormPathDescription", _resourceCulture);
            }
        }

        internal static string lblSaveFormSpSiteUrl
        {
            get
            {
                return ResourceManager.GetString("lblSaveFormSpSiteUrl", _resourceCulture);
            }
        }

        internal static string lblSaveFormSpSiteUrlDescription
        {
            get
            {
                return ResourceManager.GetString("lblSaveFormSpSiteUrlDescription", _resourceCulture);
            }
        }
    }
}
