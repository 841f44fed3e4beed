using System;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Ribbon;
using SourceCode.MelneLin.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;

namespace SourceCode.MelneLin.Tests
{
    /// <summary>
    /// Starts the studio through its start for ShellWindowsTests, under the display it is given, with the studio's own
    /// configuration file, and writes what it sees.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "studio":
                    var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelneLin.exe.config") };
                    AppDomain.CreateDomain("MelneLin", null, setup).DoCallBack(ShowStudio);
                    return 0;
                default:
                    return 1;
            }
        }

        private static void ShowStudio()
        {
            using (var form = new frmStudioBaseForm())
            {
                K2ApplicationManager manager = SourceCode.MelneLin.Program.Start(form);
                form.Show();
                Application.DoEvents();
                foreach (Type service in new[] { typeof(IExceptionManager), typeof(IStatusStrip), typeof(IK2Environment), typeof(IPanelHost), typeof(IToolBoxContainer), typeof(IRibbon), typeof(IToolboxService), typeof(ISolutionExplorer), typeof(IObjectBrowserService), typeof(IEnvironmentLibraryService), typeof(IGuidePanel), typeof(IAppicationFileMenu), typeof(IObjectBrowser) })
                {
                    object instance = manager.GetService(service);
                    Console.WriteLine(service.Name + " " + (instance == null ? "none" : instance.GetType().Name));
                }

                var ribbon = (K2Ribbon)manager.GetService(typeof(IRibbon));
                foreach (KryptonRibbonTab tab in ribbon.KryptonRibbon.RibbonTabs)
                    Console.WriteLine("tab " + tab.Text + ": " + string.Join(", ", tab.Groups.Select(g => g.TextLine1)));
                Console.WriteLine("quick access " + string.Join(", ", ribbon.KryptonRibbon.QATButtons.Select(b => b.Text)));
                ribbon.ToggleHomeTab(false);
                Console.WriteLine("home New " + ribbon.K2RibbonButton("Home", "Project", string.Empty, "New").Enabled + ", Cut " + ribbon.K2RibbonButton("Home", "Clipboard", string.Empty, "Cut").Enabled);
                KryptonRibbonGroupButton references = ribbon.K2RibbonButton("Home", "Project", string.Empty, "References");
                ((GroupButton)references.Tag).Click += (sender, e) => Console.WriteLine("References clicked by its ribbon button " + (sender == references));
                references.PerformClick();
                var navigator = ((IToolBoxContainer)manager.GetService(typeof(IToolBoxContainer))).KryptonNavigator;
                Console.WriteLine("pages " + string.Join(", ", navigator.Pages.Cast<KryptonPage>().Select(p => p.Text)));

                manager.Message = "Project saved";
                Console.WriteLine("status " + form.Controls.Find("lblStatus", true)[0].Text);
                manager.Theme = 3;
                Console.WriteLine("theme " + form.Theme);
            }
        }
    }
}
