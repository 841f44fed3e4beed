/*
 * Declares an attribute class, nested in CommonAttribute, that keeps the alias strings passed to
 * its constructor.
 */
using System;

namespace SourceCode.Install.Logging
{
	public class CommonAttribute
	{
		public class AvailableAsVariable : Attribute
		{
			public string[] Alliases { get;	set; }

			public AvailableAsVariable(params string[] alliases)
			{
				Alliases = alliases;
			}
		}
	}
}
