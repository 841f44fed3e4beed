// Stand-in (see the project file): Silverlight's hyperlink button, a button that navigates to its
// NavigateUri in the TargetName frame when clicked.
using System;
using System.Diagnostics;

namespace System.Windows.Controls
{
    public class HyperlinkButton : Button
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null)
                Process.Start(NavigateUri.ToString());
        }
    }
}
