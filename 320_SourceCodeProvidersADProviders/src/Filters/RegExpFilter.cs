/*
 * Base for regex-based filters; its constructor splits the ESCAPECHARLIST resource on commas into
 * _escapelist for subclasses.
 */
using System;
using SourceCode.Providers.ADProviders.Services;
namespace SourceCode.Providers.ADProviders.Filters
{
	abstract class RegExpFilter: FilterBase
	{		
		protected string[] _escapelist;
		
		public RegExpFilter()
		{
			_escapelist = SourceCode.Providers.ADProviders.Services.Resources.ESCAPECHARLIST.Split(',');
		}
	}
}
