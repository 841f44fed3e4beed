/*
 * Extension methods that place shred results into ComplexType targets through
 * PoShredInformation.AddTo, which adds a result as a member or a reference. Results go either to
 * one target, or to each target whose PoObject the entry's PoObject IsUnder. The list variant also
 * removes matched entries, leaving only unplaced ones in the source.
 */
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	public static class PoShreddingExtensions
	{
		public static void AddTo(this IEnumerable<PoShredInformation> objects, ComplexType target)
		{
			if(objects == null) throw new ArgumentNullException("objects");
			// A null target is skipped, while a null source throws.
			if(target == null) return;
			foreach(PoShredInformation info in objects)
			{
				info.AddTo(target);
			}
		}

		public static void AddTo(this IEnumerable<PoShredInformation> objects, params Tuple<PoObject, ComplexType>[] targets)
		{
			AddTo(objects, (IEnumerable<Tuple<PoObject, ComplexType>>)targets);
		}

		public static void AddTo(this IEnumerable<PoShredInformation> objects, IEnumerable<Tuple<PoObject, ComplexType>> targets)
		{
			if(objects == null) throw new ArgumentNullException("objects");
			if(targets == null) return;
			foreach(PoShredInformation info in objects)
			{
				foreach(Tuple<PoObject, ComplexType> target in targets)
				{
					// An entry under several target objects is added to each of them.
					if(info.PoObject != null && target != null && target.Item1 != null && info.PoObject.IsUnder(target.Item1))
					{
						info.AddTo(target.Item2);
					}
				}
			}
		}

		public static void AddToAndRemoveFromSource(this IList<PoShredInformation> objects, params Tuple<PoObject, ComplexType>[] targets)
		{
			AddToAndRemoveFromSource(objects, (IEnumerable<Tuple<PoObject, ComplexType>>)targets);
		}

		public static void AddToAndRemoveFromSource(this IList<PoShredInformation> objects, IEnumerable<Tuple<PoObject, ComplexType>> targets)
		{
			if(objects == null) throw new ArgumentNullException("objects");
			if(targets == null) return;
			for(int i = 0; i < objects.Count; i++)
			{
				PoShredInformation info = objects[i];
				if(info != null && info.PoObject != null)
				{
					foreach(Tuple<PoObject, ComplexType> target in targets)
					{
						if(target != null && target.Item1 != null && info.PoObject.IsUnder(target.Item1))
						{
							// i-- plus the loop's i++ revisits the entry that slid into slot i.
							// For example, removing index 2 of 5 brings old index 3 to 2. The
							// break means each entry goes to its first matching target only.
							objects.RemoveAt(i);
							info.AddTo(target.Item2);
							i--;
							break;
						}
					}
				}
			}
		}
	}
}
