/*
 * Finds the workflow objects a resolver needs (process instance, activity instance, destination,
 * event, line, escalation, string table) and their data and XML fields, starting from whatever
 * context object the resolver was given. Most accessors first swap a ProcessInstanceErrorEventArgs
 * for its process instance. They then test known context types and follow direct property chains.
 * For any other context they fall back to reflection, reading a public property named after the
 * wanted type. GetDataField, GetXmlField and GetStringTable also reject contexts whose exact type
 * is missing from a static whitelist. Failures are raised as plain Exception with resource
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

using HostClientAPI = SourceCode.HostClientAPI;
using KO = SourceCode.KO;

using PrRes = SourceCode.Workflow.Data.Resolvers.Properties.Resources;

namespace SourceCode.Workflow.Data.Resolvers
{
    class KOHelper
    {
        /// <summary>
        /// Whitelist read by ThrowIfContextNotSupported. Only the keys are consulted; each value is
        /// the same type as its key. It is filled once by the static constructor before any member
        /// of the class runs.
        /// </summary>
        private static Dictionary<Type, Type> _supportedContextTypes;
        static KOHelper()
        {
            _supportedContextTypes = new Dictionary<Type, Type>();
            _supportedContextTypes.Add(typeof(KO.ActivityInstance), typeof(KO.ActivityInstance));
            _supportedContextTypes.Add(typeof(KO.ActivityInstanceDestination), typeof(KO.ActivityInstanceDestination));
            _supportedContextTypes.Add(typeof(KO.ActivityFinishRuleContext), typeof(KO.ActivityFinishRuleContext));
            _supportedContextTypes.Add(typeof(KO.ClientEventContext), typeof(KO.ClientEventContext));
            _supportedContextTypes.Add(typeof(KO.ClientEventActionContext), typeof(KO.ClientEventActionContext));
            _supportedContextTypes.Add(typeof(KO.DestinationRuleContext), typeof(KO.DestinationRuleContext));
            _supportedContextTypes.Add(typeof(KO.ExceptionContext), typeof(KO.ExceptionContext));
            _supportedContextTypes.Add(typeof(KO.LineRuleContext), typeof(KO.LineRuleContext));
            _supportedContextTypes.Add(typeof(KO.PrecedingRuleContext), typeof(KO.PrecedingRuleContext));
            _supportedContextTypes.Add(typeof(KO.ProcessInstance), typeof(KO.ProcessInstance));
            _supportedContextTypes.Add(typeof(KO.ProcessInstanceErrorEventArgs), typeof(KO.ProcessInstanceErrorEventArgs));
            _supportedContextTypes.Add(typeof(KO.ServerEventContext), typeof(KO.ServerEventContext));
            _supportedContextTypes.Add(typeof(KO.StartRuleContext), typeof(KO.StartRuleContext));
            _supportedContextTypes.Add(typeof(KO.SucceedingRuleContext), typeof(KO.SucceedingRuleContext));
            _supportedContextTypes.Add(typeof(KO.EventInstance), typeof(KO.EventInstance));
            _supportedContextTypes.Add(typeof(KO.ProcessFinishRuleContext), typeof(KO.ProcessFinishRuleContext));
            _supportedContextTypes.Add(typeof(KO.ProcessStartRuleContext), typeof(KO.ProcessStartRuleContext));
            _supportedContextTypes.Add(typeof(KO.LineInstance), typeof(KO.LineInstance));
            _supportedContextTypes.Add(typeof(KO.IPCEventContext), typeof(KO.IPCEventContext));
            _supportedContextTypes.Add(typeof(KO.EscalationActionContext), typeof(KO.EscalationActionContext));
            _supportedContextTypes.Add(typeof(KO.EscalationRuleContext), typeof(KO.EscalationRuleContext));
            _supportedContextTypes.Add(typeof(KO.ProcessEscalationInstance), typeof(KO.ProcessEscalationInstance));
            _supportedContextTypes.Add(typeof(KO.ProcessEscalationActionContext), typeof(KO.ProcessEscalationActionContext));
            _supportedContextTypes.Add(typeof(KO.ProcessEscalationRuleContext), typeof(KO.ProcessEscalationRuleContext));
            _supportedContextTypes.Add(typeof(KO.ActivityEscalationInstance), typeof(KO.ActivityEscalationInstance));
            _supportedContextTypes.Add(typeof(KO.ActivityEscalationActionContext), typeof(KO.ActivityEscalationActionContext));
            _supportedContextTypes.Add(typeof(KO.ActivityEscalationRuleContext), typeof(KO.ActivityEscalationRuleContext));
            _supportedContextTypes.Add(typeof(KO.EventEscalationInstance), typeof(KO.EventEscalationInstance));
            _supportedContextTypes.Add(typeof(KO.EventEscalationActionContext), typeof(KO.EventEscalationActionContext));
            _supportedContextTypes.Add(typeof(KO.EventEscalationRuleContext), typeof(KO.EventEscalationRuleContext));
            _supportedContextTypes.Add(typeof(KO.EventSucceedingRuleContext), typeof(KO.EventSucceedingRuleContext));
            _supportedContextTypes.Add(typeof(KO.Eventing.WorklistItemInstanceContext), typeof(KO.Eventing.WorklistItemInstanceContext));
        }

        private static void ThrowIfContextNotSupported(object context)
        {
            // The lookup uses the exact runtime type, so a subclass of a listed type is rejected.
            // It runs after the error args are unwrapped, so a ProcessInstanceErrorEventArgs
            // arrives here already replaced by its ProcessInstance.
            if (!_supportedContextTypes.ContainsKey(context.GetType()))
            {
                throw new Exception(PrRes.ErrorContextNotSupportedByResolver);
            }
        }

        /// <summary>
        /// Scope names are matched with OrdinalIgnoreCase, so "Process", "ACTIVITY" and
        /// "destination" all select their branch.
        /// </summary>
        static string ProcessScope = "process";
        static string ActivityScope = "activity";
        static string ActivityDestinationScope = "destination";

        /// <summary>
        /// The ref parameter replaces the caller's own variable, so everything that runs after this
        /// call sees the process instance instead of the error args. Any other context is left as
        /// it is.
        /// </summary>
        public static void EliminateProcessInstanceErrorEventArgs(ref object context)
        {
            KO.ProcessInstanceErrorEventArgs errorArgs = context as KO.ProcessInstanceErrorEventArgs;
            if (errorArgs != null)
            {
                context = errorArgs.ProcInst;
            }
        }

        /// <summary>
        /// Unlike the other accessors, this one does not unwrap. It returns the argument only if it
        /// is itself error args, and throws the not-supported message otherwise.
        /// </summary>
        public static KO.ProcessInstanceErrorEventArgs GetProcessInstanceErrorEventArgs(object context)
        {
            KO.ProcessInstanceErrorEventArgs args = context as KO.ProcessInstanceErrorEventArgs;
            if (args != null)
            {
                return args;
            }
            throw new Exception(PrRes.ErrorContextNotSupportedByResolver);
        }

        /// <summary>
        /// Same flow as GetDataField but reads the XmlFields collection. The owning object is found
        /// through the scope: process, activity instance or activity instance destination.
        /// </summary>
        public static KO.XmlField GetXmlField(object context, string scope, string fieldName)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            try
            {
                //Make sure we can handle the context given
                ThrowIfContextNotSupported(context);
                // Example: scope "Activity" with a ServerEventContext passes the whitelist, goes
                // to GetActivityInstance, which returns
                // ActivityInstanceDestination.ActivityInstance, and the field is then read from
                // that instance's XmlFields.
                if (String.Compare(scope, ProcessScope, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetProcessInstance(context).XmlFields[fieldName];
                }
                else if (String.Compare(scope, ActivityScope, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetActivityInstance(context).XmlFields[fieldName];
                }
                else if (String.Compare(scope, ActivityDestinationScope, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetActivityInstanceDestination(context).XmlFields[fieldName];
                }
                else
                {
                    // Any other scope string, such as an empty one, raises the same message as an
                    // unsupported context, so the two causes cannot be told apart from the text.
                    throw new Exception(PrRes.ErrorContextNotSupportedByResolver);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// DataFieldPartResolver calls this for both reads and writes, passing
        /// ResolverManager.Context. A context must be on the whitelist and the scope must be one of
        /// the three names. "destination" reads from the destination returned by
        /// GetActivityInstanceDestination.
        /// </summary>
        public static KO.DataField GetDataField(object context, string scope, string fieldName)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            try
            {
                //Make sure we can handle the context given
                ThrowIfContextNotSupported(context);
                if (String.Compare(scope, ProcessScope, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetProcessInstance(context).DataFields[fieldName];
                }
                else if (String.Compare(scope, ActivityScope, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetActivityInstance(context).DataFields[fieldName];
                }
                else if (String.Compare(scope, ActivityDestinationScope, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetActivityInstanceDestination(context).DataFields[fieldName];
                }
                else
                {
                    throw new Exception(PrRes.ErrorContextNotSupportedByResolver);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reflection fallback for contexts with no explicit branch. It looks for a public property
        /// whose name equals the requested type's simple name and calls its getter with no
        /// arguments. If no such property exists, it throws a formatted message naming that
        /// property.
        /// </summary>
        private static object GetPropertyFromContext(object context, string propertyName)
        {
            PropertyInfo pi = context.GetType().GetProperty(propertyName);
            if (pi == null)
            {
                throw new Exception(String.Format(PrRes.ErrorPropertyNotAvailableOnContext, propertyName));
            }
            return pi.GetGetMethod().Invoke(context, null);
        }

        /// <summary>
        /// Known types are tested in order, each with its own path to the destination: event
        /// contexts go through EventInstance, a worklist item context through ClientEventContext.
        /// Any other context falls through to a reflective read of a property named
        /// "ActivityInstanceDestination". The "as" cast there yields null if that property holds
        /// another type.
        /// </summary>
        public static KO.ActivityInstanceDestination GetActivityInstanceDestination(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Those contexts supporting direct access to the properties
            if (context is KO.ActivityInstanceDestination)
            {
                return context as KO.ActivityInstanceDestination;
            }
            if (context is KO.Eventing.WorklistItemInstanceContext)
            {
                return (context as KO.Eventing.WorklistItemInstanceContext).ClientEventContext.ActivityInstanceDestination;
            }
            if (context is KO.EventSucceedingRuleContext)
            {
                return (context as KO.EventSucceedingRuleContext).EventInstance.ActivityInstanceDestination;
            }
            if (context is KO.EventEscalationActionContext)
            {
                return (context as KO.EventEscalationActionContext).EventInstance.ActivityInstanceDestination;
            }
            if (context is KO.EventEscalationRuleContext)
            {
                return (context as KO.EventEscalationRuleContext).EventInstance.ActivityInstanceDestination;
            }
            if (context is KO.ServerEventContext)
            {
                return (context as KO.ServerEventContext).ActivityInstanceDestination;
            }
            //Those that not (Support reflection for custom Contexts)
            return GetPropertyFromContext(context, typeof(KO.ActivityInstanceDestination).Name) as KO.ActivityInstanceDestination;
        }

        /// <summary>
        /// No reflection fallback here. Anything that is not an ActivityFinishRuleContext
        /// (subclasses included, because of "is") throws the not-supported message.
        /// </summary>
        public static KO.ActivityFinishRuleContext GetActivityFinishRuleContext(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            if (context is KO.ActivityFinishRuleContext)
            {
                return (KO.ActivityFinishRuleContext)context;
            }
            throw new Exception(PrRes.ErrorContextNotSupportedByResolver);
        }

        /// <summary>
        /// Resolves the activity instance for about a dozen context types. A LineRuleContext yields
        /// the instance where its line starts, and event and worklist contexts go through their
        /// destination.
        /// </summary>
        public static KO.ActivityInstance GetActivityInstance(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Those contexts supporting direct access to the properties
            if (context is KO.ActivityInstance)
            {
                return context as KO.ActivityInstance;
            }
            if (context is KO.LineRuleContext)
            {
                return (context as KO.LineRuleContext).LineInstance.StartActivityInstance;
            }
            if (context is KO.Eventing.WorklistItemInstanceContext)
            {
                KO.Eventing.WorklistItemInstanceContext cntxt = (context as KO.Eventing.WorklistItemInstanceContext);
                return cntxt.ClientEventContext.ActivityInstanceDestination.ActivityInstance;
            }
            if (context is KO.EventSucceedingRuleContext)
            {
                KO.EventSucceedingRuleContext cntxt = (context as KO.EventSucceedingRuleContext);
                return cntxt.EventInstance.ActivityInstanceDestination.ActivityInstance;
            }
            if (context is KO.EventEscalationActionContext)
            {
                KO.EventEscalationActionContext cntxt = (context as KO.EventEscalationActionContext);
                return cntxt.EventInstance.ActivityInstanceDestination.ActivityInstance;
            }
            if (context is KO.EventEscalationRuleContext)
            {
                KO.EventEscalationRuleContext cntxt = (context as KO.EventEscalationRuleContext);
                return cntxt.EventInstance.ActivityInstanceDestination.ActivityInstance;
            }
            if (context is KO.ServerEventContext)
            {
                KO.ServerEventContext cntxt = (context as KO.ServerEventContext);
                return cntxt.ActivityInstanceDestination.ActivityInstance;
            }
            if (context is KO.PrecedingRuleContext)
            {
                return (context as KO.PrecedingRuleContext).ActivityInstance;
            }
            if (context is KO.StartRuleContext)
            {
                return (context as KO.StartRuleContext).ActivityInstance;
            }
            if (context is KO.SucceedingRuleContext)
            {
                return (context as KO.SucceedingRuleContext).ActivityInstance;
            }
            if (context is KO.DestinationRuleContext)
            {
                return (context as KO.DestinationRuleContext).ActivityInstance;
            }
            if (context is KO.EscalationRuleContext)
            {
                return (context as KO.EscalationRuleContext).ActivityInstance;
            }
            if (context is KO.EscalationActionContext)
            {
                return (context as KO.EscalationActionContext).ActivityInstance;
            }
            if (context is KO.ActivityFinishRuleContext)
            {
                return (context as KO.ActivityFinishRuleContext).ActivityInstance;
            }
            //Those that not (Support reflection for custom Contexts)
            object o = context;
            // Two-step reflection fallback. If the context has an ActivityInstanceDestination
            // property, that object is read first and its ActivityInstance property is used.
            // Otherwise the ActivityInstance property is read from the context itself.
            PropertyInfo pi = o.GetType().GetProperty(typeof(KO.ActivityInstanceDestination).Name);
            if (pi != null)
            {
                o = pi.GetGetMethod().Invoke(o, null);
            }
            PropertyInfo actInstPi = o.GetType().GetProperty(typeof(KO.ActivityInstance).Name);
            if (actInstPi == null)
            {
                // The message is formatted with "ActivityDestination" whichever of the two lookups
                // failed.
                throw new Exception(string.Format(PrRes.ErrorPropertyNotAvailableOnContext, "ActivityDestination"));
            }
            return (KO.ActivityInstance)actInstPi.GetGetMethod().Invoke(o, null);
        }

        /// <summary>
        /// Destinations and activity instances walk up their parent chain to the process instance.
        /// A worklist item context reads ClientEventContext.ProcessInstance. Other contexts fall
        /// back to a reflective "ProcessInstance" property, and throw if it is absent.
        /// </summary>
        public static KO.ProcessInstance GetProcessInstance(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Those contexts supporting direct access to the properties
            if (context is KO.ProcessInstance)
            {
                return context as KO.ProcessInstance;
            }
            if (context is KO.ActivityInstanceDestination)
            {
                return (context as KO.ActivityInstanceDestination).ActivityInstance.ProcessInstance;
            }
            if (context is KO.ActivityInstance)
            {
                return (context as KO.ActivityInstance).ProcessInstance;
            }
            if (context is KO.Eventing.WorklistItemInstanceContext)
            {
                KO.Eventing.WorklistItemInstanceContext cntxt = (context as KO.Eventing.WorklistItemInstanceContext);
                return cntxt.ClientEventContext.ProcessInstance;
            }
            if (context is KO.ActivityFinishRuleContext)
            {
                KO.ActivityFinishRuleContext cntxt = (KO.ActivityFinishRuleContext)context;
                return cntxt.ActivityInstance.ProcessInstance;
            }
            //Those that not (Support reflection for custom Contexts)
            PropertyInfo pi = context.GetType().GetProperty(typeof(KO.ProcessInstance).Name);
            if (pi == null)
            {
                throw new Exception(string.Format(PrRes.ErrorPropertyNotAvailableOnContext, "ProcessInstance"));
            }
            return (KO.ProcessInstance)pi.GetGetMethod().Invoke(context, null);
        }

        /// <summary>
        /// Only a context that is itself an EscalationInstance is handled directly. Every other
        /// context must expose a public "EscalationInstance" property, found by reflection, or an
        /// exception is thrown.
        /// </summary>
        public static KO.EscalationInstance GetEscalationInstance(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Those contexts supporting direct access to the properties
            if (context is KO.EscalationInstance)
            {
                return context as KO.EscalationInstance;
            }
            //Those that not (Support reflection for custom Contexts)
            PropertyInfo pi = context.GetType().GetProperty(typeof(KO.EscalationInstance).Name);
            if (pi == null)
            {
                throw new Exception(string.Format(PrRes.ErrorPropertyNotAvailableOnContext, "EscalationInstance"));
            }
            return (KO.EscalationInstance)pi.GetGetMethod().Invoke(context, null);
        }

        /// <summary>
        /// An EventSucceedingRuleContext and a worklist item context are resolved directly. Other
        /// contexts need a reflective "EventInstance" property, and throw if it is absent.
        /// </summary>
        public static KO.EventInstance GetEventInstance(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Those contexts supporting direct access to the properties
            if (context is KO.EventInstance)
            {
                return context as KO.EventInstance;
            }
            if (context is KO.EventSucceedingRuleContext)
            {
                return (context as KO.EventSucceedingRuleContext).EventInstance as KO.EventInstance;
            }
            if (context is KO.Eventing.WorklistItemInstanceContext)
            {
                return (context as KO.Eventing.WorklistItemInstanceContext).ClientEventContext.EventInstance;
            }
            //Those that not (Support reflection for custom Contexts)
            object o = context;
            PropertyInfo pi = o.GetType().GetProperty(typeof(KO.EventInstance).Name);
            if (pi == null)
            {
                throw new Exception(string.Format(PrRes.ErrorPropertyNotAvailableOnContext, "EventInstance"));
            }
            return (KO.EventInstance)pi.GetGetMethod().Invoke(o, null);
        }

        /// <summary>
        /// Only a LineInstance itself is returned directly. Every other context, including
        /// LineRuleContext, is resolved through its public "LineInstance" property.
        /// </summary>
        public static KO.LineInstance GetLineInstance(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Those contexts supporting direct access to the properties
            if (context is KO.LineInstance)
            {
                return context as KO.LineInstance;
            }
            PropertyInfo pi = context.GetType().GetProperty(typeof(KO.LineInstance).Name);
            if (pi == null)
            {
                throw new Exception(String.Format(PrRes.ErrorPropertyNotAvailableOnContext, "LineInstance"));
            }
            return (KO.LineInstance)pi.GetGetMethod().Invoke(context, null);
        }

        /// <summary>
        /// Unlike the other Get*Instance accessors, this applies the whitelist before resolving. A
        /// worklist item context takes the table from its ClientEventContext. Other whitelisted
        /// contexts must expose a "StringTable" property.
        /// </summary>
        public static KO.StringTable GetStringTable(object context)
        {
            EliminateProcessInstanceErrorEventArgs(ref context);
            //Make sure we can handle the context given
            ThrowIfContextNotSupported(context);
            if (context is KO.Eventing.WorklistItemInstanceContext)
            {
                KO.Eventing.WorklistItemInstanceContext cntxt = (context as KO.Eventing.WorklistItemInstanceContext);
                return cntxt.ClientEventContext.StringTable;
            }
            PropertyInfo pi = context.GetType().GetProperty(typeof(KO.StringTable).Name);
            if (pi == null)
            {
                throw new Exception(String.Format(PrRes.ErrorPropertyNotAvailableOnContext, "StringTable"));
            }
            return (KO.StringTable)pi.GetGetMethod().Invoke(context, null);
        }

        /// <summary>
        /// Resolves the table through GetStringTable, so the same whitelist and property rules
        /// apply, then reads the entry through the table's indexer.
        /// </summary>
        public static string GetStringTableValue(object context, string variableName)
        {
            KO.StringTable st = KOHelper.GetStringTable(context);
            return st[variableName];
        }

        /// <summary>
        /// Given a context this function returns the container for the scope, for example, activity scope should return the container which has on property the ActivityDestination, ActivityInstance and union.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="scope">process or activity</param>
        /// <returns></returns>
		public static object GetContainerObject(object context, string scope)
        {
            // The container is chosen by names, not types. The process scope looks for
            // "ProcessInstance", and every other scope looks for "ActivityInstance". No whitelist
            // check is made here.
            EliminateProcessInstanceErrorEventArgs(ref context);
            object retObj = null;

            PropertyInfo pi = null;
            object conObj = null;

            string containerType = String.Empty;
            string contextTypeName = context.GetType().Name;

            if (String.Compare(scope,ProcessScope, StringComparison.OrdinalIgnoreCase) == 0)
            {
                containerType = "ProcessInstance";
                conObj = context;
            }
            else
            {
                // A LineRuleContext in a non-process scope returns the first destination (index 0)
                // of the activity instance where its line starts. It reaches it through reflection
                // by property name, so the later type-name test is never reached for it.
                if (String.Compare(contextTypeName, "LineRuleContext", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    object lineInst = context.GetType().GetProperty("LineInstance").GetGetMethod().Invoke(context, null);
                    object actInst = lineInst.GetType().GetProperty("StartActivityInstance").GetGetMethod().Invoke(lineInst, null);
                    object destCol = actInst.GetType().GetProperty("Destinations").GetGetMethod().Invoke(actInst, null);
                    return destCol.GetType().GetProperty("Item",new Type[]{typeof(int)}).GetGetMethod().Invoke(destCol, new object[] { 0 });
                }
                containerType = "ActivityInstance";
                conObj = context;
            }
            // If the context already is the container, compared by simple type name ignoring case,
            // it is returned unchanged. Example: scope "process" with a ProcessInstance context
            // returns that same object.
            if (String.Compare(containerType, contextTypeName,StringComparison.OrdinalIgnoreCase) == 0)
            {
                return retObj = conObj;
            }
            // Otherwise the property named after the container is read. A context without that
            // property gives null instead of an exception.
            pi = context.GetType().GetProperty(containerType);
            if (pi != null)
            {
                retObj = pi.GetGetMethod().Invoke(conObj, null);
            }
            return retObj;
        }

        /// <summary>
        /// The parameters array goes straight to the setter's Invoke, so for an ordinary property
        /// it holds one element, the new value. A property name that does not exist is ignored
        /// without any error.
        /// </summary>
        public static void SetFieldPropertyValue(object field, string propertyName, object[] parameters)
        {
            PropertyInfo pi = field.GetType().GetProperty(propertyName);
            if (pi != null)
            {
                pi.GetSetMethod().Invoke(field, parameters);
            }
        }
    }
}
