/*
 * Translates a boolean filter expression, whose operands are 1-based positions in a metadata
 * filter collection, into a CAML Where element. GenerateCAML rewrites the expression from the
 * inside out. Each innermost bracketed group, and then each run of AND terms ahead of OR terms, is
 * stored in a list under a numeric key starting at 100 and replaced in the text by that key, until
 * only one number remains. BuildXML starts from the last stored entry, and ResolveFields expands
 * keys recursively, writing nested binary And/Or elements and one comparison per filter through
 * AddField.
 */
namespace SourceCode.Workflow.Design.SharePoint.Search
{
	using System;
	using System.Text;
	using System.Collections;
	using SourceCode.Workflow.Authoring;

	public class CAMLBuilder: IDisposable
	{
		#region Members
		/// <summary>
		/// Set by each GenerateCAML call and read by BuildXML and AddField; null after Dispose.
		/// </summary>
		private XmlPartWriter _camlXML;
		private SPMetaDataFilterCollection _spMetaDataFilters;
		private  string _logicOr;
		private string _logicAnd;
		private string _leftBracket;
		private string _rightBracket;
		private bool _isDisposed;

		#endregion
		#region Constructors
		
		public CAMLBuilder(string logicAnd, string logicOr, string leftBracket, string rightBracket)
		{
			_logicAnd = logicAnd;
			_logicOr = logicOr;
			_leftBracket = leftBracket;
			_rightBracket = rightBracket;
			
		}
		#endregion		
		#region Methods
		public void GenerateCAML(string expressionString,ref XmlPartWriter writer, ref SPMetaDataFilterCollection spMetaDataFilters)
		{
			_camlXML = writer;
			_spMetaDataFilters = spMetaDataFilters;
			StringBuilder workingString = new StringBuilder(expressionString);
			ArrayList subStrings = new ArrayList();
			// First substitution key. A number in the rewritten text that equals a key is later
			// expanded as a group; any other number is parsed as a filter position.
			int counter = 100;
			// An empty expression writes nothing, not even the Where element.
			if(workingString.ToString() != String.Empty )
			{
                // Reduction ends when the whole text is one integer, either a lone filter number
                // or the last key. With tokens "AND" and "OR", "1 OR 2 AND 3" stores "2 AND 3" as
                // 100, giving "1 OR 100", then stores "1 OR 100" as 101, giving "101".
                while (!(int.TryParse(workingString.ToString(), out _)))
				{
					
					if(SeekSimpleExprssion(workingString,out int start, out int end))
					{
						// Takes the text between the brackets, excluding them.
						StringBuilder simpleExpr = new StringBuilder(workingString.ToString(start+1,end-1-start));

						// Reduces the group to one key; a group holding only a number, such as
						// "(4)", is left as it is.
						while (!(int.TryParse(simpleExpr.ToString(), out _)))
						{
						
							FindAndPairs(simpleExpr,out int startItem, out int endItem);
							subStrings.Add(new System.Collections.Generic.KeyValuePair<string,string>(counter.ToString(),simpleExpr.ToString(startItem,endItem-startItem).Trim()));
							simpleExpr.Remove(startItem,endItem-startItem);
							simpleExpr.Insert(startItem,counter);
							counter++;
						}

						// Replaces the group, brackets included, by the reduced text, so "(1 OR
						// 2)" becomes "100".
						workingString.Remove(start,end-start+1);
						workingString.Insert(start,simpleExpr.ToString());
						
					}
					else
					{
					
						FindAndPairs(workingString,out int startItem, out int endItem);
						subStrings.Add(new System.Collections.Generic.KeyValuePair<string,string>(counter.ToString(),workingString.ToString(startItem,endItem-startItem).Trim()));
						workingString.Remove(startItem,endItem-startItem);
						workingString.Insert(startItem,counter);
						counter++;
				
					}
				}
			
				// Reached when the input was already a single number, such as "3"; that number
				// becomes the root entry and is written as one comparison.
				if(subStrings.Count == 0)
				{
					subStrings.Add(new System.Collections.Generic.KeyValuePair<string,string>(counter.ToString(),workingString.ToString()));
				}
				BuildXML(subStrings);
			}
		}
		/// <summary>
		/// Finds the first ')' and the last '(' before it, which bound an innermost group; returns
		/// false when there is no '('. Only the literal characters '(' and ')' are looked for.
		/// </summary>
		private bool SeekSimpleExprssion(StringBuilder workingString,out int startIndex, out int endIndex)
		{
			startIndex = -1;
			endIndex = -1;
			
			// Stops at the first ')'; each '(' seen before it moves startIndex forward.
			for(int index = 0; (index <workingString.Length) && (endIndex == -1) ;index++)
			{
					
				switch(workingString[index])
				{
					case '(':
						startIndex = index;
						break;
					case ')':
						endIndex = index;
						break;
				}
			}

			return !(startIndex == -1);
		}
		/// <summary>
		/// Picks the next span to replace so that AND binds tighter than OR. The span is a leading
		/// AND chain up to the first OR, an AND chain between the ORs around it, or the whole text
		/// when no AND is left.
		/// </summary>
		private void FindAndPairs(StringBuilder workingString, out int startIndex, out int endIndex)
		{
			startIndex = 0;
			endIndex = 0;
			int indexAnd = Find(workingString,_logicAnd);
			int indexOr = Find(workingString,_logicOr);
			
			if(indexAnd != -1)
			{
				if(indexAnd < indexOr || indexOr == -1)
				{
					startIndex = 0;
					if(indexOr == -1)
					{
						endIndex = workingString.Length;
					}
					else
					{
						endIndex = indexOr;
					}
					return ;
				}
				else
				{
					// The span starts just after the last OR before the AND and ends at the next
					// OR after that, or at the end of the text.
					startIndex = FindLastOccuranceOf(workingString,_logicOr,indexAnd) + _logicOr.Length;
					endIndex = Find(workingString,_logicOr,startIndex,workingString.Length );
					if(endIndex == -1)
					{
						endIndex = workingString.Length;
					}
				}
			}
			else
			{
				startIndex = 0;
				endIndex = workingString.Length;
			}
			return;
		}
		
