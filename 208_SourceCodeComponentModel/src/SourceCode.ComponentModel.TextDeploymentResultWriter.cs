using System;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.ComponentModel
{
	public class TextDeploymentResultWriter : IDeploymentResultWriter
	{
		private string _modelName;
		private string _user;
		private DateTime _deploymentDate;

		/// <summary>
		/// Class for exporting deployment results to the echoStream.
		/// </summary>
		public TextDeploymentResultWriter()
		{
		}
		
		/// <summary>
		/// Class for exporting deployment results to the echoStream.
		/// </summary>
		public TextDeploymentResultWriter(string modelName, string userFQN, DateTime deploymentDate)
		{
			// An empty string is rejected as well as null.
			if (String.IsNullOrEmpty(modelName))
				throw new ArgumentNullException("modelName");
			if (String.IsNullOrEmpty(userFQN))
				throw new ArgumentNullException("userFQN");
			_modelName = modelName;
			_user = userFQN;
			_deploymentDate = deploymentDate;
		}

		/// <summary>
		/// Name of the model being deployed.
		/// </summary>
		public string ModelName
		{
			get { return _modelName; }
		}

		/// <summary>
		/// Fully qualified user name making deployment.
		/// </summary>
		public string User
		{
			get { return _user; }
		}

		/// <summary>
		/// Date and time of deployment.
		/// </summary>
		public DateTime DeploymentDate
		{
			get { return _deploymentDate; }
		}

		/// <summary>
		/// Write out deployment results to echoStream.
		/// </summary>
		/// <param name="writer">TextWriter to which the deployment results should be written.</param>
		/// <param name="results">The DeployResult objects that should be written to the echoStream.</param>
		public void WriteResults(TextWriter writer, IEnumerable<DeploymentResult> results)
		{
			if (results == null)
				throw new ArgumentNullException("results");
			if (!String.IsNullOrEmpty(ModelName))
				writer.WriteLine(String.Format("\"{0}\" package deployed \t {1}", ModelName, DeploymentDate));
			if (!String.IsNullOrEmpty(User))
				writer.WriteLine(String.Format("User Account: \t{0}", User));
			// The total is the sum of each result's Duration; for example, 1.5 s plus 2 s prints
			// as 00:00:03.5000000.
			TimeSpan totalDuration = TimeSpan.Zero;
			foreach (var result in results)
			{
				totalDuration = totalDuration.Add(result.Duration);
				WriteResultLine(writer, result);
			}
			writer.WriteLine(String.Format("Total Duration: \t{0}", totalDuration.ToString()));
		}

		private void WriteResultLine(TextWriter writer, DeploymentResult result)
		{
			// For a ComplexType the type column shows its base type's name; for any other source
			// it shows the ItemType.
			string type = result.Source is ComplexType ? ((ComplexType)result.Source).BaseType.Name : result.Source.ItemType.ToString();
			if (result.Result == DeploymentResultStatus.Fail)
			{
				var exceptionText = result.Exception != null ? result.Exception.ToString() : null;
				if (exceptionText != null)
				{
					// Stack frames lose their leading indent, and each following line gets a tab,
					// so the exception stays visually nested under its result line.
					exceptionText = exceptionText.Replace(@"   at", "at");
					exceptionText = exceptionText.Replace("\r\n", "\r\n\t");
				}
				else
					exceptionText = String.Empty;

				// A failure takes two lines: status, type and name, then a tab-indented line with
				// the message (line breaks flattened to spaces), the exception text and the
				// duration.
				writer.WriteLine(String.Format("{0}\t{1}\t{2}\r\n\t{3}\t{4}\t{5}", result.Result.ToString(), type, result.Source.Name,
					result.Message.Replace("\r\n", " "),
					exceptionText, result.Duration.ToString()));
			}
			else
				writer.WriteLine(String.Format("{0}\t{1}\t{2}\t{3}", result.Result.ToString(), type, result.Source.Name, result.Duration.ToString()));
		}
	}
}
