/*
 * Holds the display data for one row of a custom filter view. Each row has a left field, an
 * operation, a right field and an optional logic operator. It also carries a nesting level, an
 * index, option lists, a window and a context object. Only Right raises PropertyChanged, so bound
 * views are told about changes to the right-hand value alone. PropertyItem pairs a property name
 * with its type.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Filters;
using System.Windows;

namespace SourceCode.Workflow.Wizards.SmartObjects.Filter
{
    public class PropertyItem
    {
        public PropertyItem()
        {
        }

        public PropertyItem(string name, PropertyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }
        public PropertyType Type { get; set; }
    }

    /// <summary>
    /// A collective working class for display data in
    /// a custom filtering view.
    /// </summary>
    public class FilterItem : INotifyPropertyChanged
    {
        #region Fields

        private FilterOperation _operation;
        private K2Field _right;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Left and Right stay null and Operation keeps its default value until assigned.
        /// </summary>
        public FilterItem()
        {
            this.Level = 0;
        }

        public FilterItem(K2Field left, FilterOperation @operator, K2Field right)
            : this(left, @operator, right, false)
        {
        }

        public FilterItem(K2Field left, FilterOperation @operator, K2Field right, bool first)
        {
            // The operation goes straight into the backing field, while Right goes through its
            // setter, which raises PropertyChanged only if a handler is attached.
            _operation = @operator;
            Left = left;
            Right = right;
            this.Level = 0;
        }

        #endregion Constructors

        #region Properties

        public K2Field Left { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no logic operator at all.
        /// </summary>
        public FilterOperator? Logic { get; set; }

        public FilterOperation Operation
        {
            get { return _operation; }
            set { _operation = value; }
        }

        public K2Field Right
        {
            get { return _right; }
            set
            {
                _right = value;
                // The null check is needed because invoking an event with no subscribers throws
                // NullReferenceException.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Right"));
            }
        }

        public int Level { get; set; }

        public Window Window { get; set; }

        public int Index { get; set; }

        public List<string> Operations { get; set; }
        public List<string> LogicList { get; set; }
        #endregion Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public object Context { get; set; }
    }
}
