/*
 * Gives the assembly one computed format version and one mapping from the generated and
 * user-modified flags to a CreationMethod, and defines small composite key structs of two or three
 * comparable parts. A Key orders its parts lexicographically through Comparer<T>.Default, and its
 * Equals agrees with that order, so keys can serve in sorted collections as well as hashed ones.
 */
using System;
using System.Linq;

namespace SourceCode.Forms.Management
{
    #region Global

    internal sealed class Global
    {
        /// <summary>
        /// The format version written with serialized objects: the highest <see cref="ApiVersion"/>.
        /// </summary>
        internal static readonly int VERSION = ((ApiVersion[])Enum.GetValues(typeof(ApiVersion))).Max(v => (int)v);

        // Single Point of truth for Generated and UserModified flags.
        internal static CreationMethod GetCreationMethod(bool isGenerated, bool isUserModified)
        {
            CreationMethod creationMethod;
            // The branches resolve the four flag combinations: (true,false) gives Generated,
            // (false,true) gives UserModified, (true,true) falls through to the third branch and
            // also gives UserModified, and (false,false) gives Unknown. So user modification wins
            // whenever it is set.
            if (isGenerated && !isUserModified)
                creationMethod = CreationMethod.Generated;
            else if (!isGenerated && isUserModified)
                creationMethod = CreationMethod.UserModified;
            else if (isUserModified)
                creationMethod = CreationMethod.UserModified;
            else
                creationMethod = CreationMethod.Unknown;

            return creationMethod;
        }
    }

    #endregion

    #region Development versions until further MLS support from HostServer
    internal struct Key<T1, T2> : IComparable<Key<T1, T2>>
        where T1 : IComparable<T1>
        where T2 : IComparable<T2>
    {
        /// <summary>
        /// Static per closed generic type, so each T1/T2 pair shares one default comparer, which
        /// uses IComparable&lt;T&gt; and sorts null before non-null for reference types.
        /// </summary>
        private static System.Collections.Generic.Comparer<T1> PrimaryComparer = System.Collections.Generic.Comparer<T1>.Default;
        private static System.Collections.Generic.Comparer<T2> SecondaryComparer = System.Collections.Generic.Comparer<T2>.Default;

        /// <summary>
        /// Public mutable fields: changing one after the key is placed in a sorted or hashed
        /// collection moves its logical position without the collection knowing.
        /// </summary>
        public T1 Primary;
        public T2 Secondary;

        public Key(T1 primary, T2 secondary)
        {
            Primary = primary;
            Secondary = secondary;
        }

        public int CompareTo(Key<T1, T2> other)
        {
            return Compare(this, other);
        }

        public static int Compare(Key<T1, T2> x, Key<T1, T2> y)
        {
            // Secondary is consulted only when Primary ties; e.g. (1,"b") against (1,"a") ties on
            // 1 and then returns a positive result from "b" versus "a".
            var result = PrimaryComparer.Compare(x.Primary, y.Primary);
            if (result != 0)
                return result;

            return SecondaryComparer.Compare(x.Secondary, y.Secondary);
        }

        public override bool Equals(object obj)
        {
            return ((obj is Key<T1, T2>) && Equals((Key<T1, T2>)obj));
        }

        public bool Equals(Key<T1, T2> other)
        {
            // Equality uses the same comparers as CompareTo, so two keys are equal exactly when
            // Compare returns 0.
            return PrimaryComparer.Compare(Primary, other.Primary) == 0 
                && SecondaryComparer.Compare(Secondary, other.Secondary) == 0;
        }

        public override int GetHashCode()
        {
            // Null parts hash as 0; for value-type parameters the null test is always false.
            int len1 = Primary == null ? 0 : Primary.GetHashCode();
            int len2 = Secondary == null ? 0 : Secondary.GetHashCode();

            // Shift binds tighter than ^, so the right term is len2 ^ ((~len1) << 10); the
            // arithmetic wraps on overflow in the default unchecked context.
            return ((len1 ^ (len2 <<  22)) - (len2 ^ ~len1 << 10));
        }

        public override string ToString()
        {
            // Parts are joined by a comma with nulls printed as (null), e.g. "5,(null)".
            return (Primary == null ? "(null)" : Primary.ToString()) + "," + (Secondary == null ? "(null)" : Secondary.ToString());
        }
    }

    internal struct Key<T1, T2, T3> : IComparable<Key<T1, T2, T3>>
        where T1 : IComparable<T1>
        where T2 : IComparable<T2>
        where T3 : IComparable<T3>
    {
        private static System.Collections.Generic.Comparer<T1> PrimaryComparer = System.Collections.Generic.Comparer<T1>.Default;
        private static System.Collections.Generic.Comparer<T2> SecondaryComparer = System.Collections.Generic.Comparer<T2>.Default;
        private static System.Collections.Generic.Comparer<T3> TertiaryComparer = System.Collections.Generic.Comparer<T3>.Default;

        public T1 Primary;
        public T2 Secondary;
        public T3 Tertiary;

        public Key(T1 primary, T2 secondary, T3 tertiary)
        {
            Primary = primary;
            Secondary = secondary;
            Tertiary = tertiary;
        }

        public int CompareTo(Key<T1, T2, T3> other)
        {
            return Compare(this, other);
        }

        public static int Compare(Key<T1, T2, T3> x, Key<T1, T2, T3> y)
        {
            // Three-level lexicographic order: each later part only breaks ties left by the
            // earlier ones.
            var result = PrimaryComparer.Compare(x.Primary, y.Primary);
            if (result != 0)
                return result;

            result = SecondaryComparer.Compare(x.Secondary, y.Secondary);
            if (result != 0)
                return result;

            return TertiaryComparer.Compare(x.Tertiary, y.Tertiary);
        }

        public override bool Equals(object obj)
        {
            return ((obj is Key<T1, T2, T3>) && Equals((Key<T1, T2, T3>)obj));
        }

        public bool Equals(Key<T1, T2, T3> other)
        {
            return PrimaryComparer.Compare(Primary, other.Primary) == 0
                 && SecondaryComparer.Compare(Secondary, other.Secondary) == 0
                 && TertiaryComparer.Compare(Tertiary, other.Tertiary) == 0;
        }

        public override int GetHashCode()
        {
            int len1 = Primary == null ? 0 : Primary.GetHashCode();
            int len2 = Secondary == null ? 0 : Secondary.GetHashCode();
            int len3 = Tertiary == null ? 0 : Tertiary.GetHashCode();

            // Each part is shifted by a different amount (0, 8, 16 or 24 bits) before mixing, so
            // swapping parts usually changes the hash.
            return ((len1 ^ (len2 <<  8)) + (len3 ^ (len1 << 16)) + (len2 ^ (len3 << 24)));
        }

        public override string ToString()
        {
            return (Primary == null ? "(null)" : Primary.ToString()) + "," + (Secondary == null ? "(null)" : Secondary.ToString()) + "," + (Tertiary == null ? "(null)" : Tertiary.ToString());
        }
    }
    #endregion
}
