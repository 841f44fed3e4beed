/*
 * Regenerates each application's client proxy assemblies and registers every component template as
 * part of a client application instance. GenerateConnectInterfaces loops over the supplied server
 * information's component templates. A proxy DLL is built in a DynamicProxies\<application> folder
 * when it is missing, or when its template's ProxyModified flag is 1; after a rebuild, the flag is
 * cleared through a coordinator layer. Each template is then passed to RegisterClientInterfaces,
 * which registers it with the component repository and adds it to the client remoting catalogue.
 * Generator error text is gathered for all templates and thrown as one exception only after the
 * loop ends.
 */
using System;
using System.IO;

using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Repository;

using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core.Reporting;

using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Server.StubClasses;

using ComponentTemplate = SourceCode.ServiceObjectModel.Server.Repository.Information.ComponentTemplate;
using ApplicationInstance = SourceCode.ServiceObjectModel.Server.Repository.Information.ApplicationInstance;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Service
{
    public class ConnectClientRegistration
    {
        /// <summary>
        /// Supplied by the caller. Its templates drive the loop, and its Name and Port are written
        /// into the client catalogue for each registered instance.
        /// </summary>
        private ServiceObjectModelServerInformation ConnectRep;
        private ServiceObjectModelComponentRepository ConnectCRApi;
        /// <summary>
        /// Used both as the proxy subfolder name and as the name of every registered application
        /// instance.
        /// </summary>
        private string ApplicationName;

        public ConnectClientRegistration(ServiceObjectModelServerInformation Repository, string Applicationname)
        {
            ConnectRep = Repository;
            ApplicationName = Applicationname;
        }

        public bool GenerateConnectInterfaces(ComponentTemplateCollection compColl)
        {
            // One generator serves every template in the loop and is only released in the finally
            // block.
            Generator generator = new Generator(ProjectType.CSharp);

            try
            {
                // Collects the text returned by each GenerateService call. It stays empty only if
                // every call returned empty text.
                string exceptions = string.Empty;

                foreach (ComponentTemplate ctemp in ConnectRep.ComponentTemplates)
                {
                    // setup the proxy assembly name (that of the generated metadata).
                    string filename = Path.GetFileNameWithoutExtension(ctemp.Filename) + ".dll";

                    // For example, template file "Orders.xml" with application "App" gives the
                    // path <XmlConfiguration folder>\DynamicProxies\App\Orders.dll.
                    string destinationLocation = Path.Combine(Registry.XmlConfiguration(), @"DynamicProxies\" + ApplicationName + @"\");
                    
                    filename = Path.Combine(destinationLocation, filename);

                    if (!File.Exists(filename)) // if it does not exist, we regenerate it.
                    {
                        EventLog.WriteEvent("Component ID " + ctemp.SqlId + " does not exist. Creating proxy");

                        exceptions += generator.GenerateService(false, ctemp.Metadata, filename, false);
                    }
                    else if (ctemp.ProxyModified == 1) // check if it was modified
                    {
                        // The existing proxy is moved aside under a fresh GUID name so the rebuilt
                        // DLL can take the original path. A failed move is ignored, and generation
                        // still targets the original path.
                        string newname = System.Guid.NewGuid().ToString() + ".dll";
                        string newfilename = Path.Combine(destinationLocation, newname);

                        try
                        {
                            File.Move(filename, newfilename);
                        }
                        catch { }

                        EventLog.WriteEvent("Component ID " + ctemp.SqlId + " was modified. Regenerating proxy");

                        exceptions += generator.GenerateService(false, ctemp.Metadata, filename, false);

                        // reset flags
                        ServiceObjectModelCoordinatorLayer layer = new ServiceObjectModelCoordinatorLayer();

                        try
                        {
                            layer.Open();
                            ServiceObjectModelIntegrator integrator = layer.GetServiceObjectModelServer(true);

                            EventLog.WriteEvent("Resetting ProxyFlag for Component ID " + ctemp.SqlId);

                            // The template is looked up by SqlId in a freshly loaded integrator
                            // and reset for this host, so the next start sees the flag cleared and
                            // keeps the existing DLL.
                            integrator.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates[ctemp.SqlId].ResetProxyFlag(integrator.FrameworkConfig.HostId);
                        }
                        finally
                        {
                            // Closing in finally releases the layer even when loading the
                            // integrator or resetting the flag throws.
                            layer.Close();
                        }
                    }
                
                    // register the interface.
                    RegisterClientInterfaces(compColl, ctemp);
                }
                
                // Because errors are only raised here, one failing template does not stop later
                // templates from being generated and registered.
                if (exceptions != string.Empty)
                {
                    throw new Exception(exceptions);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                generator = null;
            }

            return true;
        }

        /// <summary>
        /// Wraps a single template in a new application instance and registers it against the
        /// repository's default destination. It then records the instance in the client remoting
        /// catalogue. It returns true or rethrows.
        /// </summary>
        private bool RegisterClientInterfaces(ComponentTemplateCollection compColl, ComponentTemplate tb)
        {
            bool isofflinesave = false;
            
            try
            {
                ApplicationInstance ai = new ApplicationInstance();

                ai.Name = ApplicationName;
                ai.Components.Add(tb);

                int dest = 0;

                ServiceObjectModelComponentRepository crApi = new ServiceObjectModelComponentRepository();
                // Only server information is loaded, which is enough to read the default
                // destination id.
                dest = crApi.GetComponentRepository(true, null, RepositoryLoadTypes.ONLY_SERVER_INFO).DefaultDestination;

                DestinationDetails dd = new DestinationDetails();
                dd.DestinationId = dest;

                // The instance is passed by ref, so whatever the repository leaves in ai is what
                // gets written to the catalogue below.
                crApi.RegisterAppInstance(compColl, Win32Api.GetHostIpAndName().HostName, ref ai, Win32Api.GetCurrentUser(), dd);  
                
                // write client file with the "Application" and new interfaces
                string generationloc = Path.Combine(Registry.XmlConfiguration(), "DynamicProxies\\" + ApplicationName);
                // The catalogue is read, extended and written back. The server's Port value is
                // converted to int here, so a non-numeric port makes registration throw.
                ClientRemotingConfiguration clrc = ClientRemotingConfiguration.GetClientRemotingCataloque();
                clrc.RemotingClients.AddApplicationInstance(generationloc, ConnectRep.Name, Convert.ToInt32(ConnectRep.Port), ai);
                clrc.SetClientRemotingCataloque();

                isofflinesave = true;
                return true;
            }
            catch (Exception ex)
            {
                isofflinesave = false;
                throw ex;
            }
        }
    }
}
