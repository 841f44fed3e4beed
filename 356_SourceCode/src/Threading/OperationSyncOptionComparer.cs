/*
 * Orders, equates and hashes OperationSyncOption values by their underlying integer, and converts
 * between the option and an integer priority with plain casts; one shared instance serves all
 * uses.
 */
namespace SourceCode.Threading
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    using SourceCode.Collections.Concurrent;

    /// <summary>
    /// Used to compare the write operations, giving priority to Read ops first.
    /// </summary>
    public sealed class OperationSyncOptionComparer : IComparer<OperationSyncOption>, IEqualityComparer<OperationSyncOption>, IPriorityConverter<OperationSyncOption>
    {
        #region Private Constructors

        /// <summary>
        /// A private constructor leaves Default as the only instance.
        /// </summary>
        private OperationSyncOptionComparer()
        {
        }

        #endregion Private Constructors

        #region Public Fields

        public static readonly OperationSyncOptionComparer Default = new OperationSyncOptionComparer();

        #endregion Public Fields

        #region Public Methods

        public int Compare(OperationSyncOption x, OperationSyncOption y)
        {
            // The option with the smaller integer sorts first, and equal options return 0.
            return ((int)x).CompareTo((int)y);
        }

        public bool Equals(OperationSyncOption x, OperationSyncOption y)
        {
            return (x == y);
        }

        public int GetHashCode(OperationSyncOption obj)
        {
            // The hash is the integer value itself, which agrees with Equals because equal options
            // share it.
            return (int)obj;
        }

        #endregion Public Methods

        #region IPriorityConverter Members

        public int MaximumPriority
        {
            get { return 1; }
        }

        public int ConvertFromPriority(OperationSyncOption priority)
        {
            return (int)priority;
        }

        public OperationSyncOption ConvertToPriority(int integral)
        {
            // There is no range check, so an integer outside the declared members still becomes an
            // OperationSyncOption.
            return (OperationSyncOption)integral;
        }

        #endregion IPriorityConverter Members
    }
}
