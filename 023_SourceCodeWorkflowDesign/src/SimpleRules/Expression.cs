/*
 * Rule conditions are modelled as a tree of persistable expression nodes. An abstract Expression
 * base supplies metadata, a value type and a lazily built property dictionary. The comparison,
 * list comparison, logical and value nodes each hold child expressions or a field, plus an
 * operator enum. Each node saves and loads its own children through ISerializationInfo,
 * deep-clones them in Clone and disposes them in Dispose, so a node owns its subtree. To produce
 * runtime data, a node first copies its current children and operators into the property
 * dictionary in PrepareRuntimeData, then hands itself to RuntimeDataBuilder, and
 * ExpressionLevelPair wraps either an expression or a logical operator with a level for
 * SimpleRule.Expressions.
 */
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SimpleRules
{
    /// <summary>
    /// One entry in a rule's flat expression sequence. Exp holds either an Operator built from a
    /// LogicalOperator or an Expression, which is why it is typed as PersistableObject; Level is an
    /// integer that defaults to 0.
    /// </summary>
    public class ExpressionLevelPair : PersistableContainerObject
    {
        private int _level;
        /// <summary>
        /// Owned by this pair: Clone copies it deeply and Dispose disposes it.
        /// </summary>
        private PersistableObject _exp;

        public ExpressionLevelPair()
        {
        }

        /// <summary>
        /// Chains to the two-argument constructor with level 0, which is where new Operator(op) is
        /// created.
        /// </summary>
        public ExpressionLevelPair(LogicalOperator op)
            : this(op, 0)
        {
        }

        public ExpressionLevelPair(Expression exp)
            : this(exp, 0)
        { }

        public ExpressionLevelPair(LogicalOperator op, int level)
        {
            Level = level;
            Exp = new Operator(op);
        }

        public ExpressionLevelPair(Expression exp, int level)
        {
            Level = level;
            Exp = exp;
        }

        public int Level
        {
            get { return _level; }
            set { OnNotifyPropertyChanged("Level", ref _level, value); }
        }

        public PersistableObject Exp
        {
            get { return _exp; }
            set { OnNotifyPropertyChanged("Exp", ref _exp, value); }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Level 0 is not written because a load without a Level entry leaves the field at its
            // default of 0, so 0 round-trips without being stored.
            if (_level != 0)
            {
                content.SetProperty("Level", _level);
            }

            // A null Exp is left out, and loading then leaves Exp null.
            if (_exp != null)
            {
                content.SetProperty("Exp", _exp);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Level"))
            {
                Level = content.GetPropertyAsInteger("Level");
            }

            if (content.HasProperty("Exp"))
            {
                Exp = content.GetPropertyAsPersistableObject("Exp");
            }

        }

        public override T Clone<T>()
        {
            // The base clone supplies the new instance; only the level and a deep copy of Exp are
            // added here, so the copy never shares Exp with the original.
            var expLevel = base.Clone<T>() as ExpressionLevelPair;
            expLevel.Level = _level;

            if (_exp != null)
            {
                expLevel.Exp = _exp.Clone<PersistableObject>();
            }

            return expLevel as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here, so Exp is disposed at most once.
            if (IsDisposed)
            {
                return;
            }

            // The child is disposed only on the explicit disposal path, but the reference is
            // dropped in both paths before the base cleanup runs.
            if (disposing && _exp != null)
            {
                _exp.Dispose();
            }
            _exp = null;
            base.Dispose(disposing);
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            // Yields the owning SimpleRule's Expressions list when the container is a SimpleRule,
            // and null for any other container or none.
            get { return Container is SimpleRule ? ((SimpleRule)Container).Expressions : null; }
        }
    }

    /// <summary>
    /// Binary comparison node in the form Left Operator Right, where both sides are expressions;
    /// for example, a count expression compared GreaterThanOrEqual to a value expression of 1.
    /// </summary>
    public class ComparisonExpression : Expression
    {
        private const string _resolverId = "08E79698-DF4D-4959-A894-1EE32AA1B6A7";

        private ComparisonOperator _operator;

        private Expression _right;

        private Expression _left;

        public ComparisonExpression()
        {
        }

        /// <summary>
        /// Assigns Left, Operator and Right in that order through their setters rather than the
        /// fields.
        /// </summary>
        public ComparisonExpression(Expression left, ComparisonOperator op, Expression right)
        {
            Left = left;
            Operator = op;
            Right = right;
        }

        public ComparisonOperator Operator
        {
            get { return _operator; }
            set { OnNotifyPropertyChanged("Operator", ref _operator, value); }
        }

        public Expression Right
        {
            get { return _right; }
            set { OnNotifyPropertyChanged("Right", ref _right, value); }
        }
        
        public Expression Left
        {
            get { return _left; }
            set { OnNotifyPropertyChanged("Left", ref _left, value); }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_left != null)
                content.SetProperty("Left", _left);

            // Operator is always written, even at the enum's default, while null sides are left
            // out.
            content.SetProperty("Operator", _operator);

            if (_right != null)
                content.SetProperty("Right", _right);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Left"))
                Left = (Expression)content.GetPropertyAsPersistableObject("Left");

            // Read back as a ComparisonOperator enum; a missing entry leaves the operator at its
            // current value.
            if (content.HasProperty("Operator"))
                Operator = (ComparisonOperator)content.GetPropertyAsEnum("Operator", typeof(ComparisonOperator));

            if (content.HasProperty("Right"))
                Right = (Expression)content.GetPropertyAsPersistableObject("Right");
        }

        /// <summary>
        /// Runs just before RuntimeDataBuilder reads this object. The sides go in as expression
        /// providers and the operator as a value part holding its enum name, so GreaterThanOrEqual
        /// becomes the text "GreaterThanOrEqual".
        /// </summary>
        protected override void PrepareRuntimeData()
        {
            base.PrepareRuntimeData();

            ((ISimplePropertiesProvider)this).Properties["Left"] = Left;
            ((ISimplePropertiesProvider)this).Properties["Right"] = Right;
            ((ISimplePropertiesProvider)this).Properties["Operator"] = new ValueTypePart(Operator.ToString());
        }
        
        /// <summary>
        /// Each concrete node returns its own constant identifier, which
        /// IRuntimeDataProvider2.ResolverId exposes.
        /// </summary>
        protected internal override string GetResolverId()
        {
            return _resolverId;
        }

        public override T Clone<T>()
        {
            // Relies on the base clone to create the instance and copy metadata and value type.
            // Each side is then cloned separately so the copy owns its own subtree, and null sides
            // stay null.
            var expression = base.Clone<T>() as ComparisonExpression;
            expression.Left = _left == null ? null : _left.Clone<Expression>();
            expression.Right = _right == null ? null : _right.Clone<Expression>();
            expression.Operator = _operator;
            return expression as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            // Children are disposed only when disposing explicitly, but the references are cleared
            // either way, so this node no longer holds its subtree.
            if (disposing)
            {
                if (_left != null)
                {
                    _left.Dispose();
                }
                if (_right != null)
                {
                    _right.Dispose();
                }
            }
            _left = null;
            _right = null;
            base.Dispose(disposing);
        }
    }
    
    /// <summary>
    /// Comparison over a list: adds a ListOperator and a Count expression to the inherited Left,
    /// Operator and Right.
    /// </summary>
    public sealed class ComparisonListExpression : ComparisonExpression
    {
        private const string _resolverId = "44D1AFF7-D5E9-4708-8262-F6CD98058A6D";

        private ListOperator _listOperator;

        private Expression _count;

        public ComparisonListExpression()
        {
            
        }

        /// <summary>
        /// The base constructor assigns the three comparison parts first; Count and ListOperator
        /// are set afterwards.
        /// </summary>
        public ComparisonListExpression(Expression left, ListOperator listOp, Expression count, ComparisonOperator op, Expression right) 
            : base (left, op, right)
        {
            Count = count;
            ListOperator = listOp;
        }

        public ListOperator ListOperator
        {
            get { return _listOperator; }
            set { OnNotifyPropertyChanged("ListOperator", ref _listOperator, value); }
        }

        public Expression Count
        {
            get { return _count; }
            set { OnNotifyPropertyChanged("Count", ref _count, value); }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            // The base call writes Left, Operator and Right, so this override only adds its two
            // extra entries. ListOperator is always written, and a null Count is left out.
            base.OnSave(content);

            content.SetProperty("ListOperator", ListOperator);

            if (_count != null)
                content.SetProperty("Count", _count);
        }
        
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ListOperator"))
                ListOperator = (ListOperator) content.GetPropertyAsEnum("ListOperator",  typeof(ListOperator));

            if (content.HasProperty("Count"))
                Count = (Expression) content.GetPropertyAsPersistableObject("Count");
        }

        protected override void PrepareRuntimeData()
        {
            // The base call has already filled Left, Right and Operator, so the dictionary ends
            // with five entries; the list operator is again stored as its enum name text.
            base.PrepareRuntimeData();

            ((ISimplePropertiesProvider)this).Properties["Count"] = Count;
            ((ISimplePropertiesProvider)this).Properties["ListOperator"] = new ValueTypePart(ListOperator.ToString());            
        }
        
        protected internal override string GetResolverId()
        {
            return _resolverId;
        }

        public override T Clone<T>()
        {
            // The base clone has already copied and cloned the comparison parts, so only Count and
            // ListOperator are added here.
            var expression = base.Clone<T>() as ComparisonListExpression;
            expression.Count = _count == null ? null : _count.Clone<Expression>();
            expression.ListOperator = _listOperator;
            return expression as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            // Only Count is handled here; base.Dispose then disposes Left and Right.
            if (disposing && _count != null)
            {
                _count.Dispose();
            }
            _count = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Common base for every expression node. It implements the runtime data interfaces for the
    /// subclasses, which supply only a resolver identifier and the entries they add in
    /// PrepareRuntimeData.
    /// </summary>
    public abstract class Expression : PersistableContainerObject, IRuntimeDataProvider, IRuntimeDataProvider2, ISimplePropertiesProvider, IRuntimeDataInfo
    {
        /// <summary>
        /// Created on first access through ISimplePropertiesProvider.Properties and keyed by child
        /// name, such as Left or Operator.
        /// </summary>
        private Dictionary<string, IRuntimeDataProvider> _properties;
        private string _metaData;                
        /// <summary>
        /// Created on first access through IRuntimeDataInfo.Properties; nothing in this class fills
        /// it.
        /// </summary>
        private Dictionary<string, string> _infoProperties;
        
        protected Expression()
        {
        }

        protected internal abstract string GetResolverId();

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return Container is SimpleRule ? ((SimpleRule)Container).Expressions : null; }
        }

        public string MetaData
        {
            get { return _metaData; }
            set { OnNotifyPropertyChanged("MetaData", ref _metaData, value); }
        }                

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Null and empty metadata are both skipped, so an empty string loads back as null.
            if (!string.IsNullOrEmpty(_metaData))
                content.SetProperty("MetaData", _metaData);

            IRuntimeDataInfo info = this;

            // String is the type OnLoad assumes when the entry is absent, so the type is stored
            // only when it differs. A null type is also not stored and therefore loads back as
            // string.
            if (info.ValueType != null && info.ValueType != typeof(string))
                 content.SetProperty("ValueType", info.ValueType.ToString());
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Assigned to the field directly, bypassing the MetaData setter.
            if (content.HasProperty("MetaData"))
                _metaData = content.GetPropertyAsString("MetaData");

            IRuntimeDataInfo info = this;
            // For example, a type saved as System.Int32 is resolved through Type.GetType. Without
            // the entry the type falls back to string, matching what OnSave leaves out.
            if (content.HasProperty("ValueType"))
                info.ValueType = System.Type.GetType(content.GetPropertyAsString("ValueType"));
            else
                info.ValueType = typeof (string);
          }

        public override T Clone<T>()
        {
            // Clones as Expression whatever T is, then copies the metadata and the value type;
            // IsList, ListType and both dictionaries are not copied.
            var expressionBase = base.Clone<Expression>();
            expressionBase._metaData = MetaData;
            IRuntimeDataInfo info = this;
            ((IRuntimeDataInfo)expressionBase).ValueType = info.ValueType;
            return expressionBase as T;
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose returns here without touching any state.
            if (IsDisposed)
            {
                return;
            }
            if (disposing 
                )
            {
                // Both dictionaries are emptied on explicit disposal, and every field is cleared
                // in either path before the base cleanup.
                if (_infoProperties != null)
                {
                    _infoProperties.Clear();
                }
                if (_properties != null)
                {
                    _properties.Clear();
                }
            }
            _infoProperties = null;
            _metaData = null;
            _properties = null;
            _valueType = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Refreshes the property dictionary first, so RuntimeDataBuilder receives this object with
        /// its current children and operators rather than values from an earlier call.
        /// </summary>
        string IRuntimeDataProvider.GetGetRuntimeData()
        {
            PrepareRuntimeData();
            return RuntimeDataBuilder.GetRuntimeData(this);
        }

        /// <summary>
        /// There is no set data, which matches CanWrite returning false.
        /// </summary>
        string IRuntimeDataProvider.GetSetRuntimeData()
        {
            return string.Empty;
        }

        /// <summary>
        /// Hook for subclasses; each override here calls this base first and then adds its own
        /// entries.
        /// </summary>
        protected virtual void PrepareRuntimeData()
        {
        }

        /// <summary>
        /// Created lazily, so a fresh node returns an empty dictionary rather than null.
        /// </summary>
        Dictionary<string, IRuntimeDataProvider> ISimplePropertiesProvider.Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, IRuntimeDataProvider>();
                }
                return _properties;                
            }
        }

        /// <summary>
        /// Both runtime data interfaces go through the same path, so PrepareRuntimeData runs on
        /// either call.
        /// </summary>
        string IRuntimeDataProvider2.GetRuntimeData()
        {
            return ((IRuntimeDataProvider)this).GetGetRuntimeData();
        }

        string IRuntimeDataProvider2.ResolverId
        {
            get { return GetResolverId(); }
        }

        private System.Type _valueType;

        System.Type IRuntimeDataInfo.ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }

        private bool _isList;

        bool IRuntimeDataInfo.IsList
        {
            get { return _isList; }
            set { _isList = value; }
        }

        /// <summary>
        /// Always reports readable, and assignments are ignored.
        /// </summary>
        bool IRuntimeDataInfo.CanRead
        {
            get
            {
                return true;
            }
            set
            { }
        }

        /// <summary>
        /// Always reports not writable, and assignments are ignored.
        /// </summary>
        bool IRuntimeDataInfo.CanWrite
        {
            get
            {
                return false;
            }
            set
            { }
        }

        Dictionary<string, string> IRuntimeDataInfo.Properties
        {
            get
            {
                if (_infoProperties == null)
                {
                    _infoProperties = new Dictionary<string, string>();
                }
                return _infoProperties;               
            }
        }

        private ListType _listType;

        ListType IRuntimeDataInfo.ListType
        {
            get
            {
                return _listType;
            }
            set
            {
                _listType = value;
            }
        }
    }

    /// <summary>
    /// Joins two expressions with a logical operator; the parameterless constructor starts with Or.
    /// </summary>
    public sealed class LogicalExpression : Expression
    {
        private const string _resolverId = "5CF1BB77-E290-4a93-AE2F-301288EA96B5";

        private LogicalOperator _operator;

        private Expression _left;

        private Expression _right;

        public LogicalExpression()
        {
            Operator = LogicalOperator.Or;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the operator is set to Or and then replaced
        /// by op.
        /// </summary>
        public LogicalExpression(LogicalOperator op)
            : this()
        {
            Operator = op;
        }

        public LogicalExpression(Expression left, LogicalOperator op, Expression right)
            : this(op)
        {
            Left = left;
            Right = right;
        }

        public LogicalOperator Operator
        {
            get { return _operator; }
            set { OnNotifyPropertyChanged("Operator", ref _operator, value); }
        }

        public Expression Left
        {
            get { return _left; }
            set { OnNotifyPropertyChanged("Left", ref _left, value); }
        }

        public Expression Right
        {
            get { return _right; }
            set { OnNotifyPropertyChanged("Right", ref _right, value); }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Operator is always stored; a load without it keeps the Or set by the constructor.
            content.SetProperty("Operator", Operator);

            if (_left != null)
            {
                content.SetProperty("Left", _left);
            }

            if (_right != null)
            {
                content.SetProperty("Right", _right);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Operator"))
            {
                Operator = (LogicalOperator) content.GetPropertyAsEnum("Operator", typeof (LogicalOperator));
            }
            if (content.HasProperty("Left"))
            {
                // Uses as rather than a cast, so a stored object that is not an Expression loads
                // as null.
                Left = content.GetPropertyAsPersistableObject("Left") as Expression;
            }
            if (content.HasProperty("Right"))
            {
                Right = content.GetPropertyAsPersistableObject("Right") as Expression;
            }
        }

        /// <summary>
        /// Works like the comparison node: the operator becomes its enum name text and both sides
        /// go in as providers, including null sides.
        /// </summary>
        protected override void PrepareRuntimeData()
        {
            base.PrepareRuntimeData();

            ((ISimplePropertiesProvider)this).Properties["Operator"] = new ValueTypePart(Operator.ToString());
            ((ISimplePropertiesProvider)this).Properties["Left"] = Left;
            ((ISimplePropertiesProvider)this).Properties["Right"] = Right;
        }

        protected internal override string GetResolverId()
        {
            return _resolverId;
        }

        public override T Clone<T>()
        {
            // The base clone copies metadata and value type; both sides are then cloned deeply and
            // the operator is copied.
            var expression = base.Clone<T>() as LogicalExpression;
            expression.Left = _left == null ? null : _left.Clone<Expression>();
            expression.Right = _right == null ? null : _right.Clone<Expression>();
            expression.Operator = _operator;
            return expression as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (_left != null)
                {
                    _left.Dispose();
                }
                if (_right != null)
                {
                    _right.Dispose();
                }
            }
            _left = null;
            _right = null;
            base.Dispose(disposing);
        }
    }
            
    /// <summary>
    /// Leaf node that wraps a single field; its value type follows the field's value type.
    /// </summary>
    public sealed class ValueExpression : Expression
    {
        private const string _resolverId = "D87ECDFB-8A1C-4482-B292-8C19C8CAFF29";

        private K2Field _value;

        public ValueExpression()
        {
        }

        /// <summary>
        /// The string and int overloads build the field through ConfigSettingFactory.CreateField,
        /// and the setter then takes the node's value type from that field.
        /// </summary>
        public ValueExpression(string value)
        {
            Value = ConfigSettingFactory.CreateField(value);
        }

        public ValueExpression(int value)
        {
            Value = ConfigSettingFactory.CreateField(value);
        }

        public ValueExpression(K2Field value)
        {
            Value = value;
        }

        public K2Field Value
        {
            get { return _value; }
            // A null value clears the field but leaves the previous value type in place.
            set
            {
                OnNotifyPropertyChanged("Value", ref _value, value);

                if (value != null)
                {
                    ((IRuntimeDataInfo) this).ValueType = value.ValueType;
                }
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_value != null)
            {
                content.SetProperty("Value", _value);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("Value"))
            {
                // Goes through the setter, so a loaded field also sets this node's value type,
                // overriding the type read by the base OnLoad.
                Value = (K2Field)content.GetPropertyAsPersistableObject("Value");
            }
        }

        protected override void PrepareRuntimeData()
        {
            base.PrepareRuntimeData();

            // A missing field is replaced by an empty one tied to this node. It is assigned to the
            // field directly, bypassing the setter.
            if (_value == null)
            {
                _value = new K2Field(this);
            }
            // A field with exactly one part takes that part's type, so one part of type int makes
            // the field, and then this node, int. With several parts the field keeps its own type.
            if (_value.Parts.Count == 1)
            {
                _value.ValueType = _value.Parts[0].ValueType;
            }
            ((IRuntimeDataInfo)this).ValueType = _value.ValueType;
            ((ISimplePropertiesProvider)this).Properties["Value"] = _value;
        }

        protected internal override string GetResolverId()
        {
            return _resolverId;
        }

        public override string ToString()
        {
            // Fields that K2Field.IsNullOrEmpty reports as null or empty print as an empty string.
            return !K2Field.IsNullOrEmpty(_value)? _value.Text : string.Empty ;
        }

        public override T Clone<T>()
        {
            // Clones through the base as ValueExpression, then assigns a cloned field through the
            // setter, which also refreshes the value type.
            var expression = base.Clone<ValueExpression>();
            expression.Value = _value == null ? null : _value.Clone<K2Field>();
            return expression as T;
        }
        
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            if (disposing
                && _value != null)
            {
                _value.Dispose();
            }
            _value = null;
            base.Dispose(disposing);
        }
    }
}
