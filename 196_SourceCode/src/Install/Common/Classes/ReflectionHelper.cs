/*
 * Loads an assembly, either from a file path or by a name built from its name, culture, version
 * and public key token, and keeps it for reflection calls. InstantiateClass creates an object of a
 * named type in that assembly, and ExecuteMethod calls a public method on an object. The method is
 * chosen by matching the runtime types of the arguments. Failures come back as plain Exceptions
 * whose messages name the type or method involved.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace SourceCode.Install.Common.Classes
{
	public class ReflectionHelper
	{
		private Assembly _assembly;
		public Assembly Assembly
		{
			get
			{
				return _assembly;
			}
		}
		/// <summary>
		/// The file must exist before Assembly.LoadFrom is tried. A missing path gives a generic
		/// Exception instead of the loader's own file error.
		/// </summary>
		public ReflectionHelper(string assemblyPath)
		{
			if(System.IO.File.Exists(assemblyPath))
			{
				_assembly = Assembly.LoadFrom(assemblyPath);
				return;
			}
			throw new Exception("Assembly does not exist: " + assemblyPath);
		}
		public ReflectionHelper(string assembly, string culture, string version, string publickey)
		{
			try
			{
				_assembly = Assembly.Load(assembly + ", Culture=" + culture + ", Version=" + version + ", PublicKeyToken=" + publickey);
			}
			catch
			{
				throw new Exception("Unable to load assembly: " + assembly + "," + version + "," + publickey);
			}

		}

		/// <summary>
		/// Returns a new instance of the named type from the loaded assembly.
		/// Activator.CreateInstance picks the constructor that matches args, and when none matches,
		/// its own exception reaches the caller unchanged.
		/// </summary>
		public object InstantiateClass(string type, object[] args)
		{
			Type classType = _assembly.GetType(type);
			object classInstance;
			if((classType) != null)
			{
				classInstance = Activator.CreateInstance(classType, args);
			}
			else
			{
				throw new Exception("Could not find type " + type + ". Ensure that the type exists in " + _assembly.FullName);
			}

			if(classInstance != null)
			{
				return classInstance;
			}
			else
			{
				try
				{
					string sArgs = string.Empty;
					foreach(object arg in args)
					{
						sArgs += arg.GetType().Name + ",";
					}
					sArgs.Remove(sArgs.LastIndexOf(","));
					throw new Exception("Could not instantiate type " + type + ". Ensure that the arguments supplied match a valid constructor for this type. Arguments: " + sArgs);
				}
				catch
				{
					throw new Exception("Could not instantiate type " + type + ". Ensure that the arguments supplied match a valid constructor for this type.");
				}
			}
		}
		/// <summary>
		/// The parameter types come from each argument's runtime type, so a null element in args
		/// throws before any lookup. GetMethod then needs an exact signature match. Invoke returns
		/// the method's result, or null for a void method.
		/// </summary>
		public object ExecuteMethod(string method, object instance, object[] args)
		{
			Type[] types = new Type[args.Length];
			for(int i = 0; i < args.Length; i++)
				types[i] = args[i].GetType();
			MethodInfo methodInfo = instance.GetType().GetMethod(method, types);

			if(methodInfo != null)
			{
				return methodInfo.Invoke(instance, args);
			}
			else
			{
				if(types.Length != 0)
				{
					try
					{
						string sArgs = string.Empty;
						foreach(Type type in types)
						{
							sArgs += type.Name + ",";
						}
						sArgs.Remove(sArgs.LastIndexOf(","));
						throw new Exception("Could not find method " + method + "in type " + instance.GetType().Name + " with arguments " + sArgs);
					}
					catch
					{
						throw new Exception("Could not find method " + method + " in type " + instance.GetType().Name);
					}
				}
				else
				{
					throw new Exception("Could not find method " + method + "without arguments in type " + instance.GetType().Name);
				}
			}
		}
	}
}
