/*
 * Contract for cache settings: a Load call plus values for resolving, batching, thread count,
 * default lifetimes and the server lock timeout.
 */
using SourceCode.Hosting.Server.Interfaces;
using System;

namespace SourceCode.Hosting.Runtime.IdentityService.Interfaces
{
	internal interface ICacheConfiguration
	{
		void Load();

		bool ResolvingEnabled { get; }
		int BatchSize { get; }

		int GetCacheThreadCount();

		TimeSpan GetDefaultTimespan( string name );
		TimeSpan GetDefaultTimespan( IdentityType type, bool dynamic, IdentitySection section );

		int GetServerLockTimeout();
	}
}
