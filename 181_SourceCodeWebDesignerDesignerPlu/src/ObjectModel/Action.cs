/*
 * Holds one action's settings as plain get/set properties with no checks or logic, so every value
 * is whatever the caller last assigned.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.ObjectModel
{
	public class Action
	{
		public string Id
		{
			get;
			set;
		}
		public int Index
		{
			get;
			set;
		}
		public string HandlerId
		{
			get;
			set;
		}
		public bool IsNavigate
		{
			get;
			set;
		}
		public bool Enabled
		{
			get;
			set;
		}
		public string ActionType
		{
			get;
			set;
		}
		public string Method
		{
			get;
			set;
		}
		public string ViewSource
		{
			get;
			set;
		}
	}
}
