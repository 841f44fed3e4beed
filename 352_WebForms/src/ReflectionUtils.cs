/*
 * Loads assemblies and creates types from them by name, for callers that choose the implementation
 * through configuration. Each loader treats a rooted path as a file to load with LoadFrom, and
 * anything else as an assembly name for Load. Any failure, including a type that cannot be found,
 * is rethrown as a plain Exception carrying the inner message when there is one, or its own
 * message otherwise.
 */
using System;
using System.Reflection;
using System.IO;

public class ReflectionUtils
{
public static object GetAssemblyTypeInstance(string assemblyFullName,string assemblyType)
{
	Assembly assembly=null;
	object objInstance=null;
	try
	{
    if (Path.IsPathRooted(assemblyFullName))
	{
		assembly= System.Reflection.Assembly.LoadFrom(assemblyFullName);
	}
	else
	{
		assembly=System.Reflection.Assembly.Load(assemblyFullName);
	}
    // Assembly.CreateInstance returns null rather than throwing when the type name is not found,
    // hence the explicit check; the parameterless constructor is used.
    objInstance=assembly.CreateInstance(assemblyType);
	if (objInstance!=null)
	{
		return objInstance;
	}
	else
	{
		throw(new Exception("Unable to load type : '" + assemblyFullName + "," + assemblyType + "'"));						   
	}
	}
	catch(Exception ex)
	{
		throw(new Exception(ex.InnerException != null ? ex.InnerException.Message : ex.Message));
	}
	finally
	{
        assembly=null;  
    	objInstance=null; 
	}	
}	

public static object GetAssemblyTypeInstance(string assemblyFullName,string assemblyType,object[] constructor)
{
	Assembly assembly=null;
	object objInstance=null;
	try
	{
    if (Path.IsPathRooted(assemblyFullName))
	{
		assembly= System.Reflection.Assembly.LoadFrom(assemblyFullName);	
	}
	else
	{
		assembly= System.Reflection.Assembly.Load(assemblyFullName);	
	}
	// Activator picks the constructor whose parameters match the supplied argument array.
	objInstance=System.Activator.CreateInstance(assembly.GetType(assemblyType),constructor);												
	if (objInstance!=null)
	{
		return objInstance;
	}
	else
	{
		throw(new Exception("Unable to load type : '" + assemblyFullName + "," + assemblyType + "'"));	
	}						 
	}
	catch(Exception ex)
	{
	throw(new Exception(ex.InnerException != null ? ex.InnerException.Message : ex.Message));		
	}
	finally
	{
			assembly=null;  
    		 objInstance=null; 
	}	
}
/// <summary>
/// assemblyType appears only in the error text; the loaded assembly itself is returned.
/// </summary>
public static Assembly GetAssemblyType(string assemblyFullName,string assemblyType)
{
	Assembly assembly=null;
		   try
	{
	    if (Path.IsPathRooted(assemblyFullName))
		{
			assembly= System.Reflection.Assembly.LoadFrom(assemblyFullName);
		}
		else
		{
			assembly=System.Reflection.Assembly.Load(assemblyFullName);
		}
		if (assembly!=null)
		{
			return assembly;
		}
		else
		{
			throw(new Exception("Unable to load type : '" + assemblyFullName + "," + assemblyType + "'"));						   
		}
	}
	catch(Exception ex)
	{
		throw(new Exception(ex.InnerException != null ? ex.InnerException.Message : ex.Message));
	}
	finally
	{
        assembly=null;  
	}	
}
	
public static Assembly GetAssembly(string assemblyFullName)
{
	Assembly assembly=null;
		   try
	{
	    if (Path.IsPathRooted(assemblyFullName))
		{
			assembly= System.Reflection.Assembly.LoadFrom(assemblyFullName);
		}
		else
		{
			assembly=System.Reflection.Assembly.Load(assemblyFullName);
		}
		if (assembly!=null)
		{
			return assembly;
		}
		else
		{
			throw(new Exception("Unable to load assembly : '" + assemblyFullName +  "'"));						   
		}
	}
	catch(Exception ex)
	{
		throw(new Exception(ex.InnerException != null ? ex.InnerException.Message : ex.Message));
	}
	finally
	{
        assembly=null;  
	}	
}
/// <summary>
/// Type.GetMethod by name alone finds only public methods and throws AmbiguousMatchException when
/// the name is overloaded.
/// </summary>
public static MethodInfo GetMethodByType(System.Type assemblyType,string methodName)
{
	return assemblyType.GetMethod(methodName);	
}

public static MethodInfo GetMethodBySignature(string assemblyFullName,string typeFullName,string  methodSignature)
{
	MethodInfo method=null;
			    try
	{
	// Compares against the exact text MethodInfo.ToString produces; when several methods match,
	// the last one wins, and null is returned when none does.
	foreach ( System.Reflection.MethodInfo m 
		in GetAssembly(assemblyFullName).GetType(typeFullName).GetMethods() )
		if( m.ToString()==methodSignature) 
		{
			method=m;
		}
		return method;
	}
	finally
	{
	}
}

  
}
