using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Represents a namespace in a recognized format, where only particular references to properties can change as the object
	/// changes location in the logical space.
	/// <para/>
	/// In this format, a namespace is composed of simple segments. The root namespace of the property/item indicated in the
	/// namespace is represente by the lef tmost segment. Each other segment is a property under that root namespace. As we go
	/// from left to right (or from top to bottom), we are going deeper in the hierarchy of namespaces. The last segment, but the
 	/// last segment can optionally indicate an item within the completed property from the previous segment.
	/// </summary>
	/// <remarks>
	/// The formal namespace is useful for implementing references that persist the target lookup path in the model, but on the
	/// fly allow finding the target regardless of whether it has been moved to a different part of the model.
	/// <para>
	/// For example, if an <see cref="IParameter"/> is defined as a sub-parameter of <see cref="IProcess"/> X, the namespace of
	/// its instance in the 'Parameters' property will be "ProcessDefinition/Parameters".<seealso cref="ProcessDefinitionParameterRef"/>
	/// can encapsulate this as such, and by that detect the object faster. The formal namespace can add to this mechanism, by
	/// allowing the sub-parameter to change its position within the 'Parameters' collection, or even allow it to move to a
	/// different namespace entirely, and still allow the <see cref="ProcessDefinitionParameterRef"/> to find the appropriate
	/// parameter. Another <see cref="IParameter"/> could also be filled with the same name, technically in a different namespace
	/// entirely, and the resolution mechanism can still automatically resolve to the appropriate parameter if available in the
	/// original namespace.
	/// </para>
	/// <para>
	/// Note that the <see cref="ProcessDefinitionParameterRef"/> is really just an example that has this exact attribute.
	/// Thie mechanism can easily be ported to any object that has exactly one root that can be referenced.
	/// </para>
	/// </remarks>
	[DebuggerDisplay("{DebuggerDisplay}")]
	public sealed class FormalNamespace : IEnumerable<FormalNamespaceAtom>
	{
		/// <summary>
		/// Shown by the DebuggerDisplay attribute; calling it also fills the cached string as a
		/// side effect.
		/// </summary>
		internal String DebuggerDisplay
		{
			get { return ToString(); }
		}


		/// <summary>
		/// The namespace type.
		/// </summary>
		public FormalNamespaceType Type { get; private set; }


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string _rootName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string _objectName;

		/// <summary>
		/// RootHidden shows the atoms directly under the namespace in the debugger, without the
		/// array node.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		FormalNamespaceAtom[] _atoms;


		/// <summary>
		/// Gets the number of atoms in the property namespace.
		/// </summary>
		public Int32 AtomCount
		{
			// Instances built from Parse with no atoms keep a null array, so a null count reads as
			// zero.
			get { return _atoms != null ? _atoms.Length : 0; }
		}


		/// <summary>
		/// Gets the atom at the specified index.
		/// </summary>
		/// <param name="index">The index of the atom to retrieve.</param>
		/// <exception cref="IndexOutOfRangeException"><paramref name="index"/> is less than 0, equal to or greater than the size
		/// of the property namespace.</exception>
		public FormalNamespaceAtom this[Int32 index]
		{
			get
			{
				// Null atoms raise the same exception an empty array would, so callers see one
				// failure type.
				if (_atoms == null) throw new IndexOutOfRangeException("index");
				return _atoms[index];
			}
		}


		/// <summary>
		/// Gets the root namespace, which is the left-most part of the namespace.
		/// </summary>
		public String RootNamespace
		{
			get { return _rootName; }
		}

		/// <summary>
		/// Gets the raw object name.
		/// </summary>
		public String ObjectName
		{
			get { return _objectName; }
		}


		/// <summary>
		/// Cached escaped text. Parse stores the input string as given, so ToString returns it
		/// unchanged, even if it is not the canonical escaping.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string _completeNs;


		/// <summary>
		/// Used only by Parse, which sets every field itself, including Type and the cached text.
		/// </summary>
		private FormalNamespace()
		{
			
		}

		/// <summary>
		/// Initializes the <see cref="FormalNamespace"/> with the bare minimum of the root namespace.
		/// </summary>
		/// <param name="rootNamespace">The root namespace.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="rootNamespace"/> is either <b>null</b> or empty.</exception>
		public FormalNamespace(String rootNamespace)
		{
			if (String.IsNullOrEmpty(rootNamespace)) throw new ArgumentOutOfRangeException("rootNamespace");
			_rootName = rootNamespace;
			Type = FormalNamespaceType.Root;
			// The cache is always empty at this point, so this builds and caches the escaped text
			// once.
			if (String.IsNullOrEmpty(_completeNs)) _completeNs = ToString();
		}

		/// <summary>
		/// Creates a new <see cref="FormalNamespace"/> from a specified root namespace, object name and optionally subsequent namespace
		/// atoms.
		/// </summary>
		/// <param name="rootNamespace">The root namespace.</param>
		/// <param name="objectName">The name of the object within the given namespace.</param>
		/// <param name="atoms">Optional namespace atoms (<see cref="FormalNamespaceAtom"/>).</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="rootNamespace"/> or <paramref name="objectName"/> is either
		/// <b>null</b> or empty.</exception>
		public FormalNamespace(String rootNamespace, String objectName, params FormalNamespaceAtom[] atoms)
			: this(rootNamespace, objectName, (IEnumerable<FormalNamespaceAtom>)atoms)
		{
			
		}

		/// <summary>
		/// Creates a new <see cref="FormalNamespace"/> from a specified root namespace, object name and optionally subsequent namespace
		/// atoms.
		/// </summary>
		/// <param name="rootNamespace">The root namespace.</param>
		/// <param name="objectName">The name of the object within the given namespace.</param>
		/// <param name="atoms">Optional namespace atoms (<see cref="FormalNamespaceAtom"/>).</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="rootNamespace"/> or <paramref name="objectName"/> is either
		/// <b>null</b> or empty.</exception>
		public FormalNamespace(String rootNamespace, String objectName, IEnumerable<FormalNamespaceAtom> atoms)
		{
			if (String.IsNullOrEmpty(rootNamespace)) throw new ArgumentOutOfRangeException("rootNamespace");
			if (String.IsNullOrEmpty(objectName)) throw new ArgumentOutOfRangeException("objectName");
			// A FormalNamespace is itself an enumerable of atoms; its array and Type are shared
			// rather than copied or recomputed.
			var ns = atoms as FormalNamespace;
			if (ns != null)
			{
				_atoms = ns._atoms;
				Type = ns.Type;
			}
			else
			{
				// Type follows the last atom: no atoms gives Object, a last atom with an item
				// gives Item, and anything else gives Property.
				_atoms = (atoms == null) ? new FormalNamespaceAtom[0] : atoms.ToArray();
				if (_atoms.Length == 0)
				{
					Type = FormalNamespaceType.Object;
				}
				else if (!String.IsNullOrEmpty(_atoms[_atoms.Length - 1].ItemName))
				{
					Type = FormalNamespaceType.Item;
				}
				else
				{
					Type = FormalNamespaceType.Property;
				}
			}
			_rootName = rootNamespace;
			_objectName = objectName;
			if (String.IsNullOrEmpty(_completeNs)) _completeNs = ToString();
		}

		/// <summary>
		/// Adds a new segment to a formal namespace. If the given namespace is <b>null</b>, the <see cref="FormalNamespace"/>
		/// returned will be a root <see cref="FormalNamespace"/> using the next atom as the root namespace.
		/// </summary>
		/// <param name="ns">The formal namespace object to which the next atom should be added at a deeper level. Can be
		/// <b>null</b>.</param>
		/// <param name="nextAtom">The next segment.</param>
		/// <remarks>
		/// The next atom will be combined with the rest of the namespace in a sensible manner:
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// If the type is <see cref="FormalNamespaceType.Root"/>, the next atom becomes the object name and the namespace is turned
		/// into <see cref="FormalNamespaceType.Object"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// If the type is <see cref="FormalNamespaceType.Object"/>, the object is completed and turned into
		/// <see cref="FormalNamespaceType.Property"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// If the type is <see cref="FormalNamespaceType.Property"/>, the property is completed and turned in
		/// <see cref="FormalNamespaceType.Item"/>.
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// If the type is <see cref="FormalNamespaceType.Item"/>, the next atom is added as a new property and the namespace is
		/// turned into <see cref="FormalNamespaceType.Property"/>.
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public FormalNamespace(FormalNamespace ns, String nextAtom)
		{
			// A null ns does not validate nextAtom, so a null or empty root can get through here;
			// ToString would then throw on it.
			if (ns == null)
			{
				_rootName = nextAtom;
				Type = FormalNamespaceType.Root;
			}
			else
			{
				switch (ns.Type)
				{
					case FormalNamespaceType.Root:
						_rootName = ns._rootName;
						_objectName = nextAtom;
						Type = FormalNamespaceType.Object;
						break;

					case FormalNamespaceType.Object:
					// An Item namespace gets a new property atom here. An Object namespace has a
					// null array from Parse or an empty array from the other constructor, and Add
					// handles both.
					case FormalNamespaceType.Item:
						_rootName = ns._rootName;
						_objectName = ns._objectName;
						_atoms = Add(ns._atoms, new FormalNamespaceAtom(nextAtom));
						Type = FormalNamespaceType.Property;
						break;

					case FormalNamespaceType.Property:
						_rootName = ns._rootName;
						_objectName = ns._objectName;

						// The challenge is that we could be an item of a non-array-based property, in which case the last segment
						// could just be exactly that. If this is not an item, we need to simply replace the last separator with
						// the next atom; otherwise we need to factor off a property that we can mark as the namespace.
						_atoms = ReplaceLast(ns._atoms, new FormalNamespaceAtom(ns._atoms[ns._atoms.Length - 1].PropertyName, nextAtom));
						Type = FormalNamespaceType.Item;
						break;
				}
			}
			if (String.IsNullOrEmpty(_completeNs)) _completeNs = ToString();
		}

		/// <summary>
		/// Adds a new segment to a formal namespace as a new atom.
		/// </summary>
		/// <param name="ns">The formal namespace object to which the next atom should be added at a deeper level.</param>
		/// <param name="nextAtom">The next atom.</param>
		/// <remarks>
		/// The formal namespace must be of type <see cref="FormalNamespaceType.Object"/> or deeper. The next atom is appended to the
		/// existing atoms; the result is of type <see cref="FormalNamespaceType.Property"/> if the atom has no item name, and of
		/// type <see cref="FormalNamespaceType.Item"/> otherwise.
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="ns"/> is <b>null</b>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="nextAtom"/> is <b>null</b>, or the formal namespace type
		/// cannot be extended.</exception>
		public FormalNamespace(FormalNamespace ns, FormalNamespaceAtom nextAtom)
		{
			if (ns == null) throw new ArgumentNullException("ns");
			if (nextAtom == null) throw new ArgumentOutOfRangeException("nextAtom");
			switch (ns.Type)
			{
				case FormalNamespaceType.Object:
				case FormalNamespaceType.Property:
				case FormalNamespaceType.Item:
					_rootName = ns._rootName;
					_objectName = ns._objectName;
					_atoms = Add(ns._atoms, nextAtom);
					if (String.IsNullOrEmpty(nextAtom.ItemName))
					{
						Type = FormalNamespaceType.Property;
					}
					else
					{
						Type = FormalNamespaceType.Item;
					}
					break;

				default:
					// A Root namespace has no object name, so no atom can follow it.
					throw new ArgumentOutOfRangeException("ns");
			}
			if (String.IsNullOrEmpty(_completeNs)) _completeNs = ToString();
		}


		static FormalNamespaceAtom[] ReplaceLast(FormalNamespaceAtom[] atoms, FormalNamespaceAtom item)
		{
			// Neither helper changes its input array, so an instance that shares atoms with
			// another is never affected.
			if (atoms == null) return new[] { item, };
			var ret = new List<FormalNamespaceAtom>(atoms.Length);
			// Every element except the last is copied, then the replacement is appended, so the
			// length stays the same.
			for (int i = 0; i < atoms.Length - 1; i++) ret.Add(atoms[i]);
			ret.Add(item);
			return ret.ToArray();
		}

		static FormalNamespaceAtom[] Add(FormalNamespaceAtom[] atoms, FormalNamespaceAtom item)
		{
			if (atoms == null) return new[] { item, };
			var ret = new List<FormalNamespaceAtom>(atoms.Length + 1);
			ret.AddRange(atoms);
			ret.Add(item);
			return ret.ToArray();
		}
		

		/// <summary>
		/// Gets the root <see cref="String"/> segment and the object name in a formal namespace, since without this information no
		/// further atoms can be retrieved.
		/// </summary>
		/// <param name="formalNamespace">The formal namespace, in string notation.</param>
		/// <param name="objectName">The object name retrieved, if any. This is returned as an unescaped string.</param>
		/// <returns>The root namespace, if any. This is returned as an unescaped string.</returns>
		public static String GetRootNamespace(String formalNamespace, out String objectName)
		{
			if (formalNamespace == null) throw new ArgumentNullException("formalNamespace");
			FormalNamespaceType state = FormalNamespaceType.Root;
			FormalNamespaceType stateunsplit = FormalNamespaceType.Root;
			var current = new StringBuilder(formalNamespace.Length);
			string rootText = null;
			objectName = null;
			// The digit count starts at -1 and is reset to 0 by each '%'. A digit value is
			// collected for exactly two hex digits after the '%'.
			int hexcount = -1;
			int hexvalue = 0;
			// Grammar: root '?' object '#' atoms. This overload stops at '#' and never reads the
			// atoms.
			for (int i = formalNamespace.Length, c = 0; c < i; c++)
			{
				char t = formalNamespace[c];
				switch (state)
				{
					case FormalNamespaceType.Root:
						// root state: ends at question mark, escapes with percent
						if (t == '?')
						{
							rootText = current.ToString();
							current.Remove(0, current.Length);
							state = FormalNamespaceType.Object;
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Object:
						// object state: ends at hatch mark, escapes with percent
						if (t == '#')
						{
							objectName = current.ToString();
							// Returning at '#' means anything after it is never validated here.
							return rootText;
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Escape:
						// escaping state: note that slash is escaped as a marker of a sub-property
						hexvalue = hexvalue * 16 + ParseHex(t);
						hexcount++;
						if (hexcount == 2)
						{
							current.Append((char)hexvalue);
							state = stateunsplit;
						}
						break;
				}
			}
			// A string that ends inside an escape still keeps the partial value, so "A%4" appends
			// char 4.
			if (state == FormalNamespaceType.Escape)
			{
				current.Append((char)hexvalue);
				state = stateunsplit;
			}

			// last segment determines what to do
			switch (state)
			{
				case FormalNamespaceType.Root:
					rootText = current.ToString();
					break;

				case FormalNamespaceType.Object:
					objectName = current.ToString();
					break;
			}
			// With no '?', the whole unescaped string is the root and objectName stays null.
			return rootText;
		}

		/// <summary>
		/// Gets the root <see cref="String"/> segment in a formal namespace, since without this information no further atoms can be
		/// retrieved.
		/// </summary>
		/// <param name="formalNamespace">The formal namespace, in string notation.</param>
		/// <returns>The root namespace, if any. This is returned as an unescaped string.</returns>
		/// <remarks>
		/// The result is expected to be used only for root resolution, and not for target resolution, so details such as the item
		/// are not returned. Because of this, we can save some time when calculating.
		/// </remarks>
		public static String GetRootNamespace(String formalNamespace)
		{
			// modified copy of the bits and pieces of Parse that retrieve the property
			if (formalNamespace == null) throw new ArgumentNullException("formalNamespace");
			FormalNamespaceType state = FormalNamespaceType.Root;
			FormalNamespaceType stateunsplit = FormalNamespaceType.Root;
			var current = new StringBuilder(formalNamespace.Length);
			int hexcount = -1;
			int hexvalue = 0;
			for (int c = 0; c < formalNamespace.Length; c++)
			{
				char t = formalNamespace[c];
				switch (state)
				{
					case FormalNamespaceType.Root:
						// root state: ends at question mark, escapes with percent
						if (t == '?')
						{
							// Only the text before the first '?' is unescaped. Everything after it
							// is ignored.
							return current.ToString();
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Escape:
						// escaping state: note that slash is escaped as a marker of a sub-property
						hexvalue = hexvalue * 16 + ParseHex(t);
						hexcount++;
						if (hexcount == 2)
						{
							current.Append((char)hexvalue);
							state = stateunsplit;
						}
						break;
				}
			}
			if (state == FormalNamespaceType.Escape)
			{
				// The partial escape value is kept, matching the two-argument overload.
				current.Append((char)hexvalue);
			}

			return current.ToString();
		}

		/// <summary>
		/// The namespace one atom below <paramref name="ns"/>, as the forms runtime service (part 251) builds it.
		/// </summary>
		public static FormalNamespace Create(FormalNamespace ns, String nextAtom)
		{
			return new FormalNamespace(ns, nextAtom);
		}

		/// <summary>
		/// Parses a properly formatted string representation of a formal namespace and creates a <see cref="FormalNamespace"/>
		/// object.
		/// </summary>
		/// <param name="formalNamespace">The string representation of the formal namespace.</param>
		/// <returns>A <see cref="FormalNamespace"/> object created from the supplied string.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="formalNamespace"/> is <b>null</b>.</exception>
		public static FormalNamespace Parse(String formalNamespace)
		{
			if (formalNamespace == null) throw new ArgumentNullException("formalNamespace");
			// The list stays null until the first atom, so a namespace without atoms has a null
			// _atoms.
			var atoms = (List<FormalNamespaceAtom>)null;
			FormalNamespaceType state = FormalNamespaceType.Root;
			FormalNamespaceType stateunsplit = FormalNamespaceType.Root;
			var current = new StringBuilder(formalNamespace.Length);
			string root = null, obj = null, prop = null;
			int hexcount = -1;
			int hexvalue = 0;
			for (int i = formalNamespace.Length, c = 0; c < i; c++)
			{
				char t = formalNamespace[c];
				switch (state)
				{
					case FormalNamespaceType.Root:
						// root state: ends at question mark, escapes with percent
						if (t == '?')
						{
							root = current.ToString();
							current.Remove(0, current.Length);
							state = FormalNamespaceType.Object;
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Object:
						// object state: ends at hatch mark, escapes with percent
						if (t == '#')
						{
							obj = current.ToString();
							current.Remove(0, current.Length);
							state = FormalNamespaceType.Property;
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Property:
						// sub-property state: ends at slash (expand to atom) or period (switch to item), escapes with percent
						if (t == '/')
						{
							if (atoms == null) atoms = new List<FormalNamespaceAtom>();
							atoms.Add(new FormalNamespaceAtom(current.ToString()));
							current.Remove(0, current.Length);
						}
						else if (t == '.')
						{
							prop = current.ToString();
							current.Remove(0, current.Length);
							state = FormalNamespaceType.Item;
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Item:
						// item state: ends at slash (expand to atom), escapes with percent
						if (t == '/')
						{
							if (atoms == null) atoms = new List<FormalNamespaceAtom>();
							atoms.Add(new FormalNamespaceAtom(prop, current.ToString()));
							current.Remove(0, current.Length);
							state = FormalNamespaceType.Property;
						}
						else if (t == '%')
						{
							hexcount = 0;
							hexvalue = 0;
							stateunsplit = state;
							state = FormalNamespaceType.Escape;
						}
						else
						{
							current.Append(t);
						}
						break;

					case FormalNamespaceType.Escape:
						// escaping state: note that slash is escaped as a marker of a sub-property
						hexvalue = hexvalue * 16 + ParseHex(t);
						hexcount++;
						if (hexcount == 2)
						{
							current.Append((char)hexvalue);
							state = stateunsplit;
						}
						break;
				}
			}
			if (state == FormalNamespaceType.Escape)
			{
				current.Append((char)hexvalue);
				state = stateunsplit;
			}

			// last segment determines what to do
			switch (state)
			{
				case FormalNamespaceType.Root:
					root = current.ToString();
					break;

				case FormalNamespaceType.Object:
					obj = current.ToString();
					break;

				case FormalNamespaceType.Property:
					if (atoms == null) atoms = new List<FormalNamespaceAtom>();
					// An empty trailing segment, such as "R?O#", makes the atom constructor throw,
					// because property names must be non-empty.
					atoms.Add(new FormalNamespaceAtom(current.ToString()));
					break;

				case FormalNamespaceType.Item:
					if (atoms == null) atoms = new List<FormalNamespaceAtom>();
					atoms.Add(new FormalNamespaceAtom(prop, current.ToString()));
					break;
			}
			return new FormalNamespace
			{
				_rootName = root,
				_objectName = obj,
				_atoms = atoms == null ? null : atoms.ToArray(),
				Type = state,
				_completeNs = formalNamespace,
			};
		}

		private static Int32 ParseHex(Char c)
		{
			switch (c)
			{
				case '0':
					return 0;
				case '1':
					return 1;
				case '2':
					return 2;
				case '3':
					return 3;
				case '4':
					return 4;
				case '5':
					return 5;
				case '6':
					return 6;
				case '7':
					return 7;
				case '8':
					return 8;
				case '9':
					return 9;
				case 'A':
				case 'a':
					return 10;
				case 'B':
				case 'b':
					return 11;
				case 'C':
				case 'c':
					return 12;
				case 'D':
				case 'd':
					return 13;
				case 'E':
				case 'e':
					return 14;
				case 'F':
				case 'f':
					return 15;
			}
			// An invalid digit returns -1, and the escape decoder folds that value into the
			// character.
			return -1;
		}

		/// <summary>
		/// Gets the string representation of the formal namespace.
		/// </summary>
		/// <returns>The string representation of the formal namespace.</returns>
		public override String ToString()
		{
			// The escaped text is built lazily once and reused. Instances cannot change after
			// construction, so the cache never goes stale.
			if (_completeNs == null)
			{
				switch (Type)
				{
					case FormalNamespaceType.Root:
						var rootStr = new StringBuilder(_rootName.Length);
						EscapeIntoSlash(rootStr, _rootName);
						_completeNs = rootStr.ToString();
						break;
					
					case FormalNamespaceType.Object:
						// The capacity is only an initial hint; the builder grows as needed.
						var sb = new StringBuilder(_rootName.Length + _rootName.Length + 2);
						EscapeIntoSlash(sb, _rootName);
						sb.Append("?");
						EscapeIntoSlash(sb, _objectName);
						_completeNs = sb.ToString();
						break;
					
					case FormalNamespaceType.Property:
					case FormalNamespaceType.Item:
						sb = new StringBuilder(_rootName.Length + _rootName.Length + 2);
						EscapeIntoSlash(sb, _rootName);
						sb.Append("?");
						EscapeIntoSlash(sb, _objectName);
						sb.Append("#");
						var sep = false;
						// Atoms are joined with '/', and an item follows its property after '.'.
						// For example, P and (Q,i) give "P/Q.i".
						foreach (var atom in _atoms)
						{
							if (sep) sb.Append("/");
							sep = true;
							EscapeInto(sb, atom.PropertyName);
							if (!String.IsNullOrEmpty(atom.ItemName))
							{
								sb.Append(".");
								EscapeInto(sb, atom.ItemName);
							}
						}
						_completeNs = sb.ToString();
						break;
				}
			}
			return _completeNs;
		}

		/// <summary>
		/// This array is never read; the escape methods list the same characters in their own
		/// switch statements.
		/// </summary>
		static readonly Char[] escapeChars = new[] { '%', '?', '.', '/', '#', };

		/// <summary>
		/// Used for atom names. It also escapes '/', because an unescaped '/' separates atoms.
		/// </summary>
		private static void EscapeInto(StringBuilder target, String value)
		{
			var len = value.Length;
			target.EnsureCapacity(target.Length + len);
			for (Int32 i = 0; i < len; i++)
			{
				switch (value[i])
				{
					case '%':
						target.Append("%25");
						break;
					
					case '?':
						target.Append("%3F");
						break;
					
					case '.':
						target.Append("%2E");
						break;
					
					case '/':
						target.Append("%2F");
						break;
					
					case '#':
						target.Append("%23");
						break;
					
					default:
						target.Append(value[i]);
						break;
				}
			}
		}

		/// <summary>
		/// Used for root and object names. It leaves '/' as is, because the parser splits on '/'
		/// only after '#'.
		/// </summary>
		private static void EscapeIntoSlash(StringBuilder target, String value)
		{
			var len = value.Length;
			target.EnsureCapacity(target.Length + len);
			for (Int32 i = 0; i < len; i++)
			{
				switch (value[i])
				{
					case '%':
						target.Append("%25");
						break;
					
					case '?':
						target.Append("%3F");
						break;
					
					case '.':
						target.Append("%2E");
						break;
					
					case '#':
						target.Append("%23");
						break;
					
					default:
						target.Append(value[i]);
						break;
				}
			}
		}


		/// <summary>
		/// Gets the hash code of the object.
		/// </summary>
		public override Int32 GetHashCode()
		{
			// The hash ignores case for root and object, as Equals does, and uses only the atom
			// count, so equal values always hash the same.
			unchecked
			{
				var hash = _rootName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_rootName);
				hash = hash * 31 + (_objectName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_objectName));
				return hash * 31 + AtomCount;
			}
		}

		/// <summary>
		/// Determines whether a given object is equal to this one.
		/// </summary>
		/// <param name="obj">The object to compare this one with.</param>
		/// <returns><b>true</b> if the specified object is equal to this one.</returns>
		public override Boolean Equals(Object obj)
		{
			var other = obj as FormalNamespace;
			if (other == null
				|| !String.Equals(_rootName, other._rootName, StringComparison.OrdinalIgnoreCase)
				|| !String.Equals(_objectName, other._objectName, StringComparison.OrdinalIgnoreCase)) return false;
			// A null array and an empty array count as the same, so an Object namespace from
			// Parse equals one built by a constructor.
			if (AtomCount == 0 && other.AtomCount == 0) return true;
			if (AtomCount != other.AtomCount) return false;
			for (Int32 i = 0; i < _atoms.Length; i++)
			{
				// Atoms are compared in order, using IsEqual on each pair.
				if (!_atoms[i].IsEqual(other._atoms[i])) return false;
			}
			return true;
		}


		/// <summary>
		/// Gets an enumerator that iterates the atoms of the namespace.
		/// </summary>
		/// <returns>An enumerator over the atoms of the namespace.</returns>
		public IEnumerator<FormalNamespaceAtom> GetEnumerator()
		{
			// Enumerating a namespace with null atoms returns an empty sequence instead of
			// throwing.
			if (_atoms == null) return Enumerable.Empty<FormalNamespaceAtom>().GetEnumerator();
			return ((IEnumerable<FormalNamespaceAtom>)_atoms).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
