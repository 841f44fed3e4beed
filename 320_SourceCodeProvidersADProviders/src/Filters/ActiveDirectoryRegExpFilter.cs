/*
 * Takes an object array holding a List<ActiveDirectoryNode> and a List<ServiceInfo.Filter>. It
 * builds an evaluator chain from the filters, nesting OREvaluator and ANDEvaluator to the left
 * just as the LDAP filter builder does, and then returns the node list it was given. EscapeChars
 * and GetPattern turn a filter value into a regular expression pattern, using the escape list
 * loaded by RegExpFilter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Providers.ADProviders.Services;
using SourceCode.Providers.ADProviders.Evaluators;
using SourceCode.Providers.ADProviders.Evaluators.ExpressionEvaluators;
using SourceCode.Providers.ADProviders.Evaluators.OperatorEvaluators;

namespace SourceCode.Providers.ADProviders.Filters
{
	internal class ActiveDirectoryRegExpFilter: RegExpFilter
	{
		public ActiveDirectoryRegExpFilter()
		{
		}

		private string EscapeChars(string source)
		{
			// Wherever an entry of the comma-separated escape list occurs, it gets a backslash in
			// front of it; the entries are applied in list order.
			foreach(string escapechar in _escapelist)
				source = source.Replace(escapechar.ToString(),@"\" + escapechar);
			
			return source;
		}

		private string GetPattern(ServiceInfo.Filter filterInfo)
		{
			string escapedvalue = EscapeChars(filterInfo.Value);
			// Example with value abc: prefix and suffix % give (.*abc.*), prefix % alone gives
			// (.*abc), and anything else gives (abc.*). An empty value gives .* in every branch.
			if(filterInfo.Prefix == "%" && filterInfo.Suffix == "%")
			{
				if(escapedvalue != null && escapedvalue != string.Empty)
					return string.Format("(.*{0}.*)",escapedvalue);
				return ".*";
			}
			else if(filterInfo.Prefix == "%")
			{
				if(escapedvalue != null && escapedvalue != string.Empty)
					return string.Format("(.*{0})",escapedvalue);
				return ".*";
			}
			else 
			{
				if(escapedvalue != null && escapedvalue != string.Empty)
					return string.Format("({0}.*)",escapedvalue);
				return ".*";
			}						
		}
		
		public override object Filter(object obj)
		{						
			// A null argument returns null, an array whose length is not 2 throws, and a null
			// first element also returns null.
			if(obj != null)
			{
				object[] objarr = (object[])obj;
				if(objarr.Length == 2)
				{
					if(objarr[0] != null)
					{
						IEnumerator<ActiveDirectoryNode> adnodeenum = ((List<ActiveDirectoryNode>)objarr[0]).GetEnumerator();
						if(objarr[1] != null)
						{
							// A null filter list skips the loop, and the node list is returned as
							// is.
							IEnumerator<ServiceInfo.Filter> filterenum = ((List<ServiceInfo.Filter>)objarr[1]).GetEnumerator();
							using(adnodeenum)
							{						
								EvaluatorBase evaluator = null; 
								while(adnodeenum.MoveNext())
								{
									// Each node gets a new two-element array, so every
									// ActiveDirectoryNodeEvaluator built from it passes its length
									// check.
									object[] arrayObj = new object[2];
									arrayObj[0] = adnodeenum.Current;
									
									while(filterenum.MoveNext())
									{
										arrayObj[1] = filterenum.Current;
										string testval = adnodeenum.Current.Get(filterenum.Current.Attr).ToString();
										switch(filterenum.Current.Logical)
										{
											case "or":												
												evaluator = new OREvaluator(evaluator,new ActiveDirectoryNodeEvaluator(arrayObj));
												break;
											case "and":
												evaluator = new ANDEvaluator(evaluator,new ActiveDirectoryNodeEvaluator(arrayObj));
												break;
											default:												
												evaluator = new ActiveDirectoryNodeEvaluator(arrayObj);
												break;
										}																
									}									
								}								
							}						
						}
						return objarr[0];
					}
				}
				else
				{
					throw new InvalidOperationException("Invalid " + this.GetType().Name + " argument valid argument is object array consisting of List<ActiveDirectoryNode> and  List<ServiceInfo.Filter>");
				}
			}
			
			return null;
		}
		
	}
}
