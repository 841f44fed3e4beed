namespace SourceCode.MelneLin.Resources {
    public partial class Resource2 {
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_SmartObject_32x32 {
            get {
                object obj = ResourceManager.GetObject("Image_SmartObject_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_SmartObject_64x64 {
            get {
                object obj = ResourceManager.GetObject("Image_SmartObject_64x64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Snap_32x32 {
            get {
                object obj = ResourceManager.GetObject("Image_Snap_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Snap_32x321 {
            get {
                object obj = ResourceManager.GetObject("Image_Snap_32x321", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_SplashScreen_500x300 {
            get {
                object obj = ResourceManager.GetObject("Image_SplashScreen_500x300", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_StartRule_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_StartRule_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_StartRule_24x24 {
            get {
                object obj = ResourceManager.GetObject("Image_StartRule_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_StartRule_32x32 {
            get {
                object obj = ResourceManager.GetObject("Image_StartRule_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_SucceedingRule_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_SucceedingRule_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_SucceedingRule_32x32 {
            get {
                object obj = ResourceManager.GetObject("Image_SucceedingRule_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_ToolBoxActivityWizards_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_ToolBoxActivityWizards_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_ToolBoxEventWizards_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_ToolBoxEventWizards_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_ToolBoxLineWizards_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_ToolBoxLineWizards_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_ToolBoxProcessWizards_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_ToolBoxProcessWizards_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_ToolBoxSharePoint2010ProcessWizards_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_ToolBoxSharePoint2010ProcessWizards_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Unavailable_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_Unavailable_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Undo_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_Undo_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Undo_32x32 {
            get {
                object obj = ResourceManager.GetObject("Image_Undo_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_VerticalSpaceDecrease_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_VerticalSpaceDecrease_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_VerticalSpaceIncrease_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_VerticalSpaceIncrease_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Warning_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_Warning_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Warning_64x64 {
            get {
                object obj = ResourceManager.GetObject("Image_Warning_64x64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Wizard_16x16 {
            get {
                object obj = ResourceManager.GetObject("Image_Wizard_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Wizard_16x161 {
            get {
                object obj = ResourceManager.GetObject("Image_Wizard_16x161", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Wizard_24x24 {
            get {
                object obj = ResourceManager.GetObject("Image_Wizard_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Wizard_24x241 {
            get {
                object obj = ResourceManager.GetObject("Image_Wizard_24x241", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Wizard_32x32 {
            get {
                object obj = ResourceManager.GetObject("Image_Wizard_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Image_Wizard_32x321 {
            get {
                object obj = ResourceManager.GetObject("Image_Wizard_32x321", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ImageSmartObjectExclude_16x16 {
            get {
                object obj = ResourceManager.GetObject("ImageSmartObjectExclude_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ImageSmartObjectExclude_16x161 {
            get {
                object obj = ResourceManager.GetObject("ImageSmartObjectExclude_16x161", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ImageSmartObjectExclude_24x24 {
            get {
                object obj = ResourceManager.GetObject("ImageSmartObjectExclude_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ImageSmartObjectExclude_24x241 {
            get {
                object obj = ResourceManager.GetObject("ImageSmartObjectExclude_24x241", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ImageSmartObjectExclude_32x32 {
            get {
                object obj = ResourceManager.GetObject("ImageSmartObjectExclude_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap ImageSmartObjectExclude_32x321 {
            get {
                object obj = ResourceManager.GetObject("ImageSmartObjectExclude_32x321", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap K2Proj32Plus5px {
            get {
                object obj = ResourceManager.GetObject("K2Proj32Plus5px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap line {
            get {
                object obj = ResourceManager.GetObject("line", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Open32Plus5px {
            get {
                object obj = ResourceManager.GetObject("Open32Plus5px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap OpenFolder16_bk {
            get {
                object obj = ResourceManager.GetObject("OpenFolder16_bk", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Recent_Screen_Image {
            get {
                object obj = ResourceManager.GetObject("Recent_Screen_Image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap RecentHeadingsLine {
            get {
                object obj = ResourceManager.GetObject("RecentHeadingsLine", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Close {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Deploy {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Deploy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Exit {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Help {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_New {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Open {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Options {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Print {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Print", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Recent {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Recent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_ApplicationMenu_Save {
            get {
                return ResourceManager.GetString("String_ApplicationMenu_Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_AddContextItem {
            get {
                return ResourceManager.GetString("String_AppMngr_AddContextItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_AddExisitngFolderContext {
            get {
                return ResourceManager.GetString("String_AppMngr_AddExisitngFolderContext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_BrowsK2ProjExtension {
            get {
                return ResourceManager.GetString("String_AppMngr_BrowsK2ProjExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_DeployContextItem {
            get {
                return ResourceManager.GetString("String_AppMngr_DeployContextItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_ExistProccContextItem {
            get {
                return ResourceManager.GetString("String_AppMngr_ExistProccContextItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusAddExist {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusAddExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusDeploy {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusDeploy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusDeployFailed {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusDeployFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusExclude {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusExclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusInclude {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusInclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusK2ServerNotconnected {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusK2ServerNotconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusLoad {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusNewProj {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusNewProj", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusOpen {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FileHandlerStatusSave {
            get {
                return ResourceManager.GetString("String_AppMngr_FileHandlerStatusSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_FolderContextItem {
            get {
                return ResourceManager.GetString("String_AppMngr_FolderContextItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_MainFormText {
            get {
                return ResourceManager.GetString("String_AppMngr_MainFormText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Appmngr_MsgIncorrectPrjFile {
            get {
                return ResourceManager.GetString("String_Appmngr_MsgIncorrectPrjFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_MsgSaveChanges {
            get {
                return ResourceManager.GetString("String_AppMngr_MsgSaveChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_MsgSaveChangesTitel {
            get {
                return ResourceManager.GetString("String_AppMngr_MsgSaveChangesTitel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_NewProccContextItem {
            get {
                return ResourceManager.GetString("String_AppMngr_NewProccContextItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_NodeFolderImageKey {
            get {
                return ResourceManager.GetString("String_AppMngr_NodeFolderImageKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_NodeFolderToolTip {
            get {
                return ResourceManager.GetString("String_AppMngr_NodeFolderToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_NodeSolutionImageKey {
            get {
                return ResourceManager.GetString("String_AppMngr_NodeSolutionImageKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_NodeSolutionToolTip {
            get {
                return ResourceManager.GetString("String_AppMngr_NodeSolutionToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_OpenDialogInitDirectory {
            get {
                return ResourceManager.GetString("String_AppMngr_OpenDialogInitDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_ProcssBrowsExtension {
            get {
                return ResourceManager.GetString("String_AppMngr_ProcssBrowsExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_ToggelSolutionPage {
            get {
                return ResourceManager.GetString("String_AppMngr_ToggelSolutionPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_TreeNodeExclude {
            get {
                return ResourceManager.GetString("String_AppMngr_TreeNodeExclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_TreeNodeFolder {
            get {
                return ResourceManager.GetString("String_AppMngr_TreeNodeFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_TreeNodeGenFile {
            get {
                return ResourceManager.GetString("String_AppMngr_TreeNodeGenFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_TreeNodeInclude {
            get {
                return ResourceManager.GetString("String_AppMngr_TreeNodeInclude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_TreeNodeIPPathDoc {
            get {
                return ResourceManager.GetString("String_AppMngr_TreeNodeIPPathDoc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_AppMngr_TreeNodeProj {
            get {
                return ResourceManager.GetString("String_AppMngr_TreeNodeProj", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_BaseFormName {
            get {
                return ResourceManager.GetString("String_Base_BaseFormName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_BaseFormText {
            get {
                return ResourceManager.GetString("String_Base_BaseFormText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_FormName {
            get {
                return ResourceManager.GetString("String_Base_FormName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_OfficeThemRegPath {
            get {
                return ResourceManager.GetString("String_Base_OfficeThemRegPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_ProcessExtension {
            get {
                return ResourceManager.GetString("String_Base_ProcessExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_ProjectExtension {
            get {
                return ResourceManager.GetString("String_Base_ProjectExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_RegTheme {
            get {
                return ResourceManager.GetString("String_Base_RegTheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_SplashName {
            get {
                return ResourceManager.GetString("String_Base_SplashName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_SplitterRegFolder {
            get {
                return ResourceManager.GetString("String_Base_SplitterRegFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Base_SubKeyPath {
            get {
                return ResourceManager.GetString("String_Base_SubKeyPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Deploy_PackageCreated {
            get {
                return ResourceManager.GetString("String_Deploy_PackageCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Deploy_PackageCreating {
            get {
                return ResourceManager.GetString("String_Deploy_PackageCreating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Deploy_PackageFailed {
            get {
                return ResourceManager.GetString("String_Deploy_PackageFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Display_LargeDiscription {
            get {
                return ResourceManager.GetString("String_Display_LargeDiscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Display_LargeIcons {
            get {
                return ResourceManager.GetString("String_Display_LargeIcons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Display_ListDiscription {
            get {
                return ResourceManager.GetString("String_Display_ListDiscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Display_Listview {
            get {
                return ResourceManager.GetString("String_Display_Listview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_ExportWizard {
            get {
                return ResourceManager.GetString("String_Env_ExportWizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_FileHandlerStatusCreating {
            get {
                return ResourceManager.GetString("String_Env_FileHandlerStatusCreating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_FileHandlerStatusF {
            get {
                return ResourceManager.GetString("String_Env_FileHandlerStatusF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_FileHandlerStatusT {
            get {
                return ResourceManager.GetString("String_Env_FileHandlerStatusT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_FolderFunction {
            get {
                return ResourceManager.GetString("String_Env_FolderFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_FolderTitel {
            get {
                return ResourceManager.GetString("String_Env_FolderTitel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_MsgFileDoesNotExist {
            get {
                return ResourceManager.GetString("String_Env_MsgFileDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_MsgInvalidFormat {
            get {
                return ResourceManager.GetString("String_Env_MsgInvalidFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_MsgTitelError {
            get {
                return ResourceManager.GetString("String_Env_MsgTitelError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Env_WizardExeption {
            get {
                return ResourceManager.GetString("String_Env_WizardExeption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Envirmonet_QAUNDO {
            get {
                return ResourceManager.GetString("String_Envirmonet_QAUNDO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_2003 {
            get {
                return ResourceManager.GetString("String_Enviroment_2003", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_AddExistingErrMsgP1 {
            get {
                return ResourceManager.GetString("String_Enviroment_AddExistingErrMsgP1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_AddExistingErrTitel {
            get {
                return ResourceManager.GetString("String_Enviroment_AddExistingErrTitel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_AddFileErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_AddFileErrMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_AddNewProject {
            get {
                return ResourceManager.GetString("String_Enviroment_AddNewProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_Alldlls {
            get {
                return ResourceManager.GetString("String_Enviroment_Alldlls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_BlankK2PrjText {
            get {
                return ResourceManager.GetString("String_Enviroment_BlankK2PrjText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CloseProjectAndCreateNewProject {
            get {
                return ResourceManager.GetString("String_Enviroment_CloseProjectAndCreateNewProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ConfigFile {
            get {
                return ResourceManager.GetString("String_Enviroment_ConfigFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ContentHolder {
            get {
                return ResourceManager.GetString("String_Enviroment_ContentHolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTemplateOKErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTemplateOKErrMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTempOpenProcess {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTempOpenProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTempOpenProcessMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTempOpenProcessMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTempProvideGuide {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTempProvideGuide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTempProvideGuideMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTempProvideGuideMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTempProvideTitel {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTempProvideTitel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreateTempProvideTitelMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_CreateTempProvideTitelMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_CreatTemplateOKExceptionErr {
            get {
                return ResourceManager.GetString("String_Enviroment_CreatTemplateOKExceptionErr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_Deleting {
            get {
                return ResourceManager.GetString("String_Enviroment_Deleting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_DeployText {
            get {
                return ResourceManager.GetString("String_Enviroment_DeployText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_DeployToolTip {
            get {
                return ResourceManager.GetString("String_Enviroment_DeployToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_EddExistingErrMsgP2 {
            get {
                return ResourceManager.GetString("String_Enviroment_EddExistingErrMsgP2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_EnsureProjectIsSpecified {
            get {
                return ResourceManager.GetString("String_Enviroment_EnsureProjectIsSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_EnviroFieldErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_EnviroFieldErrMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ErrMsgCancelText {
            get {
                return ResourceManager.GetString("String_Enviroment_ErrMsgCancelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ErrMsgOkText {
            get {
                return ResourceManager.GetString("String_Enviroment_ErrMsgOkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_EventWizard {
            get {
                return ResourceManager.GetString("String_Enviroment_EventWizard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_Exception {
            get {
                return ResourceManager.GetString("String_Enviroment_Exception", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionAdditionalInfo {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionAdditionalInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionFileName {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionGeneralInfo {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionGeneralInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionInfo {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionInfoEx {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionInfoEx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionInfoFormat {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionInfoFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ExceptionMail {
            get {
                return ResourceManager.GetString("String_Enviroment_ExceptionMail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_FeedBackGroup {
            get {
                return ResourceManager.GetString("String_Enviroment_FeedBackGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_FolderRename {
            get {
                return ResourceManager.GetString("String_Enviroment_FolderRename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_FontType {
            get {
                return ResourceManager.GetString("String_Enviroment_FontType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_FrmNewInvalidNameErr {
            get {
                return ResourceManager.GetString("String_Enviroment_FrmNewInvalidNameErr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_FrmNEwInvalidNameErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_FrmNEwInvalidNameErrMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_FrmNewTemplateSelectionErrMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_FrmNewTemplateSelectionErrMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_GuidesPath {
            get {
                return ResourceManager.GetString("String_Enviroment_GuidesPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_HelpLocationBelbeRa {
            get {
                return ResourceManager.GetString("String_Enviroment_HelpLocationBelbeRa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_HelpLocationBlackPoint {
            get {
                return ResourceManager.GetString("String_Enviroment_HelpLocationBlackPoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_HelpLocationOnline {
            get {
                return ResourceManager.GetString("String_Enviroment_HelpLocationOnline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_HelpStartPage {
            get {
                return ResourceManager.GetString("String_Enviroment_HelpStartPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_IconText {
            get {
                return ResourceManager.GetString("String_Enviroment_IconText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ImprovementContent {
            get {
                return ResourceManager.GetString("String_Enviroment_ImprovementContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ImprovementNo {
            get {
                return ResourceManager.GetString("String_Enviroment_ImprovementNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ImprovementTitle {
            get {
                return ResourceManager.GetString("String_Enviroment_ImprovementTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ImprovementYes {
            get {
                return ResourceManager.GetString("String_Enviroment_ImprovementYes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_ImprovmentMsg {
            get {
                return ResourceManager.GetString("String_Enviroment_ImprovmentMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_InitializeWebClientCredentialCache {
            get {
                return ResourceManager.GetString("String_Enviroment_InitializeWebClientCredentialCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_InvalidString {
            get {
                return ResourceManager.GetString("String_Enviroment_InvalidString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_K2Env {
            get {
                return ResourceManager.GetString("String_Enviroment_K2Env", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_K2Prj {
            get {
                return ResourceManager.GetString("String_Enviroment_K2Prj", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_K2PrjExt {
            get {
                return ResourceManager.GetString("String_Enviroment_K2PrjExt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_melnelin_TemplatesPath {
            get {
                return ResourceManager.GetString("String_Enviroment_melnelin_TemplatesPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_MelneLinConfig {
            get {
                return ResourceManager.GetString("String_Enviroment_MelneLinConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_MelneLinGeneralExceptionMessage {
            get {
                return ResourceManager.GetString("String_Enviroment_MelneLinGeneralExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_MelneLinGeneralExceptionTitle {
            get {
                return ResourceManager.GetString("String_Enviroment_MelneLinGeneralExceptionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string String_Enviroment_MelneLinPath {
            get {
                return ResourceManager.GetString("String_Enviroment_MelneLinPath", resourceCulture);
            }
        }
    }
}
