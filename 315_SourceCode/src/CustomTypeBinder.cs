/*
 * Limits the types a deserializer may bind. The static constructor turns the names from TypeList
 * into two sets: one of the strings and one of the Types that resolve. BindToType returns the
 * requested type only when either set holds it; otherwise it throws SerializationException.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

class CustomTypeBinder : SerializationBinder
{

	static HashSet<String> allowedTypesString = null;
	static HashSet<Type> allowedTypes = null;

	static CustomTypeBinder()
	{	
		if ( null == allowedTypesString || null == allowedTypes)
		{
			String[] typeStringArray = TypeList.GetTypeStringArray();

			allowedTypesString = new HashSet<String> (typeStringArray);
			allowedTypes = new HashSet<Type>();
			for( int i = 0 ; typeStringArray.Length > i ; ++i )
			{
				// Names that do not resolve yield null and stay only in the string set.
				Type type = Type.GetType(typeStringArray[i]);
				if (null != type)
				{
					allowedTypes.Add(type);
				}
			}
		}
	}

	public override Type BindToType(String assemblyName, String typeName)
    {
	    // Joins the names as "typeName, assemblyName", the form compared against the string set on
	    // the second check.
	    String assemblyQualifiedName = String.Format("{0}, {1}", typeName, assemblyName);
		Type resultType = Type.GetType(assemblyQualifiedName);
        if (allowedTypes.Contains(resultType)) return  resultType;
		if (allowedTypesString.Contains(assemblyQualifiedName)) return  resultType;

        throw new SerializationException(String.Format("Type: {0} is not allowed for deserialization.", typeName));
    }
}
