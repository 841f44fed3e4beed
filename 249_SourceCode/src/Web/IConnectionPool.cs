/*
 * Declares a pool of connections of type T keyed by route, with an optional user key and separate
 * user and shared size limits. TryTake also reports how long the connection was pooled. Cleanup
 * takes separate age limits and expiry callbacks for user and shared entries.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Xml.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel;
using SourceCode.Security.Windows;

namespace SourceCode.Web
{
	public interface IConnectionPool<T>
	{
		int Count
		{
			get;
		}

		int MaxUserPoolSize
		{
			get;
			set;
		}

		int MaxSharedPoolSize
		{
			get;
			set;
		}

		bool TryTake(string route, out T connection, out TimeSpan pooledDuration);

		bool TryTake(string route, string user, out T connection, out TimeSpan pooledDuration);

		bool TryAdd(string route, T connection);

		bool TryAdd(string route, string user, T connection);

		void Cleanup(TimeSpan maxUserDuration, Action<T> onUserExpired, TimeSpan maxSharedDuration, Action<T> onSharedExpired);

		void Clear();
	}
}