		private int Find(StringBuilder workingString, string str)
		{
			return Find(workingString, str, 0 , workingString.Length);
		}

		/// <summary>
		/// Scans forward from start, comparing each substring of str's length with str; returns the
		/// first match index or -1.
		/// </summary>
		private int Find(StringBuilder workingString, string str , int start, int end )
		{
			int index = start;
			bool match = false;
            while ((index < workingString.Length - str.Length) || (index < end - str.Length))
			{
				if(workingString.ToString(index,str.Length) == str)
				{
					match = true;
					break;
				}
                index++;
			}
	
			if(match)
			{
				return index;
			}
			else
			{
				return -1;
			}
		}
		/// <summary>
		/// Scans from the beginning and keeps the index of the last match that begins before to; -1
		/// if there is none.
		/// </summary>
		private int FindLastOccuranceOf(StringBuilder workingString, string str , int to)
		{
			int index = 0;
			int result = -1;
            while ((index < workingString.Length - str.Length) && (index < to - str.Length))
			{
				if(workingString.ToString(index,str.Length) == str)
				{
					result = index;
				}
                index++;
			}
			return result;
		}
		private void BuildXML(ArrayList arrList)
		{
			_camlXML.WriteStartElement("Where");
			// The last stored entry is the outermost expression, so expansion starts there.
			ResolveFields(_camlXML, arrList,((System.Collections.Generic.KeyValuePair<string,string>)arrList[arrList.Count - 1]).Value );
			_camlXML.WriteEndElement();
		}
		

