/*
 * Lets the user pick a service type, then one of its service instances, lists the SmartObjects
 * whose methods use that instance, and writes the checked ones to a .publish XML file. On load,
 * the connection string is built from app settings and the service explorer fills the service type
 * combo. Choosing a type fills the instance combo, and choosing an instance fills the checklist
 * through GetSmartObjectsForServiceInstance, which strips out the parts that belong to other
 * instances. Export rebuilds each checked definition, tags it with its category path found by
 * walking the category tree, and serializes the collection. The management and category
 * connections are opened only when needed and closed after each operation, while ProgressStart and
 * ProgressStop drive the status bar and cursor.
 */
#region
using SourceCode.Categories.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
#endregion

namespace BrokerManagement
{
    public partial class frmExportSmartObjects : Form
    {
        /// <summary>
        /// Set by RefreshServiceExplorer each time the explorer is reloaded; its services feed the
        /// service type combo.
        /// </summary>
        private ServiceExplorer _serviceExplorer;
        /// <summary>
        /// Shared by RefreshServiceExplorer and GetSmartObjectsForServiceInstance.
        /// ManagementServerConnect recreates it if null and opens its connection, and
        /// ManagementServiceCloseConnection closes it after each use.
        /// </summary>
        private SmartObjectManagementServer _smo_ManagementServer = new SmartObjectManagementServer();

        /// <summary>
        /// Replaced by CreateConnectionString. Its Host and ConnectionString are read by both
        /// connect methods and by ProgressStop(true). The form passes itself to frmServerProps, and
        /// after that dialog returns OK the explorer is reloaded, which opens a new connection from
        /// whatever this builder then holds.
        /// </summary>
        internal SCConnectionStringBuilder SmartObjectServerConnectionStringBuilder = new SCConnectionStringBuilder();

        /// <summary>
        /// Category connection, opened by CategoriesConnect and closed by CategoriesCloseConnnect
        /// around each category query.
        /// </summary>
        private CategoryServer catServer = new CategoryServer();
        /// <summary>
        /// Overwritten by GetRootCategoryID and GetCategories with the manager each one requests.
        /// </summary>
        private CategoryManager catManager = new CategoryManager();

        private int _systemID;

        /// <summary>
        /// Passed to GetCategoryManager in GetCategories; the export sets it to 1 just before
        /// reading categories.
        /// </summary>
        public int SystemID
        {
            get { return _systemID; }
            set { _systemID = value; }
        }

        public frmExportSmartObjects()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The connection string must be built before the explorer refresh, because
        /// ManagementServerConnect reads its Host. If either step fails, the message is shown and
        /// the form stays open with empty combos.
        /// </summary>
        private void frmCreateSmODeploy_Load(object sender, EventArgs e)
        {
            try
            {
                CreateConnectionString();
                RefreshServiceExplorer();
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// ItemCheck fires before the new state is applied, so CheckedItems.Count still holds the
        /// old count. Example: nothing is checked and one item is being checked, so the count is 0
        /// and Export becomes enabled; the last checked item being unchecked gives a count of 1 and
        /// disables it. Every other transition leaves the button as it is.
        /// </summary>
        private void chklSmartObjects_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (chklSmartObjects.CheckedItems.Count == 0 && e.NewValue == CheckState.Checked)
            {
                btnCreate.Enabled = true;
            }
            else if (chklSmartObjects.CheckedItems.Count == 1 && e.NewValue == CheckState.Unchecked)
            {
                btnCreate.Enabled = false;
            }
        }

        private void tsmExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void tsmServerConnection_Click(object sender, EventArgs e)
        {
            ServerProperties();
        }

        /// <summary>
        /// Clear All reloads the explorer, which also empties both combos and the checklist.
        /// </summary>
        private void tsmRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshServiceExplorer();
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Same reload as the menu item, started from the toolbar.
        /// </summary>
        private void tsbRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshServiceExplorer();
                cboServiceType.Focus();
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        private void tsbServerProps_Click(object sender, EventArgs e)
        {
            ServerProperties();
        }

        /// <summary>
        /// Only a DisplayService selection reloads the instances, because RefreshServiceInstances
        /// casts SelectedItem without a null check.
        /// </summary>
        private void cboServiceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboServiceType.SelectedItem != null &&
                cboServiceType.SelectedItem is DisplayService)
            {
                RefreshServiceInstances();
            }
        }

