using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// Collects the conditions an object waits on and the factory that turns it into a model item
	/// once they hold.
	/// </summary>
	public class PoShredInformation
	{
		List<Func<PoShredContext, bool>> _predicates;
		Func<PoShredInformation, ModelItemBase> _result;

		PoShredContext _context;
		IEnumerable<PoShredInformation> _frame;

		/// <summary>
		/// Gets the result produced by the result factory.
		/// </summary>
		/// <value>The result.</value>
		public ModelItemBase Result { get { return _result(this); } }
		/// <summary>
		/// Set only by CompletesWith; the default factory yields null, so a false value means
		/// Result is always null.
		/// </summary>
		internal bool HasResult { get; private set; }

		public PoShredContext PoShredContext { get { return _context; } }
		public PoObject PoObject { get; private set; }
		public GetItemOptions GetOptions { get; private set; }

		public string Namespace { get { return _context.CurrentNamespace.ToString(); } }

		/// <summary>
		/// Gets a value indicating whether this instance is ready to be finalized.
		/// </summary>
		/// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
		public bool IsReady
		{
			get
			{
				// Conditions are dropped as they pass, so an instance with none left, or never
				// given any, counts as ready.
				return _predicates == null || _predicates.Count == 0;
			}
		}

		internal PoShredInformation(PoShredContext context, PoObject obj, GetItemOptions opts)
		{
			_context = context;
			PoObject = obj;
			GetOptions = opts;
			_result = x => null;
		}

		/// <summary>
		/// Requires that the specified predicate returns true before continuing.
		/// </summary>
		/// <param name="predicate">The predicate.</param>
		/// <returns>The same instance</returns>
		/// <remarks>The predicate is evaluated only until it returns true.</remarks>
		public PoShredInformation Requires(Func<PoShredContext, bool> predicate)
		{
			if(predicate == null) throw new ArgumentNullException("predicate");
			if(_predicates == null) _predicates = new List<Func<PoShredContext, bool>>();
			_predicates.Add(predicate);
			return this;
		}

		/// <summary>
		/// Requires that the object with the specified GUID be shredded beforehand.
		/// </summary>
		/// <param name="poGuid">The po GUID.</param>
		/// <seealso cref="Requires(Func{PoShredContext, bool})"/>
		public PoShredInformation Requires(Guid poGuid)
		{
			// The GUID is captured by the lambda, so the check re-runs on each evaluation until
			// that object is shredded.
			return Requires(x => x.IsPoShredded(poGuid));
		}

		/// <summary>
		/// Requires that the given information is ready before continuing.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <seealso cref="Requires(Func{PoShredContext, bool})"/>
		public PoShredInformation RequiresReady(PoShredInformation info)
		{
			// Checks the other instance's readiness, which only changes as its own predicates are
			// evaluated and removed.
			return Requires(x => info.IsReady);
		}

		/// <summary>
		/// Gets the children of this PO information.
		/// </summary>
		public IEnumerable<PoShredInformation> GetChildren()
		{
			// The frame is committed once and cached; later calls return the same children without
			// adding further conditions.
			if(_frame == null)
			{
				_frame = _context.CommitFrame();
				foreach(var info in _frame)
				{
					RequiresReady(info);
				}
			}
			return _frame;
		}

		/// <summary>
		/// Completes with a particular result.
		/// </summary>
		/// <param name="resultFactory">The result factory.</param>
		public PoShredInformation CompletesWith(Func<PoShredInformation, ModelItemBase> resultFactory)
		{
			if(resultFactory == null) throw new ArgumentNullException("resultFactory");
			HasResult = true;
			// The factory runs on the first read of Result and then replaces itself, so the
			// OriginalGuid property is added only once.
			_result = x =>
			{
				var res = resultFactory(x);

				if(PoObject != null)
				{
					var complexType = res as ComplexType;
					if(complexType != null)
					{
						var mis = complexType.Members;
						// PoObject.Guid is read with Value, so an object without a GUID throws
						// here.
						var prop = new Property("OriginalGuid", complexType.CreateNamespace(), new TypeRef(DataType.GUID), AssignableModifiers.Static, new ValueRef(PoObject.Guid.Value), false);
						prop.Scope = MemberScope.Public;
						mis.Add(prop);
					}
				}

				_result = _ => res;
				return res;
			};
			return this;
		}

		public void AddTo(ComplexType complexType)
		{
			if(complexType == null) throw new ArgumentNullException("complexType");
			var res = Result;
			var member = res as MemberItemBase;
			if(member != null)
			{
				// A member result is never also added as a reference; any other result type is
				// ignored.
				complexType.Members.Add(member);
				return;
			}
			var r = res as RefBase;
			if(r != null)
			{
				complexType.References.Add(r);
			}
		}

		public TypeRef CreateTypeRef(TypeRef baseType)
		{
			var ns = _context.CurrentNamespace;
			// A root namespace has no owning object to name, so no type reference can be built.
			if(ns.Type == FormalNamespaceType.Root) throw new InvalidOperationException();
			if(ns.Type == FormalNamespaceType.Object) return new TypeRef(ns.ObjectName, ns.RootNamespace, baseType);
			string name;
			if(ns.Type == FormalNamespaceType.Item)
			{
				// For an atom the type takes the item name and the namespace keeps that atom
				// reduced to its property name; otherwise the last atom is dropped from the
				// namespace.
				name = ns[ns.AtomCount - 1].ItemName;
			}
			else
			{
				name = ns[ns.AtomCount - 1].PropertyName;
			}

			var newNs = new FormalNamespace(ns.RootNamespace, ns.ObjectName, NoAtoms(ns.Type, ns));
			var nsStr = newNs.ToString();

			return new TypeRef(name, nsStr, baseType);
		}

		private IEnumerable<FormalNamespaceAtom> NoAtoms(FormalNamespaceType type, IEnumerable<FormalNamespaceAtom> source)
		{
			var array = source as IList<FormalNamespaceAtom> ?? source.ToArray();
			if(type == FormalNamespaceType.Item)
			{
				for(int i = 0; i < array.Count; i++)
				{
					if(i == array.Count - 1)
					{
						yield return new FormalNamespaceAtom(array[i].PropertyName);
						continue;
					}
					yield return array[i];
				}
			}
			else
			{
				// Yields all but the last atom; an empty source yields nothing.
				for(int i = 0; i < array.Count - 1; i++)
				{
					yield return array[i];
				}
			}
		}

		#region Internal APIs

		internal bool EvaluatePredicates()
		{
			if(_predicates == null)
			{
				return true;
			}
			// Passing predicates are collected first, because removing them while looping over the
			// same list would throw.
			var ok = new List<Func<PoShredContext, bool>>();
			foreach(var p in _predicates)
			{
				if(p(_context))
				{
					ok.Add(p);
				}
			}
			foreach(var p in ok)
			{
				_predicates.Remove(p);
			}

			return _predicates.Count == 0;
		}

		#endregion
	}
}
