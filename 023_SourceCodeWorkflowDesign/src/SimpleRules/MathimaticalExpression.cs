/*
 * Models an expression that applies a MathimaticalOperation to a nested list expression and
 * produces a value of a configured type. The operation and list are set through change-notifying
 * setters. OnSave and OnLoad persist them by name, and PrepareRuntimeData publishes them as simple
 * properties for runtime use. Clone copies the list, and Dispose releases it.
 */
using System;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.Utilities;

namespace SourceCode.Workflow.Design.SimpleRules
{
    public class MathimaticalExpression : Expression
    {
        private const string _resolverId = "241A35D9-BA90-4727-9343-6FC872B1D403";
        private MathimaticalOperation _operation;
        private Expression _list;

        public MathimaticalExpression()
        {
        }
        public MathimaticalExpression(MathimaticalOperation operation, Expression list, Type valueType)
        {
            // ValueType has no field in this class, so this assignment goes through the
            // IRuntimeDataInfo member that the ValueType property forwards to.
            this.Operation = operation;
            this.List = list;
            this.ValueType = valueType;
        }

        public MathimaticalOperation Operation { 
            get { return _operation; }
            set
            {
                OnNotifyPropertyChanged("Operation", ref _operation, value);
            } }

        
        public Expression List { 
            get { return _list; }
            set
            {
                OnNotifyPropertyChanged("List", ref _list, value);
            } 
        }

        /// <summary>
        /// Has no backing field here; both accessors cast this object to IRuntimeDataInfo and use
        /// its ValueType member.
        /// </summary>
        public Type ValueType
        {
            get
            {
                return ((IRuntimeDataInfo)this).ValueType;
            }
            set
            {
                ((IRuntimeDataInfo)this).ValueType = value;
            }
        }
        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Operation is written on every save, but List only when it is set, so a missing List
            // entry on load means there is no list.
            content.SetProperty("Operation", Operation);
            if (_list != null)
            {
                content.SetProperty("List", _list);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Operation"))
            {
                string op = content.GetPropertyAsString("Operation");
                // The stored text "Avarage" is matched case-insensitively and mapped to Average.
                // Any other text goes to Enum.Parse, which is case-sensitive in this overload and
                // throws for a name the enum lacks.
                if (string.Compare("Avarage", op, true) == 0)
                    Operation = MathimaticalOperation.Average;
                else
                    Operation = (MathimaticalOperation)Enum.Parse(typeof(MathimaticalOperation), op);
            }
            if (content.HasProperty("List"))
            {
                // A stored object that is not an Expression becomes null through the as cast.
                List = content.GetPropertyAsPersistableObject("List") as Expression;
            }
        }

        #endregion
        #region IRuntimeDataManager

        /// <summary>
        /// Publishes the operation as its enum name wrapped in a ValueTypePart, and the list
        /// expression itself, under the keys MathimaticalOperation and List.
        /// </summary>
        protected override void PrepareRuntimeData()
        {
            base.PrepareRuntimeData();

            ((ISimplePropertiesProvider)this).Properties["MathimaticalOperation"] = new ValueTypePart(Operation.ToString());
            ((ISimplePropertiesProvider)this).Properties["List"] = List;
        }
        #endregion
        #region IResolvableObject

        protected internal override string GetResolverId()
        {
            return _resolverId;
        }

        #endregion
        #region IPersistableObject

        public override T Clone<T>()
        {
            var e = base.Clone<T>() as MathimaticalExpression;
            // A null list stays null; otherwise the copy gets the result of the list's own Clone
            // instead of the same reference.
            e.List = (_list == null) ? null : _list.Clone<Expression>();
            e.Operation = _operation;
            return e as T;
        }

        #endregion
        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard turns a second call into a no-op. The list is disposed only on
            // the disposing path, but its reference is dropped on both paths before the base
            // cleanup runs.
            if (IsDisposed)
                return;

            if (disposing)
            {
                if (_list != null)
                    _list.Dispose();
            }
            _list = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
