/*
 * Checks one database condition and reports it as a pass or a warning. OnLoad reads the connection
 * string, with store variables replaced, and the three message texts from the task's XML
 * attributes. OnValidate runs a query against that connection and maps its first result to an
 * IdentityState. MyResult turns that state into success or warning text. Repair only re-runs
 * validation, and the result never offers repair.
 */
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using System.Data;
using System.Xml;
using SourceCode.Install.VariableStore;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class IdentitySyncConfigured : Task
    {
        public string ConnectionString;
        public string InfoMessage;
        public string FailMessage;
        public string PassMessage;

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
            // Variables in the connection string are substituted once at load, so validation uses
            // the string as it stood at that moment.
            ConnectionString = Store.Variables.ReplaceVariables(new Resolver(element.SelectSingleNode("@connectionString") as XmlAttribute).ToString(), false);
            PassMessage = new Resolver(element.SelectSingleNode("@passmessage") as XmlAttribute).ToString();
            FailMessage = new Resolver(element.SelectSingleNode("@failmessage") as XmlAttribute).ToString();
            InfoMessage = new Resolver(element.SelectSingleNode("@infomessage") as XmlAttribute).ToString();
        }

        protected override void OnRepair()
        {
            OnValidate();
        }

        protected override void OnValidate()
        {
            Log.Write("Start Validate Script");
            IdentityState identityState = IdentityState.NotConfigured;
            // The query yields "1" only when the SyncMicro feature row is inactive and the
            // ResolvingEnabled cache setting is 'False'; any other outcome, including no rows,
            // leaves the state NotConfigured.
            if (DBQuery.RunQuery(@"SELECT 1 FROM [HostServer].[Feature] as F
                                   CROSS JOIN [Identity].[CacheConfiguration] AS C
                                   WHERE F.[FeatureName] = 'SyncMicro'
                                    AND F.[IsActive] = 0
                                    AND C.[Name] = 'ResolvingEnabled'
                                    AND C.[Value] = 'False'", ConnectionString, 5, true, CommandType.Text).FirstResult == "1")
            {
                identityState = IdentityState.Configured;
            }
            new MyResult(this, identityState);
            Log.WriteUnindent("End Validate Script");
        }

        private sealed class MyResult : Result
        {
            private IdentitySyncConfigured _parent;
            public MyResult(IdentitySyncConfigured parent, IdentityState state) : base(parent, true)
            {
                _parent = parent;
                // A not-configured state is shown as a warning rather than a failure, and
                // CanRepair stays false because OnRepair changes nothing.
                IsSuccess = state == IdentityState.Configured;
                IsWarning = !IsSuccess;
                IsFailure = false;
                CanRepair = false;
                CanRepairAll = false;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                if (IsSuccess)
                {
                    view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    // PassMessage and FailMessage come from OnLoad, so OnLoad must run before the
                    // view is generated.
                    view.CreateText(_parent.PassMessage);
                }
                else
                {
                    view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                    view.CreateText(_parent.FailMessage);
                }
            }
        }

        public enum IdentityState
        {
            Configured,
            NotConfigured
        }
    }
}
