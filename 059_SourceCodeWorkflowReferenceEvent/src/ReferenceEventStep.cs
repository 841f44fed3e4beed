using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SourceCode.Workflow.ReferenceEvent
{
    /// <summary>
    /// One step of a reference event: a call into a referenced assembly. Its values come from fields
    /// or from instances that earlier steps stored, and it may store values for later steps.
    /// </summary>
    [Serializable]
    public class ReferenceEventStep : IDisposable
    {
        private readonly RuntimeMethodInformation _method;
        private readonly RuntimeTypeInformation _instanceType;
        private List<ReferenceEventParameter> _parameters = new List<ReferenceEventParameter>();
        private ReferenceEventPropertyCollection _beforeProperties = new ReferenceEventPropertyCollection();
        private ReferenceEventPropertyCollection _afterProperties = new ReferenceEventPropertyCollection();
        private List<KeyValuePair<string, string>> _renamedOutputParameters = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Reads the parameters of the method, with its return value (or the object a constructor makes)
        /// last, and the public members of its type: those of the object for a constructor or an instance
        /// call, the static ones for a static call. Writable members can be set before the call, readable
        /// ones read after it.
        /// </summary>
        public ReferenceEventStep(RuntimeMethodInformation method, RuntimeTypeInformation instanceType)
        {
            _method = method;
            _instanceType = instanceType;

            MethodBase info = method.Method;
            foreach (ParameterInfo parameter in info.GetParameters())
                _parameters.Add(new ReferenceEventParameter(parameter));
            if (info is ConstructorInfo)
                _parameters.Add(new ReferenceEventReturnParameter((ConstructorInfo)info));
            else if (((MethodInfo)info).ReturnType != typeof(void))
                _parameters.Add(new ReferenceEventReturnParameter((MethodInfo)info));

            Type type = (instanceType == null ? null : instanceType.CreateType()) ?? info.DeclaringType;
            BindingFlags flags = BindingFlags.Public | (info.IsStatic ? BindingFlags.Static : BindingFlags.Instance);
            foreach (FieldInfo field in type.GetFields(flags))
            {
                if (!field.IsInitOnly && !field.IsLiteral) _beforeProperties.Add(new ReferenceEventProperty(field, true));
                _afterProperties.Add(new ReferenceEventProperty(field, false));
            }
            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                if (property.GetIndexParameters().Length > 0) continue;
                if (property.GetSetMethod() != null) _beforeProperties.Add(new ReferenceEventProperty(property, true));
                if (property.GetGetMethod() != null) _afterProperties.Add(new ReferenceEventProperty(property, false));
            }
        }

        /// <summary>
        /// The item whose steps hold this step; set when the step is put in them.
        /// </summary>
        public ReferenceEventItem Parent { get; internal set; }

        public RuntimeMethodInformation Method
        {
            get { return _method; }
        }

        public RuntimeTypeInformation InstanceType
        {
            get { return _instanceType; }
        }

        public List<ReferenceEventParameter> Parameters
        {
            get { return _parameters; }
        }

        public ReferenceEventPropertyCollection BeforeProperties
        {
            get { return _beforeProperties; }
        }

        public ReferenceEventPropertyCollection AfterProperties
        {
            get { return _afterProperties; }
        }

        /// <summary>
        /// The stored instance an instance call runs on.
        /// </summary>
        public string InstanceCall { get; set; }

        public string CustomDescription { get; set; }

        /// <summary>
        /// The custom description, or else the call with its parameters, e.g. "Math.Max(val1, val2)".
        /// </summary>
        public string Description
        {
            get
            {
                if (CustomDescription != null) return CustomDescription;
                return CreateMethodName() + "(" + String.Join(", ", _method.Method.GetParameters().Select(x => x.Name).ToArray()) + ")";
            }
        }

        /// <summary>
        /// Old and new names of the instances this step stores that were renamed while it was edited;
        /// ApplyRenames passes them on to the later steps.
        /// </summary>
        public List<KeyValuePair<string, string>> RenamedOutputParameters
        {
            get { return _renamedOutputParameters; }
        }

        /// <summary>
        /// "new Type" for a constructor, "Type.Method" for a static method and "instance.Method" for an
        /// instance call.
        /// </summary>
        public string CreateMethodName()
        {
            MethodBase method = _method.Method;
            if (method is ConstructorInfo) return "new " + method.DeclaringType.Name;
            if (method.IsStatic) return method.DeclaringType.Name + "." + method.Name;
            return (InstanceCall ?? method.DeclaringType.Name) + "." + method.Name;
        }

        /// <summary>
        /// The instances this step stores.
        /// </summary>
        public IEnumerable<InstanceStorageInfo> GetOutputs()
        {
            foreach (IInstanceFieldStorage storage in _beforeProperties.Cast<IInstanceFieldStorage>().Concat(_parameters.Cast<IInstanceFieldStorage>()).Concat(_afterProperties.Cast<IInstanceFieldStorage>()))
            {
                if (storage.AllowStore && !String.IsNullOrEmpty(storage.StoreInstance))
                    yield return new InstanceStorageInfo(storage.StoreInstance, new RuntimeTypeInformation(storage.DeclarationType));
            }
        }

        /// <summary>
        /// The names of the instances this step reads: the one it is called on and those its values are
        /// taken from.
        /// </summary>
        private IEnumerable<string> GetInputs()
        {
            if (!String.IsNullOrEmpty(InstanceCall)) yield return InstanceCall;
            foreach (IInstanceFieldStorage storage in _beforeProperties.Cast<IInstanceFieldStorage>().Concat(_parameters.Cast<IInstanceFieldStorage>()))
            {
                if (storage.AllowRetrieve && !String.IsNullOrEmpty(storage.RetrieveInstance))
                    yield return storage.RetrieveInstance;
            }
        }

        /// <summary>
        /// The later steps that read an instance this step stores, and the steps that depend on those in
        /// turn, by their index in the event.
        /// </summary>
        public Dictionary<int, ReferenceEventStep> GatherDependants()
        {
            Dictionary<int, ReferenceEventStep> dependants = new Dictionary<int, ReferenceEventStep>();
            int index = Parent == null ? -1 : Parent.Steps.IndexOf(this);
            if (index == -1) return dependants;

            HashSet<string> names = new HashSet<string>(GetOutputs().Select(x => x.StoreName));
            for (int i = index + 1; i < Parent.Steps.Count; i++)
            {
                ReferenceEventStep step = Parent.Steps[i];
                if (!step.GetInputs().Any(names.Contains)) continue;
                dependants.Add(i, step);
                names.UnionWith(step.GetOutputs().Select(x => x.StoreName));
            }
            return dependants;
        }

        /// <summary>
        /// The earlier steps that store an instance this step reads, by their index in the event.
        /// </summary>
        public Dictionary<int, ReferenceEventStep> GatherDependancies()
        {
            Dictionary<int, ReferenceEventStep> dependancies = new Dictionary<int, ReferenceEventStep>();
            int index = Parent == null ? -1 : Parent.Steps.IndexOf(this);
            HashSet<string> names = new HashSet<string>(GetInputs());
            for (int i = 0; i < index; i++)
            {
                ReferenceEventStep step = Parent.Steps[i];
                if (step.GetOutputs().Any(x => names.Contains(x.StoreName))) dependancies.Add(i, step);
            }
            return dependancies;
        }

        /// <summary>
        /// Makes the later steps read each renamed instance under its new name.
        /// </summary>
        public void ApplyRenames()
        {
            int index = Parent == null ? -1 : Parent.Steps.IndexOf(this);
            if (index != -1)
            {
                foreach (KeyValuePair<string, string> rename in _renamedOutputParameters)
                {
                    for (int i = index + 1; i < Parent.Steps.Count; i++)
                        Parent.Steps[i].RenameInput(rename.Key, rename.Value);
                }
            }
            _renamedOutputParameters.Clear();
        }

        private void RenameInput(string oldName, string newName)
        {
            if (InstanceCall == oldName) InstanceCall = newName;
            foreach (IInstanceFieldStorage storage in _beforeProperties.Cast<IInstanceFieldStorage>().Concat(_parameters.Cast<IInstanceFieldStorage>()))
            {
                if (storage.RetrieveInstance == oldName) storage.RetrieveInstance = newName;
            }
        }

        /// <summary>
        /// A copy with copies of its parameters and properties, in no event, so that editing it leaves
        /// this step as it was.
        /// </summary>
        public T Clone<T>() where T : ReferenceEventStep
        {
            T clone = (T)MemberwiseClone();
            clone.Parent = null;
            clone._parameters = _parameters.Select(x => x.Clone<ReferenceEventParameter>()).ToList();
            clone._beforeProperties = CloneProperties(_beforeProperties);
            clone._afterProperties = CloneProperties(_afterProperties);
            clone._renamedOutputParameters = new List<KeyValuePair<string, string>>();
            return clone;
        }

        private static ReferenceEventPropertyCollection CloneProperties(ReferenceEventPropertyCollection properties)
        {
            ReferenceEventPropertyCollection clone = new ReferenceEventPropertyCollection();
            foreach (ReferenceEventProperty property in properties)
                clone.Add(property.Clone<ReferenceEventProperty>());
            return clone;
        }

        /// <summary>
        /// Lets go of the event and of the pending renames; a step is disposed once it is replaced or
        /// its edit is cancelled.
        /// </summary>
        public void Dispose()
        {
            Parent = null;
            _renamedOutputParameters.Clear();
        }
    }
}
