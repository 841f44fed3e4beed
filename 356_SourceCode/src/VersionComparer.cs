using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace SourceCode
{
    /// <summary>
    /// A comparer and equality comparer for versions.
    /// </summary>
    public sealed class VersionComparer : IComparer<Version>, IEqualityComparer<Version>
    {
        /// <summary>
        /// Used by Equals and GetHashCode; a separate part comparer orders versions, so equality
        /// and ordering may follow different rules.
        /// </summary>
        private readonly IEqualityComparer<int> _equalityComparer;
        private readonly IComparer<int> _comparer;

        /// <summary>
        /// Constructs a new version comparer given the specified comparisons
        /// for major, minor, build and revision.
        /// </summary>
        public VersionComparer(IEqualityComparer<int> partEqualityComparer, IComparer<int> partComparer = null)
        {
            if(partEqualityComparer == null) { throw new ArgumentNullException("partEqualityComparer"); }
            if(partComparer == null)
            {
                // When no part comparer is given, the equality comparer must also implement
                // IComparer<int>, or construction fails.
                partComparer = partEqualityComparer as IComparer<int>;
                if(partComparer == null) { throw new ArgumentNullException("partComparer"); }
            }

            _equalityComparer = partEqualityComparer;
            _comparer = partComparer;
        }

        /// <summary>
        /// A comparer that ignores a missing (e.g. -1) version.
        /// </summary>
        public static readonly VersionComparer IgnoreMissingVersion = new VersionComparer(IgnoreMissingVersionComparer.Instance, IgnoreMissingVersionComparer.Instance);

        /// <summary>
        /// A comparer that deems a missing version smaller than any other.
        /// </summary>
        public static readonly VersionComparer MissingVersionSmaller = new VersionComparer(MissingVersionSmallerComparer.Instance, MissingVersionSmallerComparer.Instance);

        /// <summary>
        /// Determines whether the specified versions are equal.
        /// </summary>
        public bool Equals(Version x, Version y)
        {
            if(x == null && y == null) { return true; }
            if(x == null || y == null) { return false; }

            // Parts are checked in order major, minor, build, revision; the first unequal part
            // decides, so a missing part only matters under the chosen part rules.
            if(!_equalityComparer.Equals(x.Major, y.Major)) { return false; }
            if(!_equalityComparer.Equals(x.Minor, y.Minor)) { return false; }
            if(!_equalityComparer.Equals(x.Build, y.Build)) { return false; }
            if(!_equalityComparer.Equals(x.Revision, y.Revision)) { return false; }

            return true;
        }

        /// <summary>
        /// Returns a hash code for the specified version.
        /// </summary>
        public int GetHashCode(Version obj)
        {
            // A null version hashes to -1, so all nulls land in one bucket, matching Equals
            // treating two nulls as equal.
            if(obj == null) { return -1; }

            // Not generally recommended, but should function ok.
            return _equalityComparer.GetHashCode(obj.Major) ^ _equalityComparer.GetHashCode(obj.Minor);
        }

        /// <summary>
        /// Compare the two versions.
        /// </summary>
        public int Compare(Version x, Version y)
        {
            // A null version sorts before any non-null version.
            if (x == null && y == null) { return 0; }
            if (x == null) { return -1; }
            if (y == null) { return 1; }

            int test = _comparer.Compare(x.Major, y.Major);
            if (test != 0) { return test; }

            test = _comparer.Compare(x.Minor, y.Minor);
            if (test != 0) { return test; }

            test = _comparer.Compare(x.Build, y.Build);
            if (test != 0) { return test; }

            return _comparer.Compare(x.Revision, y.Revision);
        }

        private sealed class IgnoreMissingVersionComparer : IEqualityComparer<int>, IComparer<int>
        {
            public static readonly IgnoreMissingVersionComparer Instance = new IgnoreMissingVersionComparer();

            public int Compare(int x, int y)
            {
                // A part of -1 matches anything, so 1.2 (build and revision -1) compares equal to
                // 1.2.5.7.
                if (x == -1 || y == -1) { return 0; }

                return x.CompareTo(y);
            }

            public bool Equals(int x, int y)
            {
                // Since -1 equals every value, this equality is not transitive: 1.2 equals both
                // 1.2.3 and 1.2.4, which differ.
                if (x == -1 || y == -1) { return true; }

                return x == y;
            }

            public int GetHashCode(int obj)
            {
                // Hashing the raw part means 1.2 and 1.2.3 can only share a bucket because the
                // version hash uses major and minor alone.
                return obj;
            }
        }

        private sealed class MissingVersionSmallerComparer : IEqualityComparer<int>, IComparer<int>
        {
            public static readonly MissingVersionSmallerComparer Instance = new MissingVersionSmallerComparer();

            public int Compare(int x, int y)
            {
                //null is smaller than object
                if (x == -1 && y == -1) { return 0; }
                // A missing part sorts before any present one, so 1.2 precedes 1.2.0.
                if (x == -1) { return -1; }
                if (y == -1) { return 1; }

                return x.CompareTo(y);
            }

            public bool Equals(int x, int y)
            {
                if (x == -1 && y == -1) { return true; }
                // Exactly one side missing is unequal, so 1.2 differs from 1.2.0.
                if (x == -1 || y == -1) { return false; }

                return x == y;
            }

            public int GetHashCode(int obj)
            {
                return obj;
            }
        }
    }
}
