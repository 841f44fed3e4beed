/*
 * Maps an operation name to a document set execution plan. Create reads the base class's
 * MethodName and hands the shared context, service properties, input properties and parameters to
 * one of four plan index types: create, read, update or delete. A new index object is built on
 * every call, and its plan factory result is returned directly. The builder holds no state beyond
 * what its base class keeps from the constructor. Names outside the switch yield null rather than
 * throwing.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Plans;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders
{
	internal class DocumentSetExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
	{
		/// <summary>
		/// All arguments go straight to the base class, which exposes them as MethodName,
		/// ClientExecutionPlanContext, InputProperties and Parameters; ServiceProperties is not
		/// passed here and comes from the base.
		/// </summary>
		internal DocumentSetExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, 
			IList<Property> inputProperties,
			IList<MethodParameter> parameters,
			ServiceAssemblyBase serviceAssemblyBase)
			: base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
		{
		}

		/// <summary>
		/// Matching is an exact, case-sensitive string comparison against MethodName, so for
		/// example "getdocumentset" falls through to the default branch.
		/// </summary>
		public IExecutionPlan Create()
		{
			switch (MethodName)
			{
				case "RestoreDocumentSet":
					{
						// Restore, update, recycle and rename operations, with and without their
						// ById variants, all go through UpdatePlanIndex; only the factory method
						// called differs.
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.RestoreDocumentSetExecutionPlan();
					}

				case "UpdateDocumentSet":
					{
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.UpdateDocumentSetExecutionPlan();
					}

				case "UpdateDocumentSetById":
					{
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.UpdateDocumentSetByIdExecutionPlan();
					}

				case "GetDocumentSet":
					{
						var planSelect = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.GetDocumentSetExecutionPlan();
					}

				case "GetDocumentSets":
					{
						var planSelect = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						// Unlike the other read cases, the list variant passes an argument to its
						// plan method; what it controls is decided inside ReadPlanIndex.
						return planSelect.GetDocumentSetsExecutionPlan(true);
					}

				case "GetDocumentSetById":
					{
						var planSelect = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.GetDocumentSetExecutionByIdPlan();
					}

				case "GetDocumentSetDocuments":
					{
						var planSelect = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.GetDocumentSetDocumentsExecutionPlan();
					}

				case "GetDocumentSetDocumentsById":
					{
						var planSelect = new ReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.GetDocumentSetDocumentsByIdExecutionPlan();
					}

				case "RecycleDocumentSet":
					{
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.RecycleDocumentSetExecutionPlan();
					}

				case "RecycleDocumentSetById":
					{
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.RecycleDocumentSetExecutionByIdPlan();
					}

				case "RenameDocumentSetById":
					{
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.RenameDocumentSetByIdExecutionPlan();
					}

				case "RenameDocumentSet":
					{
						var planSelect = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.RenameDocumentSetExecutionPlan();
					}

				case "DeleteDocumentSet":
					{
						var planSelect = new DeletePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.DeleteDocumentSetExecutionPlan();
					}

				case "DeleteDocumentSetById":
					{
						var planSelect = new DeletePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.DeleteDocumentSetByIdExecutionPlan();
					}

				case "CreateDocumentSet":
					{
						var planSelect = new CreatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
						return planSelect.CreateDocumentSetExecutionPlan();
					}
				// Any unrecognised method name returns null, so a caller that executes the result
				// without checking it would dereference null.
				default:
					return null;
			}
		}

	}
}
