/*
 * Declares the attributes that mark runtime classes, methods, parameters and properties with the
 * names and types the server uses. Each can appear at most once per target and only stores its
 * constructor arguments in read-only fields. ServiceObjectModelServer reads the communication mode
 * to choose between RFC, QUERY and REPORT handling. In RFC mode it also reads the method
 * attribute's name as the backend function name.
 */
using System;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Attributes
{
	#region Class Level
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ServiceObjectModelGuid:Attribute{ 
		public readonly string Guid;
		public ServiceObjectModelGuid(string _Guid){
			Guid=_Guid;
		}
	}
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ServiceObjectModelCommunicationMode: Attribute{
		/// <summary>
		/// Compared case-sensitively in ServiceObjectModelInvoke against RFC, QUERY and REPORT; any
		/// other value makes that call return null.
		/// </summary>
		public readonly string Mode;
		public ServiceObjectModelCommunicationMode(string mode){
			Mode=mode;
		}

	}
	#endregion

	#region Attributes of any kind
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ServiceObjectModelObject : Attribute
    {
        public readonly string Name;

        public ServiceObjectModelObject(string name)
        {
            this.Name = name;
        }
    }

    /// <summary>
    /// GetMethodInfo only accepts methods that carry this attribute, so a method without it cannot
    /// be invoked by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ServiceObjectModelMethod : Attribute
    {
        public readonly string Name;
        public ServiceObjectModelMethod(string name)
        {
            this.Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class ServiceObjectModelMethodParameter : Attribute
    {
		public readonly string Name;
		public readonly SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes Type; 
		public readonly SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection Direction; 
		
		public ServiceObjectModelMethodParameter(string name,
												 SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes type,
												 SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection direction){
			this.Name = name;
			this.Type = type;
			this.Direction = direction;
		}
    }

    /// <summary>
    /// Unlike the parameter attribute, this one carries no direction and may sit on a field as well
    /// as a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class ServiceObjectModelProperty : Attribute
    {
		public readonly string Name;
		public readonly SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes Type; 
		public ServiceObjectModelProperty(string name,
										  SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes type){
			this.Name = name;
			this.Type = type;
		}
    }
	#endregion     
}
