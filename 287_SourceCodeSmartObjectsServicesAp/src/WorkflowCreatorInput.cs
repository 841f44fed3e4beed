using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// These are the values collected by the wizard. GenerateWorkflow reads most of them, and
    /// FillPlaceholders uses the object names and GUIDs.
    /// </summary>
    public class WorkflowCreatorInput
    {
        #region Constructor
        #endregion

        #region Application Settings

        #region Properties
        /// <summary>
        /// The display name of the app
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// This dictionary is passed through to ProcessConfig unchanged.
        /// </summary>
        public Dictionary<string, string> ApprovalConfig { get; set; }

        /// <summary>
        /// The system name of the app
        /// </summary>
        public string AppSystemName { get; set; }

        #endregion

        #endregion

        #region Process Settings

        #region Properties

        /// <summary>
        /// The display name of the process
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// The kprx referenced for the template
        /// </summary>
        public string ProcessTemplate { get; set; }

        #endregion

        #endregion

        #region Process Instance Data Settings

        #region Properties

        /// <summary>
        /// The GUID for the primary smartobject
        /// ****NOTE****
        /// Any spaces in the GUID will break everything
        /// </summary>
        public Guid MainSmartObjectGUID { get; set; }

        /// <summary>
        /// The System Name of the Main Smart Object
        /// -------------------------------------------
        /// EXAMPLE
        /// Vender.Invoice
        /// </summary>
        public string MainSmartObjectSystemName { get; set; }

        /// <summary>
        /// The display name of the Main Smart Object
        /// </summary>
        public string MainSmartObjectDisplayName { get; set; }

        /// <summary>
        /// The display name of the primary smartobject field that makes sense to make the title in the worklist
        /// </summary>
        public string MainFieldDisplayName { get; set; }

        /// <summary>
        /// The Name of the MSO ID property
        /// </summary>
        public string MainSmartObjectIDPropertySystemName { get; set; }

        /// <summary>
        /// The system name of the primary smartobject field that makes sense to make the title in the worklist
        /// </summary>
        public string MainFieldSystemName { get; set; }

        /// <summary>
        /// The GUID for the settings smartobject
        /// ****NOTE****
        /// Any spaces in the GUID will break everything
        /// </summary>
        public Guid SettingsSmartObjectGUID { get; set; }

        /// <summary>
        /// The system name of the method on the SMO to load the primary data
        /// </summary>
        public string SettingsSmartObjectSystemName { get; set; }


        /// <summary>
        /// The msot important SmartObject
        /// </summary>
        public Guid DestinationSmartObjectGUID { get; set; }

        /// <summary>
        /// The system name of the method on the SMO to load the Data
        /// </summary>
        public string DestinationSmartObjectSystemName { get; set; }


        /// <summary>
        /// The overview form of the application
        /// </summary>
        public Guid OverviewFormID { get; set; }

        /// <summary>
        /// The default review form for the application
        /// </summary>
        public Guid ReviewFormGUID { get; set; }

        #endregion

        #endregion

        #region Project Settings
        /// <summary>
        /// ProjectName is not read by WorkflowCreator.
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// CategoryID is copied into ProcessConfig.CategoryID.
        /// </summary>
        public int CategoryID { get; set; }
        #endregion

        #region Permissions Settings
        /// <summary>
        /// OwnerFQN is copied into ProcessConfig. Permissions granted after deployment go to
        /// Everyone rather than to this owner.
        /// </summary>
        public string OwnerFQN { get; set; }
        #endregion

        /// <summary>
        /// DataApproval or List (List type is data collaboration)
        /// </summary>
        public string AppType { get; set; }
    }
}
