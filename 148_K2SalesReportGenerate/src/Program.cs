/*
 * Runs a SQL script against a database, saves each result set it returns as a CSV file, and then
 * packs those files into one zip archive with a file of signatures. Main does the whole job in
 * order: it reads the options, loads the script, runs the query, writes the CSVs, signs them, zips
 * them and deletes the loose files. SaveDataTableToCsv and EscapeCsv turn each result set into
 * text. SignData signs that text with a 2048-bit RSA key made fresh for each run. Only the public
 * half of the key is written out, so a verifier must take the key from the hash file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace K2SalesReportGenerate
{
    class K2SalesReportGenerate
    {
        static void Main(string[] args)
        {
            // Check if the /showusers command line flag is set
            bool showUsers = args.Any(arg => arg.Equals("/showusers", StringComparison.OrdinalIgnoreCase));

            if (showUsers)
            {
                Console.WriteLine($"ShowUsers flag is set to: {showUsers}");
            }

            // Prompt the user for the SQL connection string
            Console.WriteLine("Enter SQL connection string (leave empty to use default: localhost and CALRELIO DB):");
            string connectionString = Console.ReadLine();

            // Check if the user pressed enter without inputting anything
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                // An empty or blank answer selects this local server with Windows integrated
                // authentication.
                connectionString = "Server=localhost;Database=CALRELIO;Trusted_Connection=True;integrated security=sspi;Pooling=True";
            }

            // Generate a GUID
            Guid guid = Guid.NewGuid();
            // Read all text from the current executable file
            string exePath = Assembly.GetExecutingAssembly().Location;
            // Because the GUID is new for each run, the signed executable text differs between
            // runs even when the executable does not.
            string exeContents = guid.ToString() + File.ReadAllText(exePath);
            // Generate a public/private key pair
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            string publicKey = rsa.ToXmlString(false); // false for public key

            // Check if an argument is passed and treat it as a file path
            string sqlFilePath = string.Empty;
            // If the only argument is /showusers and no file has that name, the embedded script is
            // used.
            string queryFile = args.Length > 0 ? args[0] : String.Empty;
            if (!string.IsNullOrEmpty(queryFile) && File.Exists(queryFile))
            {
                sqlFilePath = File.ReadAllText(queryFile);

                // A copy of the custom query is written to the working directory so that it can be
                // put into the archive later.
                using (StreamWriter streamWriter = new StreamWriter("CustomQuery.sql"))
                {
                    streamWriter.Write(sqlFilePath ?? "");
                }
            }
            else
            {
                string resourceName = "K2SalesReportGenerate.SalesCombinedReport.sql";

                // The resource name must match the embedded script's namespace and file name
                // exactly, or the code below throws.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        throw new Exception($"Resource '{resourceName}' not found.");
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        sqlFilePath = reader.ReadToEnd();
                    }
                }
            } // sqlFilePath now holds the SQL text from the given file or from the embedded script

            string sqlScript = sqlFilePath;
            var writtenFiles = new List<string>();
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(sqlScript, connection))
                    {
                        // Add the parameter to the command
                        command.Parameters.AddWithValue("@ShowUsers", showUsers ? 1 : 0);

                        // The whole script runs as one batch, so every SELECT it makes becomes its
                        // own result set in this reader.
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            int resultSetNumber = 1;
                            var resultSetNames = new List<string>
                            {
                                "EnvVersionDetails",
                                "ServerLastActive",
                                "SQLInfoSummary",
                                "SchemaSizeSummary",
                                "DBOTableSizes",
                                "LicenseUsageByUser",
                                "HistoricalLicenseUsage",
                                "UserLabelSummary",
                                "SyncProviderDetails",
                                "OAuthServiceInstances",
                                "ServiceTypeSummary",
                                "CloudReadyInstances",
                                "ServiceInstanceSummary",
                                "SmartObjectCloudMap",
                                "SmartObjectSummary",
                                "SmartObjectControlSummary",
                                "ControlCloudSupport",
                                "FormComponentCloudMap",
                                "FormViewCount",
                                "WorkflowDesignSummary",
                                "WorkflowTypeCount",
                                "ActiveWorkflowStats",
                                "CompletedWorkflowStats",
                                "OAuthClientIdUsage"
                            };

                            // DataTable.Load reads one result set and then moves to the next. It
                            // closes the reader after the last one, which is what ends this loop.
                            while (!dataReader.IsClosed)
                            {
                                DataTable dataTable = new DataTable();
                                dataTable.Load(dataReader);

                                // Names are assigned by position, so result set 1 becomes
                                // EnvVersionDetails.csv. A 25th result set would go past the list
                                // and throw, and the catch block below would report it.
                                string fileName = resultSetNames[resultSetNumber - 1] + ".csv";
                                SaveDataTableToCsv(dataTable, fileName);
                                writtenFiles.Add(fileName);
                                Console.WriteLine($"Result set {resultSetNumber} saved to {fileName}");
                                resultSetNumber++;
                            }
                        }
                    }
                }

                // After all CSV files are written, generate the hashes
                // Constructing the hash file path
                string hashFileName = "HashResultSets.csv";
                using (StreamWriter hashWriter = new StreamWriter(hashFileName))
                {
                    // The header rows come before the file rows: the public key, the GUID, then
                    // the signatures of the GUID-prefixed executable text and of the SQL text.
                    hashWriter.WriteLine($"PubKey,{publicKey}");
                    hashWriter.WriteLine($"G,{guid.ToString()}");
                    hashWriter.WriteLine($"ExeHash,{SignData(exeContents, rsa)}");
                    hashWriter.WriteLine($"SQLHash,{SignData(sqlScript, rsa)}");

                    // Only the .csv files that this run wrote are signed.
                    foreach (var file in writtenFiles)
                    {
                        // The file is read back from disk, so the signature covers exactly the
                        // bytes that go into the archive.
                        string fileContents = File.ReadAllText(file);
                        string signedHash = SignData(fileContents, rsa);
                        hashWriter.WriteLine($"{Path.GetFileName(file)},{signedHash}");
                    }

                    // Make sure all data is flushed and file is closed properly
                    hashWriter.Flush();
                    // The hash file must be complete and closed before the archive copies it from
                    // disk.
                    hashWriter.Close();
                }
                // The hash file is added only after the signing loop, so it is not signed itself,
                // but it is still zipped and deleted with the CSVs.
                writtenFiles.Add(hashFileName);

                // FileMode.Create replaces any existing K2EnvReport.zip. Disposing the archive
                // also closes the FileStream.
                using (ZipArchive zip = new ZipArchive(new FileStream("K2EnvReport.zip", FileMode.Create), ZipArchiveMode.Create))
                {
                    foreach (var file in writtenFiles)
                    {
                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                    }

                    // Add other files as needed
                    if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "CustomQuery.sql")))
                    {
                        zip.CreateEntryFromFile(Path.Combine(Directory.GetCurrentDirectory(), "CustomQuery.sql"), "CustomQuery.sql");
                    }
                }

                // Clean up: Delete the CSV files after zipping
                // This deletes only the .csv files that this run created.
                foreach (var file in writtenFiles)
                {
                    // Deletion happens only after the archive has been disposed, so every entry
                    // has been written first.
                    File.Delete(file);
                }
                // delete the custom sql file if it exists
                if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "CustomQuery.sql")))
                {
                    File.Delete(Path.Combine(Directory.GetCurrentDirectory(), "CustomQuery.sql"));
                }

                Console.WriteLine("All result sets have been processed and saved to CSV files.");
            }
            catch (Exception ex)
            {
                // The error is only printed. Execution then falls through to the key prompt, and
                // whatever files have already been written stay on disk.
                Console.WriteLine("An error occurred: " + ex.ToString());
            }
            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
        }

        /// <summary>
        /// The text is encoded as UTF-8 and hashed with SHA-256. The hash is signed with the
        /// private key, using the PKCS#1 v1.5 padding of RSACryptoServiceProvider. The result is
        /// returned as Base64 so that it fits in one CSV field.
        /// </summary>
        static string SignData(string data, RSACryptoServiceProvider rsa)
        {
            byte[] payloadBytes = Encoding.UTF8.GetBytes(data);
            // Get the SHA-256 OID
            byte[] signature = rsa.SignData(payloadBytes, CryptoConfig.MapNameToOID("SHA256"));
            return Convert.ToBase64String(signature);
        }

        private static string EscapeCsv(string value)
        {
            // Only values that hold a comma, a quote or a line break get quotes, and inner quotes
            // are doubled. For example, a,b becomes "a,b" and say "x" becomes "say ""x""".
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        static void SaveDataTableToCsv(DataTable dataTable, string filePath)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // Write the headers
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // Column names are written as they are, without EscapeCsv, so a name with a
                    // comma would shift the header columns.
                    writer.Write(dataTable.Columns[i].ColumnName);
                    if (i < dataTable.Columns.Count - 1) writer.Write(",");
                }
                writer.WriteLine();

                // Write the rows
                foreach (DataRow row in dataTable.Rows)
                {
                    // Indexing the row by column number keeps each field in the same order as the
                    // header.
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        // Values holding a comma, quote or line break are quoted. DBNull becomes
                        // an empty field.
                        writer.Write(EscapeCsv(row[i].ToString()));
                        if (i < dataTable.Columns.Count - 1) writer.Write(",");
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
