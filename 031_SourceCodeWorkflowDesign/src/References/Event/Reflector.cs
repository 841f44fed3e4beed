/*
 * Finds reflection members of a type by metadata token, so stored tokens can be turned back into
 * constructors, methods, properties or parameters. Each lookup scans the public members returned
 * by the parameterless Get call and returns the first match, or null if no member matches.
 */
using System;
using System.Reflection;

namespace SourceCode.Workflow.Design.References.Event
{
    static class Reflector
    {
        public static ConstructorInfo GetConstructor(Type type, Int32 metadataToken)
        {
            foreach (ConstructorInfo ci in type.GetConstructors())
            {
                if (ci.MetadataToken == metadataToken)
                {
                    return ci;
                }
            }
            return null;
        }

        public static MethodInfo GetMethod(Type type, Int32 metadataToken)
        {
            foreach (MethodInfo mi in type.GetMethods())
            {
                if (mi.MetadataToken == metadataToken)
                {
                    return mi;
                }
            }
            return null;
        }

        /// <summary>
        /// All public members are searched, so a matching token that belongs to a field, property
        /// or event still gives null through the as cast.
        /// </summary>
        public static MethodBase GetExecutableMember(Type type, Int32 metadataToken)
        {
            foreach (MemberInfo mi in type.GetMembers())
            {
                if (mi.MetadataToken == metadataToken)
                {
                    return mi as MethodBase;
                }
            }
            return null;
        }

        public static ParameterInfo GetParameter(MethodBase executableMember, Int32 metadataToken)
        {
            try
            {
                // A null member gives null here instead of an exception from GetParameters.
                if (executableMember == null)
                {
                    return null;
                }

                foreach (ParameterInfo pi in executableMember.GetParameters())
                {
                    if (pi.MetadataToken == metadataToken)
                    {
                        return pi;
                    }
                }

                // The return parameter is checked after the ordinary parameters, so a token for a
                // method's ReturnParameter also resolves, while a constructor, which is not a
                // MethodInfo, gives null.
                if (executableMember is MethodInfo && (executableMember as MethodInfo).ReturnParameter.MetadataToken == metadataToken)
                {
                    return (executableMember as MethodInfo).ReturnParameter;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public static PropertyInfo GetProperty(Type type, Int32 metadataToken)
        {
            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (pi.MetadataToken == metadataToken)
                {
                    return pi;
                }
            }
            return null;
        }
    }
}
