/*
 * Describes a data source bound to a view instance, keeping the source's name and id in the base
 * part and the view's name, id and instance id here. The constructor fixes the base display name:
 * the first reuses the view name, the second takes a separate display name. The Text shown to
 * users is built from that display name and the source name. Clone, OnSave and OnLoad carry the
 * three view properties, so copies and reloaded parts refer to the same view.
 */
using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
    /// <summary>
    /// 
    /// </summary>
    public sealed class ViewSourcePart : FieldPartBase
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="sourceId"></param>
        /// <param name="viewName"></param>
        /// <param name="viewId"></param>
        /// <param name="instanceId"></param>
        public ViewSourcePart(string sourceName, Guid sourceId, string viewName, Guid viewId, Guid instanceId)
            : base(sourceName, viewName, sourceId)
        {
            // Fields are assigned directly, bypassing OnNotifyPropertyChanged; here the view name
            // also serves as the base display name.
            _viewName = viewName;
            _viewId = viewId;
            _instanceId = instanceId;
        }
         
        /// <summary>
        /// Lets the shown name differ from ViewName, which remains the view name that OnSave
        /// stores.
        /// </summary>
        public ViewSourcePart(string sourceName, Guid sourceId, string viewName, string viewDisplayName, Guid viewId, Guid instanceId)
            : base(sourceName, viewDisplayName, sourceId)
        {
            _viewName = viewName;
            _viewId = viewId;
            _instanceId = instanceId;
        }

        /// <summary>
        /// 
        /// </summary>
        public ViewSourcePart()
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

        String _sourceText;
        /// <summary>
        /// 
        /// </summary>
        public override string Text
        {
            get
            {
                // Uses DisplayName rather than ViewName: with the second constructor, a display
                // name "Customer Details" and a source named Customers give "Customer Details -
                // Customers". The text is cached on first read and is not rebuilt if either name
                // changes afterwards.
                if (String.IsNullOrEmpty(_sourceText))
                    _sourceText = String.Format("{0} - {1}", DisplayName, Name);
                return _sourceText;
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
            ViewSourcePart copy = base.Clone<ViewSourcePart>();
            // Value is copied explicitly along with the three view properties.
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

            // Absent entries leave the property at Guid.Empty or null.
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

            // Only non-empty values are written, matching the defaults that OnLoad falls back to
            // when an entry is absent.
            if (ViewID != Guid.Empty)
                serializationInfo.SetProperty("ViewID", _viewId);
            if (!String.IsNullOrEmpty(_viewName))
                serializationInfo.SetProperty("ViewName", _viewName);
            if (InstanceID != Guid.Empty)
                serializationInfo.SetProperty("InstanceID", _instanceId);

        }
    }

}
