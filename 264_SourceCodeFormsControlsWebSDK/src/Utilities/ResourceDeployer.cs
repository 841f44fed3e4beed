/*
 * Copies embedded manifest resources from a type's assembly to files under an install path. A file
 * is rewritten only when it is missing or differs in length or content from the embedded copy.
 * File access goes through replaceable delegates, which the constructor sets to direct file-system
 * calls, and the target path of every handled item is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	public class ResourceDeployer : IResourceDeployer
	{
		public ILogging Logger { get; set; }
		/// <summary>
		/// These delegates carry the file and directory access of the comparison and the copy,
		/// apart from the read-only attribute check, so assigning them replaces disk access.
		/// </summary>
		public Func<string, FileMode, FileAccess, Stream> GetFileStream { get; set; }
		public Func<FileInfo, bool> DoesFileExist { get; set; }
		public Func<FileInfo, long> GetFileLength { get; set; }
		public Func<string, bool> DoesDirectoryExist { get; set; }
		public Action<string> CreateDirectory { get; set; }

		/// <summary>
		/// The logger is named after this class, so its log files carry that prefix.
		/// </summary>
		public ResourceDeployer()
		{
			var nameSpace = nameof(ResourceDeployer);

			//Initialize the logger
			Logger = new Logging(nameSpace);

			//Initialize the default File and Directory methods.
			GetFileStream = DefaultGetFileStream;
			DoesFileExist = DefaultDoesFileExist;
			GetFileLength = DefaultGetFileLength;
			DoesDirectoryExist = DefaultDoesDirectoryExist;
			CreateDirectory = DefaultCreateDirectory;
		}

		//Uses FileStream, which is what the original code used. Consumers can override if needed.
		private static Stream DefaultGetFileStream(string filePath, FileMode mode, FileAccess access)
        {
			return new FileStream(filePath, mode, access);
        }

		private static bool DefaultDoesFileExist(FileInfo fileInfo)
        {
			return fileInfo.Exists;
        }

		private static long DefaultGetFileLength(FileInfo fileInfo)
        {
			return fileInfo.Length;
        }

		private static bool DefaultDoesDirectoryExist(string path)
        {
			return Directory.Exists(path);
        }

		private static void DefaultCreateDirectory(string folderPath)
        {
			Directory.CreateDirectory(folderPath);
        }

		/// <summary>
		/// Items whose TargetPath matches this marker, compared after ToUpper, are skipped entirely
		/// and produce no output path.
		/// </summary>
		const string K2PACKAGE = "[K2PACKAGE]";
		/// <summary>
		/// Deploys the resources to the target
		/// </summary>
		/// <param name="installPath">The path to deploy to</param>
		/// <param name="resourceItems">The list of resources to install</param>
		/// <param name="type">The type to use</param>
		public IEnumerable<String> Deploy(String installPath, IEnumerable<ResourceItem> resourceItems, Type type)
		{
			var outPutList = new List<String>();
			// Manifest resources are read from the assembly of the given type, so that type must
			// live in the assembly that embeds them.
			Assembly requestingAssembly = type.Assembly;

			Logger.Log("Attempting deployment", EventLogEntryType.Information, type.FullName);

			// A null or empty install path returns an empty list without touching any resource.
			if (!String.IsNullOrEmpty(installPath))
			{
				//For each of the resources, that we determined to deploy
				foreach (var resource in resourceItems)
				{
					//Check if it's not a package
					if (resource.TargetPath.ToUpper() != K2PACKAGE)
					{
						//Get the embedded resource path, the full path to the file on disk, and the directory
						String resourcePath = resource.GetResourcePath();
						String physicalFilePath = resource.GetFilePath(installPath);
						String physicalDirectoryPath = resource.GetDirectory(installPath);


						// Items without a file path are skipped and are not added to the result.
						if (!String.IsNullOrEmpty(physicalFilePath))
						{
							//Create FileInfo object
							FileInfo physicalFileInfo = new FileInfo(physicalFilePath);
							bool isDeploy = false;
							//Define a buffer size to work with

							int bufferSize = 8192;
							//We are accessing the embedded resource, extracting it from the Assembly
							using (Stream resourceFileStream = requestingAssembly.GetManifestResourceStream(resourcePath))
							{
								// A missing manifest resource is only logged. isDeploy stays
								// false, yet the target path is still added to the result.
								if (resourceFileStream != null)
								{
									//Determine if the file is ready for deployment
									if (DoesFileExist.Invoke(physicalFileInfo) == true)
									{
										// Different lengths settle the question at once; equal
										// lengths go on to the byte comparison below.
										long physicalLength = GetFileLength.Invoke(physicalFileInfo);

										//Check if the physical file length matches the embedded one - they are definitely not the same file
										if (resourceFileStream.Length == physicalLength)
										{
											//Get a file stream to the existing file and prepare for reading
											using (Stream physicalFileStream = GetFileStream.Invoke(physicalFilePath, FileMode.Open, FileAccess.Read))
											{
												//Create 2 buffers
												byte[] source = new byte[bufferSize];
												byte[] dest = new byte[bufferSize];

												//This will be the count of how many bytes were copied to the buffer - ignore preset variable because we will never be reading this bufferSize at a given time
												int count = 0;

												//Read through the files in quantities of bufferSize (defaulted to 8192)
												do
												{
													//Get the count of bytes and read that amount from each file
													count = resourceFileStream.Read(source, 0, source.Length);

													//Calling physicalFileStream.read will read the number of bytes equal to the count if it's truely greater than 0
													if (count != physicalFileStream.Read(dest, 0, dest.Length))
													{
														isDeploy = true;
														break;
													}

													//Right now is important, we actually perform the comparison. We can't rely on the lengths matching.
													if (NativeMethods.memcmp(source, dest, count) != 0)
													{
														isDeploy = true;
														break;
													}
												} while (count > 0);
											}

										}
										else //If they're not the same length, they must be different files
											isDeploy = true;
									}

									else //The file doesn't exist, deploy it!
										isDeploy = true;
								}
								else
									Logger.Log($"Couldn't read resource with Path '{resourcePath}', it was not deployed to '{physicalDirectoryPath}'", EventLogEntryType.Error, type.FullName);
							}

							//At this point, we determined that a resource will be deployed over what currently exists at the file target
							if (isDeploy == true)
							{
								//Extract the resource from the embedded stream again - because we were deploying the resource
								using (Stream resourceFileStream = requestingAssembly.GetManifestResourceStream(resourcePath))
								{
									//Determine if the directory exists - no need to catch this exception
									if (!DoesDirectoryExist.Invoke(physicalDirectoryPath))
									{
										try
										{
											CreateDirectory.Invoke(physicalDirectoryPath);
										}
										catch (Exception ex)
										{
											Logger.Log($"Couldn't create destination path. Path: {physicalDirectoryPath}, Message: {ex.Message}", EventLogEntryType.Error, type.FullName);
											// A failure to create the folder is logged and
											// rethrown, which ends Deploy for all remaining items.
											throw;
										}
									}


									// make the file writable if read-only
									if (physicalFileInfo.Exists && (physicalFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
									{
										// A read-only target would make the overwrite fail, so
										// that attribute is cleared first.
										physicalFileInfo.Attributes = physicalFileInfo.Attributes & ~(FileAttributes.ReadOnly);
									}


									//Create an editable, writable, file stream in the location where to physical file should be
									using (Stream physicalFileStream = GetFileStream.Invoke(physicalFilePath, FileMode.Create, FileAccess.ReadWrite))
									{
										// The copy reads from a second manifest stream, because
										// the comparison consumed the first. FileMode.Create
										// truncates an existing file, so none of the old bytes
										// remain past the new length.
										byte[] buffer = new byte[bufferSize];
										int count;

										//Since we're overwriting the file, do so by writing to the file stream
										while ((count = resourceFileStream.Read(buffer, 0, buffer.Length)) != 0)
										{
											physicalFileStream.Write(buffer, 0, count);
										}

										Logger.Log($"Resource {resourcePath} deployed to {physicalFilePath}", EventLogEntryType.Information, type.FullName);
									}
								}
							}
							else
								Logger.Log($"The resource with Path '{resourcePath}', is determined to be the same as what current exists at the target '{physicalFilePath}'. No deployment will occur.", EventLogEntryType.Information, type.FullName);

							// Every item with a file path is reported, whether it was written or
							// found identical.
							outPutList.Add(physicalFilePath);
						}
					}
				}
			}
			return outPutList;
		}


		/// <summary>
		/// Native methods used here for better performance comparing 2 files than doing by hand in PInvokeSafeHelpers. This is what Microsoft itself does in source (https://referencesource.microsoft.com/#System/IO/FileStream.cs,010b875a3e054bb0)
		/// </summary>
		private static class NativeMethods
		{
			/// <summary>
			/// Binds to memcmp in the C runtime library, which compares raw byte buffers without a
			/// managed loop.
			/// </summary>
			[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
			internal static extern int memcmp(Byte[] b1, Byte[] b2, long count);
		}
	}
}
