using System;
using System.Drawing.Design;
using System.Windows.Forms;
using ComponentFactory.Krypton.Ribbon;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Environment;
using SourceCode.MelneLin.Resources;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// The studio's start: creates the main window and the application manager, registers the shell's services in the
    /// order their constructors ask for them, loads the plug-ins, builds the side panels and the ribbon, and runs the
    /// window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            using (frmStudioBaseForm form = new frmStudioBaseForm())
            {
                Start(form);
                Application.Run(form);
            }
        }

        public static K2ApplicationManager Start(frmStudioBaseForm form)
        {
            form.Text = Resource2.String_AppMngr_MainFormText;
            form.Bounds = Screen.PrimaryScreen.WorkingArea;

            K2ApplicationManager manager = new K2ApplicationManager(form);
            manager.MelneLinProfileConfiguration = Shared.LoadConfig(new MelneLinProfileConfiguration());

            K2ExceptionManager exceptionManager = new K2ExceptionManager();
            manager.AddService(typeof(IExceptionManager), exceptionManager);

            K2StatusStrip statusStrip = new K2StatusStrip();
            statusStrip.Dock = DockStyle.Bottom;
            form.Controls.Add(statusStrip);
            manager.AddService(typeof(IStatusStrip), statusStrip);

            manager.AddService(typeof(IK2Environment), new K2Environment(manager.ServiceProvider, manager));

            // The ribbon, the side panels and the guide panel are placed in the host's panels; the host's size handler
            // asks for the side panels as soon as the ribbon enters the window.
            K2Host host = new K2Host(manager);
            manager.AddService(typeof(IPanelHost), host);
            K2ToolBoxContainer toolBoxContainer = new K2ToolBoxContainer(manager, host.MainSplitter1);
            manager.AddService(typeof(IToolBoxContainer), toolBoxContainer);
            K2Ribbon ribbon = new K2Ribbon(form, PaletteModeManager.Office2007Blue, manager);
            manager.AddService(typeof(IRibbon), ribbon);
            manager.AddService(typeof(IToolboxService), new K2Toolbox());
            K2SolutionExplorer solutionExplorer = new K2SolutionExplorer(manager);
            manager.AddService(typeof(ISolutionExplorer), solutionExplorer);
            // The object browser service registers itself in the container of its site.
            new ObjectBrowserService().Site = manager.ServiceProvider;
            manager.AddService(typeof(IEnvironmentLibraryService), new EnvironmentLibraryService { Site = manager.ServiceProvider });
            manager.AddService(typeof(IGuidePanel), new K2GuidePanel(manager, host.MainSplitter2));
            // The menu lists the plug-ins' file types each time it is hidden, as it is here until it is opened.
            manager.Plugins = new IPlugin[] { new ApplicationRibbon() };
            // Without the menu, its panel is hidden here.
            if (!Run(exceptionManager, () => AddApplicationMenu(manager)))
                host.KryptonApplicationMenu.Visible = false;

            foreach (IPlugin plugin in manager.Plugins)
            {
                plugin.Load(manager);
                if (plugin is IRibbonProvider) AddContexts(ribbon, (IRibbonProvider)plugin);
            }

            solutionExplorer.BuildSolExplorer();
            Run(exceptionManager, () => AddObjectBrowser(manager));
            Run(exceptionManager, toolBoxContainer.BuildToolbox);
            ribbon.BuildQAButtons();
            return manager;
        }

        /// <summary>
        /// Runs a step whose part needs what a host may lack (the object browser's tree is a WPF control, the options
        /// page of the application menu reads the installed frameworks from the Windows registry, the toolbox needs a
        /// licensed wizard of the General category): a failure goes to the studio's exception log, and the studio runs
        /// without that part.
        /// </summary>
        private static bool Run(IExceptionManager exceptionManager, Action step)
        {
            try
            {
                step();
                return true;
            }
            catch (Exception ex)
            {
                exceptionManager.PublishException(ex);
                return false;
            }
        }

        private static void AddApplicationMenu(K2ApplicationManager manager)
        {
            K2ApplicationMenu applicationMenu = new K2ApplicationMenu(manager);
            manager.AddService(typeof(IAppicationFileMenu), applicationMenu);
            applicationMenu.Hide();
        }

        private static void AddObjectBrowser(K2ApplicationManager manager)
        {
            K2ObjectBrowser objectBrowser = new K2ObjectBrowser(manager);
            manager.AddService(typeof(IObjectBrowser), objectBrowser);
            objectBrowser.BuildObjectBrowser();
        }

        /// <summary>
        /// Adds a tab for each tab of the provider's contexts: a group for each of its groups, whose buttons stand in
        /// triples, each ribbon button carrying its context button as its Tag and raising that button's click.
        /// </summary>
        private static void AddContexts(K2Ribbon ribbon, IRibbonProvider provider)
        {
            foreach (Context context in provider.GetContext())
            {
                foreach (ContextTab contextTab in context.Tabs)
                {
                    KryptonRibbonTab tab = new KryptonRibbonTab { Text = contextTab.Text, ContextName = context.Name };
                    tab.Visible = provider.ContextShown(context.Name) == ContextShowType.Show;
                    foreach (ContextGroup contextGroup in contextTab.Groups)
                    {
                        KryptonRibbonGroup group = new KryptonRibbonGroup { TextLine1 = contextGroup.Text };
                        for (int i = 0; i < contextGroup.Buttons.Count; i++)
                        {
                            if (i % 3 == 0) group.Items.Add(new KryptonRibbonGroupTriple());
                            GroupButton contextButton = contextGroup.Buttons[i];
                            KryptonRibbonGroupButton button = new KryptonRibbonGroupButton { TextLine1 = contextButton.Text, Tag = contextButton };
                            button.Click += (sender, e) => contextButton.OnClick(sender);
                            group.Items[group.Items.Count - 1].Items.Add(button);
                        }
                        tab.Groups.Add(group);
                    }
                    ribbon.KryptonRibbon.RibbonTabs.Add(tab);
                }
            }
        }
    }
}
