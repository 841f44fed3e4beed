/*
 * A status dialog that refreshes one service object and, when the registry enables it, generates
 * and publishes SmartObjects from it, appending each step to a text box. Callers must call
 * SetValues before showing it, because Load reads the stored object and project names. Load checks
 * that a default coordinator is set, runs RefreshAndPublish synchronously on the UI thread and
 * then closes the form itself. Publishing builds a SmartObject definition and its serialization
 * definitions, checks each one against existing SmartObjects, and may ask the user for a new name.
 * Definitions the user declines are dropped, and the rest are published in one batch. Errors are
 * shown in message boxes rather than returned to the caller.
 */
using SourceCode.ServiceObjectModel.UI.Shared.BPHelpers;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Authoring = SourceCode.SmartObjects.Authoring;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
    public class frmPublishProcessing : Form
    {
        /// <summary>
        /// Both names stay empty until SetValues is called. The project name is used as the
        /// deployment category and for lookups of existing SmartObjects.
        /// </summary>
        string _serviceobjectname = string.Empty;
        string _projectname = string.Empty;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtStatus;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        public frmPublishProcessing()
        {
            InitializeComponent();
            backgroundWorker1.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The added class style removes the window's Close command, so the user cannot close the
        /// dialog and it closes only through its own Close call in Load.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= 0x200; // CS_NOCLOSE    
                return cp;
            }
        }

        public void SetValues(string objectname, string projectname)
        {
            _serviceobjectname = objectname;
            _projectname = projectname;
        }

        /// <summary>
        /// The work runs on the UI thread without pumping messages, so the form and text box are
        /// repainted explicitly before and after the append. Without this, the lines would not
        /// appear until the work ends. Each call adds one line with a line break; for example, two
        /// calls leave "Checking default Repository...\r\nRetrieving ...\r\n".
        /// </summary>
        public void ShowStatusText(string Text)
        {
            this.Refresh();
            txtStatus.Refresh();            

            StringBuilder sb = new StringBuilder();
            sb.Append(txtStatus.Text);
            sb.AppendLine(Text);
            txtStatus.Text = sb.ToString();

            this.Refresh();
            txtStatus.Refresh();

            sb = null;
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        private void frmPublishProcessing_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void frmPublishProcessing_Load(object sender, EventArgs e)
        {
            // Load runs before the form is first displayed. Making it visible and focused here
            // lets the status box show while the blocking work proceeds.
            this.Visible = true;
            this.Focus();
            ShowStatusText("Checking default Repository...");
            if(ServiceHelper.isCoordinatorSet())
            {
                RefreshAndPublish(_serviceobjectname);                
            }
            else
            {
                MessageBox.Show("Default CALRELIO connect Server not set. Please add a CALRELIO connect Server as default.", Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }             
            // The form closes whatever the outcome; the result of RefreshAndPublish is not
            // examined.
            this.Close();
        }


        private void frmPublishProcessing_Shown(object sender, EventArgs e)
        {
                
        }

        private void frmPublishProcessing_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// The argument is the service object name passed from Load. If the CreateSmartObject
        /// setting cannot be read, an error is shown and false is returned. When the setting is
        /// true, the object is refreshed and then SmartObjects are generated. When it is false,
        /// only the refresh runs and success is reported. In both of these paths, true is returned.
        /// </summary>
        private bool RefreshAndPublish(string ComponentGUID)
        {
            bool createSO = false;
            try
            {
                createSO = Core.Configuration.Registry.CreateSmartObject();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to retrieve CreateSmartObject setting from registry.", "Publish Service Object", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (createSO)
            {                
                if(RefreshService(ComponentGUID))
                {
                    try
                    {
                        if (Core.Configuration.Registry.CreateSmartObject())
                        {
                            ShowStatusText("Generating SmartObject...");
                            if (GenerateSmartObject(ComponentGUID))
                            { 
                                MessageBox.Show("SmartObject has been generated.", "Create SmartObject", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                if(RefreshService(ComponentGUID))
                {
                    MessageBox.Show("Connect ServiceInstance has been refreshed.", "Refresh Service", MessageBoxButtons.OK, MessageBoxIcon.Information);                    
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the whole service instance. The overload that takes a name refreshes only that
        /// object. Each returns false when the instance is not registered, when the refresh call
        /// reports false or when any step throws; the exception message is shown to the user.
        /// </summary>
        private bool RefreshService()
        {
            bool rtnVal = false;
            try
            {
                ShowStatusText("Retrieving CALRELIO connect Service Instance...");
                ServiceHelper.CheckServiceType();
                if (!ServiceHelper.isLocalCoordinatorServiceInstanceRegistered())
                {
                    MessageBox.Show("The CALRELIO connect Service Instance is not registered. Please register a new instance.", Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return rtnVal;
                }
                else
                {
                    Core.Configuration.Registry.Coordinator();                    
                }
                ShowStatusText("Refreshing Service Instance...");
                if (ServiceHelper.RefreshServiceInstance())
                {
                    rtnVal = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return rtnVal;
        }

        /// <summary>
        /// Apart from refreshing the named object instead of the whole instance, this follows the
        /// same steps and failure rules as the overload without parameters.
        /// </summary>
        private bool RefreshService(string ObjectName)
        {
            bool rtnVal = false;
            try
            {
                ShowStatusText("Retrieving CALRELIO connect Service Instance...");
                ServiceHelper.CheckServiceType();
                if (!ServiceHelper.isLocalCoordinatorServiceInstanceRegistered())
                {
                    MessageBox.Show("The CALRELIO connect Service Instance is not registered. Please register a new instance.", Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return rtnVal;
                }
                else
                {
                    Core.Configuration.Registry.Coordinator();
                }
                ShowStatusText("Refreshing Service Instance...");
                if (ServiceHelper.RefreshServiceInstanceObject(ObjectName))
                {
                    rtnVal = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return rtnVal;
        }
        /// <summary>
        /// The named service object from the current service instance becomes a SmartObject
        /// definition, named from its display name and placed in the project's deployment category.
        /// Its properties become parameters when the registry setting asks for that. This main
        /// definition goes into the publish list first, followed by the serialization definitions
        /// built for it. Each entry is then checked, and the batch is published by the helper,
        /// whose result is returned.
        /// </summary>
        private bool GenerateSmartObject(string ServiceObjectName)
        {            
            //get service
            ServiceHelper serviceHelper = new ServiceHelper();
            SourceCode.SmartObjects.Authoring.ServiceInstance svcInstance = serviceHelper.GetServiceInstance();
            SourceCode.SmartObjects.Authoring.ServiceObject svcObject = svcInstance.ServiceObjects[ServiceObjectName];
            SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef = Authoring.SmartObjectDefinition.Create(svcObject);

            SmartObjectHelper soHelper = new SmartObjectHelper();
            SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish soList = new SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish();
            soDef.Name = Authoring.SmartObjectDefinition.GetNameFromDisplay(soDef.Metadata.DisplayName);

            if (Core.Configuration.Registry.UsePropertiesAsParameters())
            {
                soHelper.SetPropertiesAsParams(svcObject, soDef);
            }

            soList.SmartObjects.Add(soDef);
            soDef.DeploymentCategory = _projectname;
            SourceCode.ServiceObjectModel.UI.Shared.BPHelpers.SmartObjectHelper.ChangeXmlMappings(soDef, SourceCode.SmartObjects.Authoring.XmlMappingType.Replace, SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Replace);
            Authoring.SmartObjectDefinition[] soSerializedDefs = SourceCode.ServiceObjectModel.UI.Shared.BPHelpers.SmartObjectHelper.GenerateSerializationObjects(soDef, svcInstance, _projectname);
            foreach (Authoring.SmartObjectDefinition def in soSerializedDefs)
            {
                soList.SmartObjects.Add(def);
            }

            // The loop walks a snapshot array because entries the user declines are removed from
            // the live collection inside the loop.
            foreach (Authoring.SmartObjectDefinition publishSoDef in soList.SmartObjects.ToArray())
            {
                SmartObjectPublishDefinition sodefPublish = SmartObjectToPublish(soHelper, publishSoDef);
                if (sodefPublish != null)
                {
                    // An existing SmartObject is published as a new version. The definition takes
                    // that object's Guid and stops using the deployment category.
                    if (sodefPublish.NewVersion)
                    {
                        publishSoDef.Guid = sodefPublish.SOInfo.Guid;
                        publishSoDef.UseDeploymentCategory = false;
                    }
                    ShowStatusText("Publishing SmartObject: " + publishSoDef.DisplayName + "...");
                }
                else
                {
                    soList.SmartObjects.Remove(publishSoDef);
                    ShowStatusText("SmartObject not created: " + publishSoDef.DisplayName + "...");                    
                }
            }
            return soHelper.PublishSmartObjects(soList);
        }

        /// <summary>
        /// Returns what to publish, or null to skip. A display name not yet in use is published as
        /// is. A name already in use that resolves to an existing SmartObject in this project
        /// becomes a new version that carries the existing info. Any other clash asks the user for
        /// a new name and then runs this check again with it, so the user is asked repeatedly until
        /// the name passes or the dialog is cancelled.
        /// </summary>
        private SourceCode.ServiceObjectModel.UI.Shared.BPHelpers.SmartObjectPublishDefinition SmartObjectToPublish(SourceCode.ServiceObjectModel.UI.Shared.BPHelpers.SmartObjectHelper soh, SourceCode.SmartObjects.Authoring.SmartObjectDefinition sodef)
        {
            string soDisplayname = sodef.DisplayName;
            string soName = Authoring.SmartObjectDefinition.GetNameFromDisplay(soDisplayname);
            SourceCode.ServiceObjectModel.UI.Shared.BPHelpers.SmartObjectPublishDefinition sodefPublish = new SmartObjectPublishDefinition();
  
            if (soh.isNewSmartObject(soDisplayname))
            {
                //OK to publish
                sodef.Name = "dummy";
                sodef.Name = soName;
                sodef.DisplayName = soDisplayname;
                sodefPublish.SODefinition = sodef;
            }
            else
            {
                SourceCode.SmartObjects.Management.SmartObjectInfo soinfo = soh.GetExistingSmartObject(soName, _projectname);
                if (soinfo != null)
                {
                    sodef.Name = "dummy";
                    sodef.Name = soName;
                    sodef.DisplayName = soDisplayname;
                    sodefPublish.SODefinition = sodef;
                    sodefPublish.NewVersion = true;
                    sodefPublish.SOInfo = soinfo;
                }
                else
                {
                    frmSmartObjectName frm = new frmSmartObjectName();
                    frm.SmartObjectName = soDisplayname;
                    DialogResult dr = frm.ShowDialog();

                    if (dr == DialogResult.OK)
                    {
                        sodef.Name = "dummy";
                        sodef.Name = frm.SmartObjectName;
                        sodef.DisplayName = frm.SmartObjectName;
                        sodefPublish = SmartObjectToPublish(soh, sodef);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return sodefPublish;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // txtStatus
            // 
            this.txtStatus.Location = new System.Drawing.Point(12, 12);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.Size = new System.Drawing.Size(337, 96);
            this.txtStatus.TabIndex = 0;
            // 
            // frmPublishProcessing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(361, 120);
            this.Controls.Add(this.txtStatus);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPublishProcessing";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Processing...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPublishProcessing_FormClosing);
            this.Load += new System.EventHandler(this.frmPublishProcessing_Load);
            this.Shown += new System.EventHandler(this.frmPublishProcessing_Shown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmPublishProcessing_Paint);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
