/*
 * Searches the directory for user objects by optional account name, description and e-mail, and
 * returns each match as a three-string array of account, description and mail. Search fills one
 * clause of a filter template per non-blank criterion and empties the others. User text goes
 * through EscapeFilterValue before wildcards are added. The searcher and result collection are
 * disposed in finally.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.DirectoryServices;

namespace SourceCode.Workflow
{
	public class ADUserSelector
	{
		public ADUserSelector()
		{
		}
		
		public ArrayList Search(string Name, SearchConditions NameCondition, string Description, SearchConditions DescriptionCondition, string Email, SearchConditions EmailCondition, string ConnectionString)
		{
			DirectorySearcher searcher = null;
			SearchResultCollection collection = null;

			string strConnection = "";
			string searchName = "";
			string searchDescription = "";
			string searchEmail = "";
			string strFilter = "";

			string nameFilter = "(sAMAccountName=@searchName)";
			string descriptionFilter = "(description=@searchDescription)";
			string emailFilter = "(mail=@searchEmail)";

			ArrayList objUsers = new ArrayList();
			string[] User = null; 
			
			try
			{
				// Each @ token is later replaced by its clause or by an empty string. With all
				// three criteria blank, the filter is (&(objectClass=user)) and matches every user
				// object.
				strFilter = "(&(objectClass=user)@Name@Description@Email)";
				// Name, Description and Email must not be null, since Trim is called on each.
				if(Name.Trim() != "")
				{
					// Escaping happens before the wildcards are added, so a '*' typed by the user
					// becomes \2a and matches literally, while the '*' added by the condition
					// stays a wildcard. For example, Contains with ann gives
					// (sAMAccountName=*ann*).
					Name = EscapeFilterValue(Name);
					switch (NameCondition)
					{
						case SearchConditions.StartsWith:
				        {
							searchName = Name + "*";
					        break;
				        }
						case SearchConditions.EndsWith:
						{
							searchName = "*" + Name;
							break;
						}
						case SearchConditions.Contains:
						{
							searchName = "*" + Name + "*";
							break;
						}
						case SearchConditions.EqualsTo:
						{
							searchName = Name;
							break;
						}
					}
					nameFilter = nameFilter.Replace("@searchName", searchName);
				}
				else
				{
					nameFilter = "";
				}
				
				if(Description.Trim() != "")
				{
					Description = EscapeFilterValue(Description);
					switch (DescriptionCondition)
					{
						case SearchConditions.StartsWith:
						{
							searchDescription = Description + "*";
							break;
						}
						case SearchConditions.EndsWith:
						{
							searchDescription = "*" + Description;
							break;
						}
						case SearchConditions.Contains:
						{
							searchDescription = "*" + Description + "*";
							break;
						}
						case SearchConditions.EqualsTo:
						{
							searchDescription = Description;
							break;
						}
					}
					descriptionFilter = descriptionFilter.Replace("@searchDescription", searchDescription);
				}
				else
				{
					descriptionFilter = "";
				}
				
				if(Email.Trim() != "")
				{
					Email = EscapeFilterValue(Email);
					switch (EmailCondition)
					{
						case SearchConditions.StartsWith:
						{
							searchEmail = Email + "*";
							break;
						}
						case SearchConditions.EndsWith:
						{
							searchEmail = "*" + Email;
    						break;
						}
						case SearchConditions.Contains:
						{
							searchEmail = "*" + Email + "*";
							break;
						}
						case SearchConditions.EqualsTo:
						{
							searchEmail = Email;
							break;
						}
					}
					emailFilter = emailFilter.Replace("@searchEmail", searchEmail);
				}
				else
				{
					emailFilter = "";
				}
				
				strFilter = strFilter.Replace("@Name", nameFilter);
				strFilter = strFilter.Replace("@Description", descriptionFilter);
				strFilter = strFilter.Replace("@Email", emailFilter);

				strConnection = ConnectionString;

				searcher = new DirectorySearcher();

				searcher.Filter = strFilter;
				collection = searcher.FindAll();
				
				foreach(SearchResult result in collection)
				{
					string account = "";

					DirectoryEntry user = result.GetDirectoryEntry();
					account = user.Properties["sAMAccountName"].Value.ToString();
					// A new array is created for each result because the list stores the
					// reference. Reusing a single array would leave every entry showing the last
					// user.
					User = new string[3] {"", "", ""};
					User[0] = account;
					
					// Description and mail may be absent on an entry, so a null value becomes an
					// empty string.
					if(user.Properties["description"].Value != null)
					{
						User[1] = user.Properties["description"].Value.ToString();
					}
					else
					{
						User[1] = "";
					}
					if(user.Properties["mail"].Value != null)
					{
						User[2] = user.Properties["mail"].Value.ToString();
					}
					else
					{
						User[2] = "";
					}

					objUsers.Add(User);
				}
				return objUsers;

			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				// Disposal runs both on success and when an error is rethrown.
				if (searcher != null)
				{
					searcher.Dispose();
					searcher = null;
				}
				if (collection != null)
				{
					collection.Dispose();
				}
				collection = null;
			}
		}

		/// <summary>
		/// Encodes the filter special characters backslash, asterisk, parentheses and NUL as a
		/// backslash plus two hex digits, so a*(b) becomes a\2a\28b\29. Null is returned unchanged.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if (value == null)
			{
				return value;
			}

			StringBuilder escaped = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\':
						escaped.Append("\\5c");
						break;
					case '*':
						escaped.Append("\\2a");
						break;
					case '(':
						escaped.Append("\\28");
						break;
					case ')':
						escaped.Append("\\29");
						break;
					case '\0':
						escaped.Append("\\00");
						break;
					default:
						escaped.Append(c);
						break;
				}
			}
			return escaped.ToString();
		}
	}
}
