/*
 * Describes a field on a specific view instance, holding the view's id, name and instance id
 * beside the field name and id kept by the base part. Its display text pairs the view name with
 * the field name. Clone, OnSave and OnLoad all carry the three view properties, so a copied or
 * reloaded part points at the same view field.
 */
using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
    /// <summary>
    /// 
    /// </summary>
    public sealed class ViewFieldPart : FieldPartBase
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldId"></param>
        /// <param name="viewName"></param>
        /// <param name="viewId"></param>
        /// <param name="instanceId"></param>
        public ViewFieldPart(string fieldName, Guid fieldId, string viewName, Guid viewId, Guid instanceId)
            : base(fieldName, null, fieldId)
        {
            // Fields are assigned directly, bypassing OnNotifyPropertyChanged; the base receives a
            // null display name.
            _viewId = viewId;
            _viewName = viewName;
            _instanceId = instanceId;
        }

        /// <summary>
        /// 
        /// </summary>
        public ViewFieldPart()
        {
        }

        #region Properties

        Guid _viewId;
        public Guid ViewID
        {
            get { return _viewId; }
            set { OnNotifyPropertyChanged("ViewID", ref _viewId, value); }
        }

        String _viewName;
        public string ViewName
        {
            get { return _viewName; }
            set { OnNotifyPropertyChanged("ViewName", ref _viewName, value); }
        }

        Guid _instanceId;
        public Guid InstanceID
        {
            get { return _instanceId; }
            set { OnNotifyPropertyChanged("InstanceID", ref _instanceId, value); }
        }

        String _fieldText;
        /// <summary>
        /// 
        /// </summary>
        public override string Text
        {
            get
            {
                // Built on first read and cached: a view named Orders and a field named Total give
                // "Orders - Total". Once cached, later changes to ViewName or Name do not alter
                // it, and a null view name still yields the non-empty " - Total", which is kept.
                if (String.IsNullOrEmpty(_fieldText))
                    _fieldText = String.Format("{0} - {1}", _viewName, Name);
                return _fieldText;
            }
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            ViewFieldPart copy = base.Clone<ViewFieldPart>();
            // Value is copied explicitly alongside the three view properties.
            copy.Value = base.Value;
            copy.ViewName = _viewName;
            copy.ViewID = _viewId;
            copy.InstanceID = _instanceId;
            return copy as T;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serializationInfo"></param>
        protected override void OnLoad(ISerializationInfo serializationInfo)
        {
            base.OnLoad(serializationInfo);

            // Each property is set only when present, so a saved part lacking view data keeps
            // Guid.Empty and null.
            if (serializationInfo.HasProperty("ViewID"))
                ViewID = serializationInfo.GetPropertyAsGuid("ViewID");
            if (serializationInfo.HasProperty("ViewName"))
                ViewName = serializationInfo.GetPropertyAsString("ViewName");
            if (serializationInfo.HasProperty("InstanceID"))
                InstanceID = serializationInfo.GetPropertyAsGuid("InstanceID");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serializationInfo"></param>
        protected override void OnSave(ISerializationInfo serializationInfo)
        {
            base.OnSave(serializationInfo);

            // Empty ids and empty names are left out, and OnLoad leaves absent entries at
            // Guid.Empty or null.
            if (ViewID != Guid.Empty)
                serializationInfo.SetProperty("ViewID", _viewId);
            if (!String.IsNullOrEmpty(_viewName))
                serializationInfo.SetProperty("ViewName", _viewName);
            if (InstanceID != Guid.Empty)
                serializationInfo.SetProperty("InstanceID", _instanceId);

        }
    }

}
