/*
 * Represents a named form parameter whose value comes from an optional mapped field, and adds a
 * query-string fragment to a form's runtime data. The Mapping field drives every member: Clone
 * passes it to the copy, OnSave and OnLoad persist it, it chooses the resolver id, and it decides
 * whether any runtime text is produced at all.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Forms.Utilities;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
    /// <summary>
    /// 
    /// </summary>
    public sealed class FormParameterPart : FieldPartBase
    {
        /// <summary>
        /// 
        /// </summary>
        public static string K2FieldResolverGUID = "106C5886-18B1-4c09-BEB3-6F7342669D18";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        public FormParameterPart(string parameterName)
            : base(parameterName, null, Guid.Empty)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public FormParameterPart()
        {
        }

        #region Properties

        K2Field _mapping;

        /// <summary>
        /// 
        /// </summary>
        public K2Field Mapping
        {
            get { return _mapping; }
            set { OnNotifyPropertyChanged("Mapping", ref _mapping, value); }
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            FormParameterPart copy = base.Clone<FormParameterPart>() as FormParameterPart;
            // The clone gets the same Mapping instance, not a copy, so a change made inside that
            // field shows through both parts.
            if (_mapping != null)
                copy.Mapping = _mapping;
            return copy as T;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serializationInfo"></param>
        protected override void OnLoad(Framework.ISerializationInfo serializationInfo)
        {
            base.OnLoad(serializationInfo);
            // A missing Mapping entry leaves the property null, which later makes
            // OnGetGetRuntimeData return an empty string.
            if (serializationInfo.HasProperty("Mapping"))
                Mapping = serializationInfo.GetPropertyAsPersistableObject("Mapping") as K2Field;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serializationInfo"></param>
        protected override void OnSave(Framework.ISerializationInfo serializationInfo)
        {
            base.OnSave(serializationInfo);
            // Mapping is written only when set, so an unmapped parameter saves no Mapping entry
            // and reloads as unmapped.
            if (_mapping != null)
                serializationInfo.SetProperty("Mapping", Mapping);

        }

        /// <summary>
        /// 
        /// </summary>
        public override string OnGetGetRuntimeData()
        {
            K2Field runtimeData = new K2Field();
            // Without a mapping the parameter contributes nothing at all, not even its name.
            if (_mapping == null)
                return String.Empty;

            // The result is the parameter name as a query-string pair followed by the mapped
            // value; for a parameter named id this yields "&id=" and then the mapping's runtime
            // text.
            runtimeData.Parts.Add(new ValueTypePart(String.Format("&{0}=", base.Name)));
            runtimeData.Parts.Add(_mapping);

            return runtimeData.OnGetGetRuntimeData();
        }

        #region FieldPartBase Members

        /// <summary>
        /// 
        /// </summary>
        protected override string ResolverId
        {
            get
            {
                // A mapped parameter uses the fixed resolver id declared above; an unmapped one
                // falls back to the base class's id.
                if (_mapping != null)
                    return K2FieldResolverGUID;
                else
                    return base.ResolverId;
            }
        }

        #endregion
    }

}
