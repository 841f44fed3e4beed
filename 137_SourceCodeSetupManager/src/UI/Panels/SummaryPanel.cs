/*
 * Builds the wizard's last step: a two-column grid that lists each component's pending action and
 * each configured group of settings, then acts on the user's choice to go on. Rows come from the
 * global product configuration, the Config variables and the Global.aSummary list, and every row
 * passes through AddLine, which fills the cells and also overlays labels that printing reads back.
 * ActivatePanel sets the button captions and rebuilds the grid from scratch, and PanelDeActivate
 * restores the captions. FinishPanel either writes a silent-configuration file and exits, or turns
 * changed variables into Global flags and writes the database connection string into
 * Configuration.config.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using SourceCode.Install.Common;
using SourceCode.SetupManager.Files;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;
using SourceCode.SetupManager.Panels;
using Panel = System.Windows.Forms.Panel;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Install.DatabaseUpgrade;


namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    /// Wizard page derived from ContentBasePanel; lblHeading, lblInfo, _helpIndex, _helpTopic and
    /// ContinueIfAuto come from that base, and ParentForm is cast to Main to reach the shared
    /// navigation buttons.
    /// </summary>
    public class SummaryPanel : ContentBasePanel
    {
        /// <summary>
        /// Font for group heading rows; it and the two item fonts below are created anew in
        /// LocalizePanel, which the load handler runs before the grid is first filled.
        /// </summary>
        private System.Drawing.Font fnt;
        /// <summary>
        /// Regular font for the indented detail rows under each heading.
        /// </summary>
        private System.Drawing.Font itemfnt;
        /// <summary>
        /// Bold detail font, used only for the database-name rows of the SQL group.
        /// </summary>
        private System.Drawing.Font itemfntbld;
        /// <summary>
        /// Checked before the database group is written; while it is true that whole group, heading
        /// included, is left out.
        /// </summary>
        private bool bdbsShown;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// DetailList grid holding the summary: column 0 is the setting name and column 1 its
        /// value, each cell also covered by an embedded Label.
        /// </summary>
        public DetailList lstInfo;
        /// <summary>
        /// Panel sized one pixel larger than lstInfo on every side; its dark back colour shows as a
        /// border around the grid.
        /// </summary>
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// True when the WEB_SF component is either chosen now or already installed; with
        /// RuntimeSelected it decides which OEM licence rows appear.
        /// </summary>
        private bool DesignerSelected => Global.ProductConfig.GetComponent("WEB_SF").ComponentSelected ||
                                         Global.ProductConfig.GetComponent("WEB_SF").ComponentInstalled;

        /// <summary>
        /// Same test for the RUNTIME_SF component, so an installed component counts as present even
        /// when it is not selected again.
        /// </summary>
        private bool RuntimeSelected => Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentSelected ||
                                        Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentInstalled;

        /// <summary>
        /// Columns are added only here, once per instance; later rebuilds clear rows but keep these
        /// columns.
        /// </summary>
        public SummaryPanel()
        {
            InitializeComponent();
            PrepareListView();
        }

        /// <summary>
        /// Thin wrapper kept for the load handler; the work is in PopulateListView.
        /// </summary>
        private void BuildListView()
        {
            PopulateListView();
        }

        /// <summary>
        /// Adds the name column (width 250) and the value column made by CreateLastColumn; each
        /// AddLine call later fills both cells of a row.
        /// </summary>
        private void PrepareListView()
        {
            lstInfo.Font = fnt;
            DataGridViewColumn clmName = DetailList.CreateColumn(Global.GetString("INFO_NAME"),
                DetailList.DataGridViewColumnTypes.Text, 250, false, false, false);
            DataGridViewColumn clmValue = DetailList.CreateLastColumn(Global.GetString("INFO_VALUE"),
                DetailList.DataGridViewColumnTypes.Text, 250);
            lstInfo.Columns.AddRange(new DataGridViewColumn[] { clmName, clmValue });
        }

        /// <summary>
        /// Fills lstInfo in two passes: first the component actions (Web or Config UI only), then
        /// one group per enabled Global.aSummary entry. It also changes state: some components get
        /// ComponentSelected set, and for OEM licences two Config variables are cleared. Callers
        /// clear the rows first; this method only appends.
        /// </summary>
        private void PopulateListView()
        {
            // Stays 0 for every component row and goes up by one for each aSummary entry, so all
            // rows of one group share the same iRef value for their name label.
            int iStep = 0;

            // Components that are neither installed nor selected but whose setup type passes
            // UIDecisionMaker.AinB with SetupTypes.Both are switched on here, before the component
            // list is built, so they appear in it.
            foreach (SC_Component sc in Global.ProductConfig.Components)
            {
                if (!sc.ComponentInstalled && !sc.ComponentSelected && UIDecisionMaker.AinB(SetupTypes.Both, sc.SetupType))
                {
                    sc.ComponentSelected = true;
                }
            }

            // The component section runs only for the Web and Config UI types; other UI types go
            // straight to the settings groups.
            if (Global.ProductConfig.UItype == UITYPE.Web || Global.ProductConfig.UItype == UITYPE.Config)
            {
                AddLine(" " + Global.GetString("CONFIG_SUMMARY_HEADING"), string.Empty, iStep, fnt);

                // Obsolete products found installed by GUID get a remove row under their installed
                // name, and every component listed in ReplacedBy is marked selected so the
                // following loop shows it.
                foreach (ObsoleteComponent item in Global.ProductConfig.ObsoleteComponents)
                {
                    if (InstallChecker.IsProductInstalledByGUID(item.Guid))
                    {
                        string productName = InstallChecker.GetNamefromGUID(item.Guid);
                        AddLine("    " + productName, Global.GetString("CONFIG_REMOVE"), 0, itemfnt);
                        foreach (string replacedBy in item.ReplacedBy)
                        {
                            Global.ProductConfig.GetComponent(replacedBy).ComponentSelected = true;
                        }
                    }
                }

                foreach (SC_Component oSC in Global.ProductConfig.Components)
                {
                    // When generating a silent XML file, the list shows only selected components
                    // with the generate label and skips the action rules below.
                    if (Global.bSilentInstall && Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML)
                    {
                        if (oSC.ComponentSelected)
                        {
                            AddLine("    " + oSC.Name, Global.GetString("CONFIG_GENERATEXML"), iStep, itemfnt);
                        }
                    }
                    else
                    {
                        #region COMPONENT LIST

                        // The action label starts empty and the ifs below may overwrite it in
                        // turn, so the last matching rule wins; for example, an installed
                        // component in the Web UI with Global_Setup.bRepair set ends as repair
                        // even if an earlier rule chose update.
                        string installTypeString = string.Empty;

                        // In a Modify run every CORE component is forced selected and labelled
                        // repair, so it is listed even if the user left it unchecked.
                        if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Modify && oSC.ComponentType.Equals("CORE"))
                        {
                            oSC.ComponentSelected = true;
                            installTypeString = Global.GetString("CONFIG_REPAIR");
                        }

                        // A component is considered if it is selected, or if it is installed and
                        // this is a patch run even though not selected.
                        if (oSC.ComponentSelected || (!oSC.ComponentSelected && oSC.ComponentInstalled && Global.bPatchInstaller))
                        {
                            if (oSC.ComponentInstalled && Global.ProductConfig.UItype == UITYPE.Config)
                            {
                                installTypeString = Global.GetString("CONFIG_CONFIGURE");
                            }

                            // && binds tighter than ||, so this reads (installed and Web UI and
                            // AddLocal) or (setup type passes AinB with Both and there are pending
                            // Updates); the second part does not require the component to be
                            // installed.
                            if (oSC.ComponentInstalled && Global.ProductConfig.UItype == UITYPE.Web &&
                                Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.AddLocal
                                || UIDecisionMaker.AinB(SetupTypes.Both, oSC.SetupType) && oSC.Updates.Count > 0)
                            {
                                // Same test chooses update when the component can be installed and
                                // remove when it cannot.
                                installTypeString = Global.GetString(oSC.CanInstall ? "COMPONENTS_UPDATE" : "CONFIG_REMOVE");
                            }
                            else if (oSC.ComponentInstalled && Global.ProductConfig.UItype == UITYPE.Web &&
                                     Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.Repair &&
                                     Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.AddLocal &&
                                     Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.Upgrade)
                            {
                                // Reached for installed Web UI components when the install type is
                                // not Repair, AddLocal or Upgrade: a patch of an installable
                                // component shows update, any other non-CORE component shows
                                // remove, and a CORE component keeps whatever label it already
                                // had.
                                if (Global.bPatchInstaller && oSC.CanInstall)
                                {
                                    installTypeString = Global.GetString("COMPONENTS_UPDATE");
                                }
                                else if (!oSC.ComponentType.Equals("CORE"))
                                {
                                    installTypeString = Global.GetString("CONFIG_REMOVE");
                                }
                            }

                            // Upgrade runs label every installed component upgrade, replacing an
                            // update or remove chosen above.
                            if (oSC.ComponentInstalled && Global.ProductConfig.UItype == UITYPE.Web &&
                                Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade)
                            {
                                installTypeString = Global.GetString("CONFIG_UPGRADE");
                            }

                            // Repair, either from the install type or from Global_Setup.bRepair,
                            // overrides every earlier label for installed components in the Web
                            // UI.
                            if (oSC.ComponentInstalled && Global.ProductConfig.UItype == UITYPE.Web)
                            {
                                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair || Global_Setup.bRepair)
                                {
                                    installTypeString = Global.GetString("CONFIG_REPAIR");
                                }
                            }

                            #region fix up names for VS 2012 versions

                            // Components not yet installed always read install in the Web UI,
                            // whatever was set before; the one component matched by the name check
                            // below is shown as remove when SC_Product.studioRegistry12() returns
                            // false.
                            if (!oSC.ComponentInstalled && Global.ProductConfig.UItype == UITYPE.Web)
                            {
                                installTypeString = Global.GetString("CONFIG_INSTALL");
                                if (oSC.Name.Contains("K2 for Visual Studio 2012"))
                                {
                                    if (!SC_Product.studioRegistry12())
                                    {
                                        installTypeString = Global.GetString("CONFIG_REMOVE");
                                    }
                                }
                            }
                            #endregion

                            // Rows are kept for three cases: selected in the Web UI, selected in
                            // the Config UI with at least one assembly, or unselected but not
                            // installable in the Web UI, which covers components being removed.
                            if ((Global.ProductConfig.UItype == UITYPE.Web && oSC.ComponentSelected) ||
                                (Global.ProductConfig.UItype == UITYPE.Config && oSC.Assemblies.Count > 0 &&
                                 oSC.ComponentSelected) ||
                                (Global.ProductConfig.UItype == UITYPE.Web && !oSC.ComponentSelected && !oSC.CanInstall))
                            {
                                // Install rows need the MSI file on disk or NoMsiComponent set;
                                // any other label, including an empty one, passes the first test
                                // and is always listed.
                                if (installTypeString != Global.GetString("CONFIG_INSTALL") ||
                                    (File.Exists(oSC.Msi) || oSC.NoMsiComponent) && installTypeString == Global.GetString("CONFIG_INSTALL"))
                                {
                                    AddLine("    " + oSC.Name, installTypeString, iStep, itemfnt);
                                }
                            }
                        }

                        #endregion

                    }
                }
            }

            // Each Global.aSummary entry is an ArrayList: element 0 is the panel key given to
            // Global.GetPanel, element 1 a flag, element 2 the heading text. Element 2 is compared
            // with localised heading strings, and every block below whose heading matches writes
            // its rows.
            for (int i = 0; i < Global.aSummary.Count; i++)
            {
                iStep++;
                ArrayList myList = (ArrayList)Global.aSummary[i];
                // Entries whose flag converts to false add nothing, and their heading is never
                // compared.
                if (Convert.ToBoolean(myList[1]))
                {
                    //*****Report Site
                    if (Global.GetString("REPORTSITE_HEADING") == myList[2].ToString())
                    {
                        // Report site group: heading plus the full URL read from
                        // [FULLREPORTSITEURL].
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        AddLine("    " + Global.GetString("REPORTSITE_INFOHEADING"),
                            Config.GetVariable("[FULLREPORTSITEURL]"), iStep, itemfnt);
                    }

                    //*****FARM site
                    if (!Global.bLicenseUpdate && Global.GetString("FARM_HEADING") == myList[2].ToString() &&
                        Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        // Farm rows appear only when [ISNLB] equals "true" ignoring case and this
                        // is not a licence-only update; the server group below needs "false", so
                        // any other [ISNLB] value shows neither group.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        AddLine("    " + Global.GetString("FARM_LBL"), Config.GetVariable("[LBHOSTSERVERNAME]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_HSP"), Config.GetVariable("[HOSTSERVERPORT]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_WSP"), Config.GetVariable("[WORKFLOWSERVERPORT]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_DSP"), Config.GetVariable("[LBDISCOVERYPORT]"), iStep, itemfnt);
                    }

                    //*****CRM site
                    if (!Global.bLicenseUpdate && Global.GetString("CRM_TITLE") == myList[2].ToString() && !string.IsNullOrEmpty(Config.GetVariable("[CRMURL]")))
                    {
                        // CRM rows need a non-empty [CRMURL]; otherwise the heading is not written
                        // either.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        AddLine("    " + Global.GetString("CRM_SERVER"), Config.GetVariable("[CRMURL]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("CRM_GROUP"), Config.GetVariable("[CRMORGANIZATION]"), iStep, itemfnt);
                    }

                    //*****PTA configuration site
                    if (!Global.bLicenseUpdate && Global.GetString("PTA_HEADING") == myList[2].ToString())
                    {
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        // Only the two listed [PTA_OPTION] values add a detail row; any other
                        // value leaves the heading alone.
                        switch (Config.GetVariable("[PTA_OPTION]"))
                        {
                            case "ClientKerberos":
                                // Shows the localised option text up to its first colon, so a text
                                // such as "Option A: details" becomes "Option A"; the text must
                                // contain a colon, since IndexOf returning -1 would make Substring
                                // throw.
                                AddLine("    " + Global.GetString("PTA_KER").Substring(0, Global.GetString("PTA_KER").IndexOf(':')), string.Empty, iStep, itemfnt);
                                break;
                            case "ClientWindows":
                                AddLine("    " + Global.GetString("PTA_WIN").Substring(0, Global.GetString("PTA_WIN").IndexOf(':')), string.Empty, iStep, itemfnt);
                                break;
                        }
                    }

                    //*****Server site
                    if (Global.GetString("HOSTSERVER_HEADING") == myList[2].ToString() &&
                        Config.GetVariable("[ISNLB]").Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        // Single-server group, written only when [ISNLB] is "false"; it repeats
                        // the port rows of the farm group and adds the SMTP server.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_LBL"), Config.GetVariable("[HOSTSERVERNAME]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_HSP"), Config.GetVariable("[HOSTSERVERPORT]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_WSP"), Config.GetVariable("[WORKFLOWSERVERPORT]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("HOSTSERVER_DSP"), Config.GetVariable("[LBDISCOVERYPORT]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("SMTPSERVER_LBL"), Config.GetVariable("[SMTP]"), iStep, itemfnt);
                    }

                    //*****CentralDB site
                    if (Global.GetString("CDB_HEADING") == myList[2].ToString())
                    {
                        // Central database group showing only [HOSTSERVERDBNAME].
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        AddLine("    " + Global.GetString("CDB_DBNAME"), Config.GetVariable("[HOSTSERVERDBNAME]"), iStep, itemfnt);
                    }

                    //*****License site
                    if (Global.GetString("LIC_HEADING") == myList[2].ToString())
                    {
                        // Licence group: OEM licences read the FORMS_* variables, all others the
                        // plain licence variables.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);

                        // For OEM licences the stored licence text and data variables are emptied
                        // as a side effect of building the list, each time it is rebuilt.
                        if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.OEM)))
                        {
                            Config.SetVariable("[FORMS_LICENSETEXT]", string.Empty);
                            Config.SetVariable("[FORMS_LICENSEDATA]", string.Empty);
                            // This test and the one below differ only in RuntimeSelected and print
                            // the same rows, so together the rows appear whenever DesignerSelected
                            // is true; without it only the heading is shown.
                            if (DesignerSelected && !RuntimeSelected)
                            {
                                AddLine("    " + Global.GetString("LIC_LICKEY"), Config.GetVariable("[FORMS_LICENSEKEY]"), iStep, itemfnt);
                                AddLine("    " + Global.GetString("LIC_TYPE"), Config.GetVariable("[FORMS_LICENSETYPE]"), iStep, itemfnt);
                                // An expiring licence lists the expiry flag and date; otherwise
                                // processor and user counts are listed instead.
                                if (Config.GetVariable("[FORMS_EXPIRES]").Equals("true", StringComparison.OrdinalIgnoreCase))
                                {
                                    AddLine("    " + Global.GetString("LIC_EXPIRES"), Config.GetVariable("[FORMS_EXPIRES]"), iStep, itemfnt);
                                    AddLine("    " + Global.GetString("LIC_EXPIREDATE"), Config.GetVariable("[FORMS_EXPIREDATE]"), iStep, itemfnt);
                                }
                                else
                                {
                                    AddLine("    " + Global.GetString("LIC_PROCESSORS"), Config.GetVariable("[FORMS_PROCESSORS]"), iStep, itemfnt);
                                    AddLine("    " + Global.GetString("LIC_USERS"), Config.GetVariable("[FORMS_USERS]"), iStep, itemfnt);
                                }
                            }
                            if (DesignerSelected && RuntimeSelected)
                            {
                                AddLine("    " + Global.GetString("LIC_LICKEY"), Config.GetVariable("[FORMS_LICENSEKEY]"), iStep, itemfnt);
                                AddLine("    " + Global.GetString("LIC_TYPE"), Config.GetVariable("[FORMS_LICENSETYPE]"), iStep, itemfnt);
                                if (Config.GetVariable("[FORMS_EXPIRES]").Equals("true", StringComparison.OrdinalIgnoreCase))
                                {
                                    AddLine("    " + Global.GetString("LIC_EXPIRES"), Config.GetVariable("[FORMS_EXPIRES]"), iStep, itemfnt);
                                    AddLine("    " + Global.GetString("LIC_EXPIREDATE"), Config.GetVariable("[FORMS_EXPIREDATE]"), iStep, itemfnt);
                                }
                                else
                                {
                                    AddLine("    " + Global.GetString("LIC_PROCESSORS"), Config.GetVariable("[FORMS_PROCESSORS]"), iStep, itemfnt);
                                    AddLine("    " + Global.GetString("LIC_USERS"), Config.GetVariable("[FORMS_USERS]"), iStep, itemfnt);
                                }
                            }
                        }
                        else
                        {
                            // Non-OEM path, same layout as above but from [LICENSEKEY],
                            // [LICENSETYPE], [EXPIRES] and related variables.
                            AddLine("    " + Global.GetString("LIC_LICKEY"), Config.GetVariable("[LICENSEKEY]"), iStep, itemfnt);
                            AddLine("    " + Global.GetString("LIC_TYPE"), Config.GetVariable("[LICENSETYPE]"), iStep, itemfnt);
                            if (Config.GetVariable("[EXPIRES]").Equals("true", StringComparison.OrdinalIgnoreCase))
                            {
                                AddLine("    " + Global.GetString("LIC_EXPIRES"), Config.GetVariable("[EXPIRES]"), iStep, itemfnt);
                                AddLine("    " + Global.GetString("LIC_EXPIREDATE"), Config.GetVariable("[EXPIREDATE]"), iStep, itemfnt);
                            }
                            else
                            {
                                AddLine("    " + Global.GetString("LIC_PROCESSORS"), Config.GetVariable("[PROCESSORS]"), iStep, itemfnt);
                                AddLine("    " + Global.GetString("LIC_USERS"), Config.GetVariable("[USERS]"), iStep, itemfnt);
                            }
                        }
                    }

                    //*****DB site
                    if (Global.GetString("SQLSERVER_HEADING") == myList[2].ToString() ||
                        Global.GetString("ADVSQLSERVER_HEADING") == myList[2].ToString())
                    {
                        // Both SQL heading variants lead here; the group writes its heading, a
                        // 6-pixel spacer row, then for each database of the active data structure
                        // two 16-pixel rows with its name in bold and its server.
                        if (!bdbsShown)
                        {
                            AddLine(" " + myList[2], string.Empty, iStep, fnt);

                            // Spacer row with empty text and iRef 0, passed the explicit height so
                            // it stays shorter than the default 20.
                            AddLine(string.Empty, string.Empty, 0, itemfnt, 6);

                            // Databases come from DataStructures indexed by the current
                            // DataStructureType, using each MainConnection's RuntimeDbInfo.
                            foreach (CfgDatabaseInfo dbconfig in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
                            {
                                AddLine("    " + Global.GetString("ADVSQLSERVER_DBNAME"), dbconfig.MainConnection.RuntimeDbInfo.DatabaseName, iStep, itemfntbld, 16);
                                AddLine("    " + Global.GetString("ADVSQLSERVER_SQLNAME"), dbconfig.MainConnection.RuntimeDbInfo.Server, iStep, itemfnt, 16);
                            }
                        }
                    }

                    //*****MAIL site
                    if (Global.GetString("MAILSERVER_HEADING") == myList[2].ToString())
                    {
                        // Mail group with the single SMTP server row.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);

                        AddLine("    " + Global.GetString("SMTPSERVER_LBL"), Config.GetVariable("[SMTP]"), iStep, itemfnt);
                    }

                    //*****Smart Actions site
                    if (!Global.bLicenseUpdate && Global.GetString("SMARTACT_TITLE_NO_OPTIONAL") == myList[2].ToString())
                    {
                        // Smart actions group: when [SMARTACTIONSENABLED] is "true" it lists the
                        // SMTP user (only if set) and the notification address, otherwise the
                        // incoming server, port and TLS values from the [INCOMING_EXCH_*]
                        // variables.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);

                        if (Config.GetVariable("[SMARTACTIONSENABLED]").Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            AddLine("    " + Global.GetString("SMARTACT_CHECKBOX_ENABLE"), "True", iStep, itemfnt);
                            if (!string.IsNullOrEmpty(Config.GetVariable("[SMTPUSER]")))
                            {
                                AddLine("    " + Global.GetString("SMARTACT_USER"), Config.GetVariable("[SMTPUSER]"),
                                    iStep, itemfnt);
                            }
                            AddLine("    " + Global.GetString("SMTPSERVER_FROM_EMAIL"), Config.GetVariable("[NOTIFYEMAIL]"), iStep, itemfnt);
                        }
                        else
                        {
                            AddLine("    " + Global.GetString("SMARTACT_CHECKBOX_ENABLE"), "False", iStep, itemfnt);
                            AddLine("    " + Global.GetString("SMARTACT_EXCHANGE"), Config.GetVariable("[INCOMING_EXCH_SVR]"), iStep, itemfnt);
                            AddLine("    " + Global.GetString("SMARTACT_SMTPPORT"), Config.GetVariable("[INCOMING_EXCH_PORT]"), iStep, itemfnt);
                            AddLine("    " + Global.GetString("SMARTACT_SMTPTLS"), Config.GetVariable("[INCOMING_EXCH_TLS]"), iStep, itemfnt);
                        }
                    }

                    // Trace markers between groups show in the trace how far the loop got for each
                    // entry.
                    SC_Trace.Write("Exchange info");
                    //*****Exchange site
                    if (!Global.bLicenseUpdate && Global.GetString("EXCHANGE_TITLE") == myList[2].ToString() && !string.IsNullOrEmpty(Config.GetVariable("[EXCHANGEDEFAULTSERVER]")))
                    {
                        // Rows need a non-empty [EXCHANGEDEFAULTSERVER]; the standard and admin
                        // user rows are added only when those variables are not empty.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        AddLine("    " + Global.GetString("EXCHANGE_SERVER"), Config.GetVariable("[EXCHANGEDEFAULTSERVER]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("EXCHANGE_WSURL"), Config.GetVariable("[EWSURL]"), iStep, itemfnt);

                        if (!Config.VariableEmpty("[EXCHANGESTANDARDUSER]"))
                        {
                            AddLine("    " + Global.GetString("EXCHANGE_STANDARDUSER"), Config.GetVariable("[EXCHANGESTANDARDUSER]"), iStep, itemfnt);
                        }

                        if (!Config.VariableEmpty("[EXCHANGEADMINUSER]"))
                        {
                            AddLine("    " + Global.GetString("EXCHANGE_ADMINUSER"), Config.GetVariable("[EXCHANGEADMINUSER]"), iStep, itemfnt);
                        }
                    }

                    SC_Trace.Write("User info");
                    //*****User site
                    if (Global.GetString("ADIR_HEADING") == myList[2].ToString())
                    {
                        // Account group showing the admin user and the service account name.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);

                        AddLine("    " + Global.GetString("ADIR_INFO_ADMINHEADING"), Config.GetVariable("[ADMINUSER]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("ADIR_INFO_SERVHEADING"), Config.GetVariable("[USERSNAME]"), iStep, itemfnt);
                    }

                    //*****Runtime site
                    WebFunctions oWebAPI = new WebFunctions();
                    // The runtime site group sits in a try block: any exception from the panel
                    // lookup or from the rows is traced and dropped, so only this group is lost
                    // and the loop goes on.
                    try
                    {
                        SC_Trace.Write("Website info");
                        if (Global.GetString("RUNTIME_WEBSITE_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()).DialogShown)
                        {
                            // The URL comes from [PRIMARY_RUNTIME]; if that is empty and a site ID
                            // exists it is looked up through WebFunctions, and if still empty the
                            // URL row is omitted.
                            string RuntimeWAurl = Config.GetVariable("[PRIMARY_RUNTIME]");

                            if (string.IsNullOrEmpty(RuntimeWAurl) && !Config.VariableEmpty("[K2RUNTIMESITEID]"))
                            {
                                RuntimeWAurl = oWebAPI.GetSiteURLfromID(Config.GetVariable("[K2RUNTIMESITEID]"));
                            }

                            AddLine(" " + myList[2], string.Empty, iStep, fnt);
                            AddLine("    " + Global.GetString("RUNTIME_WEBSITE_NAME"), Config.GetVariable("[K2RUNTIMESITENAME]"), iStep, itemfnt);

                            if (!string.IsNullOrEmpty(RuntimeWAurl))
                            {
                                AddLine("    " + Global.GetString("RUNTIME_WEBSITE_URL"), RuntimeWAurl, iStep, itemfnt);
                            }
                            AddLine("    " + Global.GetString("RUNTIME_WEBSITE_SUBHEADING2"),
                                Config.GetVariable("[RUNTIMEUSER]"), iStep, itemfnt);
                            AddLine("    " + Global.GetString("RUNTIME_APPPOOL_HEADING"),
                                Config.GetVariable("[K2RUNTIMEAPPPOOL]"), iStep, itemfnt);
                            // Shows the runtime thumbprint unless it is empty or equals the
                            // literal text "[SP_CERT_THUMBPRINT_DE]"; in those cases the
                            // self-signed certificate text is shown instead.
                            AddLine("    Certificate: ", !Config.VariableEmpty("[SP_CERT_THUMBPRINT_RT]") &&
                                                          Config.GetVariable("[SP_CERT_THUMBPRINT_RT]") !=
                                                          "[SP_CERT_THUMBPRINT_DE]"
                                ? Config.GetVariable("[SP_CERT_THUMBPRINT_RT]")
                                : "Create K2 Self-Signed Certificate", iStep, itemfnt);
                        }
                    }
                    catch (Exception)
                    {
                        SC_Trace.Write("No app pool panel shown");
                    }

                    SC_Trace.Write("Appool info");
                    // Designer site group, the same pattern as the runtime group, using the K2SF
                    // variables and the [PRIMARY_DESIGNER] URL.
                    try
                    {
                        if (Global.GetString("SF_APPPOOL_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()).DialogShown)
                        {
                            string SFWAUrl = Config.GetVariable("[PRIMARY_DESIGNER]");

                            if (string.IsNullOrEmpty(SFWAUrl) && !Config.VariableEmpty("[K2SFSITEID]"))
                            {
                                SFWAUrl = oWebAPI.GetSiteURLfromID(Config.GetVariable("[K2SFSITEID]"));
                            }

                            AddLine(" " + myList[2], string.Empty, iStep, fnt);
                            AddLine("    " + Global.GetString("SF_WEBSITE_NAME"), Config.GetVariable("[K2SFSITENAME]"), iStep, itemfnt);

                            if (!string.IsNullOrEmpty(SFWAUrl))
                            {
                                AddLine("    " + Global.GetString("SF_WEBSITE_URL"), SFWAUrl, iStep, itemfnt);
                            }
                            AddLine("    " + Global.GetString("SF_WEBSITE_SUBHEADING2"), Config.GetVariable("[SFUSER]"), iStep, itemfnt);
                            AddLine("    " + Global.GetString("SF_APPPOOL_HEADING"), Config.GetVariable("[K2SFAPPPOOL]"), iStep, itemfnt);
                            // The designer certificate row tests only whether
                            // [SP_CERT_THUMBPRINT_DE] is empty.
                            AddLine("    Certificate: ", !Config.VariableEmpty("[SP_CERT_THUMBPRINT_DE]")
                                ? Config.GetVariable("[SP_CERT_THUMBPRINT_DE]")
                                : "Create K2 Self-Signed Certificate", iStep, itemfnt);
                        }
                    }
                    catch (Exception)
                    {
                        SC_Trace.Write("No app pool panel shown");
                    }

                    SC_Trace.Write("SF info");

                    //*****ws_Site and app pool site
                    if (Global.GetString("WEBSITE_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()) != null && Global.GetPanel(myList[0].ToString()).DialogShown)
                    {
                        // Unlike the two groups above this one is not in a try block, so the
                        // condition checks explicitly that GetPanel returned a panel before
                        // reading DialogShown.
                        SC_Trace.Write("Create website summary");

                        AddLine(" " + myList[2], string.Empty, iStep, fnt);

                        // With a site name the name and, if set, the workspace URL are shown;
                        // without one the load-balanced site name is shown as the URL.
                        if (!string.IsNullOrEmpty(Config.GetVariable("[K2SITENAME]")))
                        {
                            AddLine("    " + Global.GetString("WEBSITE_NAME"), Config.GetVariable("[K2SITENAME]"), iStep, itemfnt);

                            if (!string.IsNullOrEmpty(Config.GetVariable("[PRIMARY_WORKSPACE]")))
                                AddLine("    " + Global.GetString("WEBSITE_URL"), Config.GetVariable("[PRIMARY_WORKSPACE]"), iStep, itemfnt);
                        }
                        else
                        {
                            AddLine("    " + Global.GetString("WEBSITE_URL"), Config.GetVariable("[LBSITENAME]"), iStep, itemfnt);
                        }
                        // A set [WORKSUSER] is labelled by install type; when it is empty but the
                        // panel was shown at Advanced level a user row is still added with the
                        // empty value.
                        if (!string.IsNullOrEmpty(Config.GetVariable("[WORKSUSER]")))
                        {
                            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.ServerInstall)
                            {
                                AddLine("    " + Global.GetString("ADIR_USERLABEL"), Config.GetVariable("[WORKSUSER]"), iStep, itemfnt);
                            }
                            else
                            {
                                AddLine("    " + Global.GetString("WEBSITE_SUBHEADING2"), Config.GetVariable("[WORKSUSER]"), iStep, itemfnt);
                            }
                        }
                        else if (Global.GetPanel(myList[0].ToString()).DialogLevel == UILEVEL.Advanced &&
                                 Global.GetPanel(myList[0].ToString()).DialogShown)
                        {
                            AddLine("    " + Global.GetString("ADIR_USERLABEL"), Config.GetVariable("[WORKSUSER]"), iStep, itemfnt);
                        }
                        if (!string.IsNullOrEmpty(Config.GetVariable("[K2APPPOOL]")))
                        {
                            AddLine("    " + Global.GetString("APPPOOL_HEADING"), Config.GetVariable("[K2APPPOOL]"), iStep, itemfnt);
                        }
                        // Certificate row for this site, from [SP_CERT_THUMBPRINT_WS] or the
                        // self-signed text.
                        AddLine("    Certificate: ", !Config.VariableEmpty("[SP_CERT_THUMBPRINT_WS]")
                            ? Config.GetVariable("[SP_CERT_THUMBPRINT_WS]")
                            : "Create K2 Self-Signed Certificate", iStep, itemfnt);

                    }

                    //*****SharePoint Site Account site
                    if (Global.GetString("SHAREPOINT_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()).DialogShown)
                    {
                        // SharePoint account group; the two feature-activation rows show Global
                        // flags as True or False.
                        AddLine(" " + myList[2], string.Empty, iStep, fnt);

                        AddLine("    " + Global.GetString("SHAREPOINT_LISTHEADING"), Config.GetVariable("[XML_SHAREPOINTURL]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("PROCESSPORTAL_SUBHEADING"), Config.GetVariable("[XML_PORTALNAME]"), iStep, itemfnt);
                        AddLine("    " + Global.GetString("SHAREPOINT_ACTIVATE"), Global.bActivateFeatures.ToString(), iStep, itemfnt);
                        AddLine("    " + Global.GetString("PROCESSPORTAL_SUBSITES"), Global.bActivateFeaturesOnSubSites.ToString(), iStep, itemfnt);
                    }

                    //*****ProcessPortal site
                    if (Global.GetString("PORTAL_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()).DialogShown || (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Workflow_Local || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.ServerInstall) && (Global.GetString("SHAREPOINT_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()).DialogShown))
                    {
                        // The outer test also matches the SHAREPOINT_HEADING entry for
                        // Workflow_Local and ServerInstall runs; this inner test adds the portal
                        // heading only for the PORTAL_HEADING entry, so in the other case the pool
                        // rows join the SharePoint group written just above.
                        if (Global.GetString("PORTAL_HEADING") == myList[2].ToString() && Global.GetPanel(myList[0].ToString()).DialogShown)
                        {
                            AddLine(" " + myList[2], string.Empty, iStep, fnt);
                        }

                        // Application pool and its user are listed only when [XML_SHAREPOOL] is
                        // set.
                        if (!string.IsNullOrEmpty(Config.GetVariable("[XML_SHAREPOOL]")))
                        {
                            AddLine("    " + Global.GetString("SHAREPOINT_SUBHEADING"), Config.GetVariable("[XML_SHAREPOOL]"), iStep, itemfnt);
                            AddLine("    " + Global.GetString("XML_SHAREPOOL_USER"), Config.GetVariable("[XML_SHAREUSER]"), iStep, itemfnt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the three list fonts, then applies the localised font family to the inherited
        /// labels while keeping each label's size and style.
        /// </summary>
        protected override void LocalizePanel()
        {
            fnt = new Font("Verdana", 9, FontStyle.Bold);
            itemfnt = new Font("Verdana", (float)8.25);
            itemfntbld = new Font("Verdana", (float)8.25, FontStyle.Bold);

            string fontName = Global.GetString("FONTTYPE");

            lblInfo.Font = new Font(fontName, lblInfo.Font.Size, lblInfo.Font.Style);
            lblHeading.Font = new Font(fontName, lblHeading.Font.Size, lblHeading.Font.Style);

            lblHeading.Text = Global.GetString("INFO_HEADING");

            // In silent-XML generation the Next button reads finish; this is set before lblInfo is
            // formatted so the info text names the right button.
            if (Global.ScenarioHandler.AppArgs != null)
            {
                if (Global.ScenarioHandler.AppArgs.Command.Equals(CommandSwitch.GenerateSilentXML))
                {
                    (ParentForm as Main).btnNext.Text = Global.GetString("BTN_FINISH");
                }
            }
            // The button caption is inserted without its "&" mnemonic marker, so "&Install"
            // appears as "Install".
            lblInfo.Text = string.Format(Global.GetString("INFO_INFO"), (ParentForm as Main).btnNext.Text.Replace("&", string.Empty));

            // Help index and topic used by the base panel's help handling.
            _helpIndex = Global.GetString("INFO_INDEX");
            _helpTopic = Global.GetString("INFO_HELP");
        }

        /// <summary>
        /// Fonts must exist before rows are added, hence localising first; clearing the rows stops
        /// a second load from appending a duplicate list.
        /// </summary>
        private void SummaryPanelLoad(object sender, System.EventArgs e)
        {
            LocalizePanel();
            lstInfo.Rows.Clear();
            BuildListView();
        }

        /// <summary>
        /// Default row height of 20 matches lstInfo.RowTemplate.Height.
        /// </summary>
        private void AddLine(string sName, string sValue, int iRef, Font fFont)
        {
            AddLine(sName, sValue, iRef, fFont, 20);
        }

        /// <summary>
        /// Adds one row with the name and value as plain cell values, which CopyList and
        /// LogSettings read, and covers both cells with labels of the same text in the given font,
        /// which InvenReport reads. The new row is Rows.Count - 1, so rows must only be added here
        /// for the labels to sit on the right row.
        /// </summary>
        private void AddLine(string sName, string sValue, int iRef, Font fFont, int height)
        {
            DataGridViewRow row = new DataGridViewRow
            {
                Height = height
            };
            row.CreateCells(lstInfo, sName, sValue);

            // The row is added before the labels so that Rows.Count - 1 points at it when the
            // labels are embedded.
            lstInfo.Rows.Add(row);

            Label lblName = new Label();
            Label lblValue = new Label();

            lblName.Font = fFont;
            lblValue.Font = fFont;

            lblName.Text = sName;
            lblValue.Text = sValue;

            lstInfo.Padding = new Padding(2, 0, 0, 0);

            // The name label gets the caller's iRef while the value label always gets 0.
            lstInfo.AddEmbeddedControl(lblName, 0, lstInfo.Rows.Count - 1, iRef, lblName);
            lstInfo.AddEmbeddedControl(lblValue, 1, lstInfo.Rows.Count - 1, 0, lblValue);
            // Every summary line is also written to the setup log as name, tab, value.
            SourceCodeLog.LogMsg(ToString(), lblName.Text + "\t" + lblValue.Text);
        }

        /// <summary>
        /// Returns true as soon as any running process name contains the fixed service text, false
        /// after checking all processes.
        /// </summary>
        private bool bReportServicesRunning()
        {
            foreach (Process pCurrent in Process.GetProcesses())
            {
                if (pCurrent.ProcessName.Contains("SQL Server Reporting Services (MSSQLSERVER)"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returning false keeps the wizard on this page; true lets it go on. In silent-XML mode
        /// the file is written and the application exits; otherwise it checks a prerequisite,
        /// records changes, updates Configuration.config and optionally saves a silent file.
        /// </summary>
        public override bool FinishPanel()
        {
            if (Global.ScenarioHandler.AppArgs != null)
            {
                if (Global.ScenarioHandler.AppArgs.Command.Equals(CommandSwitch.GenerateSilentXML))
                {
                    // Fills in the same default service name that ActivatePanel uses, in case the
                    // variable was emptied after activation.
                    if (Config.VariableEmpty("[SERVICE_NAME]"))
                    {
                        Config.SetVariable("[SERVICE_NAME]", "K2 belbera Server");
                    }
                    // Machine-specific variables are removed before saving so the generated file
                    // holds only portable settings.
                    Config.removeMachineSpecificVariablesForSilentConfig();
                    // The trace log in memory is then copied to the Log folder under SetupDir and
                    // the application exits; returning false stops any further step from running.
                    SaveSilentConfigFile();
                    // dump messages that are currently in memory
                    SC_Trace.CopyLog(Path.Combine(Global.ProductConfig.SetupDir, "Log"));
                    Application.Exit();
                    return false;
                }
            }

            // If the reporting data provider component is selected, the reporting service must be
            // running, otherwise a message is shown and the page stays.
            if (Global.IsSelectedComponent("Dataprovider for SQL Reporting services") && !bReportServicesRunning())
            {
                Global.MsgBox(ParentForm, Global.GetString("REPORTSITE_NOTRUNNING"));
                return false;
            }

            // For client configuration the load-balanced host name is copied from the host name
            // before change detection, so SetCOnfiguredItems sees the copied value.
            if (Global.bClientConfigure)
            {
                Config.SetVariable("[LBHOSTSERVERNAME]", Config.GetVariable("[HOSTSERVERNAME]"));
            }
            ConfigFunctions oConfig = new ConfigFunctions(new Dictionary<string, string>());
            // Change flags are set before the connection string is written and before the silent
            // file is saved.
            SetCOnfiguredItems();
            // Writes Global.sDbConnectionString into the value attribute of the connectionString
            // entry of Configuration.config in SetupDir.
            oConfig.UpdateConfig(Path.Combine(Global.ProductConfig.SetupDir, "Configuration.config"), "configurationdatabase\\add[@key='connectionString']", "value", Global.sDbConnectionString, string.Empty, string.Empty, new string[] { "512" }, true);

            if (Global.ProductConfig.SilentConfigFileCreate)
            {
                SaveSilentConfigFile();
            }

            // Rows are logged after saving; host and scheme variables are ensured as the last step
            // before returning true.
            LogSettings();
            SourceCode.SetupManager.Files.Configuration.EnsureHostAndSchemeVariables();
            return true;
        }

        /// <summary>
        /// Writes each grid row to the setup log as "name-value" using the cell values, not the
        /// labels.
        /// </summary>
        private void LogSettings()
        {
            foreach (DataGridViewRow item in lstInfo.Rows)
            {
                DataGridViewCellCollection cells = item.Cells;
                SourceCodeLog.LogMsg(ToString(), cells[0].Value + "-" + cells[1].Value);
            }
        }

        /// <summary>
        /// With old values recorded, only keys whose current value differs ignoring case are
        /// flagged, so "SQL01" and "sql01" count as unchanged; without them every key in
        /// Global.ConfigVariables is flagged. Both paths then set the config-file and
        /// database-script run flags to true, and a failure on one key is logged without stopping
        /// the loop.
        /// </summary>
        private void SetCOnfiguredItems()
        {
            if (Global.aOldConfigVariables.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in Global.aOldConfigVariables)
                {
                    try
                    {
                        if (Config.GetVariable(pair.Key).ToLower() != pair.Value.ToLower())
                        {
                            setChangedValueFlags(pair.Key);
                        }
                    }
                    catch
                    {
                        SourceCodeLog.LogMsg(ToString(), "Unable to set configured item " + pair.Key);
                    }
                }
                Global.bRunConfigFileUpdates = true;
                Global.bRunDBscripts = true;
            }
            else
            {
                foreach (string key in Global.ConfigVariables.Keys)
                {
                    try
                    {
                        setChangedValueFlags(key);
                    }
                    catch
                    {
                        SourceCodeLog.LogMsg(ToString(), "Unable to set configured item " + key);
                    }
                 }
                 Global.bRunConfigFileUpdates = true;
                 Global.bRunDBscripts = true;
            }
        }



        /// <summary>
        /// Maps a variable name to the matching Global change flag; unknown keys do nothing, and
        /// flags are only ever set to true here, never reset.
        /// </summary>
        private void setChangedValueFlags(string key)
        {
            try
            {
                switch (key)
                {
                    case "[ADMINUSER]":
                        Global.bAdminUserChanged = true;
                        break;
                    case "[USERSNAME]":
                        Global.bServiceUserChanged = true;
                        // Changing the service account normally requests a new SSO key; off a
                        // domain and when adding to a farm the request is turned off instead.
                        if (!UserAccounts.IsOnDomain() && Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.AddFarm)
                        {
                            // When not on a domain and adding to a farm, don't recreate the SCsso key because the user
                            // may have used the same security context to run the first installer.
                            SC_Trace.Write("Non-AD and Add to Farm options detected, recreate SCSSO key will be set to false");
                            Global.bRecreateSSOKey = false;
                        }
                        else
                        {
                            Global.bRecreateSSOKey = true;
                            SourceCodeLog.LogMsg("setChangedValueFlags", "RecreateSSOKey = true");
                        }
                        break;
                    // Any database name or database server variable sets the single bDBInfoChanged
                    // flag.
                    case "[HOSTSERVERDBNAME]":
                    case "[WORKSPACEDBNAME]":
                    case "[CATEGORIESDBNAME]":
                    case "[DEPENDANCIESDBNAME]":
                    case "[ENVIRONMENTLIBRARYDBNAME]":
                    case "[EVENTBUSDBNAME]":
                    case "[EVENTBUSSCHEDULERDBNAME]":
                    case "[K2DBNAME]":
                    case "[K2LOGDBNAME]":
                    case "[K2SQLUMDBNAME]":
                    case "[SMARTBOXDBNAME]":
                    case "[SMARTBROKERDBNAME]":
                    case "[SMARTFUNCTIONSDBNAME]":
                    case "[WEBWORKFLOWDBNAME]":
                    case "[HOSTSERVERDBSQLSERVER]":
                    case "[WORKSPACEDBSQLSERVER]":
                    case "[CATEGORIESDBSQLSERVER]":
                    case "[DEPENDANCIESDBSQLSERVER]":
                    case "[ENVIRONMENTLIBRARYDBSQLSERVER]":
                    case "[EVENTBUSDBSQLSERVER]":
                    case "[EVENTBUSSCHEDULERDBSQLSERVER]":
                    case "[K2DBSQLSERVER]":
                    case "[K2LOGDBSQLSERVER]":
                    case "[K2SQLUMDBSQLSERVER]":
                    case "[SMARTBOXDBSQLSERVER]":
                    case "[SMARTBROKERDBSQLSERVER]":
                    case "[SMARTFUNCTIONSDBSQLSERVER]":
                    case "[WEBWORKFLOWDBSQLSERVER]":

                        Global.bDBInfoChanged = true;
                        break;
                    case "[HOSTSERVERPORT]":
                        Global.bHostServerPortChanged = true;
                        break;
                    case "[WORKFLOWSERVERPORT]":
                        Global.bWorkFlowServerPortChanged = true;
                        break;
                    case "[LBDISCOVERYPORT]":
                        Global.bDiscoveryServicePortChanged = true;
                        break;
                    case "[HOSTSERVERNAME]":
                        Global.bHostServerNameChanged = true;
                        break;
                    case "[LICENSEKEY]":
                        Global.bLicenseKeyChanged = true;
                        break;
                    case "[REPORTPORTSITE]":
                    case "[REPORTPORTSITEURL]":
                        Global.bReportSiteURLChanged = true;
                        break;
                    case "[SMTP]":
                        Global.bSMTPServerChanged = true;
                        break;
                    case "[K2SITEURL]":
                        Global.bWorkspaceSiteChanged = true;
                        break;
                    case "[XML_SHAREUSER]":
                        Global.bSharepointUserChanged = true;
                        break;
                    case "[LBHOSTSERVERNAME]":
                        Global.bLBHostServerNameChanged = true;
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs each time the page is shown: sets defaults, shows print and copy unless AutoUI,
        /// sets the Next caption, rebuilds the grid, then lets the base activate and ContinueIfAuto
        /// continue automatic runs.
        /// </summary>
        public override void ActivatePanel()
        {
            // After setting this flag, [ENV_ID] gets a new GUID and [ENV_NAME] the DNS host name,
            // each only if still empty, so earlier or loaded values survive repeated visits.
            IIS7WebFunctions.StopWarmup = true;

            //set the environment ID and Name
            Config.SetVariableIfEmpty("[ENV_ID]", Guid.NewGuid().ToString());
            Config.SetVariableIfEmpty("[ENV_NAME]", Dns.GetHostName());

            (ParentForm as Main).btnPrint.Visible = !Global.AutoUI;
            (ParentForm as Main).btnCopy.Visible = !Global.AutoUI;

            // Default service name, the same value FinishPanel falls back to.
            Config.SetVariableIfEmpty("[SERVICE_NAME]", "K2 belbera Server");

            // The install type is checked first; only when it is none of Repair, Modify, Config or
            // Uninstall does the execution path choose the caption, and paths not listed keep the
            // current text.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair)
            {
                (ParentForm as Main).btnNext.Text = Global.GetString("BTN_REPAIR");
            }
            else if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Modify)
            {
                (ParentForm as Main).btnNext.Text = Global.GetString("BTN_MODIFY");
            }
            else if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Config)
            {
                (ParentForm as Main).btnNext.Text = Global.GetString("BTN_CONFIGURE");
            }
            else if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Uninstall)
            {
                (ParentForm as Main).btnNext.Text = Global.GetString("BTN_REMOVE");
            }
            else
            {
                switch (Global.ScenarioHandler.ExecutionPath)
                {
                    case ExecutionPaths.Install:
                    case ExecutionPaths.Upgrade:
                    case ExecutionPaths.Patch:
                        (ParentForm as Main).btnNext.Text = Global.GetString("BTN_INSTALL");
                        break;
                    case ExecutionPaths.Remove:
                        (ParentForm as Main).btnNext.Text = Global.GetString("BTN_REMOVE");
                        break;
                    case ExecutionPaths.Modify:
                        (ParentForm as Main).btnNext.Text = Global.GetString("BTN_MODIFY");
                        break;
                    case ExecutionPaths.Repair:
                        (ParentForm as Main).btnNext.Text = Global.GetString("BTN_REPAIR");
                        break;
                    case ExecutionPaths.Configure:
                        (ParentForm as Main).btnNext.Text = Global.GetString("BTN_CONFIGURE");
                        break;
                }
            }

            // Rows are cleared before rebuilding so returning to this page replaces the list
            // instead of appending to it.
            lstInfo.Rows.Clear();
            PopulateListView();

            // Base activation and the automatic-continue check run only after the list is
            // complete.
            base.ActivatePanel();
            ContinueIfAuto("Summary Panel");
        }

        /// <summary>
        /// Undoes the button changes made by ActivatePanel so other pages see Next with print and
        /// copy hidden.
        /// </summary>
        public override void PanelDeActivate()
        {
            (ParentForm as Main).btnPrint.Visible = false;
            (ParentForm as Main).btnCopy.Visible = false;
            (ParentForm as Main).btnNext.Text = Global.GetString("BTN_NEXT");

            base.PanelDeActivate();
        }

        /// <summary>
        /// Shows a print dialog (the extended form when bK264bit is set) and prints only if the
        /// user confirms; InvenReport draws the page.
        /// </summary>
        public override void PanelContentPrint()
        {
            System.Drawing.Printing.PrintDocument pFoo = new System.Drawing.Printing.PrintDocument();

            PrintDialog ppDialog = new PrintDialog();

            if (Global.bK264bit)
                ppDialog.UseEXDialog = true;

            ppDialog.Document = pFoo;
            pFoo.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(InvenReport);

            if (ppDialog.ShowDialog() == DialogResult.OK)
                pFoo.Print();
        }

        /// <summary>
        /// Draws the window title at (10, 10) in size 10, then each row as "name - value" from the
        /// embedded labels at y = 30 + 13 * i, so row 0 sits at 30 and row 10 at 160. HasMorePages
        /// is never set, so one page is printed.
        /// </summary>
        private void InvenReport(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            // This local font hides the fnt field; the field's heading font is not touched here.
            System.Drawing.Font fnt = new Font(Global.GetString("FONTTYPE"), 10);

            //draw the title - this is the Setup header
            string sPrn = (ParentForm as Main).lblTitle.Text;
            g.DrawString(sPrn, fnt, System.Drawing.Brushes.Black, 10, 10);

            //start printing the details
            //we're using a font size of 8
            fnt = new Font(Global.GetString("FONTTYPE"), 8);

            try
            {
                Label Col1;
                Label Col2;

                for (int i = 0; i < lstInfo.Rows.Count; i++)
                {
                    // The embedded controls are cast to Label, which holds because AddLine embeds
                    // only labels.
                    Col1 = (Label)lstInfo.GetEmbeddedControl(0, i);
                    Col2 = (Label)lstInfo.GetEmbeddedControl(1, i);
                    sPrn = Col1.Text + " - " + Col2.Text;

                    g.DrawString(sPrn, fnt, System.Drawing.Brushes.Black, 10, 30 + 13 * i);
                }
                fnt.Dispose();
            }
            catch (Exception ex)
            {
                // Any drawing or cast error is shown to the user in a message box.
                Global.MsgBox(ParentForm, ex.Message);
            }
        }

        /// <summary>
        /// Copies current values into Global.aSilentVariables only for keys already present there,
        /// so new keys are not added; then records the two SPN flags and keeps [SERVICE_NAME] on
        /// the list if it exists.
        /// </summary>
        private void SyncConfigVarsToSilentVars()
        {
            //make sure silent install variable list is in sync with the configuration variable list
            //as it relies on this list when generating the template.
            foreach (KeyValuePair<string, string> pair in Global.ConfigVariables)
            {
                string key = pair.Key;
                string value = pair.Value;
                if (Global.aSilentVariables.ContainsKey(key))
                {
                    Global.aSilentVariables[key] = value;
                }
            }
            Config.UpdateSilentVariableList("[SETSPN]", Global.bSetSPN.ToString());
            Config.UpdateSilentVariableList("[SETSITESPN]", Global.bSetSiteSPN.ToString());
            Config.EnsureVariableIsOnSilentVariableListIfExisting("[SERVICE_NAME]");
        }

        /// <summary>
        /// Switches to row-header selection, selects all and puts the grid content on the clipboard
        /// with header text (ClipboardCopyMode includes headers), keeping it after exit; rows are
        /// then deselected. Errors are logged, not shown.
        /// </summary>
        public void CopyList()
        {
            try
            {
                // Selection mode is set before SelectAll so whole rows are selected for the copy.
                lstInfo.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                lstInfo.SelectAll();
                Clipboard.SetDataObject(lstInfo.GetClipboardContent(), true);

                for (int i = 0; i < lstInfo.Rows.Count; i++)
                {
                    lstInfo.Rows[i].Selected = false;
                }
                SourceCodeLog.LogMsg(ToString(), "Summary copied to clipboard");
            }
            catch (Exception exc)
            {
                SourceCodeLog.LogMsg(ToString(), "Copy to clipboard failed: " + exc.Message);
            }
        }

        /// <summary>
        /// Syncs the silent variables, replaces any existing file at SilentConfigFilePath with the
        /// generated XML, then reloads and saves it through XmlDocument. Errors in that last step
        /// are ignored and leave the file as first written; errors in deleting or writing propagate
        /// to the caller.
        /// </summary>
        private void SaveSilentConfigFile()
        {
            string path = Global.ProductConfig.SilentConfigFilePath;

            // Run the sync function to make sure the variable list is up to date 
            SyncConfigVarsToSilentVars();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // The file is deleted first so the writer always starts from an empty file.
            StreamWriter sw = new StreamWriter(path);
            sw.WriteLine(Config.CreateConfigurationVariableXML());
            sw.Close();
            try
            {
                // Clears attributes such as read-only before XmlDocument saves over the file.
                File.SetAttributes(path, FileAttributes.Normal);
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(path);
                xDoc.Save(path);
            }
            catch { }
        }

        /// <summary>
        /// Ctrl plus click on the heading flips [USESQLENCRYPTION] and shows the new value; the
        /// check needs Control alone, so Ctrl+Shift does nothing.
        /// </summary>
        private void lblHeading_Click(object sender, EventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                Config.SetVariable("[USESQLENCRYPTION]", !Config.GetBoolVariable("[USESQLENCRYPTION]"));
                Global.MsgBox(ParentForm, "Use SQL Encryption: " + Config.GetVariable("[USESQLENCRYPTION]"));
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose, then lets the base
            // release its own resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: panel1 at (25, 58) sized 498x242 sits one pixel outside lstInfo at (26,
        /// 59) sized 496x240, forming a border, and the last SetChildIndex call puts the grid in
        /// front. The heading's Click handler is also wired here.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lstInfo = new DetailList();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.lstInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(21, 23);
            this.lblHeading.Click += new EventHandler(lblHeading_Click);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(22, 318);
            this.lblInfo.MaximumSize = new System.Drawing.Size(500, 51);
            this.lblInfo.MinimumSize = new System.Drawing.Size(500, 51);
            this.lblInfo.Size = new System.Drawing.Size(500, 51);
            // 
            // lstInfo
            // 
            this.lstInfo.AllowUserToAddRows = false;
            this.lstInfo.AllowUserToDeleteRows = false;
            this.lstInfo.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.TopCenter;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lstInfo.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.lstInfo.BackgroundColor = System.Drawing.Color.White;
            this.lstInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstInfo.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.lstInfo.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.lstInfo.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Verdana", 8.25F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.lstInfo.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.lstInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.lstInfo.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.lstInfo.Location = new System.Drawing.Point(26, 59);
            this.lstInfo.Name = "lstInfo";
            this.lstInfo.ReadOnly = true;
            this.lstInfo.RowHeadersVisible = false;
            this.lstInfo.RowTemplate.Height = 20;
            this.lstInfo.Size = new System.Drawing.Size(496, 240);
            this.lstInfo.StandardTab = true;
            this.lstInfo.TabIndex = 12;
            this.lstInfo.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.panel1.Location = new System.Drawing.Point(25, 58);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(498, 242);
            this.panel1.TabIndex = 13;
            // 
            // SummaryPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.lstInfo);
            this.Controls.Add(this.panel1);
            this.Name = "SummaryPanel";
            this.Load += new System.EventHandler(this.SummaryPanelLoad);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.lstInfo, 0);
            ((System.ComponentModel.ISupportInitialize)(this.lstInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
