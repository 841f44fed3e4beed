using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.UserRoleManagerService
{
    /// <summary>
    /// Represents a <see cref="T:SourceCode.Security.UserRoleManager.Management.Label"/> object as a SmartObject in K2 belbera
    /// </summary>
    [ServiceObject("Label",
        DisplayName = "Label",
        Description = "Label defined for providers"
        )]
    public class Label
    {
        #region Declarations
        private string _name;
        ServiceConfiguration _config;
        #endregion

        #region Constructors

        /// <summary>
        /// Each label returned is a new instance with only Name set.
        /// </summary>
        public Label() 
        {
        }
        #endregion

        #region Properties

        [Property("Name", //Internal SmartObject Name
             Type = SoType.Text, //SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType
             DisplayName = "Label name", //Display Name
             Description = "Name of a label" //Description
         )]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// ServiceConfiguration
        /// </summary>
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _config; }
            set { _config = value; }
        }

        #endregion

        #region Methods

        [Method("GetLabels", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "Get Labels", // Display name
            Description = "Gets a list of all labels",// Decriptions
            InputParameters = new string[] { }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "Name" } // Metadata Properties returned by a method
        )]
        public List<Label> GetLabels()
        {
            // This method never returns null. A null or empty array from the security manager
            // gives an empty list.
            List<Label> list = new List<Label>();
            // These are role provider labels. GetAuthLabels reads authentication provider labels
            // instead.
            string[] labels = URMService.SecurityManager.ListAllRoleProviderLabels();
            if (labels != null && labels.Length > 0)
            {
                foreach (var item in labels)
                {
                    Label label = new Label();
                    label.Name = item;
                    list.Add(label);
                }
            }
            return list;
        }

        [Method("GetAuthLabels", // Method unique name [String]
            MethodType = MethodType.List, // Method Type [must be supported by the service]
            DisplayName = "Get Auth Labels", // Display name
            Description = "Gets a list of authentication labels",// Decriptions
            InputParameters = new string[] { }, // the parameters names to be used as input parameters
            RequiredProperties = new string[] { }, // Metadata properties required for a method 
            ReturnProperties = new string[] { "Name" } // Metadata Properties returned by a method
        )]
        public List<Label> GetAuthLabels()
        {
            List<Label> list = new List<Label>();
            // This has the same shape as GetLabels but lists authentication provider labels. A
            // null or empty array again gives an empty list.
            string[] labels = URMService.SecurityManager.ListAllAuthenticationProviderLabels();
            if (labels != null && labels.Length > 0)
            {
                foreach (var item in labels)
                {
                    Label label = new Label() { Name = item };
                    list.Add(label);
                }
            }
            return list;
        }

        #endregion
    }
}