        /// <summary>
        /// Clears the list before adding the objects of the chosen instance. The list is also
        /// cleared when the service type changes or the explorer is refreshed.
        /// </summary>
        private void cboServiceInstance_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboServiceInstance.SelectedItem != null &&
                cboServiceInstance.SelectedItem is DisplayServiceInstance)
            {
                DisplayServiceInstance displayService =
                    cboServiceInstance.SelectedItem as DisplayServiceInstance;

                chklSmartObjects.Items.Clear();

                try
                {
                    // This can take a while: every definition on the server is fetched and
                    // filtered, and any failure is shown in a message box, leaving the list empty.
                    SmartObjectDefinition[] smartObjects = GetSmartObjectsForServiceInstance(displayService.ServiceInstance);

                    foreach (SmartObjectDefinition so in smartObjects)
                    {
                        DisplaySmartObject displaySmartObject = new DisplaySmartObject(so);
                        chklSmartObjects.Items.Add(displaySmartObject);
                    }
                }
                catch (Exception ex)
                {
                    DisplayError(ex);
                }
            }
        }

        /// <summary>
        /// Enabled only while at least one item is checked (see chklSmartObjects_ItemCheck).
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            CreateSmartObjectDeploymentPackage();
        }

        /// <summary>
        /// SetItemChecked raises ItemCheck for each item, so the Export button state follows these
        /// bulk changes.
        /// </summary>
        private void tsbSelectAll_Click(object sender, EventArgs e)
        {
            CheckItems(true);
        }

        private void tsbUncheckAll_Click(object sender, EventArgs e)
        {
            CheckItems(false);
        }

        /// <summary>
        /// Relies on the caller having checked that the selection is a DisplayService. The instance
        /// combo and the checklist are cleared first, so results from the previous type never stay
        /// behind.
        /// </summary>
        private void RefreshServiceInstances()
        {
            DisplayService displayService = cboServiceType.SelectedItem as DisplayService;
            ClearServiceInstances();
            foreach (ServiceInstance serviceInstance in displayService.Service.ServiceInstances)
            {
                DisplayServiceInstance displayServiceInstance = new DisplayServiceInstance(serviceInstance);
                cboServiceInstance.Items.Add(displayServiceInstance);
            }
        }

        /// <summary>
        /// The checklist is cleared as well, because its items belong to an instance that is no
        /// longer listed.
        /// </summary>
        private void ClearServiceInstances()
        {
            cboServiceInstance.Items.Clear();
            cboServiceInstance.Text = String.Empty;
            chklSmartObjects.Items.Clear();
        }

        
        /// <summary>
        /// Loads services together with their instances and SmartObjects in one explorer call. The
        /// connection is closed and the cursor reset in finally, even when loading fails, and the
        /// exception then goes to the caller to display. The combos are cleared only after a
        /// successful load, so a failed refresh leaves the previous lists in place.
        /// </summary>
        private void RefreshServiceExplorer()
        {
            ProgressStart("Refreshing Explorer");

            try
            {
                ManagementServerConnect();
                _serviceExplorer = ServiceExplorer.Create(
                    _smo_ManagementServer.GetServiceExplorer(
                        ServiceExplorerLevel.ServiceInstanceWithServiceTypeSmartObjects));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ManagementServiceCloseConnection();
                ProgressStop();
            }

            cboServiceType.Items.Clear();
            cboServiceType.Text = string.Empty;
            ClearServiceInstances();

            // Sorted in place before wrapping, so the combo shows services in the list's sort
            // order.
            _serviceExplorer.Services.Sort();

            foreach (Service service in _serviceExplorer.Services)
            {
                DisplayService displayService = new DisplayService(service);
                cboServiceType.Items.Add(displayService);
            }

            cboServiceType.Focus();
        }

        /// <summary>
        /// Reads the hostserver and port app settings. UInt32.Parse throws if the port is missing
        /// or not numeric, and the Load handler then reports the error. The connection uses
        /// integrated Windows authentication as a primary login.
        /// </summary>
        private void CreateConnectionString()
        {
            ProgressStart("Creating Connection String");
            string hostServer = ConfigurationManager.AppSettings["hostserver"];
            string port = ConfigurationManager.AppSettings["port"];

            SmartObjectServerConnectionStringBuilder = new SCConnectionStringBuilder();
            SmartObjectServerConnectionStringBuilder.Host = hostServer;
            SmartObjectServerConnectionStringBuilder.Port = UInt32.Parse(port);
            SmartObjectServerConnectionStringBuilder.Integrated = true;
            SmartObjectServerConnectionStringBuilder.IsPrimaryLogin = true;
            ProgressStop();
        }

        /// <summary>
        /// Shows only the exception message, without the type or stack trace.
        /// </summary>
        private void DisplayError(Exception ex)
        {
            MessageBox.Show(ex.Message, "Error");
        }

        /// <summary>
        /// On OK, the status bar is set to show the connected host before the reload; if that
        /// reload fails, the message box appears. On any other result, only the cursor is reset.
        /// </summary>
        private void ServerProperties()
        {
            frmServerProps frm = new frmServerProps(this);
            DialogResult dr = frm.ShowDialog();

            if (dr == DialogResult.OK)
            {
                try
                {
                    ProgressStop(true);
                    RefreshServiceExplorer();
                }
                catch (Exception ex)
                {
                    DisplayError(ex);
                }
            }
            else
            {
                ProgressStop();
            }
        }

        #region Smo Deploy

        /// <summary>
        /// The empty-selection case is thrown into this method's own catch, so the user sees
        /// "Select SmartObjects" in the usual error box. Checked items can only come from choosing
        /// an instance, which is what supplies the ServiceInstance used below.
        /// </summary>
        private void CreateSmartObjectDeploymentPackage()
        {
            try
            {
                if (chklSmartObjects.CheckedItems.Count > 0)
                {
                    DisplayServiceInstance displayService = cboServiceInstance.SelectedItem as DisplayServiceInstance;
                    CreateSmartObjectDeploymentPackage(displayService.ServiceInstance);
                }
                else
                {
                    throw new Exception("Select SmartObjects");
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Builds the default file name from the instance display name with every non-word
        /// character replaced by an underscore. Example: "HR Service (v2)" becomes
        /// "HR_Service__v2_", which is then offered as "HR_Service__v2_.publish". Failures after
        /// the dialog are shown in a message box, and the finally block closes the management
        /// connection if it is open and restores the cursor.
        /// </summary>
        private void CreateSmartObjectDeploymentPackage(ServiceInstance serviceInstance)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            string serviceDisplayName = Regex.Replace(serviceInstance.DisplayName, "\\W", "_");

            saveFileDialog.FileName = serviceDisplayName + ".publish";
            saveFileDialog.Filter = "SmartObject Publish file(*.publish)|*.publish|All Files(*.*)|*.*";
            saveFileDialog.ValidateNames = true;

            // The chosen name is read before the result is checked, so the name validation below
            // runs even when the dialog was cancelled.
            DialogResult dr = saveFileDialog.ShowDialog();
            string filename = saveFileDialog.FileName;

            //Check for Valid Filename
            if (Path.GetFileNameWithoutExtension(filename).IndexOfAny(Path.GetInvalidFileNameChars()) != -1 ||
                Path.GetDirectoryName(filename).IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                MessageBox.Show(string.Format("The filename is invalid. [{0}]", filename), "The filename is invalid");
                return;
            }

            // Cancel or an empty name ends the export without writing anything.
            if (dr == DialogResult.Cancel || string.IsNullOrEmpty(filename))
                return;

            try
            {
                // Each checked definition is rebuilt from its XML, so the category tags added
                // below change these copies, not the objects held by the checklist.
                SmartObjectDefinitionsPublish smartObjectDefinitionsPublish = new SmartObjectDefinitionsPublish();

                ProgressStart("Adding SmartObjects to Collection");
                foreach (DisplaySmartObject displaySmartObject in chklSmartObjects.CheckedItems)
                {
                    ProgressStart("Adding SmartObject " + displaySmartObject.SmartObject.DisplayName);
                    smartObjectDefinitionsPublish.SmartObjects.Add(
                        SmartObjectDefinition.Create(
                            displaySmartObject.SmartObject.ToXml()
                            ));
                }

                // Only reached if nothing was added, since this method runs only when at least one
                // item is checked.
                if (smartObjectDefinitionsPublish.SmartObjects.Count == 0)
                    throw new Exception("There are no SmartObjects associated with ServiceInstance: " + serviceInstance);

                // The service type name is written into the metadata of the first definition only.
                smartObjectDefinitionsPublish.SmartObjects[0].Metadata.AddServiceElement("servicetypename", serviceInstance.Service.Name);

                // FileMode.OpenOrCreate does not truncate, so an existing file is deleted first to
                // keep a shorter new XML from being left with old trailing bytes.
                if (File.Exists(filename))
                    File.Delete(filename);

                // The summary lists only the SmartObjects that get a category below; objects with
                // no category are exported but not named here.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Successfully exported the SmartObjects for '" + serviceInstance.Metadata.DisplayName +
                              "' to \r\n'" + filename + "'\r\n\r\n SmartObjects Exported\r\n*******************");

                // Selects system 1 for the GetCategoryManager call in GetCategories.
                SystemID = 1;

                //Get Categories
                Category[] categories = GetCategories(GetRootCategoryID());

                //Loop throgh the publish SmartObjects
                //For each SmartObject find the category
                //If SmartObject is in a category then add that name to sb and the tag
                foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects)
                {
                    ProgressStart("Get Category for '" + smartObject.DisplayName + "'");
                    // Searches the children of the root category, so the root's own name never
                    // appears in the path.
                    string categoryName = GetSmartObjectCategory(smartObject.Guid, categories);
                    if (string.IsNullOrEmpty(categoryName))
                    {
                        //There is no category for this smo
                        ProgressStart("No Category for '" + smartObject.DisplayName + "'");
                    }
                    else
                    {
                        ProgressStart("Category for '" + smartObject.DisplayName + "' = " + categoryName);
                        // Tags the definition with the backslash-separated path so the category
                        // travels with it in the file.
                        smartObject.AddDeploymentCategory(categoryName);
                        sb.AppendLine(smartObject.DisplayName);
                    }
                }

                // Nothing is written until every definition has been tagged, so a failure during
                // the category lookup leaves no new file, only the deleted old one.
                using (FileStream fs = new FileStream(filename, FileMode.OpenOrCreate))
                {
                    ProgressStart("Write to file '" + filename + "'");
                    smartObjectDefinitionsPublish.ToXml(fs);
                }

                MessageBox.Show(sb.ToString(), "Successfully exported SmartObjects for ServiceInstance '" + serviceInstance.Metadata.DisplayName + "'");
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
            finally
            {
                ManagementServiceCloseConnection();
                ProgressStop();
            }
        }

        /// <summary>
        /// Tries each top-level category in order and returns the first non-empty path, or an empty
        /// string when the GUID is found in no category.
        /// </summary>
        private string GetSmartObjectCategory(Guid guid, Category[] categories)
        {
            //loop through all categories
            foreach (Category category in categories)
            {
                string catName = GetSmartObjectCategory(category, guid, string.Empty);
                if (!string.IsNullOrEmpty(catName))
                    return catName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Recursive depth-first search that builds a backslash-separated path. A category with
        /// children appends its own name before checking its own data and then its children. A leaf
        /// adds its name only on a match, so leaves that do not match never leave their name in the
        /// path. Example: "Sales" has a child "Orders" that holds the object; "Sales" gives the
        /// path "Sales", does not match, and passes it to "Orders", which matches and returns
        /// "Sales\Orders".
        /// </summary>
        private string GetSmartObjectCategory(Category category, Guid guid, string currentCategory)
        {
            var childCategories = category.GetChildCategories();

            if (childCategories.Length > 0)
            {
                // The separator is added only after an existing prefix, so top-level paths start
                // without a leading backslash.
                if (!string.IsNullOrEmpty(currentCategory))
                    currentCategory += "\\";

                currentCategory += category.Metadata.DisplayName;

                foreach (CategoryData cd in category.DataList)
                {
                    Guid result;

                    // Only data entries of the SmartObject type whose text parses as a GUID equal
                    // to the target count as a match.
                    if (cd.DataType == CategoryServer.dataType.SmartObject &&
                        GuidTryParse(cd.Data, out result) && result.Equals(guid))
                    {
                        // The path already ends with this category's name, so it is returned
                        // as it is. Example: a root category "Sales" that has children and holds
                        // the object gives "Sales".
                        string retCat = currentCategory;
                        //check to see if smo is in category
                        return retCat;
                    }
                }

                //no smo in this cat so go to next cat
                foreach (Category childCategory in childCategories)
                {
                    // The first child subtree that yields a non-empty path ends the search; later
                    // siblings are not visited.
                    string childCat = GetSmartObjectCategory(childCategory, guid, currentCategory);
                    if (!string.IsNullOrEmpty(childCat))
                        return childCat;
                }
            }
            else
            {
                foreach (CategoryData cd in category.DataList)
                {
                    Guid result;

                    // Same match rule as for categories with children, but the leaf's name is
                    // added to the path only here.
                    if (cd.DataType == CategoryServer.dataType.SmartObject &&
                        GuidTryParse(cd.Data, out result) && result.Equals(guid))
                    {
                        if (!string.IsNullOrEmpty(currentCategory))
                            currentCategory += "\\";

                        string retCat = currentCategory + category.Metadata.DisplayName;
                        //check to see if smo is in category
                        return retCat;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks the string against a pattern first and constructs the Guid only when it matches,
        /// so text that matches no pattern gives false and Guid.Empty. A null argument throws
        /// ArgumentNullException. The accepted shapes are 32 bare hex digits, the hyphenated
        /// 8-4-4-4-12 form optionally wrapped in braces or parentheses, and a braced list of hex
        /// groups.
        /// </summary>
        public static bool GuidTryParse(string s, out Guid result)
        {
            //null guid
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }

            var r = new Regex(
                "^[A-Fa-f0-9]{32}$|^({|\\()?[A-Fa-f0-9]{8}-([A-Fa-f0-9]{4}-){3}[A-Fa-f0-9]{12}(}|\\))?$|^({)?[0xA-Fa-f0-9]{3,10}(, {0,1}[0xA-Fa-f0-9]{3,6}){2}, {0,1}({)([0xA-Fa-f0-9]{3,4}, {0,1}){7}[0xA-Fa-f0-9]{3,4}(}})$");

            if (r.Match(s).Success)
            {
                result = new Guid(s);
                return true;
            }
            else
            {
                result = Guid.Empty;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Fetches every SmartObject definition on the server as one XML string and parses each
        /// smartobjectroot node under the document's first child. Nodes that fail to parse are
        /// skipped. Each remaining definition has the parts tied to other service instances
        /// removed, and it is kept only if at least one method is left. Connection and cursor are
        /// cleaned up in finally, and errors go on to the caller.
        /// </summary>
        private SmartObjectDefinition[] GetSmartObjectsForServiceInstance(ServiceInstance serviceInstance)
        {
            SmartObjectDefinition[] smartObjects;

            try
            {
                ProgressStart("Get SmartObjects for '" + serviceInstance.DisplayName + "'");

                ManagementServerConnect();

                ProgressStart("Get all SmartObjects");
                string allSmartObjectsAsXml = _smo_ManagementServer.GetSmartObjectDefinitions(true);

                ProgressStart("Create XmlDocument");
                XmlNodeList nodeList = allSmartObjectsAsXml.CreateXmlDocument(false).FirstChild.SelectNodes("smartobjectroot");

                SmartObjectDefinitionsPublish soDefinitionsPublish = new SmartObjectDefinitionsPublish();
                StringBuilder sb = new StringBuilder();

                foreach (XmlNode node in nodeList)
                {
                    try
                    {
                        SmartObjectDefinition smartObjectdefinition = SmartObjectDefinition.Create(node.OuterXml);

                        ProgressStart("Deserialized '" + smartObjectdefinition.DisplayName + "'");
                        soDefinitionsPublish.SmartObjects.Add(smartObjectdefinition);
                    }
                    catch (Exception ex)
                    {
                        // A node that cannot be deserialized is skipped, and its message is only
                        // collected here.
                        sb.AppendLine(ex.Message);
                    }
                }

                // Collects the definitions that survive the filtering, as fresh copies rebuilt
                // from XML.
                ArrayList arrayList = new ArrayList();
                smartObjects = soDefinitionsPublish.SmartObjects.ToArray();

                for (int i = 0; i < smartObjects.Length; i++)
                {
                    SmartObjectDefinition smartObject = smartObjects[i];
                    ProgressStart("Check if smartobject '" + smartObject.DisplayName + "' is part of ServiceInstance '" +
                                  serviceInstance.DisplayName + "'");
                    // The loops run over ToArray() results while methods, mappings and joins are
                    // removed from the underlying collections inside them.
                    foreach (SmartMethodDefinition smartMethodDefinition in smartObject.Methods.ToArray())
                    {
                        foreach (ExecutionBlock executionBlock in smartMethodDefinition.ExecutionBlocks.ToArray())
                        {
                            // This block does not belong to the chosen instance. The mappings and
                            // joins tied to its service objects are removed so that only the
                            // chosen instance's parts stay in the method.
                            if (!executionBlock.ServiceInstance.Guid.Equals(serviceInstance.Guid))
                            {
                                // Every service object of the other instance is examined.
                                foreach (var so in executionBlock.ServiceInstance.ServiceObjects.ToArray())
                                foreach (ServiceObjectMethod som in so.Methods.ToArray())
                                {

                                    // If the method's join starts at this service object, every
                                    // join detail of the method is cleared, not just the one link.
                                    if (smartMethodDefinition.JoinDetails.From == so)
                                    {
                                        smartMethodDefinition.ClearServiceJoinDetails();
                                    }

                                    // The same full clear happens when any service join starts or
                                    // ends at this service object.
                                    foreach (ServiceJoin serviceJoin in smartMethodDefinition.JoinDetails.ServiceJoins.ToArray())
                                    {
                                        if (serviceJoin.From == so)
                                        {
                                            smartMethodDefinition.ClearServiceJoinDetails();
                                        }

                                        if (serviceJoin.To == so)
                                        {
                                            smartMethodDefinition.ClearServiceJoinDetails();
                                        }
                                    }
                                    // Mappings are removed for each method of every service object
                                    // of the other instance.
                                    smartMethodDefinition.RemoveMapping(som);
                                }
                            }
                        }

                        // A method with no execution blocks left is removed from the SmartObject.
                        // A method with exactly one block left has its join details cleared if any
                        // remain.
                        if (smartMethodDefinition.ExecutionBlocks.Count == 0)
                        {
                            smartObject.Methods.Remove(smartMethodDefinition);
                        }
                        else if (smartMethodDefinition.ExecutionBlocks.Count == 1 && smartMethodDefinition.JoinDetails.From != null)
                        {
                            smartMethodDefinition.ClearServiceJoinDetails();
                        }
                    }

                    // SmartObjects with no methods left do not use the chosen instance and are
                    // left out of the list.
                    if (smartObject.Methods.Count > 0)
                    {
                        ProgressStart("Add SmartObject " + smartObject.DisplayName);
                        SmartObjectDefinition smoX = SmartObjectDefinition.Create(smartObject.ToXml());
                        arrayList.Add(smoX);
                    }
                }

                // Holds only definitions with at least one method left; it is empty when none use
                // the instance.
                smartObjects = (SmartObjectDefinition[])arrayList.ToArray(typeof(SmartObjectDefinition));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ProgressStop();
                ManagementServiceCloseConnection();
            }

            return smartObjects;
        }

        /// <summary>
        /// Goes through every item, even those already in the requested state; each call raises
        /// ItemCheck, which sets the Export button state.
        /// </summary>
        private void CheckItems(bool check)
        {
            for (int i = 0; i < chklSmartObjects.Items.Count; i++)
            {
                chklSmartObjects.SetItemChecked(i, check);
            }
        }

        /// <summary>
        /// DoEvents lets the status label repaint during long synchronous server work. The wait
        /// cursor stays until one of the ProgressStop overloads resets it.
        /// </summary>
        private void ProgressStart(string message)
        {
            Status.Text = message;
            Application.DoEvents();
            Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// With true, the status shows "Ready..." and the host in upper case, for example
        /// "Connected to SERVER01"; with false, both labels show "Not Connected". Both cases reset
        /// the cursor.
        /// </summary>
        private void ProgressStop(bool ready)
        {
            if (ready)
            {
                Status.Text = "Ready...";
                Server.Text = "Connected to " + SmartObjectServerConnectionStringBuilder.Host.ToUpper();
            }
            else
            {
                Status.Text = "Not Connected";
                Server.Text = "Not Connected";
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Resets only the cursor, leaving the last progress message in the status bar.
        /// </summary>
        private void ProgressStop()
        {
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Creates the server object and its connection only if they are missing, and opens the
        /// connection only if it is closed, so calling it again while connected does nothing. A
        /// failed open sets the status labels to Not Connected and then goes on to the caller.
        /// </summary>
        private void ManagementServerConnect()
        {
            if (_smo_ManagementServer == null)
            {
                _smo_ManagementServer = new SmartObjectManagementServer();
            }

            if (_smo_ManagementServer.Connection == null)
            {
                _smo_ManagementServer.CreateConnection();
            }

            if (!_smo_ManagementServer.Connection.IsConnected)
            {
                try
                {
                    ProgressStart("Creating connection to " + SmartObjectServerConnectionStringBuilder.Host.ToLower());
                    _smo_ManagementServer.Connection.Open(SmartObjectServerConnectionStringBuilder.ConnectionString);
                    ProgressStop(true);
                }
                catch (Exception ex)
                {
                    ProgressStop(false);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Closes only an existing open connection, so it can be called when nothing was opened.
        /// </summary>
        private void ManagementServiceCloseConnection()
        {
            if (_smo_ManagementServer != null &&
                _smo_ManagementServer.Connection != null &&
                _smo_ManagementServer.Connection.IsConnected)
            {
                _smo_ManagementServer.Connection.Close();
            }
        }
        /// <summary>
        /// Same lazy pattern as ManagementServerConnect, using the same connection string for the
        /// category server.
        /// </summary>
        private void CategoriesConnect()
        {
            if (catServer.Connection == null)
            {
                catServer.CreateConnection();
            }

            if (!catServer.Connection.IsConnected)
            {
                try
                {
                    ProgressStart("Creating connection to " + SmartObjectServerConnectionStringBuilder.Host.ToLower());
                    catServer.Connection.Open(SmartObjectServerConnectionStringBuilder.ConnectionString);
                    ProgressStop(true);
                }
                catch (Exception ex)
                {
                    ProgressStop(false);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Closes only when a connection exists and is open.
        /// </summary>
        private void CategoriesCloseConnnect()
        {
            if (catServer != null &&
                catServer.Connection != null &&
                catServer.Connection.IsConnected)
            {
                catServer.Connection.Close();
            }
        }

        /// <summary>
        /// Requests the category manager for system 1, not for SystemID, and returns the Id of its
        /// root category. The category connection is closed whether or not this succeeds.
        /// </summary>
        public int GetRootCategoryID()
        {
            int id = -1;
            try
            {
                CategoriesConnect();
                catManager = catServer.GetCategoryManager(1, false);

                id = catManager.RootCategory.Id;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CategoriesCloseConnnect();
            }
            return id;
        }

        /// <summary>
        /// Requests the manager for the current SystemID and returns the direct children of the
        /// given category; these are the starting points for the category path search. The category
        /// connection is closed in finally.
        /// </summary>
        public Category[] GetCategories(int categoryId)
        {
            Category[] _child = null;
            try
            {
                CategoriesConnect();
                catManager = catServer.GetCategoryManager(SystemID, true);

                _child = catManager.Categories.GetCategoryById(categoryId).GetChildCategories();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CategoriesCloseConnnect();
            }
            return _child;
        }

        #region Nested classes to support Server Exploring

        /// <summary>
        /// Wraps a Service so the combo shows its DisplayName through ToString and the selected
        /// item still gives access to the Service.
        /// </summary>
        private class DisplayService
        {
            private Service _service;

            public DisplayService(Service service)
            {
                _service = service;
            }

            public Service Service
            {
                get { return _service; }
                set { _service = value; }
            }

            public override string ToString()
            {
                return _service.DisplayName;
            }
        }

        /// <summary>
        /// Wraps a ServiceInstance the same way for the instance combo; its DisplayName becomes the
        /// combo text.
        /// </summary>
        private class DisplayServiceInstance
        {
            private ServiceInstance _serviceInstance;

            public DisplayServiceInstance(ServiceInstance serviceInstance)
            {
                _serviceInstance = serviceInstance;
            }

            public ServiceInstance ServiceInstance
            {
                get { return _serviceInstance; }
                set { _serviceInstance = value; }
            }

            public override string ToString()
            {
                return _serviceInstance.DisplayName;
            }
        }

        /// <summary>
        /// Wraps a SmartObjectDefinition for the checklist. The export later reads the definition
        /// back from the checked items.
        /// </summary>
        private class DisplaySmartObject
        {
            private SmartObjectDefinition _smartObject;

            public DisplaySmartObject(SmartObjectDefinition smartObject)
            {
                _smartObject = smartObject;
            }

            public SmartObjectDefinition SmartObject
            {
                get { return _smartObject; }
                set { _smartObject = value; }
            }

            public override string ToString()
            {
                return _smartObject.DisplayName;
            }
        }

        #endregion
    }
}
