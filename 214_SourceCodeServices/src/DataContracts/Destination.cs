/*
 * Data contracts for workflow destinations, worklist items, actions, data fields and failures,
 * serializable both by XmlSerializer and by DataContractSerializer, and each able to render itself
 * as an Atom SyndicationItem or SyndicationFeed. The collections are built from workflow client
 * API enumerables through static FromApi methods, which copy each API object into its contract
 * type. A collection's ConvertInto replaces the caller's feed reference with a new feed whose
 * items come from converting each element one by one. DataFieldCollection.ToApi runs the other way
 * and writes values back into existing API fields. Failure turns exceptions or explicit codes into
 * a serializable error and can set the HTTP status of the current response.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Services.Properties;
using SourceCode.Workflow.Client;

namespace SourceCode.Services.DataContracts
{
    [XmlRoot(Namespace = "http://schemas.k2.com/process/d1", ElementName = "Destination")]
    [DataContract(Namespace = "http://schemas.k2.com/process/d1", Name = "Destination")]
    public class Destination: IConvertible<SyndicationItem>
    {
        [XmlAttribute(AttributeName = "Name")]
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Copies only the name; the returned contract keeps no reference to the API object.
        /// </summary>
        internal static Destination FromApi(SourceCode.Workflow.Client.Destination dest)
        {
            return new Destination() {Name = dest.Name};
        }

        #region IConvertible

        /// <summary>
        /// Fills in the item the caller passes rather than replacing it, so targetObject must
        /// already be non-null; the name serves as title, id and summary, and both timestamps get
        /// the same current time.
        /// </summary>
        public void ConvertInto(ref SyndicationItem targetObject)
        {
            targetObject.Title = new TextSyndicationContent(Name);
            targetObject.Id = Name;
            targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
            targetObject.Summary = new TextSyndicationContent(Name);
        }

        #endregion
    }

    [XmlRoot(Namespace = "http://schemas.k2.com/process/d1", ElementName = "DestinationCollection")]
    [CollectionDataContract(Namespace = "http://schemas.k2.com/process/d1", Name = "DestinationCollection", ItemName = "Destination")]
    public class DestinationCollection : Collection<Destination>, IConvertible<SyndicationFeed>
    {
        /// <summary>
        /// Keeps the API enumeration order and adds one contract per API destination, with no
        /// filtering.
        /// </summary>
        internal static DestinationCollection FromApi(Destinations destinations)
        {
            var collection = new DestinationCollection();
            foreach (SourceCode.Workflow.Client.Destination destination in destinations)
            {
                collection.Add(Destination.FromApi(destination));
            }
            return collection;
        }

        #region IConvertible

        /// <summary>
        /// Must run inside a web operation, because the feed link is taken from the current request
        /// URI through WebOperationContext.Current. The caller's reference is replaced with a new
        /// feed, so its previous contents are discarded.
        /// </summary>
        public void ConvertInto(ref SyndicationFeed targetObject)
        {
            targetObject = new SyndicationFeed("Destinations", "Destinations", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
                (from x in this select K2Convert.ConvertToSyndicationItem(x)));
            targetObject.Categories.Add(new SyndicationCategory("Destinations"));
            targetObject.LastUpdatedTime = DateTimeOffset.Now;
        }

        #endregion
    }

    [XmlRoot(Namespace = "http://schemas.k2.com/worklist/d1", ElementName = "WorklistItemCollection")]
    [CollectionDataContract(Namespace = "http://schemas.k2.com/worklist/d1", Name = "WorklistItemCollection", ItemName = "WorklistItem")]
    public class WorklistItemCollection: Collection<WorklistItem>, IConvertible<SyndicationFeed>
    {
        /// <summary>
        /// Unlike the destination and action collections, this factory is public; it maps every
        /// worklist item in enumeration order.
        /// </summary>
        public static WorklistItemCollection FromApi(Worklist worklist)
        {
            var collection = new WorklistItemCollection();
            foreach (SourceCode.Workflow.Client.WorklistItem itemWorklist in worklist)
            {
                collection.Add(WorklistItem.FromApi(itemWorklist));
            }
            return collection;
        }

        #region IConvertible<SyndicationFeed>

        /// <summary>
        /// Builds a new feed from the current request URI like the other collections, but files it
        /// under the "Task List" category.
        /// </summary>
        public void ConvertInto(ref SyndicationFeed targetObject)
        {
            targetObject = new SyndicationFeed("Worklist Items", "Worklist Items", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
                (from x in this select K2Convert.ConvertToSyndicationItem(x)));
            targetObject.Categories.Add(new SyndicationCategory("Task List"));
            targetObject.LastUpdatedTime = DateTimeOffset.Now;
        }

        #endregion
    }

    [XmlRoot(Namespace = "http://schemas.k2.com/worklist/d1", ElementName = "ActionCollection")]
    [CollectionDataContract(Namespace = "http://schemas.k2.com/worklist/d1", Name = "ActionCollection", ItemName = "Action")]
    public class ActionCollection : Collection<Action>, IConvertible<SyndicationFeed>
    {
        /// <summary>
        /// Each API action is mapped one-to-one, with nothing skipped.
        /// </summary>
        internal static ActionCollection FromApi(Actions actions)
        {
            var collection = new ActionCollection();
            foreach (SourceCode.Workflow.Client.Action messageAction in actions)
            {
                collection.Add(Action.FromApi(messageAction));
            }
            return collection;
        }

        #region IConvertible

        /// <summary>
        /// Shares the "Task List" category with worklist feeds, so consumers can tell the two feeds
        /// apart only by their title.
        /// </summary>
        public void ConvertInto(ref SyndicationFeed targetObject)
        {
            targetObject = new SyndicationFeed("Actions", "Actions", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
                (from x in this select K2Convert.ConvertToSyndicationItem(x)));
            targetObject.Categories.Add(new SyndicationCategory("Task List"));
            targetObject.LastUpdatedTime = DateTimeOffset.Now;
        }

        #endregion
    }

    [XmlRoot(Namespace = "http://schemas.k2.com/process/d1", ElementName = "DataField")]
    [DataContract(Namespace = "http://schemas.k2.com/process/d1", Name = "DataField")]
    public class DataField: IConvertible<SyndicationItem>
    {
        [XmlAttribute(AttributeName = "Name")]
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Value is written as the element's text content in XML, while Name sits in an attribute.
        /// </summary>
        [XmlText]
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        #region IConvertible

        /// <summary>
        /// The summary always shows "Name = Value", even when Value is null, for example "Amount =
        /// 10" or "Amount = " for a null value; the plain-text content is set only when a value
        /// exists.
        /// </summary>
        public void ConvertInto(ref SyndicationItem targetObject)
        {
            targetObject.Title = new TextSyndicationContent(Name);
            targetObject.Id = Name;
            targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
            targetObject.Summary = new TextSyndicationContent(string.Format("{0} = {1}", Name, Value));
            if (Value != null)
                targetObject.Content = new TextSyndicationContent(K2Convert.ToString(Value), TextSyndicationContentKind.Plaintext);
        }

        #endregion
    }

    [XmlRoot(Namespace = "http://schemas.k2.com/process/d1", ElementName = "DataFieldCollection")]
    [CollectionDataContract(Namespace = "http://schemas.k2.com/process/d1", Name = "DataFieldCollection", ItemName = "DataField")]
    public class DataFieldCollection : Collection<DataField>, IConvertible<SyndicationFeed>
    {
        /// <summary>
        /// A field is kept only if it is non-null, not hidden unless the configuration includes
        /// hidden fields, and in a category the configuration accepts. Values are turned into
        /// strings here so the contract carries no typed data.
        /// </summary>
        public static DataFieldCollection FromApi(DataFields dataFields)
        {
            var collection = new DataFieldCollection();
            foreach (SourceCode.Workflow.Client.DataField dataField in dataFields)
            {
                if (dataField != null && (!dataField.Hidden || Configuration.ServicesConfigurationSection.Current.Inclusions.HiddenFields) && Configuration.ServicesConfigurationSection.Current.Inclusions.ShouldInclude(dataField.Category))
                    collection.Add(new DataField() { Name = dataField.Name, Value = K2Convert.ToString((object)dataField.Value) });
            }
            return collection;
        }

        /// <summary>
        /// Writes values back into the existing API fields by name; it never adds fields. Null API
        /// fields are skipped when building the lookup, and a duplicate field name among the API
        /// fields makes Dictionary.Add throw ArgumentException.
        /// </summary>
        internal void ToApi(DataFields dataFields)
        {
            var fields =new System.Collections.Generic.Dictionary<string,SourceCode.Workflow.Client.DataField>(dataFields.Count);

            foreach (SourceCode.Workflow.Client.DataField field in dataFields)
            {
                if(field != null)
                    fields.Add(field.Name, field );
            }

            foreach (var newField in this)
            {
                if (newField == null)
                    continue;

                SourceCode.Workflow.Client.DataField currentField;
                // Each incoming string is parsed into the target field's own ValueType, so a value
                // that does not parse fails in the conversion call. Fields updated before that
                // point keep their new values.
                if (fields.TryGetValue(newField.Name, out currentField))
                {
                    currentField.Value = K2Convert.FromString(newField.Value, currentField.ValueType);
                }
                else
                    throw new InvalidOperationException(String.Format(Resources.DataFieldNotFound, newField.Name));
            }
        }

        #region IConvertible

        /// <summary>
        /// The feed's category is "Process Data" and its link is the current request URI, so a web
        /// operation context is required.
        /// </summary>
        public void ConvertInto(ref SyndicationFeed targetObject)
        {
            targetObject = new SyndicationFeed("Data Fields", "Data Fields", WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri,
                (from x in this select K2Convert.ConvertToSyndicationItem(x)));
            targetObject.Categories.Add(new SyndicationCategory("Process Data"));
            targetObject.LastUpdatedTime = DateTimeOffset.Now;
        }

        #endregion
    }

    [XmlRoot(Namespace = "http://schemas.k2.com/framework/d1", ElementName = "Failure")]
    [DataContract(Namespace = "http://schemas.k2.com/framework/d1", Name = "FailureResult")]
    public class Failure : IConvertible<SyndicationItem>
    {
        /// <summary>
        /// None of the constructors assign ID, so it stays 0 unless a caller sets it.
        /// </summary>
        [XmlAttribute(AttributeName = "ID")]
        [DataMember(Name = "ID")]
        public int ID { get; set; }

        [XmlElement(Namespace = "http://schemas.k2.com/framework/d1", ElementName = "Message")]
        [DataMember(Name = "Message")]
        public string Message { get; set; }

        [XmlElement(Namespace = "http://schemas.k2.com/framework/d1", ElementName = "Description")]
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "Code")]
        [DataMember(Name = "Code")]
        public long Code { get; set; }

        public Failure()
        {
        }

        public Failure(string message, string description, long code)
        {
            this.Message = message;
            this.Description = description;
            this.Code = code;
        }

        /// <summary>
        /// Code starts at -1 and is overwritten only when an error number can be found in the
        /// exception.
        /// </summary>
        public Failure(Exception ex)
        {
            // Default Values if no exceptions

            this.Code = -1;
            if (ex == null)
            {
                this.Description = "system/failure";
                this.Message = "An unknown error occurred.";
            }
            else
            {
                string msg = ex.Message;

                var expl = ex as System.Runtime.InteropServices.ExternalException;
                if (expl != null)
                {
                    // For an ExternalException the code is its ErrorCode, and the message is left
                    // unchanged.
                    this.Code = expl.ErrorCode;
                }
                else
                {
                    var k2 = ex as ClientException;
                    if (k2 != null && k2.Message != null)
                    {
                        // A client exception message such as "123 Process not found" is split at
                        // the first space. If the leading token parses as an invariant-culture
                        // integer, Code becomes 123 and Message becomes "Process not found"; if it
                        // does not parse, both stay as they were.
                        int index = msg.IndexOf(' ');
                        if (index >= 0)
                        {
                            String str = msg.Substring(0, index);
                            String str2 = msg.Substring(index + 1);
                            int error;
                            if (int.TryParse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out error))
                            {
                                this.Code = error;
                                msg = str2;
                            }
                        }
                    }
                }

                // The description is derived from the exception's type name, not from its message.
                this.Description = GetDescription(ex);
                this.Message = msg;
            }


        }

        /// <summary>
        /// Builds a lowercase, hyphen-separated name from the type name after "Exception" is
        /// replaced by "Failure". A hyphen is inserted only at an uppercase letter that directly
        /// follows a lowercase one.
        /// </summary>
        private static string GetDescription(Exception exception)
        {
            string name = exception.GetType().Name;


            name = name.Replace("Exception", "Failure");

            var sb = new System.Text.StringBuilder(name.Length);

            // uppered is true when the last letter appended was lowercase, meaning the next
            // capital starts a new word.
            bool uppered = false;

            foreach (char p in name)
            {

                if (p == '.')
                    sb.Append('/');


                // Worked traces: ClientException becomes ClientFailure and then "client-failure".
                // IOException becomes IOFailure and then "iofailure", because the letters I, O and
                // F never follow a lowercase letter.
                if (Char.IsLower(p))
                {
                    uppered = true;
                    sb.Append(p);
                }
                else if (uppered)
                {
                    sb.Append('-');
                    sb.Append(Char.ToLower(p));
                    uppered = false;
                }
                else
                    sb.Append(Char.ToLower(p));


            }
            return sb.ToString();
        }


        /// <summary>
        /// Builds the failure first and then tries to set the HTTP status on the current response.
        /// Any exception while setting the status is swallowed, so the failure is returned even
        /// outside a web context.
        /// </summary>
        public static Failure Send(System.Net.HttpStatusCode httpStatus, int code, string message, string description)
        {
            var failure = new Failure(message, description, code);
            try
            {
                if (System.ServiceModel.Web.WebOperationContext.Current != null && System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse != null)
                {
                    System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = httpStatus;
                }
            }
            catch
            {
            }

            return failure;

        }


        #region IConvertible

        /// <summary>
        /// The description becomes the title and the message becomes the summary. The id is ID
        /// formatted with the invariant culture, which is "0" unless ID was set.
        /// </summary>
        public void ConvertInto(ref SyndicationItem targetObject)
        {
            // ATOM Feed Style
            targetObject.Title = new TextSyndicationContent(Description);
            targetObject.Id = ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            targetObject.LastUpdatedTime = targetObject.PublishDate = DateTimeOffset.Now;
            targetObject.Summary = new TextSyndicationContent(Message);
        }

        #endregion
    }
}
