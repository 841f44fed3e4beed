/*
 * Builds SharePoint client commands for document update operations. Each static method wraps one
 * recycle-bin or document function in a query object, either a RunResultQuery with a Guid or File
 * result type or a RunVoidQuery. It hands that query, the shared ClientExecutionPlanContext and an
 * isTerminal flag to a new SPClientCommand. Only RecycleDocumentCommand writes anything into the
 * context before the command is built.
 */
using System;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SP = SourceCode.SharePoint15;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
	public static class UpdateCommands
	{

		/// <summary>
		/// isTerminal defaults to true here and in CheckOutDocumentCommand, while the other
		/// factories require the caller to pass it.
		/// </summary>
		public static SPClientCommand RecycleDocumentCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool ignoreMissingDocument, bool deleteCheckedOutDocument, bool isTerminal = true)
		{
			// PlanData is dynamic, so the members assigned below are bound at runtime; a PlanData
			// object that cannot take them fails here rather than at compile time.
			dynamic planData = clientExecutionPlanContext.PlanData;

			// The two flags are stored on the context, not passed to the query, so they reach the
			// recycle step only through the context given to SPClientCommand.
			planData.IgnoreMissingDocument = ignoreMissingDocument;
			planData.DeleteCheckedOutDocument = deleteCheckedOutDocument;

			// A new RecycleBinFunctions instance is created on each call, and the RecycleDocument
			// method group is bound to it; its result is typed as a Guid.
			return new SPClientCommand(isTerminal, new RunResultQuery<Guid>(new RecycleBinFunctions().RecycleDocument), clientExecutionPlanContext);
		}

		public static SPClientCommand RestoreDocumentCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool ignoreMissingDocument, bool deleteCheckedOutDocument, bool isTerminal)
		{
			// RestoreItem is wrapped in a RunVoidQuery, so this command carries no result value,
			// unlike the recycle command.
			return new SPClientCommand(isTerminal, new RunVoidQuery(new RecycleBinFunctions().RestoreItem), clientExecutionPlanContext);
		}

		public static SPClientCommand CheckInDocumentCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			// The check-in and the following document factories differ only in which
			// DocumentFunctions method they bind, each with a File result type.
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().CheckInDocument), clientExecutionPlanContext);
		}

		public static SPClientCommand CheckOutDocumentCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
		{
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().CheckOutDocument), clientExecutionPlanContext);
		}

		public static SPClientCommand PublishDocumentCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().PublishDocument), clientExecutionPlanContext);
		}

		public static SPClientCommand RenameDocomentCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().RenameDocument), clientExecutionPlanContext);
		}

		public static SPClientCommand UnPublishDocumentCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().UnPublishDocument), clientExecutionPlanContext);
		}

		public static SPClientCommand ApproveContentCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().ApproveContent), clientExecutionPlanContext);
		}

		public static SPClientCommand DiscardDocumentCheckOutCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunResultQuery<File>(new SP.Client.CSOMFunctions.DocumentFunctions().DiscardDocumentCheckOut), clientExecutionPlanContext);
		}

		public static SPClientCommand RestoreVersionCommand(SP.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
		{
			// RestoreVersion is the only DocumentFunctions call here wrapped in a RunVoidQuery, so
			// it yields no File result.
			return new SPClientCommand(isTerminal, new SP.Client.CSOMFunctions.RunVoidQuery(new SP.Client.CSOMFunctions.DocumentFunctions().RestoreVersion), clientExecutionPlanContext);
		}
	}
}
