namespace SourceCode.Install.System
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Data;
    using global::System.Data.SqlClient;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Xml;
    using global::System.Xml.Serialization;
    using Ionic.Zip;
    using Ionic.Zlib;
    using IO;
    using Logging;
    using Security;
    using SQL;
    using VariableStore;
    using Windows;
    using Windows.InstallChecking;

    /// <summary>
    /// Build aspects
    /// </summary>
    [Serializable]
    public class Build
    {
        /// <summary>
        /// Default URL
        /// </summary>
        private const string DefaultServiceUrl = "http://build-server.example:8080";

        /// <summary>
        /// Database variable
        /// </summary>
        public Database.Database Database;

        /// <summary>
        /// List of installed files
        /// </summary>
        public List<FileData> InstalledFiles = new List<FileData>();

        /// <summary>
        /// List of logs
        /// </summary>
        public List<InstallLog> Logs = new List<InstallLog>();

        /// <summary>
        /// List of patches
        /// </summary>
        public List<string> Patches = new List<string>();

        /// <summary>
        /// List of secured items
        /// </summary>
        public List<SecuredFolder> SecuredItems = new List<SecuredFolder>();

        /// <summary>
        /// Gets the installation Directory
        /// </summary>
        private string InstallDir
        {
            get
            {
                // No or incorrect installdir specified, use the one from registry
                string installDir = DefaultFolderPaths.InstallDir;
                // An empty registry value falls back to the variable store, which may also return
                // nothing. Callers then receive an empty or null path.
                if (string.IsNullOrEmpty(installDir))
                {
                    // Fallback: try if perhaps the variablestore has it
                    installDir = Store.GetVariable("[INSTALLDIR]");
                }

                return installDir;
            }
        }

        public string BuildNumber { get; set; }

        public string ID { get; set; }

        public string MachineName { get; set; }

        public string InstalledK2 { get; set; }

        /// <summary>
        /// Generates data for a build
        /// </summary>
        /// <param name="noDatabase">omit the database</param>
        /// <param name="noFileData">Omit the filedata</param>
        /// <param name="noSystemInfo">Omit the systeminfo</param>
        /// <returns>A build</returns>
        public static Build Generate( bool noDatabase = false, bool noFileData = false, bool noSystemInfo = false )
        {
            var build = new Build();
            // Security data is never gathered through this entry point; call GatherData directly
            // to include it.
            build.GatherData( noDatabase, noFileData, noSystemInfo, false );
            return build;
        }

        /// <summary>
        /// Gathers the data
        /// </summary>
        /// <param name="noDatabase">omit the database</param>
        /// <param name="noFileData">Omit the filedata</param>
        /// <param name="noSystemInfo">Omit the systeminfo</param>
        /// <param name="securityData">include the security data</param>
        public void GatherData( bool noDatabase = false, bool noFileData = false, bool noSystemInfo = false, bool securityData = false )
        {
            // Initialize the Installchecker for getting the versions
            InstallChecker installChecker = new InstallChecker();
            // Must run before any version lookup below, which relies on the registered install
            // checker.
            InstallCheckingService.Instantiate( installChecker );

            if( !noSystemInfo )
            {
                this.BuildNumber = DefaultFolderPaths.GetInstalledBuildNumber();
                Log.Write( $"buildnumber: {this.BuildNumber}" );

                this.MachineName = Environment.MachineName;
                Log.Write( $"MachineName: {this.MachineName}" );

                // Keeps "None" when no installed release is found or the lookup throws.
                this.InstalledK2 = "None";

                this.ID = Fingerprint.Get();
                Log.Write( $"ID: {this.ID}" );

                // Patches are read from the host server database. Failures are swallowed, so a
                // machine without the server still produces a snapshot.
                this.GetInstalledK2( DefaultFolderPaths.GetHostServerConnectionString() );
                Log.Write( $"InstalledK2: {this.InstalledK2}" );

                this.GetLogs();
            }

            if( !noFileData )
            {
                this.GetFileData();
            }

            if( securityData )
            {
                this.GetSecurityData();
            }

            if( !noDatabase )
            {
                Log.Write( "Get DB" );
                // Reuses the same host server connection string as the patch query. Passing false
                // is kept as given.
                this.Database = new Database.Database( DefaultFolderPaths.GetHostServerConnectionString(), false );
            }
        }

        public override string ToString()
        {
            return $"Build: {this.BuildNumber} from {this.MachineName}";
        }

        /// <summary>
        /// Gets the installed CALRELIO version
        /// </summary>
        /// <param name="connectionString">the connectionstring</param>
        private void GetInstalledK2( string connectionString )
        {
            try
            {
                if( VersionData.InstalledRelease.Installed() )
                {
                    this.InstalledK2 = VersionData.InstalledRelease.ToString();
                }

                // Uses a five-unit timeout so an unreachable database does not stall the
                // collection for long.
                var patches = DBQuery.RunQuery( "SELECT * FROM [Hostserver].[HostServerSetting]", connectionString, 5, true );

                foreach( var row in patches )
                {
                    this.Patches.Add( row.ToString() );
                }
            }
            catch
            {
                // Server not installed on this machine
            }
        }

        /// <summary>
        /// Gets the installation logs
        /// </summary>
        private void GetLogs()
        {
            Log.Write( "Get logs" );

            try
            {
                // Reads every ".log" file under the setup log folder in the user's temp directory,
                // including subfolders. A missing folder ends up in the catch and yields no logs.
                foreach( var log in Directory.EnumerateFiles( Path.Combine( Path.GetTempPath(), "CALRELIO Setup Log" ), "*.log", SearchOption.AllDirectories ) )
                {
                    this.Logs.Add( new InstallLog( log ) );
                }
            }
            catch
            {
                Console.WriteLine( "Could not get logs, skipping" );
            }
        }

        /// <summary>
        /// Gets the security data
        /// </summary>
        private void GetSecurityData()
        {
            Log.Write( "Get securityData" );
            this.GetSecurityForFolder( this.InstallDir );
        }

        /// <summary>
        /// Gets security for the specified folder
        /// </summary>
        /// <param name="folder">the folder to get security for</param>
        private void GetSecurityForFolder( string folder )
        {
            foreach( var subFolder in Directory.EnumerateDirectories( folder ) )
            {
                // Stores the folder path relative to the install directory. Replace removes every
                // occurrence of the install path, not only a leading one. For example, with
                // "C:\CALRELIO", the folder "C:\CALRELIO\Bin" is stored as "Bin".
                this.SecuredItems.Add( new SecuredFolder( subFolder.Replace( this.InstallDir, string.Empty ).Trim( '\\' ), Permissions.GetAllFolderPermissions( subFolder ) ) );

                // Recurses depth first, so each folder is followed by all its descendants. An
                // unreadable folder throws out of the whole walk, since nothing here catches it.
                this.GetSecurityForFolder( subFolder );
            }
        }

        /// <summary>
        /// Gets the file data
        /// </summary>
        private void GetFileData()
        {
            Log.Write( "Get filedata" );

            var dirsAndFiles = new List<string>
            {
                this.InstallDir,
                @"C:\Program Files (x86)\Microsoft Visual Studio 10.0\Common7\IDE\Devenv.exe.config",
                @"C:\Program Files (x86)\Microsoft Visual Studio 11.0\Common7\IDE\Devenv.exe.config",
                @"C:\Program Files (x86)\Microsoft Visual Studio 12.0\Common7\IDE\Devenv.exe.config",
                @"C:\Program Files (x86)\Microsoft Visual Studio 13.0\Common7\IDE\Devenv.exe.config",
                @"C:\Program Files (x86)\Microsoft Visual Studio 14.0\Common7\IDE\Devenv.exe.config",
                @"C:\Program Files (x86)\Microsoft Visual Studio 15.0\Common7\IDE\Devenv.exe.config",
                @"c:\programdata\SourceCode",
                @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\12\CONFIG\CALRELIO",
                @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\14\CONFIG\CALRELIO",
                @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\15\CONFIG\CALRELIO",
                @"C:\Windows\assembly\GAC_32\SourceCode*.dll",
                @"C:\Windows\assembly\GAC_64\SourceCode*.dll",
                @"C:\Windows\assembly\GAC_MSIL\SourceCode*.dll",
                @"C:\Windows\Microsoft.NET\assembly\GAC_32\SourceCode*.dll",
                @"C:\Windows\Microsoft.NET\assembly\GAC_64\SourceCode*.dll",
                @"C:\Windows\Microsoft.NET\assembly\GAC_MSIL\SourceCode*.dll",
                @"C:\Windows\Microsoft.NET\Framework\v2.0.50727\CONFIG\machine.config",
                @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\CONFIG\machine.config",
                @"C:\Windows\Microsoft.NET\Framework64\v2.0.50727\CONFIG\machine.config",
                @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\CONFIG\machine.config",
                @"C:\Program Files (x86)\MSBuild\SourceCode",
                @"C:\Program Files\MSBuild\SourceCode",
                @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\CALRELIO belbera",
            };

            foreach( var path in dirsAndFiles )
            {
                // Each path is tried on its own, so a missing or unreadable location only costs
                // its own files.
                try
                {
#pragma warning disable S3220 // "Method" calls should not resolve ambiguously to overloads with "params"
                    var repairedPath = path;
                    var filter = "*.*";
                    // A path that exists is used as it is. Only a missing path is checked for a
                    // wildcard in its last part. For example, "...\GAC_MSIL\SourceCode*.dll"
                    // becomes the folder "...\GAC_MSIL\" with the filter "SourceCode*.dll".
                    if( !File.Exists( repairedPath ) && !Directory.Exists( repairedPath ) )
                    {
                        // check for partial wildcards in the directory name
                        var dirName = repairedPath.Split( '\\' ).Last();

                        // a last path part with wildcards is used as the file filter
                        if( dirName.Contains( "*" ) )
                        {
                            filter = dirName;
                            repairedPath = repairedPath.Substring( 0, repairedPath.Length - dirName.Length );
                        }
                    }

                    Log.Write( $"Export {repairedPath}" );
                    if( File.Exists( repairedPath ) || Directory.Exists( repairedPath ) )
                    {
                        // Detects whether the entry is a directory or a file.
                        var fileAttributes = File.GetAttributes( repairedPath );
                        if( fileAttributes.HasFlag( FileAttributes.Directory ) )
                        {
                            Log.Write( "Dir" );

                            // The filter applies in every subfolder. This matters for GAC folders,
                            // where assemblies sit in nested name and version folders.
                            var files = Directory.GetFiles( repairedPath, filter, SearchOption.AllDirectories );
                            foreach( var file in files )
                            {
                                Log.Write( $"{file}" );
                                // File paths are recorded relative to the install directory. That
                                // relative path later decides where DumpFilesToFolder writes each
                                // file.
                                this.InstalledFiles.Add( new FileData( file, this.InstallDir ) );
                            }
                        }
                        else
                        {
                            Log.Write( $"{repairedPath}" );
                            this.InstalledFiles.Add( new FileData( repairedPath, this.InstallDir ) );
                        }
                    }
#pragma warning restore S3220 // "Method" calls should not resolve ambiguously to overloads with "params"
                }
                catch( Exception ex )
                {
                    Log.WriteDebug( $"Could not export dir: {path}: {ex}" );
                }
            }
        }

        /// <summary>
        /// Saves the build to a file
        /// </summary>
        /// <param name="path">destination path</param>
        /// <param name="zipOutput">whether the output should be zipped</param>
        public void Save( string path, bool zipOutput = false )
        {
            // Removes any earlier snapshot first, so the XML is written fresh rather than appended
            // or merged.
            IOHelper.DeleteFile( path, false, true );

            var dir = Path.GetDirectoryName( path );
            if( !string.IsNullOrEmpty( dir ) )
            {
                Directory.CreateDirectory( dir );
            }

            using( var writer = new XmlTextWriter( path, global::System.Text.Encoding.UTF8 ) )
            {
                writer.Formatting = global::System.Xml.Formatting.Indented;
                var serializer = new XmlSerializer( this.GetType() );
                serializer.Serialize( writer, this );
                writer.Flush();
            }

            if( zipOutput )
            {
                // Zips the XML beside the original as "path.zip" and leaves the uncompressed XML
                // in place. The ZipFile is not disposed here.
                var zip = new ZipFile();
                zip.AddFile( path );
                zip.CompressionLevel = CompressionLevel.BestCompression;
                zip.Save( path + ".zip" );
            }
        }

        /// <summary>
        /// Loads the state from file
        /// </summary>
        /// <param name="savedBuildFile">the saved build file</param>
        /// <returns>A new build</returns>
        public static Build Load( string savedBuildFile )
        {
            var ser = new XmlSerializer( typeof( Build ) );

            using( var sr = new StreamReader( savedBuildFile ) )
            {
                // Expects the uncompressed XML written by Save; a ".zip" file must be extracted
                // first. Files and logs stay in their stored compressed form until dumped.
                return ( Build )ser.Deserialize( sr );
            }
        }

        /// <summary>
        /// Dumps all files to a folder
        /// </summary>
        /// <param name="outputFolder">destination</param>
        public void DumpFilesToFolder( string outputFolder )
        {
            var baseFolder = Path.GetFullPath( string.IsNullOrEmpty( outputFolder ) ? "." : outputFolder );
            // Guarantees a trailing separator so the prefix check below cannot accept a sibling
            // folder whose name merely begins with the output folder's name.
            var basePrefix = baseFolder.EndsWith( Path.DirectorySeparatorChar.ToString() ) ? baseFolder : baseFolder + Path.DirectorySeparatorChar;

            foreach( var fileData in this.InstalledFiles )
            {
                try
                {
                    // Path.Combine returns the second argument unchanged when it is rooted, and
                    // GetFullPath resolves ".." segments. The prefix check therefore sees the
                    // final target location.
                    var outPath = Path.GetFullPath( Path.Combine( outputFolder ?? string.Empty, fileData.RelativePath ) );
                    // The combined and normalized path must stay under the output folder. A
                    // relative path holding ".." segments or a rooted path would otherwise write
                    // outside it, so such entries are skipped.
                    if( !outPath.StartsWith( basePrefix, StringComparison.OrdinalIgnoreCase ) )
                    {
                        Log.WriteDebug( $"Skipping file outside output folder: {fileData.RelativePath}" );
                        continue;
                    }

                    Directory.CreateDirectory( Path.GetDirectoryName( outPath ) );

                    var output = string.Empty;
                    if( fileData.FileContent != null )
                    {
                        // Stored content is compressed, so it is expanded back to text before
                        // writing.
                        output = ZipString.Unzip( fileData.FileContent );
                    }
                    else
                    {
                        // Entries captured without content are written as their size only, so the
                        // dump still lists them.
                        output = fileData.Size.ToString();
                    }

                    // Different sources can map to the same relative path. A GUID suffix keeps the
                    // earlier file instead of overwriting it, at the cost of the original
                    // extension.
                    if( File.Exists( outPath ) )
                    {
                        outPath += "_" + Guid.NewGuid();
                    }

                    File.WriteAllText( outPath, output );
                }
                catch
                {
                    // ignore this exception, as the buildinfo is not a complete dump
                }
            }

            foreach( var log in this.Logs )
            {
                try
                {
                    // Log names are reduced to the file name, so they always land directly in the
                    // output folder. Unlike the installed files, a null output folder throws here
                    // and every log is skipped.
                    File.WriteAllText( Path.Combine( outputFolder, Path.GetFileName( log.FileName ) ), ZipString.Unzip( log.ToByteArray() ) );
                }
                catch
                {
                    // ignore this exception, as the buildinfo is not a complete dump
                }
            }
        }
    }
}
