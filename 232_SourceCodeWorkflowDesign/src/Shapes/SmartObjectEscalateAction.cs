/*
 * Holds the settings of an escalation action that calls a SmartObject method. There are eight
 * field settings plus Inputs and Returns dictionaries keyed by name. Each getter stores and
 * returns a new field when its backing value is null, and ReturnType defaults to the FirstItem
 * return type. OnSave and OnLoad persist each setting under its own name, and Clone deep-copies
 * the fields and both dictionaries. PrepareConfigurationForBuild copies everything into the
 * extender configuration, giving each dictionary entry its own prefixed key.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
	/// <summary>
	/// Escalation action configuration for SmartObject methods
	/// </summary>
	public class SmartObjectEscalateAction : EscalationAction
	{
		#region Fields
		/// <summary>
		/// Created in the constructor; their keys become the suffixes of Input_ and Return_
		/// configuration keys at build.
		/// </summary>
		public PersistableObjectDictionary<K2Field> Inputs;
		public PersistableObjectDictionary<K2Field> Returns;

		private K2Field _server;

		private K2Field _smartObjectName;

		private K2Field _methodName;

		private K2Field _identifier;

		private K2Field _returnType;

		private K2Field _referenceName;

		private K2Field _filter;

		private K2Field _listOptions;
		#endregion
		#region Properties
		public K2Field Server
		{
			// The getter assigns as well as returns, so the first read stores the new empty field,
			// and later reads, including in Clone, see it.
			get { return _server = _server == null ? new K2Field() : _server; }
			set { _server = value; }
		}

		public K2Field SmartObjectName
		{
			get { return _smartObjectName = _smartObjectName == null ? new K2Field() : _smartObjectName; }
			set { _smartObjectName = value; }
		}
		public K2Field MethodName
		{
			get { return _methodName = _methodName == null ? new K2Field() : _methodName; }
			set { _methodName = value; }
		}
		public K2Field Identifier
		{
			get { return _identifier = _identifier == null ? new K2Field() : _identifier; }
			set { _identifier = value; }
		}
		public K2Field ReturnType
		{
			get
			{
				// The default is a field whose text is the name of the FirstItem return-type
				// member.
				return _returnType = _returnType == null ? new K2Field(
					new ValueTypePart(
						SourceCode.Workflow.Shapes.Execution.Data.SmartObjectEscalationActionReturnTypes.FirstItem.ToString())) : _returnType;
			}
			set { _returnType = value; }
		}
		public K2Field ReferenceName
		{
			get { return _referenceName = _referenceName == null ? new K2Field() : _referenceName; }
			set { _referenceName = value; }
		}
		public K2Field Filter
		{
			get { return _filter = _filter == null ? new K2Field() : _filter; }
			set { _filter = value; }
		}
		public K2Field ListOptions
		{
			get { return _listOptions = _listOptions == null ? new K2Field() : _listOptions; }
			set { _listOptions = value; }
		}
		#endregion
		#region Methods

		public SmartObjectEscalateAction()
		{
			// Points the extender at EventSmartObjectEscalationAction for execution.
			Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Data.EventSmartObjectEscalationAction));
			Inputs = new PersistableObjectDictionary<K2Field>();
			Returns = new PersistableObjectDictionary<K2Field>();
		}
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// The getters never return null, so each setting is written; an unset one is written
			// as a newly created empty field, and ReturnType as FirstItem.
			if (Server != null)
				content.SetProperty("Server", Server);
			if (SmartObjectName != null)
				content.SetProperty("SmartObjectName", SmartObjectName);
			if (MethodName != null)
				content.SetProperty("MethodName", MethodName);
			if (Identifier != null)
				content.SetProperty("Identifier", Identifier);
			if (ReturnType != null)
				content.SetProperty("ReturnType", ReturnType);
			if (ReferenceName != null)
				content.SetProperty("ReferenceName", ReferenceName);
			if (Filter != null)
				content.SetProperty("Filter", Filter);
			if (ListOptions != null)
				content.SetProperty("ListOptions", ListOptions);

			// Saved as lists so each named entry goes back into the matching dictionary on load.
			if (Inputs != null)
				content.SetListProperty("Inputs", Inputs);
			if (Returns != null)
				content.SetListProperty("Returns", Returns);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// A missing key leaves the backing field null until a getter next creates an empty
			// one.
			if (content.HasProperty("Server"))
				Server = content.GetPropertyAsPersistableObject("Server") as K2Field;
			if (content.HasProperty("SmartObjectName"))
				SmartObjectName = content.GetPropertyAsPersistableObject("SmartObjectName") as K2Field;
			if (content.HasProperty("MethodName"))
				MethodName = content.GetPropertyAsPersistableObject("MethodName") as K2Field;
			if (content.HasProperty("Identifier"))
				Identifier = content.GetPropertyAsPersistableObject("Identifier") as K2Field;
			if (content.HasProperty("ReturnType"))
				ReturnType = content.GetPropertyAsPersistableObject("ReturnType") as K2Field;
			if (content.HasProperty("ReferenceName"))
				ReferenceName = content.GetPropertyAsPersistableObject("ReferenceName") as K2Field;
			if (content.HasProperty("Filter"))
				Filter = content.GetPropertyAsPersistableObject("Filter") as K2Field;
			if (content.HasProperty("ListOptions"))
				ListOptions = content.GetPropertyAsPersistableObject("ListOptions") as K2Field;

			// Loaded into the existing dictionaries created by the constructor.
			if (content.HasProperty("Inputs"))
				content.GetListProperty("Inputs", Inputs);
			if (content.HasProperty("Returns"))
				content.GetListProperty("Returns", Returns);
		}

		public override T Clone<T>()
		{
			// The backing fields are tested rather than the getters, so settings never read or set
			// are not created just to be copied.
			var instance = base.Clone<SmartObjectEscalateAction>();

			if (_server != null)
				instance.Server = _server.Clone<K2Field>();
			if (_smartObjectName != null)
				instance.SmartObjectName = _smartObjectName.Clone<K2Field>();
			if (_methodName != null)
				instance.MethodName = _methodName.Clone<K2Field>();
			if (_identifier != null)
				instance.Identifier = _identifier.Clone<K2Field>();
			if (_returnType != null)
				instance.ReturnType = _returnType.Clone<K2Field>();
			if (_referenceName != null)
				instance.ReferenceName = _referenceName.Clone<K2Field>();
			if (_filter != null)
				instance.Filter = _filter.Clone<K2Field>();
			if (_listOptions != null)
				instance.ListOptions = _listOptions.Clone<K2Field>();

			// Inputs and Returns are copied into new dictionaries with cloned fields, so the clone
			// and the source can be edited independently.
			if (Inputs != null)
			{
				instance.Inputs = new PersistableObjectDictionary<K2Field>();
				foreach (string key in Inputs.Keys)
					instance.Inputs[key] = Inputs[key].Clone<K2Field>();
			}
			if (Returns != null)
			{
				instance.Returns = new PersistableObjectDictionary<K2Field>();
				foreach (string key in Returns.Keys)
					instance.Returns[key] = Returns[key].Clone<K2Field>();
			}

			return instance as T;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Going through the getters means an unset setting is created here and then
				// disposed.
				Server.Dispose();
				SmartObjectName.Dispose();
				MethodName.Dispose();
				Identifier.Dispose();
				ReturnType.Dispose();
				ReferenceName.Dispose();
				Filter.Dispose();
				ListOptions.Dispose();

				Inputs.Dispose();
				Returns.Dispose();
			}
			base.Dispose(disposing);
		}
		protected override void PrepareConfigurationForBuild()
		{
			// The designer's field objects are stored as they are, without cloning.
			Extender.Configuration["Server"] = Server;
			Extender.Configuration["SmartObjectName"] = SmartObjectName;
			Extender.Configuration["MethodName"] = MethodName;
			Extender.Configuration["Identifier"] = Identifier;
			Extender.Configuration["ReturnType"] = ReturnType;
			Extender.Configuration["ReferenceName"] = ReferenceName;
			Extender.Configuration["Filter"] = Filter;
			Extender.Configuration["ListOptions"] = ListOptions;

			// Example: an input named Id becomes the key "Input_Id", and a return named Name
			// becomes "Return_Name".
			foreach (string key in Inputs.Keys)
				Extender.Configuration["Input_" + key] = Inputs[key];

			foreach (string key in Returns.Keys)
				Extender.Configuration["Return_" + key] = Returns[key];

		}
		#endregion
	}
}
