using System;
using System.Linq;
using SourceCode.Framework;
using static SourceCode.Framework.Fusion;
using System.Reflection;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Contains the list of .NET assembly that is available in the GAC.
	/// </summary>
	internal class AssemblyItemCollection : ReferenceItemCollection
	{
		public AssemblyItemCollection()
			: base()
		{

		}

		/// <summary>
		/// Retrieve the assembly name from the assembly Name reference
		/// </summary>
		/// <param name="nameRef"></param>
		/// <returns></returns>
		private AssemblyName GetAssemblyName(IAssemblyName nameRef)
		{
			// On any Fusion failure this returns a partially filled name rather than throwing.
			AssemblyName assemblyName = new AssemblyName();

			try
			{
				//Retrieve the name, version, culture & the public token 
				assemblyName.Name = Fusion.GetName(nameRef);
				assemblyName.Version = Fusion.GetVersion(nameRef);
				assemblyName.CultureInfo = Fusion.GetCulture(nameRef);
				assemblyName.SetPublicKeyToken(Fusion.GetPublicKeyToken(nameRef));
			}
			catch (Exception)
			{ //* Do not throw erro here

			}

			return assemblyName;
		}

		/// <summary>
		/// Populates the assembly item collection base on the available assemblies on the GAC
		/// </summary>
		public override void PopulateList()
		{
			//*Get .NET items only once
            if (!TypesLoaded)
            {
                //Clean up the items 
                this.Items.Clear();

                IAssemblyName nameRef;
                IAssemblyEnum assemblyEnum = Fusion.CreateGACEnum();
                string gacLocation = Fusion.GetGACPath();
                string bitDesignation = string.Empty;
                AssemblyName an = null;

                // A non-zero return from GetNextAssembly ends the enumeration.
                while (Fusion.GetNextAssembly(assemblyEnum, out nameRef) == 0)
                {
                    try
                    {
                        an = GetAssemblyName(nameRef);

                        //* Create an AssemblyEntry
                        ReferenceItem reference = new ReferenceItem();
                        reference.AdditionalInfo.Add("AssemblyName", an);
                        // Every item gets the GAC root folder as its location, not the assembly's
                        // own file.
                        reference.Location = gacLocation;
                        // Version may be null when GetAssemblyName failed early; the resulting
                        // exception is caught and that assembly is skipped.
                        reference.Version = an.Version.ToString();
                        reference.Name = an.Name;
                        reference.Runtime = RuntimeTypes.Net;

                        //Add the new reference to collection
                        Items.Add(reference);
                    }
                    catch (Exception)
                    {

                    }
                }

                assemblyEnum = null;
                nameRef = null;
                TypesLoaded = true;
            }
		}
	}
}
