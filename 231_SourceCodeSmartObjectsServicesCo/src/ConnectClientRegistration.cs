/*
 * Compiles C# proxy assemblies for a repository's component templates and records each one in the
 * client remoting catalogue under a single application name. The constructor keeps the server
 * information, and GenerateConnectInterfaces then walks its component templates. It processes
 * either those whose Guid is listed in the service instance or, if none are listed, every
 * template. For each chosen template it moves any existing DLL of the same name aside, compiles a
 * new one into the application's DynamicProxies folder and calls RegisterClientInterfaces. Compile
 * errors are collected and thrown together after the loop, so templates already processed stay
 * registered.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Configuration;
using System.Net.NetworkInformation;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Server;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    public class ConnectClientRegistration
    {

        /// <summary>
        /// Names both the subfolder under DynamicProxies and the application instance added to the
        /// remoting catalogue.
        /// </summary>
        private string ApplicationName;

        private ServiceObjectModelServerInformation ConnectRep;
        private ServiceObjectModelComponentRepository ConnectCRApi;

        public ConnectClientRegistration(ServiceObjectModelServerInformation Repository, string Applicationname)
        {
                ConnectRep = Repository;
                // The coordinator is fetched with the name and port of the repository information
                // passed in.
                ConnectCRApi = ServiceObjectModelComponentRepository.GetCoordinatorInstance(ConnectRep.Name, ConnectRep.Port, null);
                ApplicationName = Applicationname;
        }

        public bool GenerateConnectInterfaces(string servername, ServiceInstance svcInstance)
        {
                Generator g = new Generator(ProjectType.CSharp);
                try
                {
                    string compileerrors = string.Empty;
                    bool useservicenames = false;

                    // A non-empty ServiceObjects list turns on filtering, and an empty one means
                    // every template is generated and registered.
                    if (svcInstance.ServiceObjects.Count > 0)
                        useservicenames = true;
                    foreach (ComponentTemplate temp in ConnectRep.ComponentTemplates)
                    {
                        if(useservicenames)
                        {
                            if (svcInstance.ServiceObjects.Contains(temp.Guid))
                            {

                                string tempfname = Guid.NewGuid().ToString();
                                string dllname = Path.GetFileNameWithoutExtension(temp.Filename) + ".dll";
                                string tempdllname = tempfname + ".dll";
                                // The path ends with a backslash, so appending a file name works
                                // directly: a template file "Orders.xml" gives
                                // "...\DynamicProxies\App\Orders.dll".
                                string fpath = Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.XmlConfiguration(), "DynamicProxies\\" + ApplicationName + "\\");



                                try
                                {
                                    // Renames a previous assembly to a random GUID name so the
                                    // compile below can write the original name; a failed move,
                                    // such as when no previous DLL exists, is ignored.
                                    File.Move(fpath + dllname, fpath + tempdllname);
                                }
                                catch { }

                                // GenerateService returns error text that is appended rather than
                                // checked here, so a failed compile still goes on to registration
                                // and the loop continues.
                                compileerrors += g.GenerateService(false, temp.Metadata, Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.XmlConfiguration(), "DynamicProxies\\" + ApplicationName + "\\" + dllname), false);

                                RegisterClientInterfaces(servername, temp);
                            }

                        }
                        else
                        {

                            string tempfname = Guid.NewGuid().ToString();
                            string dllname = Path.GetFileNameWithoutExtension(temp.Filename) + ".dll";
                            string tempdllname = tempfname + ".dll";
                            string fpath = Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.XmlConfiguration(), "DynamicProxies\\" + ApplicationName + "\\");



                            try
                            {
                                // Same rename-aside step as the filtered branch, applied to every
                                // template.
                                File.Move(fpath + dllname, fpath + tempdllname);
                            }
                            catch { }

                            compileerrors += g.GenerateService(false, temp.Metadata, Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.XmlConfiguration(), "DynamicProxies\\" + ApplicationName + "\\" + dllname), false);

                            RegisterClientInterfaces(servername, temp);

                        }

                    }
                    // Any accumulated error text turns the whole call into an exception, so a
                    // normal return is always true.
                    if (compileerrors != string.Empty)
                        throw new Exception(compileerrors);

                    return true;

                }
                catch (Exception ex)
                {
                    throw ex;

                }
                finally
                {
                    g = null;
                }
        }

        private bool RegisterClientInterfaces(string servername, ComponentTemplate tmp)
        {
            bool res = false;
            try
            {

                // Each call registers an application instance holding only this one template.
                ApplicationInstance i = new ApplicationInstance();
                i.Name = ApplicationName;
                i.Components.Add(tmp);
                int iDestination = 0;
                ServiceObjectModelComponentRepository cRep = new ServiceObjectModelComponentRepository();
                // An empty server name is passed as null, and the destination is that repository's
                // default destination.
                iDestination = cRep.GetComponentRepository(true, servername == string.Empty ? null : servername, RepositoryLoadTypes.ONLY_SERVER_INFO).DefaultDestination;
                DestinationDetails dest = new DestinationDetails();
                dest.DestinationId = iDestination;
                string instancepath = Path.Combine(SourceCode.ServiceObjectModel.Core.Configuration.Registry.XmlConfiguration(), "DynamicProxies\\" + ApplicationName);
                // The catalogue is read, extended with this instance at the application's proxy
                // folder and the repository's name and port, and then written back.
                ClientRemotingConfiguration cli = SourceCode.ServiceObjectModel.Server.Repository.Information.ClientRemotingConfiguration.GetClientRemotingCataloque();
                cli.RemotingClients.AddApplicationInstance(instancepath, ConnectRep.Name, Convert.ToInt32(ConnectRep.Port), i);
                cli.SetClientRemotingCataloque();
                // Failures are rethrown below, so the method returns only true.
                res = true;
                return res;

            }
            catch (Exception ex)
            {
                res = false;
                throw ex;

            }

        }

    }
}
