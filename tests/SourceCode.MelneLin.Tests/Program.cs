using System;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Ribbon;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.MelneLin.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;

namespace SourceCode.MelneLin.Tests
{
    /// <summary>
    /// Starts the studio through its start for ShellWindowsTests, under the display it is given, with the studio's own
    /// configuration file, and writes what it sees; "new" (with a project folder) and "open" click the ribbon's New and
    /// Open, and "menu" its application button, as a user does, through the display; "zoom" and "toolbox" drive the
    /// zoom control and a toolbox category panel on their own.
    /// </summary>
    public static class Program
    {
        private static K2ApplicationManager _manager;

        [STAThread]
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "studio":
                case "new":
                case "open":
                case "menu":
                    var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelneLin.exe.config") };
                    AppDomain studio = AppDomain.CreateDomain("MelneLin", null, setup);
                    studio.SetData("folder", args.Length > 1 ? args[1] : null);
                    studio.DoCallBack(args[0] == "new" ? ClickNew : args[0] == "open" ? ClickOpen : args[0] == "menu" ? ClickApplicationButton : (CrossAppDomainDelegate)ShowStudio);
                    return 0;
                case "zoom":
                    SetZoom();
                    return 0;
                case "toolbox":
                    ExpandCategory();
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

                Control zoom = form.Controls.Find("ctlTrackBar1", true)[0];
                Console.WriteLine("zoom " + zoom.Controls["btnZoom"].Text + ", + inside " + (zoom.Controls["btnIncrease"].Right <= zoom.Width));

