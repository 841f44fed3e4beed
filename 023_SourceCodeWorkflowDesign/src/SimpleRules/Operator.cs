using System;
using System.Collections.Generic;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SimpleRules
{
    /// <summary>
    /// This class represents an operator.  Currently it is just an enum value wrapped in a persistable
    /// object.  
    /// </summary>
    public class Operator : PersistableContainerObject
    {
        #region Fields

        private LogicalOperator _op;
        #endregion

        #region Constructors
        public Operator()
            : base()
        { }
        public Operator(LogicalOperator op)
        {
            Op = op;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the logical operator that is represented by this Condition.
        /// </summary>
        public LogicalOperator Op
        {
            get { return _op; }
            set { OnNotifyPropertyChanged<LogicalOperator>("Op", ref _op, value); }
        }
        #endregion
        #region Protected Methods
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // The enum is saved through its Enum base type, and OnLoad reads it back by name of
            // the LogicalOperator type, so renaming enum members breaks loading of saved rules.
            content.SetProperty("Op", (Enum)_op);
        }

        public override T Clone<T>()
        {
            Operator newOperator = base.Clone<T>() as Operator;

            // The base clone does not carry the operator, so it is copied here through the
            // property to raise change notification.
            newOperator.Op = _op;

            return newOperator as T;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // A missing "Op" entry leaves the operator at the enum default rather than failing the
            // load.
            if (content.HasProperty("Op"))
                Op = (LogicalOperator)content.GetPropertyAsEnum("Op", typeof(LogicalOperator));
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// The Operator has no list object contained in it
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            // Returning null tells the container base there are no child items to walk.
            get { return null; }
        }
        #endregion
    }
}
