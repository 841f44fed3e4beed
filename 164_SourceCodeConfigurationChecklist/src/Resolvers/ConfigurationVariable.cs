using SourceCode.Install.Common.Classes;
using System;
using System.Xml;

namespace SourceCode.Configuration.Checklist.Resolvers
{

	/// <summary>
	/// Summary description for ConfigurationVariable.
	/// </summary>
	public class ConfigurationVariable : Resolver
	{

		#region Properties and Accessors
		/// <summary>
		/// Resolves the variable named by the concatenated child values. Names on the per-machine
		/// list are read from the XML held under the machine variable. Other names are read
		/// directly and decrypted when they are listed as encrypted.
		/// </summary>
		protected override string GetValue()
		{
            // try the value stored in configuration
            string varName = base.GetValue();
            string value = string.Empty;
            SC_Trace.Write("Get variable: {0}", varName);

            if (SourceCode.Install.Common.SC_Product.VariableOnXmlList(varName))
            {
                //The variale is a per machine variable. It is in an xml string.
                //First get the xml from the list.'
                if (Instances.ConfigVariables.ContainsKey(SourceCode.Install.Common.SC_Product.MachineVariable))
                {
                    //Check if the xml string has our variable. Return it if found.
                    string var = Instances.ConfigVariables[SourceCode.Install.Common.SC_Product.MachineVariable];
                    if (!string.IsNullOrEmpty(var))
                    {
                        XmlDocument Doc = new XmlDocument();
                        Doc.LoadXml(var);

                        // Matches the first Var element at any depth whose Name attribute equals
                        // the variable name. Its Value attribute is returned as is.
                        XmlNode node = Doc.SelectSingleNode("//Var[@Name='" + varName + "']");

                        if (node != null)
                        {
                            return node.Attributes["Value"].Value;
                        }

                    }

                }
            }
            else
            {
                if (Instances.ConfigVariables.ContainsKey(varName))
                {
                    value = Instances.ConfigVariables[varName];

                    // if encrypted, decrypted
                    if (SourceCode.Install.Common.SC_Product.EncryptedVariables.Contains(varName))
                    {
                        try
                        {
                            // The host server connection string entry is passed in for decryption.
                            // A missing entry or any decryption failure both yield an empty string
                            // instead of an exception.
                            value = SourceCode.Install.Common.Encryption.DecryptVariable(varName, Instances.ConfigVariables["[HOSTSERVERCONNECTIONSTRING]"]);
                        }
                        catch (System.Exception)
                        {
                            value = string.Empty;
                        }
                    }

                    // if blank or empty coalesce to empty
                    if (string.IsNullOrEmpty(value))
                    {
                        value = string.Empty;
                    }
                    return value;
                }
            }



            // Reached when the name is absent or the per-machine XML has no match. The result is
            // an empty string, not an exception.
            SC_Trace.WriteWarning("Could not find variable: {0}", varName);
            return value;
        }
		#endregion
	}
}
