/*
 * Filters the types a formatter may deserialize against a fixed list of names from
 * TypeListWF.GetTypeStringArray. The static constructor builds, once per process, a set of those
 * names and a set of the types they resolve to, skipping names Type.GetType cannot load.
 * BindToType accepts a type matched in either set and throws SerializationException otherwise.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

internal class CustomTypeBinder : SerializationBinder
{
    private static HashSet<string> allowedTypesString = null;
    private static HashSet<Type> allowedTypes = null;

    static CustomTypeBinder()
    {
        if (allowedTypesString == null || allowedTypes == null)
        {
            string[] typeNames = TypeListWF.GetTypeStringArray();
            allowedTypesString = new HashSet<string>(typeNames);
            allowedTypes = new HashSet<Type>();
            foreach (string typeName in typeNames)
            {
                Type type = Type.GetType(typeName);
                if (type != null)
                {
                    allowedTypes.Add(type);
                }
            }
        }
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        // Joins the two parts as "Name, Assembly", which is the form looked up in the string set.
        string fullName = typeName + ", " + assemblyName;
        Type type = Type.GetType(fullName);
        if (allowedTypes.Contains(type))
        {
            return type;
        }
        if (allowedTypesString.Contains(fullName))
        {
            return type;
        }
        throw new SerializationException("Type: " + typeName + " is not allowed for deserialization.");
    }
}
