using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for Resolver.
	/// </summary>
	public class Resolver
	{
		#region Private Members
		/// <summary>
		/// Children in order. The base GetValue joins their values without separators.
		/// </summary>
		private List<Resolver> _values = new List<Resolver>();
		#endregion
		#region Properties and Accessors
		/// <summary>
		/// Gets the values.
		/// </summary>
		/// <value>The values.</value>
		protected IEnumerable<string> Values
		{
			get
			{
				foreach(Resolver resolver in _values)
				{
					// Converted through the implicit string operator, so each child is resolved as
					// the sequence is enumerated.
					yield return resolver;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Resolver"/> at the specified index.
		/// </summary>
		/// <value></value>
		protected string this[int index]
		{
			get
			{
				return _values[index].ToString();
			}
		}

		/// <summary>
		/// Gets the number of items in this resolver.
		/// </summary>
		/// <value>The count.</value>
		protected int Count
		{
			get{ return _values.Count;}
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of Resolver.
		/// </summary>
		protected Resolver()
		{
		}

        /// <summary>
		/// Initializes a new instance of Resolver.
		/// </summary>
		public Resolver(XmlAttribute attribute) :
            this(attribute, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of Resolver.
		/// </summary>
		public Resolver(XmlAttribute attribute, string @default)
		{
			// A missing attribute gives a single literal holding the default, which may be null.
			if (attribute == null || attribute.Value == null)
			{
				AddValue(new ValueResolver(@default));
				return;
			}
			string data = attribute.Value;
			int start = 0;
			Parse(attribute, this, data, ref start);
		}
		#endregion

		#region Exposed methods
		/// <summary>
		/// Adds a value to the current resolver.
		/// </summary>
		public void AddValue(Resolver value)
		{
			_values.Add(value);
		}

		/// <summary>
		/// Adds the literal.
		/// </summary>
		/// <param name="literal">The literal.</param>
		public void AddLiteral(string literal)
		{
			_values.Add(new ValueResolver(literal));
		}

		/// <summary>
		/// Gets the value from the resolver.
		/// </summary>
		/// <returns></returns>
		protected virtual string GetValue()
		{
			StringBuilder result = new StringBuilder();
			foreach(Resolver resolver in _values)
			{
				result.Append(resolver.ToString());
			}
			return result.ToString();
		}

		/// <summary>
		/// Returns a String that represents the current Object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// A ResolverException passes through untouched, so a failure is wrapped only once, at
			// the innermost resolver that hit it.
			try
			{
				return GetValue();
			}
			catch(ResolverException)
			{
				throw;
			}
			catch(Exception e)
			{
				// Describes the failing resolver by its concatenated child values. If that also
				// throws, the description stays null.
				string description = null;
				try
				{
					StringBuilder builder = new StringBuilder();
					foreach(Resolver resolver in _values)
					{
						builder.Append(resolver.ToString());
					}
					description = builder.ToString();
				}
				catch
				{}
				throw new ResolverException(this,description,e);
			}
		}

		/// <summary>
		/// Converts a resolver to its resolved string value.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static implicit operator string(Resolver source)
		{
			// A null resolver converts to null rather than throwing.
			if(source == null)
			{
				return null;
			}
			return source.ToString();
		}

		/// <summary>
		/// Converts a string to a resolver holding that value.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static implicit operator Resolver(string source)
		{
			return new ValueResolver(source);
		}		
		#endregion
		#region Private methods
		/// <summary>
		/// Parses the specified attribute.
		/// </summary>
		/// <param name="attribute">The attribute.</param>
		/// <param name="result">The result.</param>
		/// <param name="val">The val.</param>
		/// <param name="i">The i.</param>
		private static void Parse(XmlAttribute attribute, Resolver result, string val, ref int i)
		{
			// Grammar: plain text becomes literals, and "\" takes the next character literally.
			// "{prefix:Name args}" creates a resolver whose args are parsed recursively. "{!text
			// args}" makes a plain Resolver. An unescaped '}' ends the current level; at top
			// level, text after it is not parsed.
			bool literal = false;
			ValueResolver current = null;
			bool interpolating = false;
			bool interpolatingName = false;
			bool whitespace = false;
			StringBuilder sb = new StringBuilder();
			while(i < val.Length)
			{
				char c = val[i];
				if(interpolating)
				{
					if(current != null)
					{
						result.AddValue(current);
						current = null;
					}
					if(interpolatingName)
					{
						if(c == ' ' || c == '}')
						{//if the name is finished
							if(c == '}')
							{
								// Steps back so the nested Parse sees the '}' first. It stops
								// there with no arguments, and the caller's i++ then moves past
								// the brace.
								i--;
							}
							else // whitespace
							{
								// The space is consumed, and the arguments start at the next
								// character.
								whitespace = true;
							}
							interpolatingName = false;
						}
						else
						{
							sb.Append(c);
						}
					}
					else
					{
						interpolating = false;
						if(sb.Length > 0)
						{
							Resolver current2;
							// Needs no type lookup. "{!a b}" yields children "a", " ", "b", which
							// resolve to "a b".
							if(sb[0] == '!')
							{
								sb.Remove(0,1);
								current2 = new Resolver();
								current2.AddValue(new ValueResolver(sb.ToString()));
								if(whitespace)
								{
									current2.AddValue(new ValueResolver(" "));
								}
								sb = new StringBuilder();
							}
							else
							{
								string[] name = sb.ToString().Split(':');
								sb = new StringBuilder();
								if(name.Length != 2)
								{
									// The name must be exactly "prefix:Name".
									throw new InvalidOperationException();
								}
								// The prefix maps through the attribute's in-scope xmlns
								// declarations. The namespace text must read "TypeNamespace,
								// Assembly"; the prepared name is appended to the first part. The
								// type needs a public parameterless constructor.
								string[] outerType = attribute.GetNamespaceOfPrefix(name[0]).Split(',');
								outerType[0] = outerType[0].Trim() + "." + Storage.TaskLoader.PrepName(name[1]);
								current2 = (Resolver) Activator.CreateInstance(Type.GetType(string.Join(",",outerType)));
							}
							// Nested braces are allowed. This returns with i on the closing '}',
							// which the i++ below skips.
							Parse(attribute,current2,val,ref i);
							result.AddValue(current2);
						}
						whitespace = false;
					}
				}
				else if(literal)
				{
					// An escaped '{', '}' or '\' is kept as text. A trailing backslash adds
					// nothing.
					if(current == null)
					{
						current = new ValueResolver(c.ToString());
					}
					else
					{
						current.Value += c.ToString();
					}
					literal = false;
				}
				else if(c == '\\')
				{
					literal = true;
				}
				else if(c == '{')
				{
					if(current != null)
					{
						result.AddValue(current);
						current = null;
					}
					interpolating = true;
					interpolatingName = true;
				}
				else if(c == '}')
				{
					// Leaves i on the brace so the calling level can step past it.
					break;
				}
				else
				{
					if(current == null)
					{
						current = new ValueResolver(c.ToString());
					}
					else
					{
						current.Value += c.ToString();
					}
				}
				i++;
			}
			// Flushes a literal run that reaches the end of the text.
			if(current != null)
			{
				result.AddValue(current);
				current = null;
			}
		}
		#endregion
	}
}
