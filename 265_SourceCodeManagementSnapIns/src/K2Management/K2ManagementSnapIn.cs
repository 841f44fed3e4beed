/*
 * Hosts an MMC snap-in whose root node is a K2ServerFarm. The constructor fills a ServiceContainer
 * with UI, logging, settings, size-recall and dictionary services, which GetService hands out.
 * When the snap-in is added, the initialization wizard names the farm and picks a computer. The
 * farm name and each server's connection string are then saved to, and restored from, the console
 * file as UTF-16 XML. Unhandled UI-thread exceptions go to the UI service from construction until
 * shutdown.
 */
using Microsoft.ManagementConsole;

using SourceCode.Management.Controls.Framework;
using SourceCode.Management.SnapIns.Common;

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace SourceCode.Management.SnapIns.K2Management
{
    [Microsoft.ManagementConsole.SnapInSettings("{5A478599-E7E6-4E75-AE33-9E416B5ACBBA}",
        DisplayName = "K2 Package and Deployment",
        Description = "Provides a snap-in for packaging and deployment of K2 artifacts.",
        Vendor = "SourceCode Technology Holdings, Inc.",
        UseCustomHelp = true)]
    [Microsoft.ManagementConsole.SnapInAbout("SourceCode.Management.SnapIns.Resource.dll", IconId = 112, LargeFolderBitmapId = 116, SmallFolderBitmapId = 116, DescriptionId = 105, VersionId = 201, ApplicationBaseRelative = true)]
    [SnapInHelpTopic("",
        ApplicationBaseRelative = true)]
    [SnapInLinkedHelpTopic("",
        ApplicationBaseRelative = true)]
    [PublishesNodeType(K2Management.Constants.K2ManagementPublishesNodeTypeID, Description = "Server node that can be extended.")]
    public class K2ManagementSnapIn : SnapIn, IServiceProvider
    {
        /// <summary>
        /// Services registered here are returned by GetService, and a type that is not registered
        /// yields null.
        /// </summary>
        ServiceContainer _serviceContainer;
        IEventLogger _eventLogger;
        IUIFrameworkService _uiService;

        public K2ManagementSnapIn()
            : base()
        {
            _serviceContainer = new ServiceContainer();
            _eventLogger = new EventLogger();
            _uiService = new MMCUIFrameworkService(this);
            _serviceContainer.AddService(typeof(IEventLogger), _eventLogger);
            _serviceContainer.AddService(typeof(IUIFrameworkService), _uiService);
            _serviceContainer.AddService(typeof(IDataStoreService), new UserAppSettingsDataStoreService(this));
            _serviceContainer.AddService(typeof(IUISizeRecallService), new UISizeRecallService(this));
            _serviceContainer.AddService(typeof(IDictionaryService), new MMCDictionaryService());

            // Subscribed here and removed in OnShutdown, because the handler otherwise stays
            // attached to the static Application event.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            UserManager.Initialize();
            InitializeImages();
            this.RootNode = new K2ServerFarm(this);

            this.RootNode.DisplayName = "K2 Server Farm";
            this.RootNode.HelpTopic = "";
            // Marks the snap-in as changed so the console saves it, which calls OnSaveCustomData.
            this.IsModified = true;
            // Registers DisplayHelp as this snap-in's help callback. The argument it receives is
            // not used.
            SnapInCallbackService.RegisterSnapInHelpTopicCallback(this, new SnapInCallbackService.SnapInHelpTopicCallback(DisplayHelp));
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// Each unhandled exception on a Windows Forms thread is shown through the UI service with
        /// its own message, instead of the default exception dialog.
        /// </summary>
        void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            _uiService.ShowError(e.Exception, e.Exception.Message, null);
        }

        /// <summary>
        /// An image's index in SmallImages is its position here, 0 through 7. Inserting or
        /// reordering entries changes which icon a given index selects.
        /// </summary>
        protected void InitializeImages()
        {
            this.SmallImages.Add(Icons.K2Management16);
            this.SmallImages.Add(Icons.K2Server16);
            this.SmallImages.Add(Icons.CreatePackage16);
            this.SmallImages.Add(Icons.DeployPackage16);
            this.SmallImages.Add(Icons.StartServer16);
            this.SmallImages.Add(Icons.StopServer16);
            this.SmallImages.Add(Icons.RemoveServer16);
            this.SmallImages.Add(Icons.K2Management161);
        }

        #region InitialWizard
        private bool InitializationWizard()
        {
            FormViews.InitializationWizard iWizard = new SourceCode.Management.SnapIns.K2Management.FormViews.InitializationWizard(this);
            // Re-adds a size recall service if the container has none, so AttachTo always receives
            // an instance.
            var recallService = _serviceContainer.GetService<IUISizeRecallService>();
            if (recallService == null)
            {
                _serviceContainer.AddService(typeof(IUISizeRecallService), new UISizeRecallService(this));
                recallService = _serviceContainer.GetService<IUISizeRecallService>();
            }
            recallService.AttachTo(iWizard);

            // Only OK applies the wizard. On any other result the root keeps its display name, the
            // farm is not initialized, and false is returned through OnShowInitializationWizard.
            bool result = this.Console.ShowDialog(iWizard) == DialogResult.OK;
            if (result)
            {
                this.RootNode.DisplayName = iWizard.DisplayName;
                // The local-computer choice is passed to InitializeFarm as null, and any other
                // choice as the wizard's OtherComputer.
                if (iWizard.UseLocalComputer)
                    ((K2ServerFarm)RootNode).InitializeFarm(null);
                else
                    ((K2ServerFarm)RootNode).InitializeFarm(iWizard.OtherComputer);
            }
            return result;
        }
        #endregion

        #region Load/Save Custom Data

        /// <summary>
        /// Writes a customdata root with version 1, one farm element carrying the root display
        /// name, and one server element per server, with Host as its name and a connectionstring
        /// child. ParseCustomData reads this same shape.
        /// </summary>
        string BuildCustomData()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // An XmlWriter over a StringBuilder declares UTF-16, which matches the
            // Encoding.Unicode bytes OnSaveCustomData returns.
            StringBuilder result = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(result, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("customdata");
                writer.WriteStartAttribute("version");
                writer.WriteString("1");
                writer.WriteEndAttribute();

                writer.WriteStartElement("farm");
                writer.WriteStartAttribute("displayname");
                writer.WriteString(this.RootNode.DisplayName);
                writer.WriteEndAttribute();

                foreach (Server server in ((K2ServerFarm)RootNode).ServerManager.Servers)
                {
                    writer.WriteStartElement("server");
                    writer.WriteStartAttribute("name");
                    writer.WriteString(server.Host);
                    writer.WriteEndAttribute();
                    writer.WriteStartElement("connectionstring");
                    writer.WriteString(server.ConnectionString);
                    writer.WriteEndElement();   //end connection string
                    writer.WriteEndElement();   //end server
                }
                writer.WriteEndElement();   //end farm
                writer.WriteEndElement();   //end customdata
                writer.WriteEndDocument();
            }
            return result.ToString();
        }

        /// <summary>
        /// Restores the farm display name and re-adds servers from XML written by BuildCustomData.
        /// </summary>
        void ParseCustomData(string customData)
        {
            XDocument document = XDocument.Parse(customData);
            XElement farmNode = document.Element("customdata").Element("farm");
            if (farmNode != null)
            {
                XAttribute dispName = farmNode.Attribute("displayname");
                string farmName = null;
                if (dispName != null)
                    farmName = dispName.Value.ToString();
                // A farm element without a displayname attribute sets the root display name to
                // null.
                this.RootNode.DisplayName = farmName;
            }

            foreach (XElement serverNode in document.Element("customdata").Element("farm").Elements("server"))
            {
                string serverConnectionString = serverNode.Element("connectionstring").Value.ToString();
                // The name is only checked: a server is added when both name and connection string
                // are non-empty, and it is built from the connection string alone.
                string serverName = (serverNode.HasAttributes ? serverNode.Attribute("name").Value.ToString() : null);
                if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(serverConnectionString))
                {
                    ((K2ServerFarm)RootNode).ServerManager.SetServer(new Server(serverConnectionString));
                }
            }
        }

        protected override void OnLoadCustomData(AsyncStatus status, byte[] persistenceData)
        {
            // Decodes as UTF-16 little-endian, the same encoding OnSaveCustomData used to produce
            // the bytes.
            string customData = Encoding.Unicode.GetString(persistenceData);
            ParseCustomData(customData);
        }

        protected override byte[] OnSaveCustomData(SyncStatus status)
        {
            string customData = BuildCustomData();
            return Encoding.Unicode.GetBytes(customData);
        }
        #endregion

        protected override bool OnShowInitializationWizard()
        {
            return InitializationWizard();
        }

        protected override void OnShutdown(AsyncStatus status)
        {
            base.OnShutdown(status);

            // A new delegate for the same method and target still removes the one the constructor
            // added.
            Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
        }

        void DisplayHelp(object obj)
        {
            try
            {
                // Opens the help address through the shell. If that raises a Win32Exception,
                // explorer.exe is started with the same address instead.
                Process.Start("http://help.vendor.example/onlinehelp/userguide/current/default.htm");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo("explorer.exe", "http://help.vendor.example/onlinehelp/userguide/current/default.htm");
                p.Start();
            }
        }

        #region IServiceProvider Members

        /// <summary>
        /// IUIFrameworkService is answered from its field. Any other type comes from the container,
        /// or null when there is no container.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // to hookup local service...
            if (serviceType == typeof(IUIFrameworkService))
                return _uiService;

            if (_serviceContainer != null)
                return _serviceContainer.GetService(serviceType);

            return null;
        }

        #endregion
    }
}
