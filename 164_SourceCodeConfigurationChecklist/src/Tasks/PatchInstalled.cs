/*
 * Checks whether a named patch is present and reports a pass or a warning. OnLoad takes the patch
 * name from the name attribute. OnValidate supports only the name ".NET Framework 4.8 patch",
 * matched case-insensitively, and asks DotNetVersionChecker about it, throwing
 * NotImplementedException for any other name. OnRepair logs and runs validation again.
 */
using System;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Install.Logging;
using System.Xml;
using SourceCode.Install.Windows;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class PatchInstalled : Task
    {
        private string _name;

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            _name = (string)new Resolver(element.SelectSingleNode("@name") as XmlAttribute);
            Log.Write("Patch installed setting name to : " + _name);
        }

        protected override void OnValidate()
        {
            Log.WriteIndent("{0} Validate", _name);
            var isEnabled = false;
            // canRepair stays false on every path here, so MyResult never offers repair, even when
            // the patch is missing.
            var canRepair = false;
            // _name is set in OnLoad; if OnLoad has not run it is null and this call throws.
            if (_name.Equals(".NET Framework 4.8 patch", StringComparison.OrdinalIgnoreCase))
            {
                isEnabled = DotNetVersionChecker.IsDotNetFrameworkSameSitePatchInstalled();
            }
            else
            {
                throw new NotImplementedException($"Patch installed functionality not implemented for item with name: '{_name}'");
            }

            if (isEnabled)
            {
                Log.Write("{0} is enabled.", _name);
                new MyResult(this, true, canRepair);
            }
            else
            {
                Log.Write("{0} is not enabled.", _name);
                new MyResult(this, false, canRepair);
            }
        }

        protected override void OnRepair()
        {
            Log.WriteIndent("Start Repair for {0}",_name);
            Validate();
        }

        public class MyResult : Result
        {
            public MyResult(Task parent, bool success, bool canRepair = true) : base(parent, success)
            {
                IsInformation = false;
                IsSuccess = success;
                IsWarning = !success;
                // Repair is offered only for a warning and only when the caller allows it; e.g.
                // success false with the default canRepair true gives CanRepair true.
                CanRepair = canRepair && IsWarning;
                CanRepairAll = canRepair && IsWarning;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);
                // IsWarning is cleared and set again only in the failure branch, so after
                // rendering it equals !IsSuccess, as the constructor set it.
                IsWarning = false;

                if (IsSuccess)
                {
                    view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText("The update is installed.");
                    CanRepair = false;
                }
                else
                {
                    view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;
                    view.CreateTextWithLinks((string)Parent.FailureNote);
                    IsWarning = true;
                }
            }
        }
    }
}
