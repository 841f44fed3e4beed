using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Shapes.Execution.Core;

namespace SourceCode.Workflow.Design.Shapes.Rules
{
    /// <summary>
    /// The ConditionalProcessStartRule object contains the specification for start the process instance when KCL checks for start rules.
    /// </summary>
        public class ConditionalProcessStartRule : ProcessStartRule
    {
        private K2Field _condition;
                
        /// <summary>
        /// Default constructor..
        /// </summary>
        public ConditionalProcessStartRule() : base()
        {
            Extender = new AssemblyExtender(typeof(global::SourceCode.Workflow.Shapes.Execution.Core.ConditionalProcessStartRule));
        }

        /// <summary>
        /// Condition that determines if the process needs to be started (true) or not.
        /// </summary>
        public K2Field Condition 
        { 
            get
            {
                // The getter creates an empty K2Field on first read through the setter, so it
                // never returns null and this can raise a change notification.
                if (_condition == null)
                {
                    Condition = new K2Field();
                }
                return this._condition;
            }
            set { OnNotifyPropertyChanged("Condition", ref _condition, value); }
        }

        #region Property Serialization

        /// <summary>
        /// Performs the logic to save the class instance properties to persistable storage.
        /// </summary>
        /// <param name="content"><see cref="ISerializationInfo" /> instance to write the class' properties to.</param>
        protected override void OnSave( ISerializationInfo content )
        {
            base.OnSave(content);
            // The null check uses the backing field so saving does not create an empty condition
            // through the getter.
            if (_condition != null)
            {
                content.SetProperty("Condition", _condition);
            }
        }
        

        /// <summary>
        /// Performs the logic to load the class instance properties from persistable storage.
        /// </summary>
        /// <param name="content"><see cref="ISerializationInfo" /> instance to read the class' properties from.</param>
        protected override void OnLoad( ISerializationInfo content )
        {
            base.OnLoad(content);

            // The extender is recreated after the base load so it always targets the
            // execution-side start rule type.
            Extender = new AssemblyExtender(typeof(global::SourceCode.Workflow.Shapes.Execution.Core.ConditionalProcessStartRule));

            if (content.HasProperty("Condition"))
            {
                Condition = (K2Field)content.GetPropertyAsPersistableObject("Condition");
            }
        }

        #endregion

        #region Configuration for Build
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            // The backing field is passed directly, so it may be null if Condition was never read
            // or set.
            Extender.Configuration["Condition"] = K2FieldCreator.CreateField<bool>(_condition);
        }
        #endregion

        #region Clone Members

        /// <summary>
        /// Clones the current instance including all its properties.
        /// </summary>
        /// <returns>A clone of the current instance.</returns>
        public override T Clone<T>()
        {
            var ret = (base.Clone<T>() as ConditionalProcessStartRule);
            // An empty condition clones to null. The clone's getter then turns that into a new
            // empty K2Field the next time it is read.
            ret.Condition = K2Field.IsNullOrEmpty(_condition) ? null : _condition.Clone<K2Field>();
            return (ret as T);
       }


        /// <summary>
        /// Used internally to clean up after the re-use of this object
        /// </summary>
        /// <param name="disposing">If this is a dispose event/sequence</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls return early, so the condition is disposed only once.
            if (IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (_condition != null)
                {
                    _condition.Dispose();
                }
            } 
            base.Dispose(disposing);
        }
        #endregion        
    }
}
