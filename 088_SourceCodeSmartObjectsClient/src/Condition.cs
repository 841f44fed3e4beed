using System.Collections.Generic;
using System.Xml.XPath;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The condition class.
    /// </summary>
    public class Condition : BaseContainer
    {
        /// <summary>
        /// Starts empty so a new condition never carries a null join expression.
        /// </summary>
        string _on = string.Empty;
        SmartProperty _to;
        SmartProperty _from;

        /// <summary>
        /// Initializes a new instance of the <see cref="Condition"/> class.
        /// </summary>
        internal Condition()
        {
        }

        /// <summary>
        /// Gets the on.
        /// </summary>
        /// <value>The on.</value>
        public string On
        {
            get
            {
                return _on;
            }
            set
            {
                _on = value;
            }
        }

        /// <summary>
        /// Gets to.
        /// </summary>
        /// <value>To.</value>
        public SmartProperty To
        {
            get
            {
                return _to;
            }
            internal set
            {
                _to = value;
            }
        }

        /// <summary>
        /// Gets from.
        /// </summary>
        /// <value>From.</value>
        public SmartProperty From
        {
            get
            {
                return _from;
            }
            internal set
            {
                _from = value;
            }
        }

        /// <summary>
        /// Gets the join.
        /// </summary>
        /// <value>The join.</value>
        public Join Join
        {
            get
            {
                return Container as Join;
            }
        }

        /// <summary>
        /// Gets the list of contained items. 
        /// </summary>
        /// <value>The contained list.</value>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get 
            {
                // Without an owning join there is no sibling list.
                if (Join != null)
                {
                    return Join.Conditions;
                }

                return null;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            _on = string.Empty;

            // Disposing also disposes the referenced properties, which the joined objects may
            // still hold.
            if (_to != null)
                _to.Dispose();

            if (_from != null)
                _from.Dispose();
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // Without a join, or when a side is missing, the clone keeps the original property
            // references.
            Condition newCondition = MemberwiseClone() as Condition;
            if (Join != null)
            {
                if (To != null && Join.To != null)
                {
                    // The target property is looked up by name on the join's To object.
                    newCondition._to = Join.To.Properties[To.Name];
                }
                if (From != null && Join.From != null)
                {
                    // The source property is looked up by name on the join's From object.
                    newCondition._from = Join.From.Properties[From.Name];
                }
            }
            return newCondition;
        }
    }
}
