/*
 * Writes a plain-text install report to InstallReport.log in the product's log directory. The
 * report starts with the release version and build number. It then adds processor, computer system
 * and operating system details when a SysInfo is supplied. It ends with an installed or
 * not-installed line for every package component. Errors raised while writing are caught and
 * dropped, so a failure leaves a partial or empty report instead of reaching the caller.
 */
using System.IO;
using SourceCode.Install.Common;
using static SourceCode.Install.Common.Classes.WindowsEdition;
using SourceCode.Install.Package.Components;

namespace SourceCode.Install.Runtime
{
	public static class InstallReport
	{
		public static void WriteInstallReport(SC_Product product, SysInfo info)
		{
			// A new StreamWriter on this path replaces any existing report of the same name
			// instead of appending to it.
			string ReleaseFile = Path.Combine(product.GetLogDirectory(false), "InstallReport.log");

			// Declared outside the try so the finally block can close it; it stays null if opening
			// the file throws.
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(ReleaseFile);

				sw.WriteLine(" - Release information -");

				sw.WriteLine("");
				sw.WriteLine("Version - {0}", product.Version);
				sw.WriteLine("Build Number - {0}", product.BuildNumber);
				sw.WriteLine("");

				// With no SysInfo the whole system block is skipped, and each of its three
				// sections is also skipped on its own when that part is null.
				if (info != null)
				{
					sw.WriteLine(" - System information -");

					sw.WriteLine("");
					if (info.Processor != null)
					{
						ProcessorInfo pinfo = info.Processor;
						sw.WriteLine("(Procesor)");
						sw.WriteLine("Description - " + pinfo.Description);
						sw.WriteLine("Family - " + pinfo.Family);
						sw.WriteLine("L2CacheSize - " + pinfo.L2CacheSize);
						sw.WriteLine("L2CacheSpeed - " + pinfo.L2CacheSpeed);
						sw.WriteLine("Manufacturer - " + pinfo.Manufacturer);
						sw.WriteLine("Name - " + pinfo.Name);
						sw.WriteLine("ProcessorID - " + pinfo.ProcessorID);
						sw.WriteLine("ProcessorType - " + pinfo.ProcessorType);
						sw.WriteLine("Revision - " + pinfo.Revision);
						sw.WriteLine("SocketDescrition - " + pinfo.SocketDescrition);
						sw.WriteLine("");
					}

					if (info.SYSInfo != null)
					{
						ComputerSystemInfo ssinfo = info.SYSInfo;
						sw.WriteLine("(System)");
						sw.WriteLine("DNSHostName - " + ssinfo.DNSHostName);
						sw.WriteLine("Domain - " + ssinfo.Domain);
						sw.WriteLine("Name - " + ssinfo.Name);
						sw.WriteLine("NumberOfProcessors - " + ssinfo.NumberOfProcessors);
						sw.WriteLine("PartOfDomain - " + ssinfo.PartOfDomain);
						sw.WriteLine("SystemType - " + ssinfo.SystemType);
						sw.WriteLine("TotalPhysicalMemory - " + ssinfo.TotalPhysicalMemory);
						sw.WriteLine("Workgroup - " + ssinfo.Workgroup);
						sw.WriteLine("");
					}

					if (info.OSInfo != null)
					{
						OperatingSystemInfo osinfo = info.OSInfo;
						sw.WriteLine("(OS)");
						sw.WriteLine("Name - " + osinfo.Name);
						// Unlike the other OS lines, Type is read from
						// WindowsSystemInfo.GetProductType() and not from osinfo.
						sw.WriteLine("Type - " + WindowsSystemInfo.GetProductType());
						sw.WriteLine("OSLanguage - " + osinfo.OSLanguage);
						sw.WriteLine("OSProductSuite - " + osinfo.OSProductSuite);
						sw.WriteLine("OSType - " + osinfo.OSType);
						sw.WriteLine("ServicePackMajorVersion - " + osinfo.ServicePackMajorVersion);
						sw.WriteLine("ServicePackMinorVersion - " + osinfo.ServicePackMinorVersion);
						sw.WriteLine("Version - " + osinfo.Version);
						sw.WriteLine("WindowsDirectory - " + osinfo.WindowsDirectory);
						sw.WriteLine("-------------------");
						sw.WriteLine("");
					}
					sw.WriteLine("");
				}

				// Each component gets one status line followed by a blank line, in the order
				// InstallPackageComponents yields them.
				foreach (Component c in ComponentManager.InstallPackageComponents)
				{
					if (c.ComponentInstalled)
					{
						sw.WriteLine(c.DisplayName + " - Installed -");
					}
					else
					{
						try
						{
							sw.WriteLine(c.DisplayName + " - Not Installed -");
						}
						catch
						{
						}
					}
					sw.WriteLine();
				}
			}
			catch
			{
			}
			finally
			{
				// Closing is guarded separately so an exception while flushing does not escape the
				// finally block.
				try
				{
					if (sw != null)
					{
						sw.Close();
						sw.Dispose();
					}
				}
				catch
				{
				}
			}
		}
	}
}
