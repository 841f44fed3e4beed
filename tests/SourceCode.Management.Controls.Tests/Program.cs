/*
 * Runs as a separate program that SnapInWindowsTests starts and reads: the first argument picks a
 * mode, and each mode builds a window or control, drives it through its own buttons or methods,
 * and prints lines that the tests compare exactly. The wizard and dialog steps are posted with
 * BeginInvoke from the Shown event, so they run on the UI thread inside the window's message loop
 * after it is on screen. NamePage and PortContent count or record the calls their hosts make, and
 * the printed lines expose those calls. A known mode returns 0 and an unknown one returns 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SourceCode.Management.SnapIns.Controls;

namespace SourceCode.Management.Controls.Tests
{
    /// <summary>
    /// The windows of the management controls, shown as the snap-in shows them. The tests run this
    /// assembly as its own program under Xvfb: each mode opens its window, steps through it with the
    /// window's own buttons, prints what it saw and ends; with "hold" the window stays open.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // "hold" may appear anywhere among the arguments; only the wizard reads it.
            bool hold = args.Contains("hold");
            // With no arguments this is null, which falls to default; the exit code 2 then fails
            // the ExitCode assertion in SnapInWindowsTests.Show.
            switch (args.FirstOrDefault())
            {
                case "wizard":
                    return RunWizard(hold);
                case "dialog":
                    return RunDialog();
                case "additem":
                    return AddItemViewHost.Run();
                case "search":
                    return RunSearch();
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Activations and Deactivations count the host's calls. After Next and then Back, the
        /// first page shows activations 2: its first showing and the return to it.
        /// </summary>
        private sealed class NamePage : WizardPage
        {
            public readonly TextBox Name = new TextBox { Left = 20, Top = 20, Width = 200 };
            public int Activations;
            public int Deactivations;

            public NamePage(string text)
            {
                Text = text;
                Controls.Add(new Label { Text = text, Left = 20, Top = 0, Width = 300 });
                Controls.Add(Name);
            }

            protected override void OnActivate() { Activations++; }

            protected override void OnDeactivate() { Deactivations++; }

            protected override void OnValidate(List<ValidationContentError> errors)
            {
                // An empty name adds an error tied to the text box, which holds the host on this
                // page.
                if (Name.Text.Length == 0)
                    errors.Add(new ValidationContentError(Name, "A name is required."));
            }
        }

        private sealed class PortContent : DialogContent
        {
            public readonly TextBox Port = new TextBox { Left = 20, Top = 20 };
            /// <summary>
            /// Stays null until the host calls OnSaveData, so RunDialog prints "nothing" while no
            /// save has happened.
            /// </summary>
            public string Saved;

            public PortContent()
            {
                Size = new System.Drawing.Size(300, 80);
                Controls.Add(Port);
            }

            /// <summary>
            /// Clearing on load means the first OK click meets an empty value and fails validation.
            /// </summary>
            protected override void OnLoadData() { Port.Text = ""; }

            protected override void OnSaveData() { Saved = Port.Text; }

            protected override void OnValidateContent(List<ValidationContentError> errors)
            {
                ValidateControl(Port, "Value is required.", errors);
            }
        }

        private static int RunDialog()
        {
            var content = new PortContent();
            var host = new DialogHost(content) { Text = "Add Server" };
            host.Shown += (sender, e) => host.BeginInvoke(new Action(() =>
            {
                var ok = (Button)host.AcceptButton;
                // The first click has an empty port: the expected line is "result None, saved
                // nothing, open True". The second click, with 5555, saves and closes.
                ok.PerformClick();
                Console.WriteLine("empty: result {0}, saved {1}, open {2}", host.DialogResult, content.Saved ?? "nothing", !content.Closed);
                content.Port.Text = "5555";
                ok.PerformClick();
                Console.WriteLine("filled: result {0}, saved {1}", host.DialogResult, content.Saved);
            }));
            // Returns only once the posted steps have closed the dialog; the result and Closed are
            // printed after that.
            DialogResult result = host.ShowDialog();
            Console.WriteLine("closed: {0}, {1}", result, content.Closed);
            return 0;
        }

        private static int RunSearch()
        {
            var box = new SearchBox { Text = "ord" };
            // Single fails unless the box holds exactly one PictureBox, the button whose image is
            // compared.
            var button = box.Controls.OfType<PictureBox>().Single();
            var converter = new System.Drawing.ImageConverter();
            box.Clear();
            // The image is turned into bytes and then base64, so two images compare by content
            // rather than by reference.
            string reset = Convert.ToBase64String((byte[])converter.ConvertTo(button.Image, typeof(byte[])));
            box.Clear();
            // The same text searched a second time.
            box.Text = "ord";
            // A repeated search of the same text is cleared here; the printed True means the image
            // matches the one after the first clear.
            box.Clear();
            Console.WriteLine("delete mode {0}, reset image {1}", box.DeleteMode, reset == Convert.ToBase64String((byte[])converter.ConvertTo(button.Image, typeof(byte[]))));
            return 0;
        }

        private static Button Button(Form form, string name)
        {
            // Find with true also searches nested controls; Single fails if the name is missing or
            // repeated.
            return (Button)form.Controls.Find(name, true).Single();
        }

        private static int RunWizard(bool hold)
        {
            // The two pages differ in width and height; the expected size of 520x444 is larger
            // than both 500 and 360.
            var first = new NamePage("Server") { Size = new System.Drawing.Size(500, 300) };
            var second = new NamePage("Display name") { Size = new System.Drawing.Size(400, 360) };
            var host = new WizardHost { Title = "Add Server" };
            host.Initialize(new List<WizardPage> { first, second });
            // The host puts its first page in place once it is shown: the steps run after that.
            host.Shown += (sender, e) => host.BeginInvoke(new Action(() =>
            {
                // With hold the steps are skipped, and Application.Run keeps the wizard open until
                // it is closed by hand.
                if (hold) return;
                Console.WriteLine("size {0}x{1}", host.Width, host.Height);
                Console.WriteLine("title {0}", host.Text);
                Console.WriteLine("buttons {0} {1} {2}", Button(host, "btnBack").Enabled, Button(host, "btnNext").Enabled, Button(host, "btnFinish").Enabled);
                // With the name empty, validation keeps the host on its first page, so the title
                // does not change.
                Button(host, "btnNext").PerformClick();
                Console.WriteLine("empty name: on {0}", host.Text);
                first.Name.Text = "k2server";
                Button(host, "btnNext").PerformClick();
                Console.WriteLine("named: on {0}, left page deactivated {1}", host.Text, first.Deactivations);
                Console.WriteLine("buttons {0} {1} {2}", Button(host, "btnBack").Enabled, Button(host, "btnNext").Enabled, Button(host, "btnFinish").Enabled);
                Button(host, "btnBack").PerformClick();
                Console.WriteLine("back: on {0}, activations {1}", host.Text, first.Activations);
                Button(host, "btnNext").PerformClick();
                second.Name.Text = "Production";
                // Finish on a valid second page is expected to hide the host, which is printed as
                // "visible False".
                Button(host, "btnFinish").PerformClick();
                Console.WriteLine("finished: visible {0}", host.Visible);
            }));
            Application.Run(host);
            return 0;
        }
    }
}
