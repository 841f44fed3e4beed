/*
 * Writes an object graph to a stream in a compact tagged binary format and reads it back, as an
 * IFormatter. Serialize writes a type descriptor through WriteFullType before each value, then the
 * value itself: a primitive through PacketCoder, array bounds and elements, a member reference, or
 * the name, type and value of each SerializationInfo entry. Deserialize repeats each step in the
 * same order, reading the descriptor with ReadFullType and building complex objects through
 * DeserializationInfo.CreateInstance. Types, strings and members are written once and then
 * referred to by index. Both sides assign those indexes in order of first appearance, in tables
 * created fresh for each call. Static caches of compiled delegates and loaded assemblies are
 * shared by all instances and guarded by locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

namespace SourceCode.Runtime.Serialization
{
	public class FastBinaryFormatter : IFormatter
	{
		private StreamingContext _context;
		private readonly IFormatterConverter _formatterConverter;
		/// <summary>
		/// Used only when reading a complex type: it gets the first chance to resolve the name,
		/// before the named assembly is loaded.
		/// </summary>
		public SerializationBinder Binder { get; set; }
		public StreamingContext Context { get { return _context; } set { _context = value; } }
		public ISurrogateSelector SurrogateSelector { get; set; }

		public FastBinaryFormatter()
		{
			this.SurrogateSelector = new SurrogateSelector();
			_formatterConverter = new FormatterConverter();
		}

		#region Serialization

		/// <summary>
		/// Each top-level call starts with empty tables, so the indexes written are meaningful only
		/// within this one payload. A null graph becomes a single zero byte.
		/// </summary>
		public void Serialize(Stream serializationStream, object graph)
		{
			var tables = new SerializationTables(0);
			this.Serialize(serializationStream, graph, ref tables);
		}

		private void Serialize(Stream stream, object graph, ref SerializationTables tables)
		{
			if (graph == null)
			{
				PacketCoder.Encode(stream, (byte)0);
				return;
			}

			var t = graph.GetType();
			this.Serialize(stream, graph, t, ref tables);
		}

		/// <summary>
		/// Writes the descriptor for t first, then the value in a form picked by the order of the
		/// checks below. Deserialize makes the same checks in the same order.
		/// </summary>
		private void Serialize(Stream stream, object graph, Type t, ref SerializationTables tables)
		{
			if (graph == null)
			{
				PacketCoder.Encode(stream, (byte)0);
				return;
			}

			// Determine type code
			var typeCode = this.WriteFullType(stream, t, ref tables);

			var member = graph as MemberInfo;
			var type = graph as Type;
			// byte[] is tested before the general array branch, so it is written as one block
			// rather than element by element.
			if (t == typeof(byte[]))
			{
				PacketCoder.Encode(stream, (byte[])graph, false);
				return;
			}
			// Type is checked before MemberInfo because every Type is also a MemberInfo. A Type
			// graph writes the descriptor of its runtime type and then the descriptor of the type
			// it describes.
			if (type != null)
			{
				this.WriteFullType(stream, type, ref tables);
				return;
			}
			// Guid has TypeCode.Object, so without this branch it would fall through to the
			// SerializationInfo path.
			if (t == typeof(Guid))
			{
				PacketCoder.Encode(stream, ((Guid)graph).ToByteArray(), false);
				return;
			}
			if (member != null)
			{
				uint index;
				// A member seen before is written as its table index alone. A new member gets the
				// next index with the first-occurrence flag (the third new member is (2<<4)|0x05 =
				// 0x25) and then falls through to the default case, which writes its data.
				if (tables.Members.TryGetValue(member, out index))
				{
					EncodeTag(stream, index, true, false, false, false);
					return;
				}
				else
				{
					index = (uint)tables.Members.Count;
					tables.Members.Add(member, index);
					EncodeTag(stream, index, true, false, true, false);
				}
			}
			else if (t.IsEnum)
			{
				// An enum keeps its own type descriptor, because WriteTypePart never treats an
				// enum as simple. Its value is written as the underlying integer, chosen by
				// switching on the underlying TypeCode.
				t = Enum.GetUnderlyingType(t);
				typeCode = Type.GetTypeCode(t);
				graph = Convert.ChangeType(graph, t);
			}
			else if (t.IsArray)
			{
				var arr = (Array)graph;
				// For each dimension the lower bound and then the length are written as uint.
				// Elements follow in enumeration order, last index fastest, each with its own
				// descriptor so mixed element types are kept. An int[2,3] writes 0,2,0,3 and then
				// six elements.
				for (var i = 0; i < arr.Rank; i++)
				{
					var lower = arr.GetLowerBound(i);
					PacketCoder.Encode(stream, (uint)lower);
					PacketCoder.Encode(stream, (uint)arr.GetLength(i));
				}
				foreach (var item in arr)
					this.Serialize(stream, item, item == null ? null : item.GetType(), ref tables);
				return;
			}
			switch (typeCode)
			{
				case TypeCode.Boolean:
					PacketCoder.Encode(stream, (bool)graph);
					break;
				case TypeCode.Byte:
					PacketCoder.Encode(stream, (byte)graph);
					break;
				case TypeCode.Char:
					PacketCoder.Encode(stream, (char)graph);
					break;
				// Nothing follows the descriptor; the reader returns DBNull.Value without reading.
				case TypeCode.DBNull:
					break;
				case TypeCode.DateTime:
					PacketCoder.Encode(stream, (DateTime)graph);
					break;
				case TypeCode.Decimal:
					PacketCoder.Encode(stream, (decimal)graph);
					break;
				case TypeCode.Double:
					PacketCoder.Encode(stream, (double)graph);
					break;
				case TypeCode.Int16:
					PacketCoder.Encode(stream, (short)graph);
					break;
				case TypeCode.Int32:
					PacketCoder.Encode(stream, (int)graph);
					break;
				case TypeCode.Int64:
					PacketCoder.Encode(stream, (long)graph);
					break;
				case TypeCode.SByte:
					PacketCoder.Encode(stream, (sbyte)graph);
					break;
				case TypeCode.Single:
					PacketCoder.Encode(stream, (float)graph);
					break;
				case TypeCode.String:
					PacketCoder.Encode(stream, (string)graph);
					break;
				case TypeCode.UInt16:
					PacketCoder.Encode(stream, (ushort)graph);
					break;
				case TypeCode.UInt32:
					PacketCoder.Encode(stream, (uint)graph);
					break;
				case TypeCode.UInt64:
					PacketCoder.Encode(stream, (ulong)graph);
					break;
				default:
					// Any other type is written as a member count, then a name, a type and a value
					// for each SerializationInfo entry.
					var si = GetSerializationInfo(graph, t);
					PacketCoder.Encode(stream, (uint)si.MemberCount);
					var enumerator = si.GetEnumerator();
					while (enumerator.MoveNext())
					{
						var entry = enumerator.Current;
						this.EncodeString(stream, entry.Name, ref tables);

						// A null value has no runtime type, so the entry's declared type is
						// written. Serialize then writes the value, which starts with its own
						// descriptor, or a zero byte for null. ReadComplexValue reads both
						// descriptors in the same order.
						var entryType = entry.Value == null ? entry.ObjectType : entry.Value.GetType();
						this.WriteFullType(stream, entryType, ref tables);
						this.Serialize(stream, entry.Value, entryType, ref tables);
					}
					break;
			}
		}

		/// <summary>
		/// Compiled GetObjectData calls, keyed by runtime type. A null entry records that the type
		/// was checked and has no such public method.
		/// </summary>
		private static readonly Dictionary<RuntimeTypeHandle, Action<object, SerializationInfo, StreamingContext>> _duckTypedSerializerMethods = new Dictionary<RuntimeTypeHandle, Action<object, SerializationInfo, StreamingContext>>();
		/// <summary>
		/// Set only when SerializationInfo's private storage fields are found. It lets
		/// ReadComplexValue hand prepared arrays to a SerializationInfo instead of calling AddValue
		/// for each entry.
		/// </summary>
		private static Action<SerializationInfo, string[], Type[], object[]> _resizeSerializationInfo;
		/// <summary>
		/// Records a name's position in SerializationInfo's private lookup, so values placed
		/// through _resizeSerializationInfo can still be found by name. It does nothing when that
		/// field is absent.
		/// </summary>
		private static Action<SerializationInfo, string, int>  _bindSerializationNameToIndex;
		static FastBinaryFormatter()
		{
			var members = typeof(SerializationInfo).GetField("m_members", BindingFlags.NonPublic | BindingFlags.Instance);
			var data = typeof(SerializationInfo).GetField("m_data", BindingFlags.NonPublic | BindingFlags.Instance);
			var types = typeof(SerializationInfo).GetField("m_types", BindingFlags.NonPublic | BindingFlags.Instance);
			var memberCount = typeof(SerializationInfo).GetField("m_currMember", BindingFlags.NonPublic | BindingFlags.Instance);
			var nameToIndex = typeof(SerializationInfo).GetField("m_nameToIndex", BindingFlags.NonPublic | BindingFlags.Instance);
			// All four fields are needed to replace the storage consistently. m_currMember is set
			// to the array length so that every slot counts as filled.
			if (members != null && data != null && types != null && memberCount != null)
			{
				_resizeSerializationInfo = (si, s, t, o) =>
				{
					members.SetValue(si, s);
					data.SetValue(si, o);
					types.SetValue(si, t);
					memberCount.SetValue(si, s.Length);
				};
			}
			else
				_resizeSerializationInfo = null;

			if (nameToIndex != null)
			{
				_bindSerializationNameToIndex = (si, name, index) =>
				{
					var dic = (Dictionary<string, int>)nameToIndex.GetValue(si);
					dic[name] = index;
				};
			}
			else
				_bindSerializationNameToIndex = (si, name, index) => { /* defaults to no-op */};
		}

		/// <summary>
		/// Builds the SerializationInfo for graph by trying, in order: a cached compiled
		/// GetObjectData delegate; ISerializable; a public GetObjectData(SerializationInfo,
		/// StreamingContext) on a [Serializable] type that need not implement ISerializable; and
		/// finally the serializable members from FormatterServices.
		/// </summary>
		private SerializationInfo GetSerializationInfo(object graph, Type t)
		{
			var graphType = graph == null ? null : graph.GetType();
			var si = new SerializationInfo(t, _formatterConverter);
			var serializable = graph as ISerializable;
			var found = false;
			Action<object, SerializationInfo, StreamingContext> method = null;
			if (graphType != null)
			{
				lock (_duckTypedSerializerMethods)
					found = _duckTypedSerializerMethods.TryGetValue(graphType.TypeHandle, out method);
			}
			if (method != null)
			{
				method(graph, si, _context);
				return si;
			}
			else if (serializable != null)
			{
				serializable.GetObjectData(si, _context);
				return si;
			}
			else if (!found && graphType != null && graphType.GetCustomAttributes(typeof(SerializableAttribute), true).Length > 0)
			{
				var getObjectDataMethod = graphType.GetMethod("GetObjectData", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
				if (getObjectDataMethod != null)
				{
					// Compiles obj => ((graphType)obj).GetObjectData(si, sc) once and caches it,
					// so later graphs of the same type take the first branch.
					var objParam = Expression.Parameter(typeof(object), "obj");
					var siParam = Expression.Parameter(typeof(SerializationInfo), "si");
					var scParam = Expression.Parameter(typeof(StreamingContext), "sc");
					var getObjectData = Expression.Call(Expression.Convert(objParam, graphType), getObjectDataMethod, siParam, scParam);
					var lambda = Expression.Lambda<Action<object, SerializationInfo, StreamingContext>>(getObjectData, objParam, siParam, scParam).Compile();

					lock (_duckTypedSerializerMethods)
						_duckTypedSerializerMethods[graphType.TypeHandle] = lambda;

					lambda(graph, si, _context);
					return si;
				}
				else
				{
					lock (_duckTypedSerializerMethods)
						_duckTypedSerializerMethods[graphType.TypeHandle] = null;
				}
			}

			// Each serializable member's current value is added under its member name. Its type is
			// the field or property declaration rather than the value, so a null value still has a
			// type.
			var mi = FormatterServices.GetSerializableMembers(t, _context);
			var obj = FormatterServices.GetObjectData(graph, mi);
			for (var i = 0; i < mi.Length; i++)
			{
				var o = obj[i];
				var m = mi[i];
				Type mType;
				if (m is FieldInfo)
					mType = ((FieldInfo)m).FieldType;
				else if (m is PropertyInfo)
					mType = ((PropertyInfo)m).PropertyType;
				else if (o == null)
					mType = typeof(object);
				else
					mType = o.GetType();
				si.AddValue(m.Name, o, mType);
			}
			return si;
		}

		/// <summary>
		/// Writes a type descriptor recursively and returns the TypeCode that Serialize switches
		/// on; every non-primitive type returns Object. A null type writes zero, which ReadFullType
		/// reads back as null because the value flag is clear.
		/// </summary>
		private TypeCode WriteFullType(Stream stream, Type t, ref SerializationTables tables)
		{
			if (t == null)
			{
				PacketCoder.Encode(stream, (byte)0);
				return TypeCode.Object;
			}

			// A closed generic such as List<int> is written as the List<> definition followed by
			// one full descriptor per argument. ReadFullType sees the generic definition and reads
			// that many arguments.
			if (t.IsGenericType && !t.IsGenericTypeDefinition)
			{
				// Write type and then arguments
				WriteTypePart(stream, t.GetGenericTypeDefinition(), ref tables);
				foreach (var genericArg in t.GetGenericArguments())
					WriteFullType(stream, genericArg, ref tables);
				return TypeCode.Object;
			}

			// An open definition writes a zero for each argument. Each zero reads back as null,
			// which keeps the definition open.
			if (t.IsGenericTypeDefinition)
			{
				// Write definition and then empty arguments
				var definitionCode = this.WriteTypePart(stream, t, ref tables);
				foreach (var genericArg in t.GetGenericArguments())
					WriteFullType(stream, null, ref tables);
				return definitionCode;
			}

			// The rank goes into the tag with the value and array flags, followed by the element
			// type. For int[,] that is (2<<4)|0x09 = 41, then the Int32 descriptor.
			if (t.IsArray)
			{
				EncodeTag(stream, (ulong)t.GetArrayRank(), true, false, false, true);
				this.WriteFullType(stream, t.GetElementType(), ref tables);
				return TypeCode.Object;
			}

			return this.WriteTypePart(stream, t, ref tables);
		}

		/// <summary>
		/// Primitives and string are written as their TypeCode with the simple flag, so Int32 (9)
		/// becomes (9&lt;&lt;4)|0x03 = 147. All other types, enums included, use the type table.
		/// The first use writes a new index with the first flag, then the assembly name and full
		/// name through the string table; later uses write only the index.
		/// </summary>
		private TypeCode WriteTypePart(Stream stream, Type t, ref SerializationTables tables)
		{
			var typeCode = Type.GetTypeCode(t);
			if (!t.IsEnum)
			{
				switch (typeCode)
				{
					case TypeCode.DBNull:
					case TypeCode.Boolean:
					case TypeCode.Char:
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
					case TypeCode.DateTime:
					case TypeCode.String:
						this.EncodeTag(stream, (ulong)typeCode, true, true, false, false);
						return typeCode;
				}
			}

			uint index;
			var type = t.TypeHandle;
			if (tables.Types.TryGetValue(type, out index))
			{
				this.EncodeTag(stream, index, true, false, false, false);
			}
			else
			{
				index = (uint)tables.Types.Count;
				tables.Types.Add(type, index);
				this.EncodeTag(stream, index, true, false, true, false);
				this.EncodeString(stream, t.Assembly.FullName, ref tables);
				this.EncodeString(stream, t.FullName, ref tables);
			}

			return typeCode;
		}

		/// <summary>
		/// Descriptor strings and member names are stored in the string table. Null writes a bare
		/// 0, which can't be mistaken for an index because every index tag has the value flag;
		/// index 0 on first use is 0x05.
		/// </summary>
		private void EncodeString(Stream stream, string value, ref SerializationTables tables)
		{
			if (value == null)
			{
				this.EncodeTag(stream, 0, false, false, false, false);
				return;
			}

			uint index;
			if (tables.Strings.TryGetValue(value, out index))
			{
				this.EncodeTag(stream, index, true, false, false, false);
				return;
			}

			index = (uint)tables.Strings.Count;
			tables.Strings.Add(value, index);
			this.EncodeTag(stream, index, true, false, true, false);
			PacketCoder.Encode(stream, value);
		}

		/// <summary>
		/// Puts the value in the upper bits and four flags in the low nibble: 0x01 has a value,
		/// 0x02 simple TypeCode, 0x04 first occurrence with its definition following, 0x08 array
		/// rank. The readers test the same bits and shift right by 4.
		/// </summary>
		private void EncodeTag(Stream output, ulong type, bool hasValue, bool isSimple, bool isFirst, bool isArray)
		{
			type <<= 4;
			if (hasValue)
				type |= 0x01;
			if (isSimple)
				type |= 0x02;
			if (isFirst)
				type |= 0x04;
			if (isArray)
				type |= 0x08;
			PacketCoder.Encode(output, type);
		}

		/// <summary>
		/// Two nulls count as equal. Otherwise the arrays must have equal length and equal bytes.
		/// </summary>
		private static bool CompareByteArrays(byte[] a, byte[] b)
		{
			if (a == null && b == null)
				return true;
			if (a == null || b == null)
				return false;
			if (a.Length != b.Length)
				return false;

			for (var i = 0; i < a.Length; i++)
				if (a[i] != b[i])
					return false;
			return true;
		}

		private static readonly byte[] _bclToken = new byte[] { 0xb7, 0x7a, 0x5c, 0x56, 0x19, 0x34, 0xe0, 0x89 };
		/// <summary>
		/// Returns null instead of throwing, so LoadAssembly can try several versions in a row.
		/// </summary>
		private static Assembly TryLoadAssembly(AssemblyName name)
		{
			try
			{
				return Assembly.Load(name);
			}
			catch
			{
				return null;
			}
		}

		private static readonly bool _clr20 = typeof(string).Assembly.ImageRuntimeVersion.StartsWith("v2.0.");
		private static Dictionary<string, Assembly> _assemblies = new Dictionary<string, Assembly>();
		/// <summary>
		/// Loads an assembly by its full name and caches each success under that exact string. If
		/// loading fails on a v2.0 runtime, and the name asks for a major version above 2 with a
		/// public key token equal to _bclToken, it retries with versions 2.0, 3.0 and 3.5 in that
		/// order. If none loads, the original exception is rethrown. Failures are not cached, so a
		/// later call tries again.
		/// </summary>
		private static Assembly LoadAssembly(string assemblyName)
		{
			lock (_assemblies)
			{
				Assembly assembly;
				if (_assemblies.TryGetValue(assemblyName, out assembly))
					return assembly;

				try
				{
					assembly = Assembly.Load(assemblyName);
				}
				catch
				{
					var name = new AssemblyName(assemblyName);
					if (_clr20 && name.Version.Major > 2 && CompareByteArrays(name.GetPublicKeyToken(), _bclToken))
					{
						name.Version = new Version(2, 0, 0, 0);
						assembly = TryLoadAssembly(name);
						if (assembly == null)
						{
							name.Version = new Version(3, 0, 0, 0);
							assembly = TryLoadAssembly(name);
						}
						if (assembly == null)
						{
							name.Version = new Version(3, 5, 0, 0);
							assembly = TryLoadAssembly(name);
						}
					}
					if (assembly == null)
						throw;
				}
				_assemblies.Add(assemblyName, assembly);
				return assembly;
			}
		}
		#endregion Serialization

		#region Deserialization

		/// <summary>
		/// Starts with empty tables, matching the fresh tables that Serialize creates.
		/// </summary>
		public object Deserialize(Stream serializationStream)
		{
			var tables = new DeserializationTables(0);
			return this.Deserialize(serializationStream, null, ref tables);
		}

		/// <summary>
		/// Reads one value: its descriptor, then a body whose form is chosen by the same order of
		/// checks Serialize uses. typeHint is passed on to ReadComplexValue, which creates the
		/// instance from it when present.
		/// </summary>
		private object Deserialize(Stream stream, Type typeHint, ref DeserializationTables tables)
		{
			var t = this.ReadFullType(stream, ref tables);
			if (t == null)
				return null;

			object obj;
			// An enum body is its underlying integer. A non-primitive underlying type makes
			// ReadSimpleValue return null, which is reported as invalid data.
			if (t.IsEnum)
			{
				var et = Enum.GetUnderlyingType(t);
				var el = this.ReadSimpleValue(stream, Type.GetTypeCode(et));
				if (el == null)
					throw new InvalidDataException();
				return Enum.ToObject(t, el);
			}

			// ReadSimpleValue returns null for every non-primitive TypeCode, so a non-null result
			// means the value is complete.
			obj = this.ReadSimpleValue(stream, Type.GetTypeCode(t));
			if (obj != null)
				return obj;

			// Checked before MemberInfo because Type derives from it. The body is a second
			// descriptor.
			if (typeof(Type).IsAssignableFrom(t))
				return this.ReadFullType(stream, ref tables);

			if (typeof(MemberInfo).IsAssignableFrom(t))
			{
				// A first occurrence (0x04) is followed by the member's serialization data and
				// fills its slot in the member table. Otherwise the tag holds the index of a
				// member read earlier.
				var l = PacketCoder.DecodeUInt64(stream);
				if ((l & 0x04) == 0x04)
				{
					l >>= 4;
					var m = (MemberInfo)ReadComplexValue(stream, t, typeHint, ref tables);
					SetTable(tables.Members, (int)l, m);
					return m;
				}
				else
				{
					l >>= 4;
					return tables.Members[(int)l];
				}
			}

			if (t == typeof(Guid))
				return new Guid(PacketCoder.DecodeBytes(stream));

			if (t == typeof(byte[]))
				return PacketCoder.DecodeBytes(stream);

			if (t.IsArray)
			{
				var rank = t.GetArrayRank();
				if (rank == 1)
				{
					// A one-dimensional array reads its lower bound, then its length, and fills
					// elements upward from the lower bound.
					var ai = (int)PacketCoder.DecodeUInt32(stream);
					var al = (int)PacketCoder.DecodeUInt32(stream);
					var arr = Array.CreateInstance(t.GetElementType(), new[] { al }, new[] { ai });
					for (var i = 0; i < arr.Length; i++)
						arr.SetValue(Deserialize(stream, null, ref tables), ai + i);
					return arr;
				}
				else
				{
					var li = new int[rank]; // lengths
					var ll = new int[rank]; // lower bounds
					for (var i = 0; i < rank; i++)
					{
						var ai = (int)PacketCoder.DecodeUInt32(stream);
						var al = (int)PacketCoder.DecodeUInt32(stream);
						li[i] = al;
						ll[i] = ai;
					}
					var arr = Array.CreateInstance(t.GetElementType(), li, ll);
					var indices = new int[rank];
					// Starts the indices at the lower bounds: rank ints, 4 bytes each.
					Buffer.BlockCopy(ll, 0, indices, 0, rank * 4);
					for (var i = 0; i < arr.Length; i++)
					{
						arr.SetValue(Deserialize(stream, null, ref tables), indices);
						// Steps through the indices like an odometer, last dimension fastest, the
						// same order Serialize enumerated. For lengths [2,3] and zero bounds the
						// order is (0,0),(0,1),(0,2); then index 1 reaches 3, resets to 0 and
						// carries, giving (1,0).
						indices[rank - 1]++;
						var r = rank - 1;
						while (r > 0 && indices[r] >= (li[r] + ll[r]))
						{
							indices[r] = ll[r];
							r--;
							indices[r]++;
						}
					}
					return arr;
				}
			}

			return this.ReadComplexValue(stream, t, typeHint, ref tables);
		}

		/// <summary>
		/// Builds instances from a filled SerializationInfo and caches one factory per type. The
		/// lookup runs under a lock; the factory runs outside it.
		/// </summary>
		private static class DeserializationInfo
		{
			private static readonly Dictionary<Type, Func<SerializationInfo, StreamingContext, object>> _constructors = new Dictionary<Type, Func<SerializationInfo, StreamingContext, object>>();
			private static readonly Type[] _ctorArgs = new Type[] { typeof(SerializationInfo), typeof(StreamingContext) };
			private static readonly Type _memberInfoSerializationHolder = Type.GetType("System.Reflection.MemberInfoSerializationHolder");
			private static readonly FieldInfo _mish_m_memberName = _memberInfoSerializationHolder.GetField("m_memberName", BindingFlags.NonPublic | BindingFlags.Instance);
			private static readonly FieldInfo _mish_m_reflectedType = _memberInfoSerializationHolder.GetField("m_reflectedType", BindingFlags.NonPublic | BindingFlags.Instance);
			private static readonly FieldInfo _mish_m_signature = _memberInfoSerializationHolder.GetField("m_signature", BindingFlags.NonPublic | BindingFlags.Instance);
			private static readonly FieldInfo _mish_m_signature2 = _memberInfoSerializationHolder.GetField("m_signature2", BindingFlags.NonPublic | BindingFlags.Instance);
			private static readonly FieldInfo _mish_m_memberType = _memberInfoSerializationHolder.GetField("m_memberType", BindingFlags.NonPublic | BindingFlags.Instance);
			private static readonly FieldInfo _mish_m_info = _memberInfoSerializationHolder.GetField("m_info", BindingFlags.NonPublic | BindingFlags.Instance);

			public static object CreateInstance(Type type, SerializationInfo info, StreamingContext context)
			{
				Func<SerializationInfo, StreamingContext, object> ctor;
				lock (_constructors)
				{
					if (!_constructors.TryGetValue(type, out ctor))
					{
						var ctorInfo = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, CallingConventions.Any, _ctorArgs, null);
						// MemberInfo types are rebuilt through MemberInfoSerializationHolder,
						// whose GetRealObject resolves the actual member.
						if (typeof(MemberInfo).IsAssignableFrom(type))
						{
							// When all the holder's private fields are found, the factory fills an
							// uninitialized holder directly from the entries. AssemblyName and
							// ClassName are required, and the type is loaded through LoadAssembly
							// so its version retry applies. m_signature2 is optional.
							if (_mish_m_memberName != null && _mish_m_reflectedType != null && _mish_m_signature != null && _mish_m_memberType != null && _mish_m_info != null)
							{
								ctor = (si, sc) =>
								{
									var o = FormatterServices.GetUninitializedObject(_memberInfoSerializationHolder);

									string assemblyName = null;
									string className = null;
									string memberName = null;
									string signature = null;
									string signature2 = null;
									var memberType = MemberTypes.Custom;
									var enumerator = si.GetEnumerator();
									while (enumerator.MoveNext())
									{
										var e = enumerator.Current;
										switch (e.Name)
										{
											case "AssemblyName":
												assemblyName = (string)e.Value;
												break;
											case "ClassName":
												className = (string)e.Value;
												break;
											case "Name":
												memberName = (string)e.Value;
												break;
											case "Signature":
												signature = (string)e.Value;
												break;
											case "Signature2":
												signature2 = (string)e.Value;
												break;
											case "MemberType":
												memberType = (MemberTypes)e.Value;
												break;
										}
									}

									if (assemblyName == null || className == null)
										throw new SerializationException();
									var type2 = LoadAssembly(assemblyName).GetType(className, true, false);

									_mish_m_reflectedType.SetValue(o, type2);
									_mish_m_memberName.SetValue(o, memberName);
									_mish_m_signature.SetValue(o, signature);
									if (_mish_m_signature2 != null)
										_mish_m_signature2.SetValue(o, signature2);
									_mish_m_memberType.SetValue(o, memberType);
									_mish_m_info.SetValue(o, si);

									return ((IObjectReference)o).GetRealObject(sc);
								};
							}
							else
							{
								// Otherwise the holder's own (SerializationInfo, StreamingContext)
								// constructor is compiled into new holder(info,
								// context).GetRealObject(context).
								ctorInfo = _memberInfoSerializationHolder.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, CallingConventions.Any, _ctorArgs, null);
								var infoParam = Expression.Parameter(typeof(SerializationInfo), "info");
								var contextParam = Expression.Parameter(typeof(StreamingContext), "context");
								var newObj = Expression.New(ctorInfo, infoParam, contextParam);
								var getRealObject = Expression.Call(newObj, "GetRealObject", null, contextParam);
								var lambda = Expression.Lambda<Func<SerializationInfo, StreamingContext, object>>(getRealObject, infoParam, contextParam).Compile();
								_constructors.Add(type, ctor = lambda);
							}
						}
						else if (ctorInfo == null)
						{
							var members = FormatterServices.GetSerializableMembers(type);
							_constructors.Add(type, ctor = (si, sc) =>
							{
								var o = FormatterServices.GetSafeUninitializedObject(type);
								var infoValues = new object[si.MemberCount];
								var index = 0;
								var enumerator = si.GetEnumerator();
								while (enumerator.MoveNext())
								{
									var e = enumerator.Current;
									// Entries may arrive in a different order from the members
									// array, so the matching member is swapped into the current
									// slot. The cached lambda keeps this array, so the order
									// persists to later calls. With members a,b,c and entries
									// c,a,b, the array becomes c,b,a and then c,a,b.
									if (members[index].Name != e.Name)
									{
										for (var i = 0; i < members.Length; i++)
										{
											if (members[i].Name == e.Name)
											{
												var t = members[i];
												members[i] = members[index];
												members[index] = t;
												break;
											}
										}
									}
									infoValues[index++] = e.Value;
								}
								FormatterServices.PopulateObjectMembers(o, members, infoValues);
								return o;
							});
						}
						else
						{
							// A type that has the constructor gets a compiled call to it, boxed to
							// object.
							var infoParam = Expression.Parameter(typeof(SerializationInfo), "info");
							var contextParam = Expression.Parameter(typeof(StreamingContext), "context");
							var newObj = Expression.Convert(Expression.New(ctorInfo, infoParam, contextParam), typeof(object));
							var lambda = Expression.Lambda<Func<SerializationInfo, StreamingContext, object>>(newObj, infoParam, contextParam).Compile();
							_constructors.Add(type, ctor = lambda);
						}
					}
				}
				return ctor(info, context);
			}
		}

		/// <summary>
		/// Writer-side tables that map each type, string and member to the index given at its first
		/// write. The struct holds only dictionary references, so a copy still uses the same
		/// tables.
		/// </summary>
		private struct SerializationTables
		{
			public readonly Dictionary<RuntimeTypeHandle, uint> Types;
			public readonly Dictionary<string, uint> Strings;
			public readonly Dictionary<MemberInfo, uint> Members;

			public SerializationTables(byte p)
			{
				this.Types = new Dictionary<RuntimeTypeHandle, uint>(RuntimeTypeHandleEqualityComparer.Default);
				this.Strings = new Dictionary<string, uint>();
				this.Members = new Dictionary<MemberInfo, uint>();
			}
		}

		/// <summary>
		/// Reader-side tables, where list position equals the writer's index. SetTable fills them
		/// when a first-occurrence tag arrives.
		/// </summary>
		private struct DeserializationTables
		{
			public readonly List<Type> Types;
			public readonly List<string> Strings;
			public readonly List<MemberInfo> Members;

			public DeserializationTables(byte p)
			{
				this.Types = new List<Type>();
				this.Strings = new List<string>();
				this.Members = new List<MemberInfo>();
			}
		}


		/// <summary>
		/// Reads the member count, then a name, a descriptor and a value for each entry, in the
		/// order Serialize's default case wrote them, and creates the object from typeHint or t.
		/// With _resizeSerializationInfo, the three arrays are installed in si before they are
		/// filled. si stores only their references, so later writes into the arrays fill si, and
		/// each name is bound to its index so lookups by name work.
		/// </summary>
		private object ReadComplexValue(Stream stream, Type t, Type typeHint, ref DeserializationTables tables)
		{
			var si = new SerializationInfo(t, _formatterConverter);
			var count = (int)PacketCoder.DecodeUInt32(stream);
			if (_resizeSerializationInfo != null)
			{
				var names = new string[count];
				var types = new Type[count];
				var values = new object[count];
				_resizeSerializationInfo(si, names, types, values);
				for (var i = 0; i < count; i++)
				{
					var name = names[i] = this.ReadString(stream, ref tables);
					var type = types[i] = this.ReadFullType(stream, ref tables);
					var nameValue = values[i] = this.Deserialize(stream, type, ref tables);
					_bindSerializationNameToIndex(si, name, i);
					// A null descriptor gives the slot no type, so the value's runtime type is
					// used, or object when the value is null.
					if (type == null)
						type = types[i] = nameValue == null ? typeof(object) : nameValue.GetType();
				}
			}
			else
			{
				for (var i = 0; i < count; i++)
				{
					var name = this.ReadString(stream, ref tables);
					var type = this.ReadFullType(stream, ref tables);
					var nameValue = this.Deserialize(stream, type, ref tables);
					si.AddValue(name, nameValue, type == null ? nameValue == null ? typeof(object) : nameValue.GetType() : type);
				}
			}

			return DeserializationInfo.CreateInstance(typeHint ?? t, si, _context);
		}

		/// <summary>
		/// Decodes a primitive by TypeCode; DBNull reads nothing. Returns null for Object, Empty
		/// and any other code, which callers take to mean non-primitive.
		/// </summary>
		private object ReadSimpleValue(Stream stream, TypeCode tc)
		{
			switch (tc)
			{
				case TypeCode.Boolean:
					return PacketCoder.DecodeBoolean(stream);
				case TypeCode.Byte:
					return PacketCoder.DecodeByte(stream);
				case TypeCode.Char:
					return PacketCoder.DecodeChar(stream);
				case TypeCode.DBNull:
					return DBNull.Value;
				case TypeCode.DateTime:
					return PacketCoder.DecodeDateTime(stream);
				case TypeCode.Decimal:
					return PacketCoder.DecodeDecimal(stream);
				case TypeCode.Double:
					return PacketCoder.DecodeDouble(stream);
				case TypeCode.Int16:
					return PacketCoder.DecodeInt16(stream);
				case TypeCode.Int32:
					return PacketCoder.DecodeInt32(stream);
				case TypeCode.Int64:
					return PacketCoder.DecodeInt64(stream);
				case TypeCode.SByte:
					return PacketCoder.DecodeSByte(stream);
				case TypeCode.Single:
					return PacketCoder.DecodeSingle(stream);
				case TypeCode.String:
					return PacketCoder.DecodeString(stream);
				case TypeCode.UInt16:
					return PacketCoder.DecodeUInt16(stream);
				case TypeCode.UInt32:
					return PacketCoder.DecodeUInt32(stream);
				case TypeCode.UInt64:
					return PacketCoder.DecodeUInt64(stream);
			}

			return null;
		}

		/// <summary>
		/// Reverses WriteFullType. A clear value flag means null; otherwise the 0x08 and 0x02 flags
		/// pick the array, simple or complex case.
		/// </summary>
		private Type ReadFullType(Stream stream, ref DeserializationTables tables)
		{
			var l = PacketCoder.DecodeUInt64(stream);
			if ((l & 0x01) != 0x01)
				return null;

			var index = (int)(l >> 4);
			if ((l & 0x08) == 0x08)
			{
				// array
				var arrayType = this.ReadFullType(stream, ref tables);
				// Rank 1 uses MakeArrayType(), so the result is a vector type such as int[], not
				// the multi-dimensional type that MakeArrayType(1) gives.
				if (index == 1)
					return arrayType.MakeArrayType();
				return arrayType.MakeArrayType(index);
			}
			else if ((l & 0x02) == 0x02)
			{
				// simple type
				switch ((TypeCode)index)
				{
					case TypeCode.Boolean:
						return typeof(bool);
					case TypeCode.Byte:
						return typeof(byte);
					case TypeCode.Char:
						return typeof(char);
					case TypeCode.DBNull:
						return typeof(DBNull);
					case TypeCode.DateTime:
						return typeof(DateTime);
					case TypeCode.Decimal:
						return typeof(decimal);
					case TypeCode.Double:
						return typeof(double);
					case TypeCode.Int16:
						return typeof(short);
					case TypeCode.Int32:
						return typeof(int);
					case TypeCode.Int64:
						return typeof(long);
					case TypeCode.SByte:
						return typeof(sbyte);
					case TypeCode.Single:
						return typeof(float);
					case TypeCode.String:
						return typeof(string);
					case TypeCode.UInt16:
						return typeof(ushort);
					case TypeCode.UInt32:
						return typeof(uint);
					case TypeCode.UInt64:
						return typeof(ulong);
					default:
						throw new InvalidDataException();
				}
			}
			else
			{
				// complex type
				Type t;
				// A first occurrence carries the assembly name and the full name. Binder is asked
				// first, then the assembly is loaded and searched. The type is stored at the
				// writer's index for later references.
				if ((l & 0x04) == 0x04)
				{
					var asmName = this.ReadString(stream, ref tables);
					var name = this.ReadString(stream, ref tables);
					Type boundType = null;
					var binder = this.Binder;
					if (binder != null)
						boundType = binder.BindToType(asmName, name);
					t = boundType ?? FormatterServices.GetTypeFromAssembly(LoadAssembly(asmName), name);
					SetTable(tables.Types, index, t);
				}
				else
				{
					t = tables.Types[index];
				}

				if (t.IsGenericTypeDefinition)
				{
					// Read generic arguments
					var genericArgs = t.GetGenericArguments();
					for (var i = 0; i < genericArgs.Length; i++)
						genericArgs[i] = this.ReadFullType(stream, ref tables);
					// An open definition was written with empty arguments and stays open.
					if (Array.IndexOf(genericArgs, null) < 0)
						t = t.MakeGenericType(genericArgs);
				}
				return t;
			}
		}

		/// <summary>
		/// Reverses EncodeString. 0 means null; a first-occurrence tag is followed by the text,
		/// which is stored; any other tag is looked up by its index.
		/// </summary>
		private string ReadString(Stream stream, ref DeserializationTables tables)
		{
			var l = PacketCoder.DecodeUInt64(stream);
			if (l == 0)
				return null;

			var index = (int)(l >> 4);
			string s;
			if ((l & 0x04) == 0x04)
			{
				s = PacketCoder.DecodeString(stream);
				SetTable(tables.Strings, index, s);
			}
			else
				s = tables.Strings[index];

			return s;
		}

		/// <summary>
		/// Pads with null so that a slot past the end can be set. Indexes arrive in the order the
		/// writer assigned them, so in practice this appends.
		/// </summary>
		private static void SetTable<T>(List<T> list, int index, T value) where T : class
		{
			while (list.Count <= index)
				list.Add(null);
			list[index] = value;
		}
		#endregion Deserialization
	}
}
