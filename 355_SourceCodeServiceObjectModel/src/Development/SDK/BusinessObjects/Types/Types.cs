/*
 * Declares the structures and typed collections that the remote calls exchange. Each structure
 * derives from ServiceObjectModelStructure and carries a remote name on its class attribute. Its
 * string properties pass straight through to private backing fields, each tagged with a remote
 * field name of kind Flat. Each collection derives from ServiceObjectModelCollection, adds an
 * indexer that casts InnerList items to its element type, and reports that type through
 * GetElementType.
 */
using System;
using System.Xml.Serialization;

using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types
{
	#region Node
	/// <summary>
	/// The remote name ROOT matches the Out parameter of getRootBusinessObject. Its seven fields
	/// are the same as those of Children, but the two classes are separate types and cannot be cast
	/// to one another.
	/// </summary>
	[ServiceObjectModelObject("ROOT")]
	public  class Node : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure
	{
		public Node()
		{
		}


 		private System.String _objectType;
        /// <summary>
        /// The remote field name comes from the attribute, not from the C# property name; here
        /// OBJTYPE maps to objectType, and every property below follows the same pattern.
        /// </summary>
        [ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
        public System.String objectType
        {
            get{ return this._objectType; }
			set{ this._objectType = value; }
        }

         private System.String _objectKey;
        [ServiceObjectModelProperty("OBJKEY", ServiceObjectModelTypes.Flat)]
        public System.String objectKey
        {
            get{ return this._objectKey; }
			set{ this._objectKey = value; }
        }

         private System.String _objectTypeID;
        /// <summary>
        /// The remote name is OBJTYPEID with no underscore, while ObjectTypeIDSet maps the same C#
        /// property name to OBJTYPE_ID.
        /// </summary>
        [ServiceObjectModelProperty("OBJTYPEID", ServiceObjectModelTypes.Flat)]
        public System.String objectTypeID
        {
            get{ return this._objectTypeID; }
			set{ this._objectTypeID = value; }
        }

         private System.String _objectName;
        [ServiceObjectModelProperty("OBJNAME", ServiceObjectModelTypes.Flat)]
        public System.String objectName
        {
            get{ return this._objectName; }
			set{ this._objectName = value; }
        }

         private System.String _description;
        [ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
        public System.String description
        {
            get{ return this._description; }
			set{ this._description = value; }
        }

         private System.String _isFolder;
        /// <summary>
        /// isFolder and isBusinessObject hold text rather than booleans, so callers work with the
        /// string values as received.
        /// </summary>
        [ServiceObjectModelProperty("ISFOLDER", ServiceObjectModelTypes.Flat)]
        public System.String isFolder
        {
            get{ return this._isFolder; }
			set{ this._isFolder = value; }
        }

         private System.String _isBusinessObject;
        [ServiceObjectModelProperty("IS_BUSOBJ", ServiceObjectModelTypes.Flat)]
        public System.String isBusinessObject
        {
            get{ return this._isBusinessObject; }
			set{ this._isBusinessObject = value; }
        }
	}
	#endregion

	#region Children
	/// <summary>
	/// Same field mapping as Node, under the remote name CHILDREN, which is the name of the table
	/// that getChildrenBusinessObjects returns as one collectionChildren.
	/// </summary>
	[ServiceObjectModelObject("CHILDREN")]
	public  class Children : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure
	{
		public Children()
		{
		}

 		private System.String _objectType;
        [ServiceObjectModelProperty("OBJTYPE", ServiceObjectModelTypes.Flat)]
        public System.String objectType
        {
            get{ return this._objectType; }
			set{ this._objectType = value; }
        }

         private System.String _objectKey;
        [ServiceObjectModelProperty("OBJKEY", ServiceObjectModelTypes.Flat)]
        public System.String objectKey
        {
            get{ return this._objectKey; }
			set{ this._objectKey = value; }
        }

         private System.String _objectTypeID;
        [ServiceObjectModelProperty("OBJTYPEID", ServiceObjectModelTypes.Flat)]
        public System.String objectTypeID
        {
            get{ return this._objectTypeID; }
			set{ this._objectTypeID = value; }
        }

         private System.String _objectName;
        [ServiceObjectModelProperty("OBJNAME", ServiceObjectModelTypes.Flat)]
        public System.String objectName
        {
            get{ return this._objectName; }
			set{ this._objectName = value; }
        }

         private System.String _description;
        [ServiceObjectModelProperty("SHORTTEXT", ServiceObjectModelTypes.Flat)]
        public System.String description
        {
            get{ return this._description; }
			set{ this._description = value; }
        }

         private System.String _isFolder;
        [ServiceObjectModelProperty("ISFOLDER", ServiceObjectModelTypes.Flat)]
        public System.String isFolder
        {
            get{ return this._isFolder; }
			set{ this._isFolder = value; }
        }

         private System.String _isBusinessObject;
        [ServiceObjectModelProperty("IS_BUSOBJ", ServiceObjectModelTypes.Flat)]
        public System.String isBusinessObject
        {
            get{ return this._isBusinessObject; }
			set{ this._isBusinessObject = value; }
        }
	}
	#endregion

	#region collectionNode
	/// <summary>
	/// A typed view over Node items; the base collection keeps them untyped in InnerList.
	/// </summary>
	public class collectionNode : ServiceObjectModelCollection
	{
		/// <summary>
		/// The getter casts on every read, so an item of another type placed into InnerList by
		/// other means throws InvalidCastException here. The setter's Node type blocks such items
		/// through this indexer.
		/// </summary>
		public Node this[int index]
		{
			get { return (Node)this.InnerList[index]; }
			set { this.InnerList[index] = value;	  }
		}

		/// <summary>
		/// Reports Node as the element type through the base's overridable hook, in step with the
		/// indexer's cast.
		/// </summary>
		public override Type GetElementType()
		{ 
			return typeof(Node);
		}
	}
	#endregion

	#region collectionChildren
	/// <summary>
	/// A typed view over Children rows, the type of the CHILDREN table returned by
	/// getChildrenBusinessObjects.
	/// </summary>
	public class collectionChildren : ServiceObjectModelCollection
	{
		/// <summary>
		/// The getter throws InvalidCastException if InnerList holds a non-Children item at that
		/// index.
		/// </summary>
		public Children this[int index]
		{
			get { return (Children)this.InnerList[index]; }
			set { this.InnerList[index] = value;	  }
		}

		public override Type GetElementType()
		{ 
			return typeof(Children);
		}
	}
	#endregion
	
		#region ObjectTypeIDSet
	/// <summary>
	/// A single-field structure under the remote name OBJECT_TYPE_ID_SET.
	/// </summary>
	[ServiceObjectModelObject("OBJECT_TYPE_ID_SET")]
	public  class ObjectTypeIDSet : SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure
	{
		public ObjectTypeIDSet()
		{
		}

 		private System.String _objectTypeID;
        [ServiceObjectModelProperty("OBJTYPE_ID", ServiceObjectModelTypes.Flat)]
        public System.String objectTypeID
        {
            get{ return this._objectTypeID; }
			set{ this._objectTypeID = value; }
        }
	}
	#endregion

	#region collectionObjectTypeIDSet
	/// <summary>
	/// A typed view over ObjectTypeIDSet items, built the same way as the other collections in this
	/// namespace.
	/// </summary>
	public class collectionObjectTypeIDSet : ServiceObjectModelCollection
	{
		public ObjectTypeIDSet this[int index]
		{
			get { return (ObjectTypeIDSet)this.InnerList[index]; }
			set { this.InnerList[index] = value;	  }
		}

		public override Type GetElementType()
		{ 
			return typeof(ObjectTypeIDSet);
		}
	}
	#endregion
}
