/*
 * Runs a SQL script against a SQL Server database, writes each returned result set to its own CSV
 * file, signs the outputs with a fresh RSA key, and packs everything into one zip archive. Main
 * drives the flow in order: it picks a connection string, loads the script from a file argument or
 * an embedded resource, executes it, and exports each result set through SaveDataTableToCsv. It
 * then writes HashResultSets.csv, whose signatures come from SignData. That file must be written
 * after the CSVs and before the zip, because it signs the CSV files on disk and is itself zipped.
 * CSV files in the working directory and the copied script are deleted once archived.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Reflection;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Data;
using System.Collections.Generic;

namespace K2SalesReportGenerate
{
    class K2SalesReportGenerate
    {
        static void Main(string[] args)
        {
            // Check for "/showusers" flag
            bool showUsers = args.Any(arg => arg.Equals("/showusers", StringComparison.OrdinalIgnoreCase));
            if (showUsers)
            {
                Console.WriteLine($"ShowUsers flag is set to: {showUsers}");
            }

            // Ask user for SQL connection string
            Console.WriteLine("Enter SQL connection string (leave empty to use default: localhost and CALRELIO DB):");
            string sqlConnectionString = Console.ReadLine();

            // Set default connection string if empty
            if (string.IsNullOrWhiteSpace(sqlConnectionString))
            {
                // Empty or whitespace input selects a local server with Windows integrated
                // authentication and connection pooling.
                sqlConnectionString = "Server=localhost;Database=CALRELIO;Trusted_Connection=True;integrated security=sspi;Pooling=True";
            }

            // Generate a random GUID and combine it with the executable content
            Guid randomGuid = Guid.NewGuid();
            string filePath = Assembly.GetExecutingAssembly().Location;
            // The GUID prefix makes the signed text unique per run, so the ExeHash signature
            // differs on every run even for the same binary. The GUID is written as the G row so
            // the same string can be rebuilt for verification.
            string combinedString = randomGuid.ToString() + File.ReadAllText(filePath);

            // Generate a 2048-bit RSA keypair
            var rsaKeyPair = new RSACryptoServiceProvider(2048);
            // Only the public half is exported. The private key stays in this provider object and
            // is used by every SignData call below, so all signatures from one run share one key.
            string publicKey = rsaKeyPair.ToXmlString(false); // Store only the public key for verification

            // Read SQL script used to generate result sets (default to embedded resource, optionally pass an SQL file as an argument)
            string sqlScript = string.Empty;
            // Only the first argument is treated as a script path. If it names no existing file,
            // as when it is /showusers, the embedded script is used.
            string sqlInputArg = args.Length > 0 ? args[0] : string.Empty;
            if (!string.IsNullOrEmpty(sqlInputArg) && File.Exists(sqlInputArg))
            {
                sqlScript = File.ReadAllText(sqlInputArg);
                // The custom script is copied to CustomQuery.sql in the working directory so it
                // can be added to the zip; it is removed at the end.
                using (var copyWriter = new StreamWriter("CustomQuery.sql"))
                {
                    copyWriter.Write($"{sqlScript}");
                }
            }
            else
            {
                string resourceName = "K2SalesReportGenerate.SalesCombinedReport.sql";
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        // The resource name is the namespace plus the file name. This throw
                        // happens before the try block, so it is not handled by the catch below
                        // and no connection is opened.
                        throw new Exception($"Resource '{resourceName}' not found.");
                    }

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        sqlScript = reader.ReadToEnd();
                    }
                }
            }

            string sql_no_param = sqlScript;

            try
            {
                using (SqlConnection connection = new SqlConnection(sqlConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = new SqlCommand(sql_no_param, connection))
                    {
                        // Add the /showusers parameter to the SQL command
                        command.Parameters.AddWithValue("@ShowUsers", showUsers ? 1 : 0);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            int resultSetCounter = 1;
                            // Names are matched to result sets by position: the first result set
                            // goes to the first name, the second to the second, and so on. The
                            // script's result order must therefore follow this list.
                            List<string> fileNames = new List<string>{
"EnvVersionDetails","ServerLastActive","SQLInfoSummary","SchemaSizeSummary","DBOTableSizes","LicenseUsageByUser",  //ENV08
                             "HistoricalLicenseUsage","UserLabelSummary","SyncProviderDetails","OAuthServiceInstances","ServiceTypeSummary",  //ENV08.1
                             "CloudReadyInstances","ServiceInstanceSummary","SmartObjectCloudMap","SmartObjectSummary",  //SOv1
                             "SmartObjectControlSummary", "ControlCloudSupport", "FormComponentCloudMap","FormViewCount",  //Forms
                             "WorkflowDesignSummary","WorkflowTypeCount","ActiveWorkflowStats","CompletedWorkflowStats","OAuthClientIdUsage" //Process Report
                         };

                            // DataTable.Load consumes the current result set and advances to the
                            // next one, closing the reader after the last. IsClosed therefore ends
                            // the loop once every result set has been loaded.
                            while (!reader.IsClosed)
                            {
                                DataTable dataTable = new DataTable();
                                dataTable.Load(reader);

                                // Save each result set to its own CSV file using the custom CSV writer
                                string outputFilePath = $"{fileNames[resultSetCounter - 1]}.csv";
                                SaveDataTableToCsv(dataTable, outputFilePath);

                                Console.WriteLine($"Result set {resultSetCounter} saved to {outputFilePath}");
                                resultSetCounter++;
                            }
                        }
                    }
                }


                // Create and save the hash result set to HashResultSets.csv
                string hashFileName = "HashResultSets.csv";
                using (StreamWriter writer = new StreamWriter(hashFileName))
                {
                    // Rows are label,value pairs: the public key XML, the GUID, then signatures
                    // for the executable text, the script and each CSV.
                    writer.WriteLine($"PubKey,{publicKey}");
                    writer.WriteLine($"G,{randomGuid.ToString()}");
                    // Sign the executable hash and SQL script, and write their own signature
                    string sig_exe = SignData(combinedString, rsaKeyPair);
                    writer.WriteLine($"ExeHash,{sig_exe}");
                    string sig_sql = SignData(sql_no_param, rsaKeyPair);
                    writer.WriteLine($"SQLHash,{sig_sql}");

                    // Calculate signature for CSV files in the current directory and append to HashResultSets.csv
                    foreach (var file in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.csv").Where(f => !Path.GetFileName(f).Equals(hashFileName, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Every .csv in the working directory except the hash file itself is
                        // signed, including any that were there before this run. Each signature
                        // covers the file's text encoded as UTF-8.
                        string csvData = File.ReadAllText(file);
                        string sig = SignData(csvData, rsaKeyPair);
                        writer.WriteLine($"{Path.GetFileName(file)},{sig}");
                    }
                    writer.Flush(); // Ensure all data is flushed to disk before closing
                    writer.Close();
                }

                // Create a zip file with all CSV files and HashResultSets.csv
                using (var zip = new ZipArchive(new FileStream($"K2EnvReport.zip", FileMode.Create), ZipArchiveMode.Create))
                {
                    // This runs after the hash writer has been disposed, so HashResultSets.csv is
                    // complete when it is zipped alongside the data CSVs.
                    foreach (var file in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.csv"))
                    {
                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                    if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), $"CustomQuery.sql")))
                    {
                        zip.CreateEntryFromFile(Path.Combine(Directory.GetCurrentDirectory(), $"CustomQuery.sql"), $"CustomQuery.sql");
                    }
                }

                // Delete all CSV files in the current directory
                foreach (var file in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.csv"))
                {
                    // Deletion covers every .csv in the working directory, not only those created
                    // in this run.
                    File.Delete(file);
                }

                // Delete the CustomQuery.sql file if it was created
                if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), $"CustomQuery.sql")))
                {
                    File.Delete(Path.Combine(Directory.GetCurrentDirectory(), $"CustomQuery.sql"));
                }

                Console.WriteLine("All result sets have been processed and saved to CSV files.");
            }
            catch (Exception ex)
            {
                // Any failure during the query, signing or archiving is printed with its stack
                // trace, and the program still waits for a key before exiting.
                Console.WriteLine($"An error occurred: {ex.ToString()}");
            }

            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and signs them with the RSA key. A 2048-bit key
        /// gives a 256-byte signature, which Base64 encodes as 344 characters (86 groups of 4).
        /// </summary>
        static string SignData(string data, RSACryptoServiceProvider rsa)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            byte[] signature = rsa.SignData(dataBytes, CryptoConfig.MapNameToOID("SHA256"));
            return Convert.ToBase64String(signature);
        }

        /// <summary>
        /// Writes a header of column names, then one line per row, with commas between fields and
        /// none after the last; for 3 columns each line carries 2 commas. Values go through
        /// ToString without quoting or escaping, and a database null becomes an empty field.
        /// </summary>
        static void SaveDataTableToCsv(DataTable dataTable, string filePath)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                // Write the header row
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    writer.Write(dataTable.Columns[i].ColumnName);
                    if (i < dataTable.Columns.Count - 1)
                    {
                        writer.Write(",");
                    }
                }
                writer.WriteLine();

                // Write the data rows
                foreach (DataRow row in dataTable.Rows)
                {
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        writer.Write(row[i].ToString());
                        if (i < dataTable.Columns.Count - 1)
                        {
                            writer.Write(",");
                        }
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