		/// <summary>
		/// Writes field, a list of numbers joined by one operator; OR is chosen when both tokens
		/// appear.
		/// </summary>
		private void ResolveFields(XmlPartWriter camlXML, ArrayList arrList, string field)
		{
			string oper;
			int cnt = 0;
			oper = ExtractOperator(field);
			string[] fields;
			fields = ExtractFields(field, oper);

			if(oper != string.Empty)
			{
				// n operands need n-1 nested binary elements. Each is opened up front and one is
				// closed after every operand but the first, so "1 OR 2 OR 3" yields Or(Or(1,2),3).
				for(int index = 0; index < fields.Length - 1; index ++)
				{
					camlXML.WriteStartElement(CovertToCAMLOperator(oper));
				}
			}
			

			for(int index = 0; index < fields.Length; index++)
			{
					int indexOfField;
					// A token equal to a key is a stored subexpression and is expanded recursively
					// in place.
					if((indexOfField = FindField(arrList,fields[index])) != -1)
					{
						
						ResolveFields(camlXML, arrList,((System.Collections.Generic.KeyValuePair<string,string>)arrList[indexOfField]).Value);
						cnt++;
					}
					else
					{
						// Any other token must parse as an integer, or int.Parse throws.
						AddField(ref camlXML, int.Parse(fields[index].Trim()));
						cnt++;
					}
					if(oper != string.Empty)
					{
						if(cnt != 1)
						{
							camlXML.WriteEndElement();
						}
					}
			}
			
		}
		/// <summary>
		/// Splits value at each occurrence of seperator and trims the parts; with no seperator the
		/// whole trimmed value is the only part.
		/// </summary>
		private string[] ExtractFields(string value,string seperator)
		{
			ArrayList arrList  = new ArrayList();
			if(seperator != string.Empty)
			{
				int index;
				while((index = value.IndexOf(seperator))!= -1)
				{
				
					arrList.Add(value.Substring(0,index).Trim());
					value = value.Remove(0,index + seperator.Length);
				}
				arrList.Add(value.Trim());
			}
			else
			{
				arrList.Add(value.Trim());
			}

			return (string[])arrList.ToArray(typeof(string));
		}
		private string ExtractOperator(string value)
		{
			if(value.IndexOf(_logicOr)!= -1)
			{
				return _logicOr;
			}
			if(value.IndexOf(_logicAnd)!= -1)
			{
				return _logicAnd;
			}
			return string.Empty;
		}
		private string CovertToCAMLOperator(string value )
		{

			if(value.IndexOf(_logicOr)!= -1)
			{
				return "Or";
			}
			if(value.IndexOf(_logicAnd)!= -1)
			{
				return "And";
			}
			return string.Empty;
		}
		private int FindField(ArrayList arrList,string field)
		{
			for (int index = 0; index < arrList.Count; index++)
			{
				if(((System.Collections.Generic.KeyValuePair<string,string>)arrList[index]).Key == field)
				{
					return index;
				}
			}
			return -1;
		}
		/// <summary>
		/// field is 1-based, so filter 1 is item 0 of the collection. Writes the comparison element
		/// with a FieldRef naming the field and a typed Value.
		/// </summary>
		private void AddField(ref XmlPartWriter writer, int field)
		{
			// With an empty filter collection nothing is written for this operand.
			if(_spMetaDataFilters.Count != 0)
			{
				SPMetaDataFilter item = _spMetaDataFilters[field-1];				
				writer.WriteStartElement(OperatorToCAML(item.Operator));
					writer.WriteStartElement("FieldRef");
						writer.WriteAttributeValue("Name",new DecoratorPart(item.InternalName,DecoratorPartOptions.Variable));
					writer.WriteEndElement();
					writer.WriteStartElement("Value");
					writer.WriteAttributeValue("Type", item.FieldType);
						writer.WriteValue(new DecoratorPart(item.Value,DecoratorPartOptions.Variable));
					writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}

		private string OperatorToCAML(Operators oper)
		{
			switch(oper)
			{
				case Operators.Equals:
						return "Eq";
				case Operators.GreaterThen:
						return "Gt";
				case Operators.GreaterThenOrEqual:
						return "Geq";
				case Operators.LessThen:
						return "Lt";
				case Operators.LessThenOrEqual:
						return "Leq";
                case Operators.NotEquals:
                    return "Neq";
                case Operators.BeginsWith:
                    return "BeginsWith";
            }
            // Any operator not listed above maps to Contains.
            return "Contains";
        }

		#endregion
	
		#region Cleanup Resources
		~CAMLBuilder()
		{
			this.Dispose(false);
			_isDisposed = true;
		}
		public void Dispose()
		{
			if(_isDisposed == false)
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Only drops references; it does not call Dispose on the writer or the filter collection.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			
			_logicOr = null;
			_logicAnd = null;
			_leftBracket = null;
			_rightBracket = null;
			_camlXML = null;
			_spMetaDataFilters = null;
		}
		public bool IsDisposed
		{
			get{ return _isDisposed;}
		}
		#endregion
	}
}
