// Legacy shims only go so far. They don't work on newer frameworks (like .NET 5) so we need some other way to
// perform this task, it isn't that common so it isn't a performance critical area.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Security;
namespace SourceCode.Runtime.Serialization
{
    /// <summary>
    /// Lets ISerializable code fill a SerializationInfo through a callback, choosing once how that
    /// happens. If SerializationInfo has the non-public fields m_currMember, m_data, m_members and
    /// m_types with the expected types, values are gathered in lists and written into those fields
    /// afterwards. Otherwise each call is forwarded to the real SerializationInfo.
    /// </summary>
    public static class SerializationInfoBuilder
    {
        /// <summary>
        /// Mirrors the SerializationInfo members a callback may use, so the same builder code runs
        /// on either path.
        /// </summary>
        public interface ISerializationInfo
        {
            String AssemblyName { get; set; }
            String FullTypeName { get; set; }
            Int32 MemberCount { get; }

            void AddValue(String name, Boolean value);
            void AddValue(String name, Byte value);
            void AddValue(String name, Char value);
            void AddValue(String name, DateTime value);
            void AddValue(String name, Decimal value);
            void AddValue(String name, Double value);
            void AddValue(String name, Single value);
            void AddValue(String name, Int32 value);
            void AddValue(String name, Int64 value);
            void AddValue(String name, Object value);
            void AddValue(String name, SByte value);
            void AddValue(String name, Int16 value);
            void AddValue(String name, UInt32 value);
            void AddValue(String name, UInt64 value);
            void AddValue(String name, UInt16 value);
            void AddValue(String name, Object value, Type type);

            [SecuritySafeCritical]
            void SetType(Type type);
        }

        /// <summary>
        /// Chosen once in the static constructor and shared by every call.
        /// </summary>
        static readonly Action<SerializationInfo, Action<ISerializationInfo>> _execute;

        static SerializationInfoBuilder()
        {
            if (LegacySerializationInfo.IsSupported)
                _execute = ExecuteLegacy;
            else
                _execute = ExecuteDirect;
        }

        /// <summary>
        /// Existing members are copied first and the callback appends to them. The finally block
        /// writes the arrays back into the target even if the callback throws, so values added
        /// before the exception are kept.
        /// </summary>
        static void ExecuteLegacy(SerializationInfo info, Action<ISerializationInfo> builder)
        {
            var new_info = new LegacySerializationInfo(info);
            try
            {
                builder(new_info);
            }
            finally
            {
                new_info.PushToInstance();
            }
        }

        static void ExecuteDirect(SerializationInfo info, Action<ISerializationInfo> builder)
        {
            builder(new DirectSerializationInfo(info));
        }

        /// <summary>
        /// Both arguments are checked before any work; everything else depends on the strategy in
        /// _execute.
        /// </summary>
        public static void Build(this SerializationInfo info, Action<ISerializationInfo> builder)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            _execute(info, builder);
        }

        /// <summary>
        /// A plain pass-through; duplicate names and null arguments are handled by
        /// SerializationInfo itself.
        /// </summary>
        sealed class DirectSerializationInfo : ISerializationInfo
        {
            readonly SerializationInfo _target;
            public String AssemblyName { get { return _target.AssemblyName; } set { _target.AssemblyName = value; } }
            public String FullTypeName { get { return _target.FullTypeName; } set { _target.FullTypeName = value; } }
            public Int32 MemberCount { get { return _target.MemberCount; } }
            public DirectSerializationInfo(SerializationInfo target)
            {
                _target = target;
            }
            public void AddValue(String name, Boolean value) { _target.AddValue(name, value); }
            public void AddValue(String name, Byte value) { _target.AddValue(name, value); }
            public void AddValue(String name, Char value) { _target.AddValue(name, value); }
            public void AddValue(String name, DateTime value) { _target.AddValue(name, value); }
            public void AddValue(String name, Decimal value) { _target.AddValue(name, value); }
            public void AddValue(String name, Double value) { _target.AddValue(name, value); }
            public void AddValue(String name, Single value) { _target.AddValue(name, value); }
            public void AddValue(String name, Int32 value) { _target.AddValue(name, value); }
            public void AddValue(String name, Int64 value) { _target.AddValue(name, value); }
            public void AddValue(String name, Object value) { _target.AddValue(name, value); }
            public void AddValue(String name, SByte value) { _target.AddValue(name, value); }
            public void AddValue(String name, Int16 value) { _target.AddValue(name, value); }
            public void AddValue(String name, UInt32 value) { _target.AddValue(name, value); }
            public void AddValue(String name, UInt64 value) { _target.AddValue(name, value); }
            public void AddValue(String name, UInt16 value) { _target.AddValue(name, value); }
            public void AddValue(String name, Object value, Type type) { _target.AddValue(name, value, type); }
            public void SetType(Type type) { _target.SetType(type); }
        }

        sealed class AccessibleList<T> : Collection<T>
        {
            /// <summary>
            /// The only constructor is Collection&lt;T&gt;'s default one, which backs Items with a
            /// List&lt;T&gt;, so this returns a fresh copy of exactly Count elements.
            /// </summary>
            public T[] Buffer { get { return (Items as T[]) ?? Items.ToArray(); } }
        }

