/*
 * Checks SharePoint app catalogs by writing a PowerShell script from resources to disk, running
 * it, and turning each reported catalog into a Catalog entry keyed by URL. The entries go into a
 * static dictionary that CheckAppCatalogs rebuilds and MyResult reads, so a check must run before
 * a result is constructed. Validation runs the check, builds the result and gives it the script
 * path. Repair runs the base PowerShell repair and then validates again. The file also holds a
 * catalog record and a key/value struct with its own equality and hashing.
 */
using SourceCode.Install.Common.Classes;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Tasks.SharePoint2013AppDeployment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Linq;
using System.Drawing;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class TestAppCatalogTask : PowerShellTask
    {
        /// <summary>
        /// Shared by every instance and by any caller of CheckAppCatalogs. Each call replaces it,
        /// so it holds only the latest run's catalogs.
        /// </summary>
        private static Dictionary<string,Catalog> _appcatalogs;

        protected override void OnValidate()
        {
            // Must run before MyResult is built, because the result's constructor derives success
            // and warning from the dictionary this call fills.
            var result = CheckAppCatalogs(this);
            var r = new MyResult(this, result);
            r.ScriptPath = Path.Combine(Common.GetExecutionDir(true), "TestAppCatalogTask.ps1");
        }

        protected override void OnRepair()
        {
            base.OnRepair();
            this.OnValidate();
        }

        public static bool CheckAppCatalogs(PowerShellTask task)
        {
            // Recreated up front so a failed or empty run leaves no catalogs from an earlier run,
            // and IsSuccess then comes out false.
            _appcatalogs = new Dictionary<string, Catalog>();

            SC_Trace.Write("Start TestAppCatalogTask.ps1");
            string bootstrapScriptPath = Path.Combine(Common.GetExecutionDir(true), "TestAppCatalogTask.ps1");

            try
            {
                // Removes any earlier copy before the script is written again from resources. The
                // file is deleted once more right after the run.
                SourceCode.Install.IO.IOHelper.DeleteFile(bootstrapScriptPath, false);

                File.WriteAllText(bootstrapScriptPath, SP2013AppDeploymentTasks.TestAppCatalogTask);

                var results  = Powershell.Runscript(bootstrapScriptPath);

                //Delete File for Security when running as the logged in user
                SourceCode.Install.IO.IOHelper.DeleteFile(bootstrapScriptPath, false);
                Common.OutputScriptForUserMode(bootstrapScriptPath,
                    SP2013AppDeploymentTasks.TestAppCatalogTask);

                // Only the first result with a non-null Service member is used, and it is also
                // stored as the task's PowerShellResultObject.
                foreach (var result in results)
                {
                    if (result.Members["Service"] != null &&
                        result.Members["Service"].Value != null)
                    {
                        var psresult = result;
                        if (psresult != null)
                        {
                            task.PowerShellResultObject = psresult;
                            // Service holds either an array of catalog objects or a single one. In
                            // an array, each element becomes one entry. Boolean.Parse accepts only
                            // true or false text, in any case, so any other text throws and the
                            // catch returns false.
                            if (psresult.Members["Service"].Value != null &&
                                psresult.Members["Service"].Value is System.Array)
                            {
                                foreach (PSObject svc in psresult.Members["Service"].Value as System.Array)
                                {
                                    // Check and set Has Shell Access
                                    var catalog = new Catalog
                                    {
                                        HasContributeAccess = Boolean.Parse(svc.Members["HasContributeAccess"].Value.ToString()),
                                        HasShellAccess = Boolean.Parse(svc.Members["HasShellAccess"].Value.ToString())
                                    };
                                    // The URL becomes the key. A repeated URL makes Add throw, so
                                    // the method returns false while entries added before it stay
                                    // in the dictionary.
                                    _appcatalogs.Add(svc.Members["Url"].Value.ToString(),catalog);
                                }
                                return true;
                            }
                            // A value that is neither an array nor a PSObject becomes null here,
                            // and the Members access below throws into the catch.
                            var value = psresult.Members["Service"].Value as PSObject;
                            var cat = new Catalog
                            {
                                HasContributeAccess = Boolean.Parse(value.Members["HasContributeAccess"].Value.ToString()),
                                HasShellAccess = Boolean.Parse(value.Members["HasShellAccess"].Value.ToString())
                            };
                            _appcatalogs.Add(value.Members["Url"].Value.ToString(), cat);
                                return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception x)
            {
                // Any failure in writing, running or parsing is logged and reported as false
                // rather than thrown.
                SC_Trace.Write($"Execution failed for TestAppCatalogTask.ps1 {x.ToString()}");
                return false;
            }
            finally
            {
                SC_Trace.Write("End TestAppCatalogTask.ps1");
            }
            
        }

        private class MyResult : Result
        {
            public string ScriptPath { get; set; }

            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                IsInformation = false;
                // Overrides the success passed to the base: success means at least one catalog was
                // recorded, whatever CheckAppCatalogs returned.
                IsSuccess = _appcatalogs.Any();
                // Warns when any catalog lacks either access. For example, two catalogs where one
                // has HasShellAccess false give IsSuccess true and IsWarning true, so the view
                // shows the warning text and then both catalogs.
                IsWarning = _appcatalogs.Any(x => x.Value.HasContributeAccess.Equals(false) || x.Value.HasShellAccess.Equals(false));
                CanRepair = false;
                CanRepairAll = true;

                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                var psobject = ((PowerShellTask)Parent).PowerShellResultObject;
                base.GenerateView(view);

                // A failure shows guidance on creating the catalog and on permissions. A success
                // shows pass or warning text followed by every catalog's URL and access flags.
                if (!this.IsSuccess)// failed
                {
                    view.CreateText(SP2013AppDeploymentTasks.General_Error).ForeColor = Color.Red;
                    view.CreateText(SP2013AppDeploymentTasks.TestAppCatalogTask_Error);
                    view.CreateText(SP2013AppDeploymentTasks.TestAppCataLogTaskInfoCreate);
                    view.CreateText(SP2013AppDeploymentTasks.TestAppCataLogTaskInfoPermissions);
                    view.CreateLink(SP2013AppDeploymentTasks.TestAppCatalogTaskInfoAdminShell,
                        SP2013AppDeploymentTasks.MoreInfoTechNet);
                }
                else
                {
                    if (!this.IsWarning)// it passed
                    {
                        view.CreateText(SP2013AppDeploymentTasks.General_Success).ForeColor = Color.Green;
                        view.CreateText(SP2013AppDeploymentTasks.TestAppCatalogTask_Success).IsBold = true;
                    }
                    else
                    {
                        view.CreateText(SP2013AppDeploymentTasks.General_Warning).ForeColor = Color.Orange;
                        view.CreateText(SP2013AppDeploymentTasks.TestAppCatalogTask_Warning).IsBold = true;
                        view.CreateText(SP2013AppDeploymentTasks.TestAppCataLogTaskInfoPermissions);
                        view.CreateLink(SP2013AppDeploymentTasks.TestAppCatalogTaskInfoAdminShell,
                            SP2013AppDeploymentTasks.MoreInfoTechNet);
                    }

                    foreach (var result in _appcatalogs)
                    {
                        view.CreateText($"Catalog URL : {result.Key}");
                        view.CreateText($"User has Shell Access : {result.Value.HasShellAccess}");
                        view.CreateText($"User has Contribute Access : {result.Value.HasContributeAccess}");
                    }
                }
                view.CreateLink(ScriptPath, SP2013AppDeploymentTasks.ViewScriptLink);
                view.CreateLink(Install.Common.Classes.SC_Trace.TraceFile, SP2013AppDeploymentTasks.TaskLogFile);
                view.CreateLink(SP2013AppDeploymentTasks.TestAppCatalogTask_Help1, SP2013AppDeploymentTasks.MoreInfoTechNet);
                view.CreateLink(SP2013AppDeploymentTasks.HealthCheckScriptLink, SP2013AppDeploymentTasks.HealthCheckScriptLinkText); 
            }
        }
    }

    internal class Catalog
    {
        public string Url { get; set; }
        public bool HasShellAccess { get; set; }
        public bool HasContributeAccess { get; set; }
    }

    /// <summary>
    /// Value type that pairs a key with a value and compares by the contents of both.
    /// </summary>
    struct Tuple<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }

        public Tuple(TKey key, TValue value)
            : this()
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Null-aware comparison: two nulls are equal and one null is not. It then checks reference
        /// identity, then Equals in both directions, so either side's override can declare
        /// equality.
        /// </summary>
        static bool GenericEquals(object a, object b)
        {
            // If both null, they are equal
            if (a == null && b == null)
            {
                return true;
            }

            // If one is null, they are not equal
            if (a == null || b == null)
            {
                return false;
            }

            // If they are the same object, they are equal
            if (a == b)
            {
                return true;
            }

            // If they are the same VALUE (for built-in types), they are equal 
            if (a.Equals(b))
            {
                return true;
            }

            // If the second considers itself equal to the first, they are equal
            if (b.Equals(a))
            {
                return true;
            }

            // They are not equal
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is Tuple<TKey, TValue>)
            {
                var other = (Tuple<TKey, TValue>)obj;
                return (GenericEquals(Key, other.Key) && GenericEquals(Value, other.Value));
            }
            // Any other kind of object falls back to the ValueType comparison.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            var hashCode = 0;

            if (Key != null)
                hashCode = hashCode ^ Key.GetHashCode();

            // The key hash is XORed with the value hash shifted left two bits. For example, key
            // hash 5 and value hash 3 give 5 ^ 12 = 9. A null part adds nothing, so two nulls give
            // 0.
            if (Value != null)
                hashCode = hashCode ^ (Value.GetHashCode() << 2);

            return hashCode;
        }
    }
}