                manager.Message = "Project saved";
                Console.WriteLine("status " + form.Controls.Find("lblStatus", true)[0].Text);
                manager.Theme = 3;
                Console.WriteLine("theme " + form.Theme);
            }
        }

        /// <summary>
        /// Clicks New, the Home tab's first button, and writes the new item dialog that the click opens; makes a project
        /// there, named Invoices, in the folder the test names on drive C, and writes what the solution explorer then
        /// shows.
        /// </summary>
        private static void ClickNew()
        {
            string location = @"C:\" + AppDomain.CurrentDomain.GetData("folder");
            bool created = false;
            ClickHome(0, () =>
            {
                frmNew dialog = Application.OpenForms.OfType<frmNew>().FirstOrDefault();
                if (dialog != null && !created)
                {
                    created = true;
                    Console.WriteLine("new item dialog " + dialog.Text + ": " + (dialog.SelectedTemplate == null ? "none" : dialog.SelectedTemplate.Name));
                    dialog.ItemName = "Invoices";
                    dialog.ItemLocation = location;
                    dialog.Controls.OfType<KryptonButton>().Single(b => b.Text == "Create").PerformClick();
                }
                TreeView tree = ((K2SolutionExplorer)_manager.GetService(typeof(ISolutionExplorer))).TreeView1;
                // Seen once the dialog has ended and the main window takes clicks again.
                if (tree.Nodes.Count == 0 || !tree.FindForm().Enabled) return false;
                Console.WriteLine("solution explorer " + string.Join(", ", tree.Nodes.Cast<TreeNode>().Select(n => n.Text)));
                return true;
            });
        }

        /// <summary>
        /// Sets the zoom of the studio's zoom control, as a designer does, to 190 and to 95 percent, and writes what its
        /// zoom button then shows.
        /// </summary>
        private static void SetZoom()
        {
            using (var zoom = new ctlTrackBar())
            {
                foreach (int percent in new[] { 190, 95 })
                {
                    zoom.Value = percent;
                    Console.WriteLine(percent + " shows " + zoom.Controls["btnZoom"].Text);
                }
            }
        }

        /// <summary>
        /// Fills a toolbox category panel as the toolbox does over two pages, one button before its panels are collapsed
        /// and one after, then expands it and writes how many rows of its header's height it shows.
        /// </summary>
        private static void ExpandCategory()
        {
            var panel = new CategoryPanel { Name = "General" };
            panel.Build();
            int header = panel.Height;
            panel.AddButton(new KryptonLinkLabel { Text = "Default Process" });
            panel.Maximized = false;
            panel.AddButton(new KryptonLinkLabel { Text = "Default Activity" });
            panel.Maximized = true;
            Console.WriteLine("expanded rows " + panel.Height / header);
        }

        /// <summary>
        /// Clicks Open, the Home tab's second button, picks the studio's configuration file (no project file) in the
        /// open-file dialog as a user does, by its file name box and Open button, and writes the message that follows.
        /// </summary>
        private static void ClickOpen()
        {
            bool picked = false;
            ClickHome(1, () =>
            {
                frmErrorMsg message = Application.OpenForms.OfType<frmErrorMsg>().FirstOrDefault();
                if (message != null)
                {
                    Console.WriteLine("message " + message.MsgTitel + ": " + message.Error);
                    message.Close();
                    return true;
                }
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Open" && f.Visible);
                if (dialog != null && !picked)
                {
                    picked = true;
                    Console.WriteLine("open-file dialog");
                    // Its file name box is the upper of its two plain combo boxes (the folder box above them is a kind of its own).
                    dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelneLin.exe.config");
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }
                return false;
            });
        }

        /// <summary>
        /// Clicks the application button, left of the tabs on the ribbon's second line, and writes the page the menu opens
        /// with; clicks the menu's Options and writes the framework its page shows; then clicks the Home tab and writes
        /// that the menu has closed.
        /// </summary>
        private static void ClickApplicationButton()
        {
            int step = 0;
            Click(line => new System.Drawing.Point(4 + line / 2, 2 + line + line / 2), () =>
            {
                var menu = (K2ApplicationMenu)_manager.GetService(typeof(IAppicationFileMenu));
                KryptonRibbon ribbon = ((K2Ribbon)_manager.GetService(typeof(IRibbon))).KryptonRibbon;
                if (step == 0 && menu.Visable)
                {
                    step = 1;
                    Control page = menu.ApplicationMenuControl.Controls.Find("pnlParentMenuRight", true)[0].Controls.Cast<Control>().Single(c => c.Visible);
                    Console.WriteLine("application menu " + page.GetType().Name);
                    ((KryptonCheckButton)menu.ApplicationMenuControl.Controls.Find("btnOptions", true)[0]).PerformClick();
                    Application.DoEvents();
                    Console.WriteLine("options " + menu.ApplicationMenuControl.Controls.Find("cboTargetFrameworks", true)[0].Text);
                    int line = ribbon.Font.Height + 2;
                    // The Home tab, the first after the application button and a space.
                    SendClick(ribbon, 4 + line + TextRenderer.MeasureText("   ", ribbon.Font).Width + 4, 2 + line + line / 2);
                }
                if (step != 1 || menu.Visable) return false;
                Console.WriteLine("application menu closed, the ribbon shows " + ribbon.SelectedTab.Text);
                return true;
            });
        }

        /// <summary>
        /// Clicks the Home tab's button of the given row, drawn on the ribbon from its third line on (below the quick
        /// access buttons and the tabs), by a left button press and release sent to the ribbon's window on the display,
        /// then lets the studio run, watching its windows, until the watch reports that it has seen what it waits for.
        /// </summary>
        private static void ClickHome(int row, Func<bool> watch)
        {
            Click(line => new System.Drawing.Point(8, 2 + (2 + row) * line + line / 2), watch);
        }

        /// <summary>
        /// Starts the studio, clicks the ribbon where the given function of its line height says, and lets the studio run
        /// until the watch reports that it has seen what it waits for.
        /// </summary>
        private static void Click(Func<int, System.Drawing.Point> at, Func<bool> watch)
        {
            using (var form = new frmStudioBaseForm())
            {
                _manager = SourceCode.MelneLin.Program.Start(form);
                form.Show();
                Application.DoEvents();
                KryptonRibbon ribbon = ((K2Ribbon)_manager.GetService(typeof(IRibbon))).KryptonRibbon;
                int line = ribbon.Font.Height + 2;
                bool seen = false;
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) => seen = seen || watch();
                timer.Start();
                System.Drawing.Point point = at(line);
                SendClick(ribbon, point.X, point.Y);
                for (DateTime end = DateTime.Now.AddSeconds(30); !seen && DateTime.Now < end; System.Threading.Thread.Sleep(20))
                    Application.DoEvents();
                timer.Stop();
            }
        }

        /// <summary>
        /// Sends a left button press and release at the given point to the ribbon's window on the display.
        /// </summary>
        private static void SendClick(KryptonRibbon ribbon, int x, int y)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            foreach (int type in new[] { 4, 5 })
            {
                // ButtonPress (4), then ButtonRelease (5), of the left button.
                var click = new XButtonEvent { type = type, display = display, window = ribbon.Handle, x = x, y = y, button = 1, same_screen = 1 };
                XSendEvent(display, ribbon.Handle, false, (IntPtr)(type == 4 ? 1 << 2 : 1 << 3), ref click);
            }
            XCloseDisplay(display);
        }

        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XButtonEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display, window, root, subwindow, time;
            public int x, y, x_root, y_root;
            public uint state, button;
            public int same_screen;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, ref XButtonEvent e);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
