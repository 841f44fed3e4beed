/*
 * Reports whether the IIS static content feature is installed by reading a registry flag. When the
 * feature is absent, it shows a warning rather than a failure. OnValidate builds the result from
 * the flag, OnRepair only validates again, and MyResult maps the flag to pass or warning text.
 */
using System;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using System.Drawing;
using SourceCode.Configuration.Checklist.View;
using System.Security.Principal;
using SourceCode.Install.Common.Classes;
using Microsoft.Win32;
using SourceCode.Configuration.Checklist.Tasks;


namespace SourceCode.Configuration.Checklist.Tasks
{
    internal class StaticContentFeature : Task
    {
        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start StaticContentEnabled Validate");

            Boolean Success = false;

            SC_Trace.Write("");   
            // Registry.GetValue returns the default "0" when the value is missing and null when
            // the key is missing. Convert.ToString turns null into an empty string, so only a
            // stored value of 1 passes.
            if (Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\InetStp\Components\", "StaticContent", "0")) == "1")
            {
                Success = true;
            }

            new MyResult(this, Success);

            SC_Trace.WriteUnindent("End StaticContentEnabled Validate");
        }

        protected override void OnRepair()
        {           
            Validate();

        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
        }

        class MyResult : Result
        {
            private string[] _textRights;

            public MyResult(SourceCode.Configuration.Checklist.Model.Task parent, bool success)
                : base(parent, true)
            {
                IsWarning = !success;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);
                StaticContentFeature task = (StaticContentFeature)Parent;
                    if (IsWarning)
                    {
                        view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;
                        view.CreateText(TaskResources.static_content_not_enabled);

                    }
                    else
                    {
                        view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Pass).ForeColor = Color.Green;
                        view.CreateText(TaskResources.static_content_enabled);
                    }
            }
        }
    }
}
