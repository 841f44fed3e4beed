/*
 * Describes a handler shown in a list, exposing its display text, colours, image and indent
 * alongside flags such as enabled, overridden, deployed and reference.
 */
using System;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
	public interface IHandlerItem
	{
		string DisplayName { get; }
		object InnerItem { get; }
		bool IsEnabled { get; set; }
		bool IsOverriden { get; }
		Guid ID { get; }
		bool IsReference { get; }
		string TextColor { get; }
		string ImageSource { get; }
		string BackColor { get; }
		bool IsDeployed { get; set; }
		bool IsWorkList { get; }
		string Indent { get; }
		Handler Handler { get; }
	}
}
