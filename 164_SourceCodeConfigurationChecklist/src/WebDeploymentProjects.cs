/*
 * Checks whether the Visual Studio 2010 Web Deployment Projects product is installed. A missing
 * product is reported as information rather than failure, together with a download link. Loading
 * reads an optional version attribute, exposed through Version. Validation builds the result from
 * the installation check and treats any exception as not installed. Repair only validates again.
 */
using System;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install;
using SourceCode.Install.Common.Classes;
using SourceCode.Configuration.Checklist.Resolvers;
using System.Drawing;

namespace SourceCode.Configuration.Checklist
{
    namespace Tasks
    {
        internal class WebDeploymentProjects : Task
        {
            #region Class Member Declarations

            string _version;

            #endregion

            #region Methods
            protected override void OnValidate()
            {
                SC_Trace.WriteIndent("Start MS VS 2010 WebDeploymentProjects Validate.");

                var status = false;

                try
                {
                    // Whatever the installer check returns for this product name becomes status,
                    // which decides between pass and information below.
                    status = InstallChecker.IsProductInstalledfromNamePart(new string[] { "Microsoft Visual Studio 2010 Web Deployment Projects" }, false, false);

                    SC_Trace.Write("Is product 'Microsoft Visual Studio 2010 Web Deployment Projects' is installed: '{0}'.", status.ToString());

                    var myResult = new MyResult(this, status);
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Error occurred trying to see if product 'Microsoft Visual Studio 2010 Web Deployment Projects' is installed.");
                    SC_Trace.Write("Exception Message: '{0}'.", ex.Message);

                    // An exception during the check is logged and treated like a missing product,
                    // which gives an information result.
                    var myResult = new MyResult(this, false);
                }

                SC_Trace.WriteUnindent("End MS VS 2010 WebDeploymentProjects Validate");
            }

            protected override void OnRepair()
            {
                Validate();
            }

            protected override void OnLoad(System.Xml.XmlElement element, System.Xml.XmlNamespaceManager mgr)
            {
                base.OnLoad(element, mgr);

                //Get the version from the version attribute
                var attr = element.SelectSingleNode("@version") as System.Xml.XmlAttribute;
                if (attr != null)
                {
                    // The Resolver is converted to a string by a cast. Without the attribute,
                    // _version stays null.
                    _version = (string)new Resolver(attr);
                }

            }

            public string Version
            {
                get { return _version; }
            }
            #endregion  //Methods

            public class MyResult : Result
            {
                public MyResult(Task parent, bool success)
                    : base(parent, true)
                {
                    // The base always gets true, and a missing product only sets IsInformation, so
                    // it is reported as information rather than failure.
                    IsInformation = !success;

                    Initialize();
                }

                public override void GenerateView(IDataView view)
                {
                    base.GenerateView(view);

                    // Repair is switched off each time the view is drawn, whatever the outcome.
                    CanRepair = false;

                    // Information shows the missing-product notes and a download link; otherwise
                    // the success text is shown.
                    if (IsInformation)
                    {
                        view.CreateText(Properties.Resources.Line1Information).ForeColor = Color.Blue;
                        view.CreateText(TaskResources.WebDeployProject_Failure);
                        view.CreateText(TaskResources.WebDeployProject_FailureNote);
                        view.CreateText(TaskResources.WebDeployProject_Download);
                        view.CreateLink(TaskResources.WebDeployProject_DownloadLink, TaskResources.WebDeployProject_DownloadText);
                    }
                    else
                    {
                        view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;
                        view.CreateText(TaskResources.WebDeployProject_Success);
                    }
                }
            }
        }
    }
}
