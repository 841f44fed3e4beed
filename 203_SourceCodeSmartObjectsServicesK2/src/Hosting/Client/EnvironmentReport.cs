/*
 * Builds a zipped environment report. It reads an embedded SQL script, runs it with @ShowUsers set
 * to 0, and turns each returned result set into a CSV entry named from a fixed list. It then adds
 * a manifest entry of SHA-256 RSA signatures made with a key generated for that call, zips every
 * entry and returns the archive as base64 wrapped in a FileProperty. Download drives the whole
 * flow, calling the private helpers for names, CSV text and signatures.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class EnvironmentReport
    {
        public string File { get; set; }

        /// <summary>
        /// Each call runs the query, signs its own results and builds a new archive, so two calls
        /// share no key, identifier or data.
        /// </summary>
        public static EnvironmentReport Download()
        {
            var resultSetCollection = new Dictionary<string, string>();

            string sqlQuery = string.Empty;
            string resourceName = "SourceCode.SmartObjects.Services.K2Management.Hosting.Client.SalesCombinedReport.sql";

            // The script must be embedded under exactly this manifest name, or the method throws
            // before touching the database.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new Exception($"Embedded resource '{resourceName}' not found.");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    sqlQuery = reader.ReadToEnd();
                }
            }

            SourceCode.Data.DacClient.DacCommand command = null;

            try
            {
                command = Data.DatabaseContext.CreateCommand(sqlQuery);
                command.Parameters.AddWithValue("@ShowUsers", 0);

                // DataTable.Load consumes the current result set and moves the reader to the next
                // one, closing the reader after the last, which is what ends the do/while loop.
                using (IDataReader reader = command.ExecuteReader())
                {
                    int i = 0;
                    // Result sets are named by position: the third result set becomes
                    // "SQLInfoSummary.csv". Any beyond the 24 names are dropped by the break, and
                    // if the script returns fewer, the later names go unused.
                    List<string> resultSetNames = GetResultSetNames();

                    do
                    {
                        if (i >= resultSetNames.Count)
                        {
                            break;
                        }

                        DataTable dataTable = new DataTable();
                        dataTable.Load(reader);
                        string csvData = ConvertDataTableToCsvString(dataTable);

                        resultSetCollection.Add($"{resultSetNames[i]}.csv", csvData);
                        i++;
                    } while (!reader.IsClosed);
                }
            }
            finally
            {
                // Disposes the command even when creating the command, executing it or loading a
                // result set throws.
                command?.Dispose();
            }

            Guid reportIdentifier = Guid.NewGuid();

            // The private half of this 2048-bit key is used only inside this block, while the
            // manifest carries just the public key XML.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                string publicKeyXml = rsa.ToXmlString(false);

                var combinedCsv = new StringBuilder();

                combinedCsv.AppendLine($"PubKey,{publicKeyXml}");
                combinedCsv.AppendLine($"G,{reportIdentifier.ToString()}");
                combinedCsv.AppendLine($"ExeHash,{String.Empty}");
                combinedCsv.AppendLine($"SQLHash,{SignData(sqlQuery, rsa)}");

                // Each CSV is signed over its UTF-8 bytes, and the manifest is added only after
                // this loop so that the collection is not modified while being enumerated.
                foreach (var kvp in resultSetCollection)
                {
                    combinedCsv.AppendLine($"{kvp.Key},{SignData(kvp.Value, rsa)}");
                }

                resultSetCollection.Add("HashResultSets.csv", combinedCsv.ToString());
            }

            byte[] zipBytes;

            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so memoryStream can still be read once the archive is
                // disposed, and the archive must be disposed before ToArray so that its central
                // directory is written.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // Create a new entry in the zip file for each CSV
                    foreach (var csv in resultSetCollection)
                    {
                        var entryName = csv.Key;
                        var content = csv.Value;

                        var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);

                        using (var stream = entry.Open())
                        using (var writer = new StreamWriter(stream))
                        {
                            writer.Write(content);
                        }
                    }
                }

                zipBytes = memoryStream.ToArray();
            }

            string zip = Convert.ToBase64String(zipBytes);

            var file = new FileProperty { Content = zip, FileName = "K2EnvReport.zip" };

            return new EnvironmentReport { File = file.Value.ToString() };
        }

        /// <summary>
        /// Writes a header line of column names and then one line per row, joining values with
        /// commas and no quoting, so a row holding 1 and DBNull becomes "1,".
        /// </summary>
        private static string ConvertDataTableToCsvString(DataTable dataTable)
        {
            var csvString = new StringBuilder();

            csvString.AppendLine(string.Join(",", dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));

            foreach (DataRow row in dataTable.Rows)
            {
                csvString.AppendLine(string.Join(",", row.ItemArray.Select(field => field.ToString())));
            }

            return csvString.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text with SHA-256, signs the hash with the RSA key and
        /// returns the signature as base64.
        /// </summary>
        private static string SignData(string data, RSACryptoServiceProvider rsa)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            return Convert.ToBase64String(rsa.SignData(dataBytes, CryptoConfig.MapNameToOID("SHA256")));
        }

        /// <summary>
        /// The order of this list must match the order of the result sets returned by the embedded
        /// script.
        /// </summary>
        private static List<string> GetResultSetNames()
        {
            return new List<string>()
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
        }
    }
}