        // We use a type-safe FieldAccessor so that the CLR verifier doesn't complain on reading/writing the fields
        // too
        struct FieldAccessor<TClass, TValue>
        {
            /// <summary>
            /// The compiled getter; it is null when the field was not found, which is what
            /// IsSupported tests.
            /// </summary>
            readonly Func<TClass, TValue> _get;
            readonly Action<TClass, TValue> _set;
            public TValue this[TClass instance] { get { return _get(instance); } set { _set(instance, value); } }
            public Boolean IsSupported { get { return _get != null; } }
            public FieldAccessor(String name)
            {
                var class_type = typeof(TClass);
                var value_type = typeof(TValue);

                // Only a non-public instance field of exactly type TValue counts; a missing field
                // or a different type leaves both delegates null.
                var field = class_type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null && field.FieldType == value_type)
                {
                    var inst = Expression.Parameter(class_type, "instance");
                    var val = Expression.Parameter(value_type, "instance");
                    var acc = Expression.Field(inst, field);

                    _get = Expression.Lambda<Func<TClass, TValue>>(acc, inst).Compile();

                    // Writes go through FieldInfo.SetValue with the value boxed, while reads use
                    // the compiled expression.
                    _set = (inst2, va) => field.SetValue(inst2, va);
                }
                else
                {
                    _get = null;
                    _set = null;
                }
            }
        }

        /// <summary>
        /// Keeps names, types and values in three parallel lists, where index i of each describes
        /// one member, plus a name set for duplicate checks.
        /// </summary>
        sealed class LegacySerializationInfo : ISerializationInfo
        {
            readonly AccessibleList<Object> _values = new AccessibleList<Object>();
            readonly AccessibleList<Type> _types = new AccessibleList<Type>();
            readonly AccessibleList<String> _names = new AccessibleList<String>();
            readonly HashSet<String> _memberNames = new HashSet<String>(StringComparer.Ordinal);
            readonly SerializationInfo _target;

            public String AssemblyName { get { return _target.AssemblyName; } set { _target.AssemblyName = value; } }
            public String FullTypeName { get { return _target.FullTypeName; } set { _target.FullTypeName = value; } }
            public Int32 MemberCount { get { return _target.MemberCount + _values.Count; } }

            /// <summary>
            /// Static, so the fields are looked up only once, when this type is first used.
            /// </summary>
            static FieldAccessor<SerializationInfo, Int32> si_currMember = new FieldAccessor<SerializationInfo, Int32>("m_currMember");
            static FieldAccessor<SerializationInfo, Object[]> si_data = new FieldAccessor<SerializationInfo, Object[]>("m_data");
            static FieldAccessor<SerializationInfo, String[]> si_members = new FieldAccessor<SerializationInfo, String[]>("m_members");
            static FieldAccessor<SerializationInfo, Type[]> si_types = new FieldAccessor<SerializationInfo, Type[]>("m_types");

            /// <summary>
            /// All four accessors must resolve; a single missing field sends every Build call down
            /// the direct path.
            /// </summary>
            public static Boolean IsSupported { get { return si_currMember.IsSupported && si_data.IsSupported && si_members.IsSupported && si_types.IsSupported; } }

            public LegacySerializationInfo(SerializationInfo target)
            {
                _target = target;

                // We copy the values from the target into elsewhere. Otherwise the destination will only have to contents of this
                // instance
                var enumerator = target.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    // Names already seen are skipped and the first value is kept, so the lists
                    // hold no duplicates before new values arrive.
                    if (_memberNames.Add(current.Name))
                    {
                        _values.Add(current.Value);
                        _types.Add(current.ObjectType);
                        _names.Add(current.Name);
                    }
                }
            }

            public void SetType(Type type)
            {
                _target.SetType(type);
            }

            public void PushToInstance()
            {
                // The count equals each array's length because Buffer copies exactly Count items;
                // the target's previous arrays are replaced, not extended.
                si_currMember[_target] = _values.Count;
                si_data[_target] = _values.Buffer;
                si_members[_target] = _names.Buffer;
                si_types[_target] = _types.Buffer;
            }

            public void AddValue(String name, Boolean value) { AddImpl(name, value); }
            public void AddValue(String name, Byte value) { AddImpl(name, value); }
            public void AddValue(String name, Char value) { AddImpl(name, value); }
            public void AddValue(String name, DateTime value) { AddImpl(name, value); }
            public void AddValue(String name, Decimal value) { AddImpl(name, value); }
            public void AddValue(String name, Double value) { AddImpl(name, value); }
            public void AddValue(String name, Single value) { AddImpl(name, value); }
            public void AddValue(String name, Int32 value) { AddImpl(name, value); }
            public void AddValue(String name, Int64 value) { AddImpl(name, value); }
            public void AddValue(String name, Object value) { AddImpl(name, value); }
            public void AddValue(String name, SByte value) { AddImpl(name, value); }
            public void AddValue(String name, Int16 value) { AddImpl(name, value); }
            public void AddValue(String name, UInt32 value) { AddImpl(name, value); }
            public void AddValue(String name, UInt64 value) { AddImpl(name, value); }
            public void AddValue(String name, UInt16 value) { AddImpl(name, value); }

            void AddImpl<T>(String name, T value)
            {
                // The static type T is recorded, not the runtime type: AddValue("n", 5) stores
                // typeof(Int32), and the Object overload stores typeof(Object) even when it is
                // passed a string.
                AddValue(name, value, typeof(T));
            }

            public void AddValue(String name, Object value, Type type)
            {
                // This validation matches that done in the legacy version, but the new one would be better
                // http://referencesource.microsoft.com/#mscorlib/system/runtime/serialization/serializationinfo.cs,938

                if (name == null)
                    throw new ArgumentNullException(nameof(name));
                if (type == null)
                    throw new ArgumentNullException(nameof(type));

                // The name set is updated before any list, so a duplicate throws while all three
                // lists stay unchanged and aligned.
                if (!_memberNames.Add(name))
                    throw new SerializationException(String.Format(Resources.Serialization_MemberAlreadyAdded, name));

                // The value may be null; only the name and type are required.
                _values.Add(value);
                _types.Add(type);
                _names.Add(name);
            }
        }
    }
}
