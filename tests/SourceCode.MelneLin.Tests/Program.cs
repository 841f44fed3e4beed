using System;
using SourceCode.MelneLin.Common;

namespace SourceCode.MelneLin.Tests
{
    /// <summary>
    /// Shows the studio's windows for ShellWindowsTests, under the display it is given, and writes what it sees.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "manager":
                    using (var form = new frmStudioBaseForm())
                    {
                        var manager = new K2ApplicationManager(form);
                        var status = new K2StatusStrip();
                        form.Controls.Add(status);
                        manager.AddService(typeof(IStatusStrip), status);
                        manager.Message = "Project saved";
                        Console.WriteLine("status " + status.Controls.Find("lblStatus", true)[0].Text);
                        manager.Theme = 3;
                        Console.WriteLine("theme " + form.Theme);
                        manager.RemoveService(typeof(IStatusStrip));
                        Console.WriteLine("removed " + (manager.GetService(typeof(IStatusStrip)) == null));
                    }
                    return 0;
                default:
                    return 1;
            }
        }
    }
}
