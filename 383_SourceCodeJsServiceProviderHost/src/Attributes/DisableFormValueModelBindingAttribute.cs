/*
 * Strips the form, form-file and jQuery form value provider factories before model binding, so an
 * action marked with this attribute binds nothing from a form body.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace SourceCode.JsServiceProvider.Host.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class DisableFormValueModelBindingAttribute : Attribute, IResourceFilter
{
    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        IList<IValueProviderFactory> factories = context.ValueProviderFactories;
        factories.RemoveType<FormValueProviderFactory>();
        factories.RemoveType<FormFileValueProviderFactory>();
        factories.RemoveType<JQueryFormValueProviderFactory>();
    }

    /// <summary>
    /// Nothing needs undoing after the action runs, so this hook is empty.
    /// </summary>
    public void OnResourceExecuted(ResourceExecutedContext context)
    {
    }
}
