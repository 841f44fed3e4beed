/*
 * Holds the DnsRecord entries of one response and filters them by the runtime type of each
 * record's Value, optionally also by Type flags. PickServer follows SRV selection rules. It
 * shuffles the ServerRecord entries, keeps those with the lowest Priority, and picks one at random
 * in proportion to Weight. It can also remove the chosen entry from the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SourceCode.Net.Dns
{
	public class DnsResponse : Collection<DnsRecord>
	{
		public IEnumerable<T> RecordsOfType<T>()
		{
			foreach (var record in this)
			{
				if (record.Value is T)
					yield return (T)record.Value;
			}
		}

		public IEnumerable<KeyValuePair<int, T>> RecordsOfTypeWithIndicies<T>()
		{
			var i = 0;
			foreach (var record in this)
			{
				if (record.Value is T)
					yield return new KeyValuePair<int, T>(i, (T)record.Value);

				// The index advances for every record, matched or not, so each key is a position
				// in this collection that RemoveAt can use.
				i++;
			}
		}

		public IEnumerable<T> RecordsOfType<T>(DnsRecordTypes types)
		{
			foreach (var record in this)
			{
				// Every flag in types must be set on the record; extra flags on the record still
				// match.
				if ((record.Type & types) == types && record.Value is T)
					yield return (T)record.Value;
			}
		}

		public IEnumerable RecordsOfType(DnsRecordTypes types)
		{
			foreach (var record in this)
			{
				if ((record.Type & types) == types)
					yield return record.Value;
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var record in this)
				sb.AppendLine(record.ToString());
			return sb.ToString();
		}

		static Random _random = new Random(Environment.TickCount);

		public ServerRecord? PickServer(bool removeItem)
		{
			var srvs = RecordsOfTypeWithIndicies<ServerRecord>().ToArray();
			if (srvs.Length == 0) return null;

			var orders = new byte[srvs.Length];
			_random.NextBytes(orders);
			// Array.Sort with random byte keys reorders srvs along with them, shuffling the
			// records, so when all weights are zero the first match reached is a random one.
			Array.Sort(orders, srvs);

			var minpri = srvs.Select(x => x.Value.Priority).Min();
			var maxWeight = srvs.Where(x => x.Value.Priority == minpri).Select(x => x.Value.Weight).Sum(x => (int)x);
			var allZeroWeight = maxWeight <= 0;
			if (allZeroWeight) maxWeight = 1;
			var selectedWeight = _random.Next(maxWeight);

			maxWeight = 0;
			foreach (var srv in srvs)
			{
				var server = srv.Value;
				if (server.Priority == minpri)
				{
					maxWeight += server.Weight;
					// Running sums pick a server: weights 10 and 30 give sums 10 and 40, so a draw
					// of 0 to 9 picks the first and 10 to 39 picks the second. When every weight
					// is zero, the first entry reached wins at once.
					if (selectedWeight < maxWeight || allZeroWeight)
					{
						if (removeItem)
							RemoveAt(srv.Key);
						return server;
					}
				}
			}

			return null;
		}
	}
}
