/*
 * Base class for log outputs: it serializes calls with a lock on the instance, blocks reentry,
 * runs the configured filters and hands allowed messages to the derived LogMessage. Filters are
 * tried in the order they were added, and the first one that returns a result other than NoMatch
 * decides. Properties of derived classes can be read and written by name, and Close runs OnClose
 * once, either when called or from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

//******************************************************************************
//
//	  Class:		BaseExtension
//
//******************************************************************************
namespace SourceCode.Logging.Extension {
    public abstract class BaseExtension : IExtension {
        /// <summary>
        /// Filled by the two SetFilter overloads; order matters because the first deciding filter
        /// wins.
        /// </summary>
        protected List<Filter>      filters = new List<Filter>();
        protected string            name;
        /// <summary>
        /// Set once OnClose has run; afterwards DoLogMessage drops every message.
        /// </summary>
        private bool                closed = false;
        /// <summary>
        /// Set while a message is being processed, so that a log call made from inside LogMessage
        /// on the same thread, which the reentrant lock would let through, is dropped instead of
        /// recursing.
        /// </summary>
        private bool                recursiveGuard = false;
        protected Logger            logger;

        //----------------------------------------------------------------------
        ~BaseExtension() {
            // Lets an extension that was never closed still run its OnClose when it is collected.
            if (!closed)
                this.Close();
        }

        public string Name {
            get { return name; }
            set { name = value; }
        }

        //----------------------------------------------------------------------
        public virtual bool Init() {
            return true;
        }

        //----------------------------------------------------------------------
        public virtual void Close() {
            lock (this) {
                // To prevent a double Close caused by the finalizer's call to Close we check if this is already closed
                if (!closed) {
                    OnClose();
                    closed = true;
                }
            }
        }

        //----------------------------------------------------------------------
        public virtual void DoLogMessage(MessageObject messageObject, string logStrMsg) {
            lock (this) {
                if (closed)
                    return;

                // Avoid recursive & reentrant logoff (Guard from multithreaded environment)
                if (recursiveGuard)
                    return;
                
                try {
                    recursiveGuard = true;
                    
                    // Starts as NoMatch, so an empty filter list, or one where nothing matches,
                    // lets the message through.
                    Filter.FilterResult filterResult = Filter.FilterResult.NoMatch;

                    foreach (Filter filter in filters) {
                        filterResult = filter.CheckFilter(messageObject);

                        if (filterResult != Filter.FilterResult.NoMatch)
                            break;
                    }

                    // Only Deny suppresses; Allow and NoMatch both log. Example: with filters
                    // [user eq guest -> Deny] then [deny], a message from guest is denied by the
                    // first, and a message from any other user gets NoMatch from the first and
                    // Deny from the second.
                    if (filterResult != Filter.FilterResult.Deny)
                        LogMessage(messageObject, logStrMsg);
                } catch (Exception) {
                    // eat exception, this prevents a log call from breaking the app
                }
                finally {
                    // Cleared in finally so an exception from a filter or LogMessage does not
                    // leave the extension blocked for good.
                    recursiveGuard = false;
                }
            }
        }

        //----------------------------------------------------------------------
        // Derived classes should implement.  This does the logging operation.
        protected abstract void LogMessage(MessageObject messageObject, string logStrMsg);

        //----------------------------------------------------------------------
        public virtual object GetProperty(string propertyName) {
            PropertyDescriptorCollection	propertyCollection = TypeDescriptor.GetProperties(this);
            // Looks up a public property on the runtime type by exact, case-sensitive name; an
            // unknown name yields null.
            PropertyDescriptor				descriptor = propertyCollection.Find(propertyName, false);

            if (descriptor != null)
                return descriptor.GetValue(this);
            return null;
        }

        //----------------------------------------------------------------------
        public virtual void SetProperty(string propertyName, object propertyValue) {
            PropertyDescriptorCollection	propertyCollection = TypeDescriptor.GetProperties(this);
            PropertyDescriptor				descriptor = propertyCollection.Find(propertyName, false);

            // Unknown names are ignored; the value is handed to the setter as given, so it must
            // already be of the property's type.
            if (descriptor != null)
                descriptor.SetValue(this, propertyValue);
        }

        //----------------------------------------------------------------------
        public virtual void SetFilter(XmlAttributeCollection attributes) {
            Filter					filter = new Filter();

            foreach(XmlAttribute attribute in attributes) {
                // Attribute names match case-insensitively and unknown ones are skipped; a missing
                // attribute leaves the Filter default, such as operator "eq".
                switch(attribute.Name.ToLower()) {
                    case "key":         filter.FilterKey = attribute.Value;         break;
                    case "operator":    filter.FilterOperator = attribute.Value;    break;
                    case "value":       filter.FilterValue = attribute.Value;       break;
                    case "action":      filter.FilterAction = attribute.Value;      break;
                    default: break;
                }
            }
            // Appended after existing filters, so it is consulted last.
            filters.Add(filter);
        }

        //----------------------------------------------------------------------
        public virtual void SetFilter(string filterKey, string filterOperator, string filterValue, string filterAction) {
            Filter					filter = new Filter();

            filter.FilterKey = filterKey;
            filter.FilterOperator = filterOperator;
            filter.FilterValue = filterValue;
            filter.FilterAction = filterAction;
            
            filters.Add(filter);
        }

        /// <summary>
        /// Called at most once per instance, under the lock, by Close.
        /// </summary>
        public virtual void OnClose() {
            // Invoked by Close as part of the shutdown coordination
        }
    }
}
