/*
 * Compares a component's service definitions with two references and writes the findings as an XML
 * fragment: the manifest stored in the server repository and a fresh reading of each function from
 * the backend through the reflector. The public CheckConsistency call resolves the component
 * metadata, and the private overloads walk entity, services, functions, parameters and structure
 * fields, all writing into shared builders. Entity-level messages collect in a separate builder
 * that is embedded at the end of the entity element. Every warning or error sets a shared flag
 * that becomes the boolean result. The stored-manifest check must run first, since it loads the
 * stored entity that the stored-module comparison reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Development.SDK;
using ComponentTemplate = SourceCode.ServiceObjectModel.Server.DataStorage.ComponentTemplate;

namespace SourceCode.ServiceObjectModel.Core.ConsistencyCheck
{
	/// <summary>
	/// Receives the plain text of each recorded result line as it is produced, Information lines
	/// included.
	/// </summary>
	public interface IConsistencyRecognizer
	{
		void GiveFeedback(string Text);
	}

	public delegate void OnGiveFeedback(string Text);

	public class ServiceObjectModelConsistency
	{
		/// <summary>
		/// Status written into each Result element; any value other than Information marks the
		/// whole check as failed.
		/// </summary>
		private enum InformationType
		{
			Information = 0,
			Error = 1,
			Warning = 2
		}

		/// <summary>
		/// Optional listener; when set, it gets the unescaped text of every result line.
		/// </summary>
		public IConsistencyRecognizer OnGiveFeedbackRecognizer;
		/// <summary>
		/// Grows across calls on the same instance, since nothing here clears it.
		/// </summary>
		public StringBuilder ConsistencyResultXml { get { return _ConsistencyResultXml; } }
		/// <summary>
		/// Entity-level messages, kept apart so they can be wrapped in GeneralInformation after the
		/// Services element closes; never cleared here.
		/// </summary>
		private StringBuilder _ConsistencyGeneralResultXml = new StringBuilder();
		private StringBuilder _ConsistencyResultXml = new StringBuilder();
		private SourceCode.ServiceObjectModel.Development.SDK.Reflector _reflector;
		/// <summary>
		/// Only ever set to true, so each boolean result reflects every warning or error recorded
		/// on this instance so far.
		/// </summary>
		private bool _IsError;
		/// <summary>
		/// Parsed repository copy; assigned only when the stored manifest text differs from the
		/// component's, and read by the stored-module comparison.
		/// </summary>
		private ComponentInformation _StoredBusinessEntity;

		/// <summary>
		/// Connects the reflector to the given destination in local mode; the credential string is
		/// empty when WithoutUserCredentials is set, otherwise it carries the user name and
		/// password in USER= and PASSWD= form.
		/// </summary>
		public ServiceObjectModelConsistency(DestinationDetails DestinationDetails)
		{
			// Open SourceCode.Sdk.Reflector
			SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection tmpInfo = new SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection();
			tmpInfo.isLocalRunning = true;
			tmpInfo.tmpDestinationId = DestinationDetails.DestinationId;
			this._reflector = new SourceCode.ServiceObjectModel.Development.SDK.Reflector(tmpInfo, (DestinationDetails.WithoutUserCredentials ? string.Empty : string.Format("USER={0} PASSWD={1}", DestinationDetails.Username, DestinationDetails.Password)));
		}

		/// <summary>
		/// Dispatches on the runtime type: a component is checked across all its modules, a service
		/// is resolved through the repository to its component and checked for its own module only,
		/// and any other type, or a service with no matching module, returns true with nothing
		/// written.
		/// </summary>
		public bool CheckConsistency(ApplicationBaseService BaseInfo)
		{
			if (BaseInfo is ApplicationComponent)
			{
				ApplicationComponent melem = (BaseInfo as ApplicationComponent);
				return this.CheckConsistency(melem.Metadata, null);
			}

			if (BaseInfo is ApplicationService)
			{
				ServiceObjectModelCoordinatorLayer som = new ServiceObjectModelCoordinatorLayer();

				try
				{
					som.Open();
					ServiceObjectModelIntegrator som2 = som.GetServiceObjectModelServer(false);

					if (som2 != null)
					{
						// The service id leads to its module, and the module's component id to the
						// component whose codebase template holds the manifest.
						ApplicationInstanceModule aim = new ApplicationInstanceModule() { _internalConn = som2._internalConn };
						aim.setRelation(BaseInfo.Id);

						ApplicationInstanceComponent aic = new ApplicationInstanceComponent() { _internalConn = som2._internalConn };
						aic.setRelation(aim.ApplicationInstanceComponentId);

						ComponentTemplate ct = aic.getCodebaseComponentInfo();
						// The template keeps the manifest as UTF-8 bytes of XML.
						ComponentInformation ci = ComponentInformation.SetXml(System.Text.Encoding.UTF8.GetString(ct.Metadata));

						foreach (ReflectedModule mod in ci.ReflectedModules)
						{
							// Modules are matched by generator name; the first match is checked
							// and its result returned at once.
							if (mod.GeneratorInformation.Name == aim.ModuleName)
							{
								return this.CheckConsistency(ci, mod.GeneratorInformation.Name);
							}
						}
					}
				}
				finally
				{
					// Closing runs even when the lookup throws, and the exception still reaches
					// the caller since nothing here catches it.
					if (som != null)
						som.Close();
				}
			}

			return true;
		}		

		/// <summary>
		/// Looks up the repository template by the entity's generator GUID and compares the stored
		/// manifest text with the component's own XML; only a textual difference loads the stored
		/// copy and triggers the field-by-field report. Any exception is caught and writes nothing,
		/// so the later checks run against the backend alone.
		/// </summary>
		private void CheckStoredBusinessEntityDifferences(ComponentInformation BusinessEntity)
		{
			try
			{
				ServiceObjectModelCoordinatorLayer som = new ServiceObjectModelCoordinatorLayer();

				try
				{
					som.Open();
					ServiceObjectModelIntegrator som2 = som.GetServiceObjectModelServer(false);

					if (som2 != null)
					{
						ComponentTemplate ct = som2.FrameworkConfig.ComponentTemplateRepository.ComponentTemplates.FindComponentByGuid(BusinessEntity.GeneratorInformation.Guid.ToString());

						if (ct != null)
						{
							string SOMmanifest = System.Text.Encoding.UTF8.GetString(ct.Metadata);

							// The whole XML string is compared, so a difference in any part, even
							// one not listed below, yields the mismatch error.
							if (SOMmanifest != BusinessEntity.GetXml())
							{
								_StoredBusinessEntity = ComponentInformation.SetXml(SOMmanifest);
								this.AppendResultLine(this._ConsistencyGeneralResultXml, "The Application's Service Object Manifest does not match the one stored in Server Repository!", InformationType.Error);
								this.AppendResultLine(this._ConsistencyGeneralResultXml, "Start Delta Check against Stored Service Object...", InformationType.Information);

								// Name
								if (_StoredBusinessEntity.GeneratorInformation.Name != BusinessEntity.GeneratorInformation.Name)
									this.AppendResultLine(this._ConsistencyGeneralResultXml, "The Name does not match existing Service Object!", InformationType.Error);

								// Namespace
								if (_StoredBusinessEntity.GeneratorInformation.Namespace != BusinessEntity.GeneratorInformation.Namespace)
									this.AppendResultLine(this._ConsistencyGeneralResultXml, "The Namespace does not match existing Service Object!", InformationType.Error);

								// Version
								if (_StoredBusinessEntity.ComponentDocumentation.Version != BusinessEntity.ComponentDocumentation.Version)
									this.AppendResultLine(this._ConsistencyGeneralResultXml, "The Version does not match existing Service Object!", InformationType.Error);

								// Modified Date
								if (_StoredBusinessEntity.ComponentDocumentation.ModifiedDate != BusinessEntity.ComponentDocumentation.ModifiedDate)
									this.AppendResultLine(this._ConsistencyGeneralResultXml, "The Modified Date does not match existing Service Object!", InformationType.Error);

								// Version GUID
								if (_StoredBusinessEntity.VersionGuid != BusinessEntity.VersionGuid)
									this.AppendResultLine(this._ConsistencyGeneralResultXml, "The Version GUID does not match existing Service Object!", InformationType.Error);
							}
						}
					}

				}
				finally
				{
					if (som != null)
						som.Close();
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// For each current module, finds the stored module of the same name and compares the two;
		/// a current module with no stored counterpart is an entity-level error. Stored modules
		/// absent from the current entity are not reported, and nothing runs when no stored copy
		/// was loaded.
		/// </summary>
		private void CheckConsistencyOfStoredBusinessEntity(ComponentInformation BusinessEntity)
		{
			// Is old Service Object existing?
			if (this._StoredBusinessEntity != null)
			{
				foreach (ReflectedModule newService in BusinessEntity.ReflectedModules)
				{
					bool IsServiceAvailable = false;
					
					foreach (ReflectedModule oldService in this._StoredBusinessEntity.ReflectedModules)
					{
						if (newService.GeneratorInformation.Name == oldService.GeneratorInformation.Name)
						{
							this.CheckConsistency(newService, oldService);
							IsServiceAvailable = true;
							break;
						}
					}

					if (!IsServiceAvailable)
						this.AppendResultLine(this._ConsistencyGeneralResultXml, string.Format("The Service [{0}] could not be found!", newService.GeneratorInformation.Name), InformationType.Error);
				}
			}
		}

		/// <summary>
		/// Writes one BusinessEntity element. A null ServiceName checks every module against the
		/// backend, otherwise only the module of that name; the stored comparison covers every
		/// module whatever ServiceName is.
		/// </summary>
		private bool CheckConsistency(ComponentInformation BusinessEntity, string ServiceName)
		{
			this.AppendResultLineXml(this._ConsistencyResultXml, "<BusinessEntity Name=\"" + BusinessEntity.GeneratorInformation.Name + "\">");
			// Must come before the stored-module comparison, which reads the stored entity this
			// call may load.
			this.CheckStoredBusinessEntityDifferences(BusinessEntity);
			this.AppendResultLineXml(this._ConsistencyResultXml, "<Services>");

			this.CheckConsistencyOfStoredBusinessEntity(BusinessEntity);

			if (this._StoredBusinessEntity != null)
				this.AppendResultLine(this._ConsistencyGeneralResultXml, "Start Delta Check against Backend System...", InformationType.Information);

			foreach (ReflectedModule mod in BusinessEntity.ReflectedModules)
			{
				if (ServiceName == null || ServiceName == mod.GeneratorInformation.Name)
					this.CheckConsistency(mod);
			}
			this.AppendResultLineXml(this._ConsistencyResultXml, "</Services>");
			// The general messages go in as already-built markup after Services, so they appear
			// last inside the entity.
			this.AppendResultLineXml(this._ConsistencyResultXml, "<GeneralInformation>" + this._ConsistencyGeneralResultXml.ToString() + "</GeneralInformation>");
			this.AppendResultLineXml(this._ConsistencyResultXml, "</BusinessEntity>");

			return !this._IsError;
		}

		/// <summary>
		/// Backend check of one module: every reflected function, then the inner functions of each
		/// custom function that are not custom code, flagged as internal. The custom function
		/// itself is not read from the backend.
		/// </summary>
		private bool CheckConsistency(ReflectedModule Service)
		{
			this.AppendResultLineXml(this._ConsistencyResultXml, "<Service Name=\"" + Service.GeneratorInformation.Name + "\">");
			this.AppendResultLineXml(this._ConsistencyResultXml, "<Functions>");

			foreach (ReflectedFunction function in Service.ReflectedFunctions)
			{
				CheckConsistencyMethod(Service, function, false);
			}

			if (Service.CustomFunctions != null)
			{
				foreach (CustomFunction cfunction in Service.CustomFunctions)
				{
					foreach (ReflectedFunction function in cfunction.ReflectedFunctions)
					{
						if (!function.IsCustomCode)
							this.CheckConsistencyMethod(Service, function, true);
					}
				}
			}

			this.AppendResultLineXml(this._ConsistencyResultXml, "</Functions>");
			this.AppendResultLineXml(this._ConsistencyResultXml, "</Service>");

			return !this._IsError;
		}

		/// <summary>
		/// Stored check of one module against its repository counterpart, matching functions by
		/// friendly name and comparing friendly names too. A custom function is compared as a
		/// function, then its inner functions against those of the stored custom function with the
		/// same friendly name; one with no stored match is reported as removed at entity level. A
		/// null stored module writes nothing.
		/// </summary>
		private bool CheckConsistency(ReflectedModule Service, ReflectedModule oldService)
		{
			if (oldService != null)
			{
				this.AppendResultLineXml(this._ConsistencyResultXml, "<Service Name=\"" + Service.GeneratorInformation.Name + "\">");
				this.AppendResultLineXml(this._ConsistencyResultXml, "<Functions>");

				foreach (ReflectedFunction function in Service.ReflectedFunctions)
				{
					this.AppendResultLineXml(this._ConsistencyResultXml, "<Function Name=\"" + function.Name + "\" IsInternal=\"" + false.ToString() + "\">");
					this.AppendResultLineXml(this._ConsistencyResultXml, "<Results>");
					ReflectedFunction oldFunction = oldService.ReflectedFunctions.GetByFriendlyName(function.FriendlyName);
					CheckConsistencyMethod(Service, function, oldService, oldFunction, false, true);
					this.AppendResultLineXml(this._ConsistencyResultXml, "</Results>");
					this.AppendResultLineXml(this._ConsistencyResultXml, "</Function>");
				}

				if (Service.CustomFunctions != null)
				{
					foreach (CustomFunction cfunction in Service.CustomFunctions)
					{
						// A stored service without custom functions yields no match.
						CustomFunction oldFunction = (oldService.CustomFunctions != null ? oldService.CustomFunctions.GetByFriendlyName(cfunction.FriendlyName) as CustomFunction : null);

						if (oldFunction != null)
						{
							this.AppendResultLineXml(this._ConsistencyResultXml, "<Function Name=\"" + cfunction.Name + "\" IsInternal=\"" + false.ToString() + "\">");
							this.AppendResultLineXml(this._ConsistencyResultXml, "<Results>");
							CheckConsistencyMethod(Service, (ReflectedFunction)cfunction, oldService, (ReflectedFunction)oldFunction, false, true);
							this.AppendResultLineXml(this._ConsistencyResultXml, "</Results>");
							this.AppendResultLineXml(this._ConsistencyResultXml, "</Function>");

							foreach (ReflectedFunction function in cfunction.ReflectedFunctions)
							{
								this.AppendResultLineXml(this._ConsistencyResultXml, "<Function Name=\"" + function.Name + "\" IsInternal=\"" + true.ToString() + "\">");
								this.AppendResultLineXml(this._ConsistencyResultXml, "<Results>");
								ReflectedFunction oldFunc = oldFunction.ReflectedFunctions.GetByFriendlyName(function.FriendlyName);
								CheckConsistencyMethod(Service, function, oldService, oldFunc, true, true);
								this.AppendResultLineXml(this._ConsistencyResultXml, "</Results>");
								this.AppendResultLineXml(this._ConsistencyResultXml, "</Function>");
							}
						}
						else
						{
							this.AppendResultLine(this._ConsistencyGeneralResultXml, string.Format("Custom Function [{0}] has been removed.", cfunction.FriendlyName), InformationType.Error);
						}
					}
				}

				this.AppendResultLineXml(this._ConsistencyResultXml, "</Functions>");
				this.AppendResultLineXml(this._ConsistencyResultXml, "</Service>");
			}

			return !this._IsError;
		}

		/// <summary>
		/// Function is the current definition and oldFunction the reference, whether stored or read
		/// from the backend. Parameters are matched by Name both ways: a current parameter missing
		/// from the reference is reported removed, and a reference parameter missing from the
		/// current one is reported added, as a warning when optional and an error otherwise. A null
		/// reference function yields a single error.
		/// </summary>
		private void CheckConsistencyMethod(ReflectedModule Service, ReflectedFunction Function, ReflectedModule oldService, ReflectedFunction oldFunction, bool InternalFunction, bool CheckFriendlyNames)
		{
			// Is old function existing?
			if (oldFunction != null)
			{
				foreach (ReflectedParameter Parameter in Function.Parameters)
				{
					// Despite its name, this is the reference parameter.
					ReflectedParameter newParameter = oldFunction.Parameters[Parameter.Name];

					if (newParameter != null)
					{
						this.GenerateParameterComparison(Parameter, newParameter, CheckFriendlyNames, string.Empty);

						// Structured parameter?
						if (Parameter.TypeDeclarer != Types.Flat)
						{
							// Structures are looked up by the parameter's identifier in each
							// side's own module; a structure missing on the current side or marked
							// custom is skipped without a message.
							ReflectedStructure curStructure = Service.Structures[Parameter.StructureIdentifier];

							if (curStructure != null && !curStructure.IsCustomStructure)
							{
								ReflectedStructure oldStructure = oldService.Structures[Parameter.StructureIdentifier];

								if (oldStructure != null)
								{
									foreach (ReflectedParameter curField in curStructure.Fields)
									{
										// Only selected fields are compared, and fields that exist
										// only in the reference structure are not reported.
										if (curField.IsSelected)
										{
											ReflectedParameter oldField = oldStructure.Fields[curField.Name];

											if (oldField == null)
												this.AppendResultLine(this._ConsistencyResultXml, "The Structure [" + curStructure.FriendlyName + "] does not contain the Field [" + curField.FriendlyName + "].", InformationType.Error);

											// The label, e.g. (Items - ItemRow), makes the
											// comparison use field wording with that structure
											// prefix.
											if (oldField != null)
												this.GenerateParameterComparison(curField, oldField, CheckFriendlyNames, "(" + Parameter.FriendlyName + " - " + curStructure.FriendlyName + ")");
										}
									}
								}
								else
								{
									this.AppendResultLine(this._ConsistencyResultXml, "The Parameter's [" + Parameter.FriendlyName + "] underlying Structure [" + curStructure.FriendlyName + "] has been removed.", InformationType.Error);
								}
							}
						}
					}
					else
					{
						this.AppendResultLine(this._ConsistencyResultXml, "The Parameter [" + Parameter.Name + "] has been removed.", InformationType.Error);
					}
				}

				// Check for new parameters
				foreach (ReflectedParameter oldParameter in oldFunction.Parameters)
				{
					// Reverse pass: a parameter only in the reference counts as newly added.
					ReflectedParameter newParameter = Function.Parameters[oldParameter.Name];

					if (newParameter == null)
					{
						if (oldParameter.IsOptional)
							this.AppendResultLine(this._ConsistencyResultXml, "The new optional Parameter [" + oldParameter.Name + "] has been added.", InformationType.Warning);
						else
							this.AppendResultLine(this._ConsistencyResultXml, "The new Parameter [" + oldParameter.Name + "] has been added.", InformationType.Error);
					}
				}
			}
			else
			{
				this.AppendResultLine(this._ConsistencyResultXml, string.Format("Function [{0}] does not exists.", Function.FriendlyName), InformationType.Error);
			}

		}

		/// <summary>
		/// Backend check of one function: reads a fresh definition into a new structure collection,
		/// wraps that collection in an empty module so the core comparison can look up reference
		/// structures, and skips friendly-name checks because the backend definition uses its
		/// trimmed name as friendly name. Any exception becomes an error result inside this
		/// function's element, so the closing tags are still written and the next function still
		/// runs.
		/// </summary>
		private void CheckConsistencyMethod(ReflectedModule Service, ReflectedFunction Function, bool InternalFunction)
		{
			this.AppendResultLineXml(this._ConsistencyResultXml, "<Function Name=\"" + Function.Name + "\" IsInternal=\"" + InternalFunction.ToString() + "\">");
			this.AppendResultLineXml(this._ConsistencyResultXml, "<Results>");

			try
			{
				ReflectedStructures rStructures = new ReflectedStructures();
				// A null result, when the lookup does not yield exactly one function, is reported
				// by the core comparison as a missing function.
				ReflectedFunction newFunction = this.GenerateFunction(Function.Name, rStructures);
				ReflectedModule newService = new ReflectedModule(); // empty reflected module holding the structures
				newService.Structures = rStructures;

				this.CheckConsistencyMethod(Service, Function, newService, newFunction, InternalFunction, false);
			}
			catch (Exception ex)
			{
				this.AppendResultLine(this._ConsistencyResultXml, ex.Message, InformationType.Error);
			}

			this.AppendResultLineXml(this._ConsistencyResultXml, "</Results>");
			this.AppendResultLineXml(this._ConsistencyResultXml, "</Function>");
		}

		/// <summary>
		/// Parameter is the current item and newParameter the reference; each difference adds a
		/// line saying the current value changed to the reference value. Friendly name, type
		/// declarer, data type and direction changes are errors, length and decimal changes
		/// warnings. When the reference makes required what the current item has optional, it is a
		/// warning if the item is selected and an error if not, since the current interface then
		/// omits it. A null reference writes nothing.
		/// </summary>
		private void GenerateParameterComparison(ReflectedParameter Parameter, ReflectedParameter newParameter, bool CheckFriendlyNames, string StructureName)
		{
			if (newParameter != null)
			{
				string preString = string.Empty;
				string postString = "Parameter";

				// A non-empty StructureName switches the wording to a field of that structure.
				if (StructureName != string.Empty)
				{
					preString = "Structure " + StructureName + ": ";
					postString = "Field";
				}

				// build parameter name
				string newParameterName = Parameter.FriendlyName;

				// Example: friendly name OrderId with name ORDER_ID differs case-insensitively and
				// is shown as OrderId (ORDER_ID); OrderId with ORDERID is shown as just OrderId.
				if (newParameterName.ToLower() != Parameter.Name.ToLower())
					newParameterName += " (" + Parameter.Name + ")";

				// friendlyname
				if (CheckFriendlyNames == true && newParameter.FriendlyName != Parameter.FriendlyName)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + "'s [" + newParameterName + "] friendly name has been changed to [" + newParameter.FriendlyName + "].", InformationType.Error);

				// Optional, no optional
				if (newParameter.IsOptional == false && Parameter.IsOptional == true && Parameter.IsSelected == true)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + " [" + newParameterName + "] is'nt optional.", InformationType.Warning);

				// Optional, no optional
				if (newParameter.IsOptional == false && Parameter.IsOptional == true && Parameter.IsSelected == false)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + " [" + newParameterName + "] is'nt optional. You have to add this parameter to Function interface.", InformationType.Error);

				// TypeDeclarer
				if (newParameter.TypeDeclarer != Parameter.TypeDeclarer)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + "'s [" + newParameterName + "] Typedeclarer [" + Parameter.TypeDeclarer.ToString() + "] has been changed to [" + newParameter.TypeDeclarer.ToString() + "].", InformationType.Error);

				// Datatype
				if (newParameter.Datatype != Parameter.Datatype)
				{
					// A Datatype of 0 is shown by its structure identifier instead of a converted
					// type name, on either side.
					string newDataTypeName = (newParameter.Datatype == 0 ? newParameter.StructureIdentifier : SourceCode.ServiceObjectModel.Core.Runtime.Converter.ServiceObjectModelTypeToStr(newParameter.Datatype));
					string oldDataTypeName = (Parameter.Datatype == 0 ? Parameter.StructureIdentifier : SourceCode.ServiceObjectModel.Core.Runtime.Converter.ServiceObjectModelTypeToStr(Parameter.Datatype));

					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + "'s [" + newParameterName + "] Datatype [" + oldDataTypeName + "] has been changed to [" + newDataTypeName + "].", InformationType.Error);
				}

				// Direction
				if (newParameter.Direction != Parameter.Direction)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + "'s [" + newParameterName + "] Direction [" + Parameter.Direction.ToString() + "] has been changed to [" + newParameter.Direction.ToString() + "].", InformationType.Error);

				// Size
				if (newParameter.Length != Parameter.Length)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + "'s [" + newParameterName + "] Length [" + Parameter.Length.ToString() + "] has been changed to [" + newParameter.Length.ToString() + "].", InformationType.Warning);

				// Decimal
				if (newParameter.NumericScale != Parameter.NumericScale)
					this.AppendResultLine(this._ConsistencyResultXml, preString + "The " + postString + "'s [" + newParameterName + "] decimal digits [" + Parameter.NumericScale.ToString() + "] has been changed to [" + newParameter.NumericScale.ToString() + "].", InformationType.Warning);
			}
		}

		/// <summary>
		/// Any Warning or Error sets the failure flag, so even a new optional parameter makes the
		/// check return false. The XML copy is escaped, e.g. a&lt;b becomes a&amp;lt;b, while the
		/// listener receives the text unescaped.
		/// </summary>
		private void AppendResultLine(StringBuilder Builder, string Text, InformationType InfoType)
		{
			if (InfoType != InformationType.Information)
				this._IsError = true;

			this.AppendResultLineXml(Builder, "<Result><Status>" + InfoType.ToString() + "</Status><Information>" + System.Security.SecurityElement.Escape(Text) + "</Information></Result>");

			if (this.OnGiveFeedbackRecognizer != null)
				this.OnGiveFeedbackRecognizer.GiveFeedback(Text);
		}

		/// <summary>
		/// Appends markup as is, with no escaping; callers supply the tags and must keep them
		/// balanced.
		/// </summary>
		private void AppendResultLineXml(StringBuilder Builder, string Text)
		{
			Builder.Append(Text);
		}

		/// <summary>
		/// Reads a structure definition from the reflector and turns each field, except those of
		/// type L, into a flat input parameter whose name and friendly name are the field name. On
		/// any exception it records an error naming the structure and returns null.
		/// </summary>
		private ReflectedStructure GenerateStructure(string StructureName)
		{
			try
			{
				ReflectedStructure rStructure = new ReflectedStructure();
				rStructure.Name = StructureName;
				rStructure.FriendlyName = StructureName;

				int count;
				collectionFields objResult;
				this._reflector.GetStructureDefinition(StructureName, out count, out objResult);

				foreach (Fields FieldNode in objResult)
				{
					if (FieldNode.AbapDataType != "L")
					{
						ReflectedParameter rParameter = new ReflectedParameter();
						rParameter.FriendlyName = FieldNode.fieldName;
						rParameter.Name = FieldNode.fieldName;
						rParameter.Datatype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(FieldNode.AbapDataType, FieldNode.fieldLength, FieldNode.decimals).UniqueDataTypeId;
						rParameter.NumericScale = FieldNode.decimals;
						rParameter.Length = FieldNode.fieldLength;
						rParameter.Direction = Direction.In;
						rParameter.TypeDeclarer = Types.Flat;
						rStructure.Fields.Add(rParameter);
					}
				}

				return rStructure;
			}
			catch (Exception exc)
			{
				this.AppendResultLine(this._ConsistencyResultXml, exc.Message + " (" + StructureName + ")", InformationType.Error);
			}

			return null;
		}

		/// <summary>
		/// Builds a function definition from the reflector only when the uppercased name lookup
		/// returns exactly one function, otherwise null. Parameters of type X are skipped, and
		/// structure-backed parameters get their structures generated and merged into Structures,
		/// which all parameters of the call share.
		/// </summary>
		private ReflectedFunction GenerateFunction(string FunctionName, ReflectedStructures Structures)
		{
			collectionFunc objResult = this._reflector.GetRFCFuntions(FunctionName.ToUpper(), "*", "E");

			if (objResult != null && objResult.Count == 1)
			{
				Function FuncNode = objResult[0];

				if (FuncNode != null)
				{
					ReflectedFunction newFunction = new ReflectedFunction();
					newFunction.Name = FuncNode.name;
					newFunction.FriendlyName = newFunction.Name.Trim();
					newFunction.Documentation = FuncNode.description.Trim();
					newFunction.AdditionalInformation = "FunctionGroup=" + FuncNode.functionGroup.Trim();
					collectionParameter exportParam = _reflector.GetFunctionInterface(FunctionName, "E");

					foreach (SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types.Parameter parameter in exportParam)
					{
						if (parameter.parameterType != "X")
						{
							ReflectedParameter rParameter = new ReflectedParameter();
							rParameter.Name = parameter.name.Trim();
							rParameter.FriendlyName = rParameter.Name;
							rParameter.Documentation = parameter.description.Trim();
							// The optional flag is the string X; any other value means required.
							rParameter.IsOptional = (parameter.IsOptional == "X" ? true : false);
							rParameter.Direction = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelDirection(parameter.parameterType);
							rParameter.TypeDeclarer = Types.Flat;

							// Parameter type T or data type h makes a table; otherwise the
							// parameter stays flat here.
							if (parameter.parameterType == "T")
							{
								rParameter.TypeDeclarer = Types.TableStructure;
							}
							else if (parameter.AbapDataType.Trim().ToLower() == "h")
							{
								rParameter.TypeDeclarer = Types.TableStructure;
							}

							rParameter.Datatype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(parameter.AbapDataType, parameter.fieldLength, parameter.decimals).UniqueDataTypeId;
							// Example: a default of 'ABC' with surrounding spaces loses the quotes
							// and spaces and becomes ABC; a blank default becomes null.
							rParameter.Defaultvalue = (parameter.defaultValue.Trim() != "" ? parameter.defaultValue.Replace("'", "").Trim() : null);

							// Data types u, v and h, or an empty data type with a table name, mark
							// a parameter backed by that table's structure; a flat one becomes
							// Structure while a table keeps TableStructure.
							if (parameter.AbapDataType.Trim().ToLower() == "u" || parameter.AbapDataType.Trim().ToLower() == "v" || parameter.AbapDataType.Trim().ToLower() == "h" || (parameter.AbapDataType.Trim() == "" && parameter.tableName.Trim() != ""))
							{
								rParameter.StructureIdentifier = parameter.tableName;

								if (rParameter.TypeDeclarer == Types.Flat)
									rParameter.TypeDeclarer = Types.Structure;

								ReflectedStructure newStructure = this.GenerateStructure(rParameter.StructureIdentifier);
								ReflectedStructure oldStructure = Structures[rParameter.StructureIdentifier];

								// The first parameter using a table adds its structure; a later
								// one with the same table name merges into that entry, so both
								// refer to one structure object.
								if (oldStructure == null)
								{
									Structures.Add(newStructure);
								}
								else
								{
									// Matching fields take the new field's type, default,
									// direction, optional flag, length, scale, precision and
									// declarer; unmatched ones are appended.
									foreach (ReflectedParameter newField in newStructure.Fields)
									{
										ReflectedParameter oldField = oldStructure.Fields[newField.Name];

										if (oldField == null)
										{
											oldStructure.Fields.Add(newField);
										}
										else
										{
											oldField.Datatype = newField.Datatype;
											oldField.Defaultvalue = newField.Defaultvalue;
											oldField.Direction = newField.Direction;
											oldField.IsOptional = newField.IsOptional;
											oldField.Length = newField.Length;
											oldField.NumericScale = newField.NumericScale;
											oldField.Precision = newField.Precision;
											oldField.TypeDeclarer = newField.TypeDeclarer;
										}
									}

									// Remove fields which are not included in the new structure
									for (int fieldIndex = 0; fieldIndex < oldStructure.Fields.Count; fieldIndex++)
									{
										ReflectedParameter oldField = oldStructure.Fields[fieldIndex] as ReflectedParameter;

										if (oldField != null)
										{
											ReflectedParameter newField = newStructure.Fields[oldField.Name];

											if (newField == null)
											{
												oldStructure.Fields.Remove(oldField);
												// Stepping back keeps the next field, which shifts
												// into the freed index, from being skipped: removing
												// B from A, B, C at index 1 leaves C at 1, and the
												// loop revisits 1.
												fieldIndex--;
											}
										}
									}
								}
							}

							newFunction.Parameters.Add(rParameter);
						}
					}

					return newFunction;
				}
			}

			return null;
		}

	}
}
