/*
 * Bundles names, display names and IDs linking an item to a SmartObject, a view and a method, as
 * plain properties without logic.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.ObjectModel
{
	public class SmartObjectItemReference
	{
		public string SmartObjectName
		{
			get;
			set;
		}
		public string SmartObjectDisplayName
		{
			get;
			set;
		}
		public string SmartObjectID
		{
			get;
			set;
		}
		public string SmartObjectSourceID
		{
			get;
			set;
		}
		public string ViewName
		{
			get;
			set;
		}
		public string ViewID
		{
			get;
			set;
		}
		public string InstanceID
		{
			get;
			set;
		}
		public string MethodName
		{
			get;
			set;
		}
		public string MethodDisplayName
		{
			get;
			set;
		}
		public string MethodType
		{
			get;
			set;
		}
		public string ViewDisplayName
		{
			get;
			set;
		}
		public string ViewType
		{
			get;
			set;
		}
		/// <summary>
		/// Reads 0 until a caller sets it.
		/// </summary>
		public int ViewCount
		{
			get;
			set;
		}
		/// <summary>
		/// Nothing here computes this flag; it stays false until assigned.
		/// </summary>
		public bool Valid
		{
			get;
			set;
		}
	}
}
