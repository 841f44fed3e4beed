/*
 * Runs a delegate inside a short-lived AppDomain and returns its result. Execute builds the domain
 * with the current base directory, configuration file and an optional private bin path, creates an
 * AppDomainDelegate proxy in it, optionally hands the current logger over, invokes the delegate
 * there and unloads the domain whether or not the delegate throws. The proxy's constructor hooks
 * AssemblyResolve in the new domain, and its resolver calls Execute itself with logging off to
 * read the identity of each candidate DLL without loading it into the resolving domain.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Policy;

namespace SourceCode.Install.Package.Actions
{
	public static class IsolatedExecution
	{
		public static TResult Execute<T, TResult>(T parameter, Func<T, TResult> func)
		{
			return Execute(parameter, func, null, true);
		}

		public static TResult Execute<T, TResult>(T parameter, Func<T, TResult> func, string privateBinPath)
		{
			return Execute(parameter, func, privateBinPath, true);
		}

		public static TResult Execute<T, TResult>(T parameter, Func<T, TResult> func, bool enableLogging)
		{
			return Execute(parameter, func, null, enableLogging);
		}

		/// <summary>
		/// The parameter, result and delegate cross the domain boundary, so they must be
		/// serializable or derive from MarshalByRefObject.
		/// </summary>
		public static TResult Execute<T, TResult>(T parameter, Func<T, TResult> func, string privateBinPath, bool enableLogging)
		{
			AppDomain appDomain = null;
			try
			{
				var setup = new AppDomainSetup
				{
					ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
					ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, //AppDomain's ApplicationBase will not read settings from host applications config file on some environments, likes IIS
					PrivateBinPath = privateBinPath
				};
				var evidence = new Evidence(AppDomain.CurrentDomain.Evidence);
				appDomain = AppDomain.CreateDomain($"IsolatedExecution{Guid.NewGuid()}", evidence, setup);
				if (enableLogging)
				{
					Log.Write($"AppDomain '{appDomain.FriendlyName}' created.");
					Log.WriteIndent($" - ApplicationBase = '{setup.ApplicationBase}'");
					Log.WriteUnindent($" - ConfigurationFile='{setup.ConfigurationFile}'");
				}
				// The returned object is a proxy; its constructor and Execute run inside the new
				// domain.
				var handler = (AppDomainDelegate)appDomain.CreateInstanceFromAndUnwrap(typeof(AppDomainDelegate).Assembly.Location, typeof(AppDomainDelegate).FullName);
				try
				{
					if (enableLogging && Log.Logger != null)
					{
						// Runs Log.Instantiate inside the new domain so its log output goes to the
						// same logger; a failure here only logs a warning and the main delegate
						// still runs.
						handler.Execute(Log.Logger, logger =>
						{
							if (logger != null)
								Log.Instantiate(logger);
							return true;
						});
					}
				}
				catch(Exception ex)
				{
					Log.WriteWarning($"Failed to set Logging. {ex.Message}");
				}
				return handler.Execute(parameter, func);
			}
			finally
			{
				// Unloading in finally also runs when the delegate throws, so the domain does not
				// outlive the call.
				if(appDomain != null)
				{
					AppDomain.Unload(appDomain);
				}
			}
		}

		private class AppDomainDelegate : MarshalByRefObject
		{
			public AppDomainDelegate()
			{
				AppDomain.CurrentDomain.AssemblyResolve += Domain_AssemblyResolve;
			}

			private static Assembly Domain_AssemblyResolve(object sender, ResolveEventArgs args)
			{
				Log.Write($"Event AssemblyResolve raised for '{args.Name}'.");
				try
				{
					var assemblyName = new AssemblyName(args.Name);
					// Satellite resource requests return null at once instead of triggering a
					// directory scan.
					if (assemblyName.Name.EndsWith(".resources"))
					{
						Log.Write("Event AssemblyResolve will ignore resource assemblies requests.");
						return null;
					}
					// An assembly with the exact requested full name that is already loaded in
					// this domain is returned as is.
					var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(s => s.FullName == assemblyName.FullName);
					if (loaded != null)
					{
						Log.Write($"Event AssemblyResolve found assembly already loaded into AppDomain '{AppDomain.CurrentDomain.FriendlyName}'");
						return loaded;
					}
					var candidates = new Dictionary<string, AssemblyName>();
					var searched = new List<string>();
					var paths = GetAssemblyResolveSearchPaths();
					// The exact file name is searched first, then every DLL, each recursively
					// under every search path; the searched list keeps a file seen in the first
					// pass from being inspected again.
					var searchs = new[]
					{
						$"{assemblyName.Name}.dll",
						"*.dll"
					};
					Func<string, Assembly> load = asmFile =>
					{
						try
						{
							return Assembly.LoadFrom(asmFile);
						}
						finally
						{
							Log.Write($"Event AssemblyResolve loaded assembly from '{asmFile}'");
						}
					};
					foreach (var search in searchs)
					{
						foreach (var path in paths)
						{
							Log.Write($"Event AssemblyResolve Searching Path '{path}' using pattern '{search}'.");
							foreach (var asmFile in System.IO.Directory.EnumerateFiles(path, search, System.IO.SearchOption.AllDirectories))
							{
								if (searched.Contains(asmFile))
								{
									continue;
								}
								try
								{
									// Reads the file as bytes with ReflectionOnlyLoad in a
									// separate domain, so only its identity comes back and the
									// file is not loaded here; any failure yields null and the
									// file is skipped.
									var foundName = IsolatedExecution.Execute<string, AssemblyName>(asmFile, assemblyFile =>
									{
										try
										{
											return new AssemblyName(Assembly.ReflectionOnlyLoad(System.IO.File.ReadAllBytes(assemblyFile)).FullName);
										}
										catch { }
										return null;
									}, false);
									if (foundName != null ) 
									{
										if(foundName.FullName == assemblyName.FullName)
										{
											return load(asmFile);
										}
										else if(foundName.Name == assemblyName.Name && GetPublicKeyTokenFromAssembly(foundName) == GetPublicKeyTokenFromAssembly(assemblyName))
										{
											// A file with the same simple name and public key
											// token but a different version is kept as a fallback
											// candidate.
											Log.Write($"Event AssemblyResolve Added '{foundName.FullName}' in location '{asmFile}' to consider list.");
											if (!candidates.ContainsKey(asmFile))
											{
												candidates.Add(asmFile, foundName);
											}
										}
									}
								}
								catch { }
								searched.Add(asmFile);
							}
						}
					}
					if(candidates.Count > 0)
					{
						var sameVersionMajor = candidates.Where(w => w.Value.Version.Major == assemblyName.Version.Major);
						if (sameVersionMajor.Any())
						{
							var file = sameVersionMajor.Aggregate((l, r) => l.Value.Version > r.Value.Version ? l : r).Key;
							return load(file);
						}
						var biggerOrSameVersion = candidates.Where(w => w.Value.Version >= assemblyName.Version);
						if (biggerOrSameVersion.Any())
						{
							var file = biggerOrSameVersion.Aggregate((l, r) => l.Value.Version > r.Value.Version ? l : r).Key;
							return load(file);
						}
					}
				}
				catch {}
				Log.Write($"Event AssemblyResolve unable to located assembly for '{args.Name}'.");
				return null;
			}

			/// <summary>
			/// Formats the token as lowercase two-digit hex per byte; a missing token gives an
			/// empty string, so two unsigned names compare equal.
			/// </summary>
			private static string GetPublicKeyTokenFromAssembly(AssemblyName assembly)
			{
				var buffer = assembly.GetPublicKeyToken();
				// ReSharper disable once ConditionIsAlwaysTrueOrFalse
				if (buffer == null || buffer.Length == 0)
					return string.Empty;
				var sb = string.Empty;
				for (var i = 0; i < buffer.GetLength(0); i++)
				{
					sb += $"{buffer[i]:x2}";
				}
				return sb;
			}

			/// <summary>
			/// Lists the folder of this assembly, preceded by its existing RelativeSearchPath
			/// subfolders, then the same for the domain base directory unless it is that folder,
			/// compared ignoring case.
			/// </summary>
			private static IEnumerable<string> GetAssemblyResolveSearchPaths()
			{
				Func<string, IEnumerable<string>> allPaths = path =>
				{
					var paths = new List<string>();
					if (!string.IsNullOrWhiteSpace(AppDomain.CurrentDomain.RelativeSearchPath))
					{
						foreach (var relativePath in AppDomain.CurrentDomain.RelativeSearchPath.Split(';'))
						{
							var assemblySearchPath = System.IO.Path.Combine(path, relativePath);
							if (System.IO.Directory.Exists(assemblySearchPath))
								paths.Add(assemblySearchPath);
						}
					}
					paths.Add(path);
					return paths;
				};
				var installFolder = System.IO.Path.GetDirectoryName(typeof(AppDomainDelegate).Assembly.Location);
				var result = new List<string>();
				result.AddRange(allPaths(installFolder));
				if (!string.Equals(installFolder, AppDomain.CurrentDomain.BaseDirectory, StringComparison.OrdinalIgnoreCase))
					result.AddRange(allPaths(AppDomain.CurrentDomain.BaseDirectory));
				return result;
			}

			/// <summary>
			/// Runs inside the domain that owns this object, so the delegate executes there.
			/// </summary>
			public TResult Execute<T, TResult>(T parameter, Func<T, TResult> func)
			{
				return func(parameter);
			}
		}
	}

}
