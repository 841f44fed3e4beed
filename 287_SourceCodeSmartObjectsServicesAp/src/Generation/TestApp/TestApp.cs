/*
 * Defines a test app type that generates nothing and instead holds two routines that look up
 * workspace navigation records through SmartObject list calls. Each routine finds an AppFramework
 * SmartObject definition by object name, lists it with a Name filter, and reads the ID of the
 * first row returned. The scheme's ID then filters the link lookup. SmoStressTest goes through the
 * ConnectionSettings client server, while SmoStressTest2 opens and closes its own connection from
 * the host connection string.
 */
using System.Linq;

using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using SourceCode.SmartObjects.Client;
// ReSharper disable InconsistentNaming


namespace SourceCode.SmartObjects.Services.AppWizard.Generation.TestApp
{
    internal class TestApp : IntermediateApp
    {
        #region Constructors 

        /// <summary>
        /// Turns off SmartObject caching on the ConnectionSettings client server when the app is
        /// built, so caching is already off before either lookup routine runs.
        /// </summary>
        public TestApp():base()
        {
            ConnectionSettings.SmartObjectClientServer.UseSmartObjectCaching = false;
            AppTypeDisplayName = "Test";
        }
        #endregion

        /// <summary>
        /// These overrides are empty, so this app type formats no settings, builds no SmartObjects
        /// and creates no forms or views when the creator calls them.
        /// </summary>
        public override void FormatAppSettings(AppCreator appCreator, string runtimeUrl, string workspaceUrl)
        {            
        }

        public override void CreateSmartObjects(AppCreator appCreator)
        {
        }

        public override void CreateFormsAndViews(AppCreator appCreator)
        {

        }
        
        public void SmoStressTest()
        {
            // FirstOrDefault gives null when no AppFramework SmartObject has this object name, and
            // reading SystemName below then throws a NullReferenceException.
            IntermediateSmartObject Scheme = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationScheme");
            // The literal is only an initial value; it is replaced by the ID read from the first
            // listed scheme before it is used as a filter.
            string schemeId = "b179c06b-a7f0-45c5-930b-4e66d15113ab";
            using (SmartObject so = ConnectionSettings.SmartObjectClientServer.GetSmartObject(Scheme.SystemName))
            {
                so.MethodToExecute = Scheme.Methods[CRUDL.List];
                so.Properties["Name"].Value = "Apps";                
                // Takes the ID of the first row returned for Name "Apps". An empty result makes
                // FirstOrDefault return null, so the Properties access throws.
                schemeId = ConnectionSettings.SmartObjectClientServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }
            IntermediateSmartObject LinkData = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationLink");
            string name = "Applications";
            using (SmartObject so = ConnectionSettings.SmartObjectClientServer.GetSmartObject(LinkData.SystemName))
            {
                so.MethodToExecute = LinkData.Methods[CRUDL.List];
                so.Properties["Name"].Value = name;
                // The scheme ID found above narrows the link list to that scheme's links, so the
                // scheme lookup has to run first.
                so.Properties["SchemeID"].Value = schemeId;
                var data = ConnectionSettings.SmartObjectClientServer.ExecuteList(so);
                // schemeId is reassigned here and in each later step, so from this point it holds
                // the link's ID and then each style or target-type ID in turn.
                schemeId = data.SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }


            IntermediateSmartObject LinkStyleData = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationLinkStyle");
            using (SmartObject so = ConnectionSettings.SmartObjectClientServer.GetSmartObject(LinkStyleData.SystemName))
            {
                so.MethodToExecute = LinkStyleData.Methods[CRUDL.List];
                so.Properties["Name"].Value = "Link";
                schemeId = ConnectionSettings.SmartObjectClientServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
                // Clears the input values from the "Link" call, so the second list on the same
                // SmartObject instance is filtered by "Header" only.
                so.ClearPropertyValues();
                so.Properties["Name"].Value = "Header";
                schemeId = ConnectionSettings.SmartObjectClientServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }
            IntermediateSmartObject LinkTargetTypeData = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationTargetType");
            using(SmartObject so = ConnectionSettings.SmartObjectClientServer.GetSmartObject(LinkTargetTypeData.SystemName))
            {
                so.MethodToExecute = LinkTargetTypeData.Methods[CRUDL.List];
                so.Properties["Name"].Value = "Form";
               schemeId= ConnectionSettings.SmartObjectClientServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }
        }

        public void SmoStressTest2()
        {
            IntermediateSmartObject Scheme = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationScheme");
            string schemeId = "b179c06b-a7f0-45c5-930b-4e66d15113ab";
            // Unlike SmoStressTest, this method creates its own client server and opens it with
            // the host connection string. Every call below goes through it until Close at the end.
            SmartObjectClientServer smoServer = new SmartObjectClientServer();
            smoServer.CreateConnection();
            smoServer.Connection.Open(ConnectionSettings.HostServerConnection.ConnectionString);
            
            using (SmartObject so = smoServer.GetSmartObject(Scheme.SystemName))
            {
                so.MethodToExecute = Scheme.Methods[CRUDL.List];
                so.Properties["Name"].Value = "Apps";
                schemeId = smoServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }
            // Looks up the link definition under the object name NavigationLinkData, which differs
            // from the name searched in SmoStressTest.
            IntermediateSmartObject LinkData = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "NavigationLinkData");
            string name = "Applications";
            using (SmartObject so = smoServer.GetSmartObject(LinkData.SystemName))
            {
                so.MethodToExecute = LinkData.Methods[CRUDL.List];
                so.Properties["Name"].Value = name;
                so.Properties["SchemeID"].Value = schemeId;
                var data = smoServer.ExecuteList(so);
                schemeId = data.SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }


            IntermediateSmartObject LinkStyleData = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationLinkStyle");
            using (SmartObject so = smoServer.GetSmartObject(LinkStyleData.SystemName))
            {
                so.MethodToExecute = LinkStyleData.Methods[CRUDL.List];
                so.Properties["Name"].Value = "Link";
                schemeId = smoServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
                so.ClearPropertyValues();
                so.Properties["Name"].Value = "Header";
                schemeId = smoServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }
            IntermediateSmartObject LinkTargetTypeData = GetAppComponent(AppComponentType.AppFramework).IntermediateSmartObjects.FirstOrDefault(s => s.ObjectName == "WorkspaceNavigationTargetType");
            using (SmartObject so = smoServer.GetSmartObject(LinkTargetTypeData.SystemName))
            {
                so.MethodToExecute = LinkTargetTypeData.Methods[CRUDL.List];
                so.Properties["Name"].Value = "Form";
                schemeId = smoServer.ExecuteList(so).SmartObjectsList.Cast<SmartObject>().FirstOrDefault().Properties["ID"].Value;
            }
            // Closes the connection opened at the start of this method; the ConnectionSettings
            // client server is left as it was.
            smoServer.Connection.Close();
        }
    }
}
