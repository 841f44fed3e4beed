using System;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// formats DeploymentResult using CSV with the format <c>Result,Name,Namespace,BaseType,Duration</c>
	/// </summary>
	public class CSVDeploymentResultWriter: IDeploymentResultWriter
	{
		#region IDeploymentResultWriter Members

		/// <summary>
		/// write DeploymentResults into TextWriter
		/// </summary>
		public void WriteResults(TextWriter writer, IEnumerable<DeploymentResult> results)
		{
			// Only results is checked. A null writer fails on the first WriteLine instead.
			if (results == null)
				throw new ArgumentNullException("results");

			// This first line tells spreadsheet programs that read it to treat the comma as the
			// field separator, whatever the locale's list separator is.
			writer.WriteLine("sep=,");
			foreach (var item in results)
			{
				WriteResultLine(writer, item);
			}
		}

		/// <summary>
		/// write a DeploymentResult into TextWriter
		/// </summary>
		private void WriteResultLine(TextWriter writer, DeploymentResult result)
		{
			// Results with no Source, or whose Source is not a ComplexType, produce no line at
			// all, so the line count can be lower than the number of results.
			if (result.Source != null)
			{
				var t = result.Source as ComplexType;
				if (t != null)
				{
					// Fields are written without quoting, so a value containing a comma shifts the
					// columns that follow.
					writer.WriteLine("{0},{1},{2},{3},{4}", result.Result.ToString(), t.Name, t.Namespace, t.BaseType.Name, result.Duration.ToString());
				}
			}
		}

		#endregion
	}
}
